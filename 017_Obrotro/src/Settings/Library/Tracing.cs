using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Settings.Library;

/// <summary>
/// Defines the tracing module.
/// </summary>
[TraceModule("IcaClient_Settings_Library", "845E916D-4CCA-445B-B3D7-3CB98F7945F8", "D32B8047-FE18-431F-A93C-626375AFDF51")]
internal sealed class MyTraceModuleInstaller : TraceModuleInstaller { }

/// <summary>
/// A singleton providing logging methods.
/// </summary>
internal sealed class Log : TraceModule<MyTraceModuleInstaller> { }
