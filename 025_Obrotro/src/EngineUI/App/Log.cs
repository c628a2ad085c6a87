/*
 * Declares the application trace module: Log is built on TraceModule with MyTraceModuleInstaller
 * as its type argument, so the installer's attribute supplies the module's name and identifiers.
 */
#pragma warning disable CA1515 // Consider making public types internal

namespace Obrotro.EngineUI.App;

using Obrotro.Diagnostics.Tracing;

/// <summary>
/// The module name and both GUIDs are given here, so changing them changes how the trace module is
/// identified.
/// </summary>
[TraceModule("IcaClient_EngineUI_App", "D9A49716-FF98-4468-A93C-545224D762CF", "7F16A85F-D507-44CA-8B6B-6CDDB6971E63")]
internal sealed class MyTraceModuleInstaller : TraceModuleInstaller;

/// <summary>
/// Application Trace to capture debugging events.
/// </summary>
internal sealed class Log : TraceModule<MyTraceModuleInstaller>;
