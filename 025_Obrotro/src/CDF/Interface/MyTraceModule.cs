using Obrotro.Diagnostics.Tracing;

namespace Obrotro.CDF.Interface
{
    /// <summary>
    /// The trace module the feature checks write to: the application's own module.
    /// </summary>
    internal sealed class MyTraceModule : TraceModule<Obrotro.EngineUI.App.MyTraceModuleInstaller>
    {
    }
}
