/*
 * Writes trace lines through System.Diagnostics.Trace, each tagged with a module name that is
 * resolved once per installer type T, from its TraceModuleAttribute or else from T's assembly
 * name. Entry and exit tracing uses a disposable whose constructor writes an Enter line and whose
 * Dispose writes an Exit line, so a using block brackets the traced code. A TC carries the calling
 * member's name, which Write puts before the message text.
 */
namespace Obrotro.Diagnostics.Tracing
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Names a trace module: its name and the two GUIDs that identify it to trace configurations.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class TraceModuleAttribute : Attribute
    {
        public TraceModuleAttribute(string name, string providerGuid, string moduleGuid)
        {
            Name = name;
            // new Guid throws FormatException on a malformed string. The attribute is built when
            // ModuleName is first initialised, so the failure surfaces as a
            // TypeInitializationException of TraceModule<T>.
            ProviderGuid = new Guid(providerGuid);
            ModuleGuid = new Guid(moduleGuid);
        }

        public string Name { get; }

        public Guid ProviderGuid { get; }

        public Guid ModuleGuid { get; }
    }

    /// <summary>
    /// Base of the class that each assembly marks with <see cref="TraceModuleAttribute"/>.
    /// </summary>
    public abstract class TraceModuleInstaller
    {
    }

    /// <summary>
    /// The trace context: where a trace line comes from.
    /// </summary>
    public sealed class TC
    {
        /// <summary>
        /// When the argument is left out, the compiler fills member with the name of the calling
        /// member, so TC.Get() called inside a method named Load gives Member "Load".
        /// </summary>
        public TC([CallerMemberName] string member = "")
        {
            Member = member;
        }

        public string Member { get; }

        public static TC Get([CallerMemberName] string member = "") => new TC(member);
    }

    /// <summary>
    /// Writes the trace lines of the module that <typeparamref name="T"/> names to <see cref="Trace"/>.
    /// </summary>
    public class TraceModule<T> where T : TraceModuleInstaller
    {
        /// <summary>
        /// The field is static per closed generic type, so each T resolves its name once. With no
        /// attribute, or an attribute whose Name is null, the assembly's simple name is used.
        /// </summary>
        private static readonly string ModuleName =
            typeof(T).GetCustomAttribute<TraceModuleAttribute>()?.Name ?? typeof(T).Assembly.GetName().Name;

        public IDisposable TraceEntryExit([CallerMemberName] string member = "") => new EntryExit(member);

        public static IDisposable TraceEntryExit(TC context) => new EntryExit(context?.Member);

        /// <summary>
        /// StackFrame(1) is the frame of the method that called this one, so that method's name
        /// becomes the member.
        /// </summary>
        public static IDisposable TraceEntryExit() => new EntryExit(new StackFrame(1).GetMethod()?.Name);

        public static void TraceVerbose(string format, params object[] args) => Write("Verbose", null, format, args);

        public static void TraceVerbose(TC context, string format, params object[] args) => Write("Verbose", context, format, args);

        public static void TraceInformation(string format, params object[] args) => Write("Information", null, format, args);

        public static void TraceInformation(TC context, string format, params object[] args) => Write("Information", context, format, args);

        public static void TraceWarning(string format, params object[] args) => Write("Warning", null, format, args);

        public static void TraceWarning(TC context, string format, params object[] args) => Write("Warning", context, format, args);

        public static void TraceError(string format, params object[] args) => Write("Error", null, format, args);

        public static void TraceError(TC context, string format, params object[] args) => Write("Error", context, format, args);

        public static void Trace(string format, params object[] args) => Write("Verbose", null, format, args);

        public static void Error(string format, params object[] args) => Write("Error", null, format, args);

        public static void Information(string message) => Write("Information", null, message);

        public static void Important(string message) => Write("Important", null, message);

        public static void Warn(string message) => Write("Warning", null, message);

        public static void AoTraceDebugInfo(string message) => Write("AO Debug", null, message);

        public static void AoTraceImportantInfo(string message) => Write("AO Important", null, message);

        public static void AoTraceImportantWarning(string message) => Write("AO Warning", null, message);

        public static void AoTraceImportantError(string message) => Write("AO Error", null, message);

        public static void AoTraceCriticalInfo(string message) => Write("AO Critical", null, message);

        private static void Write(string level, TC context, string format, params object[] args)
        {
            // With no arguments the format is written as it is, so braces in a message from
            // Information or Warn are never parsed. With arguments, TraceError("code {0}", 5)
            // writes a line that ends in "Error: code 5".
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            string where = context == null ? string.Empty : context.Member + ": ";
            // Each line gives the local time of day to the millisecond, the module name in
            // brackets, the level, then the optional "Member: " prefix and the text.
            System.Diagnostics.Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{ModuleName}] {level}: {where}{text}");
        }

        private sealed class EntryExit : IDisposable
        {
            private readonly string member;

            public EntryExit(string member)
            {
                this.member = member;
                Write("Verbose", null, "Enter " + member);
            }

            /// <summary>
            /// Each Dispose call writes an Exit line, so disposing twice writes two.
            /// </summary>
            public void Dispose() => Write("Verbose", null, "Exit " + member);
        }
    }
}
