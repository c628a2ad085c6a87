using System.Runtime.CompilerServices;

// FeatureFlagHelper is internal; these assemblies call it.
[assembly: InternalsVisibleTo("Obrotro.Settings.Library")]
[assembly: InternalsVisibleTo("Obrotro.EngineUI.App")]
[assembly: InternalsVisibleTo("SentryCrashReportingHelper")]
