/*
 * Formats trace lines for one named module and writes them through
 * System.Diagnostics.Trace.WriteLine, each prefixed with the local time to milliseconds, the
 * module name and a kind label. Every public writer funnels into the private Write, which applies
 * Format, so a message with no arguments is written verbatim and one with arguments is formatted
 * with the invariant culture. Block returns a TraceBlock that writes an Enter line at once and an
 * Exit line with the elapsed milliseconds on its first Dispose, so callers wrap it in a using
 * statement.
 */
namespace Dazzle.Logger {
    using System;
    using System.Diagnostics;
    using System.Globalization;

    /// <summary>
    ///     One named trace module of <see cref="Tracer" />; writes its lines to <see cref="System.Diagnostics.Trace" />.
    /// </summary>
    public class TraceModule {
        public TraceModule(string name) {
            this.Name = name;
        }

        public string Name { get; }

        public override string ToString() {
            return this.Name;
        }

        /// <summary>
        /// Returns true for every kind, so no kind is filtered out.
        /// </summary>
        public bool IsEnabled(TraceKind kind) {
            return true;
        }

        public void Trace(string format, params object[] args) {
            this.Write(TraceKind.Trace.ToString(), format, args);
        }

        public void Trace(TraceKind kind, string format, params object[] args) {
            this.Write(kind.ToString(), format, args);
        }

        public void Error(string format, params object[] args) {
            this.Write(TraceKind.Error.ToString(), format, args);
        }

        /// <summary>
        /// The message is formatted here and passed to Write without arguments, so Write's Format
        /// leaves it as it is, braces in the exception text included; the whole exception, stack
        /// trace and all through ToString, is appended.
        /// </summary>
        public void Error(Exception exception, string format, params object[] args) {
            this.Write(TraceKind.Error.ToString(), Format(format, args) + ": " + exception);
        }

        /// <summary>
        /// Appends only the exception's message; a null exception leaves an empty text after the
        /// colon.
        /// </summary>
        public void UninterestingError(Exception exception, string format, params object[] args) {
            this.Write("Uninteresting", Format(format, args) + ": " + exception?.Message);
        }

        public void CallCompletedWithError(string format, params object[] args) {
            this.Write(TraceKind.CompletedWithError.ToString(), format, args);
        }

        public void CallCompletedWithError(Exception exception, string format, params object[] args) {
            this.Write(TraceKind.CompletedWithError.ToString(), Format(format, args) + ": " + exception);
        }

        /// <summary>
        ///     Traces the start of a block and, when the result is disposed, its end.
        /// </summary>
        public IDisposable Block(string format, params object[] args) {
            return new TraceBlock(this, Format(format, args));
        }

        public void InfoWithAOT(string supportability, string message) {
            this.Write("AO Info", supportability + " " + message);
        }

        public void LogInfoWithAOT(string supportability, string message) {
            this.Write("AO Info", supportability + " " + message);
        }

        public void LogErrorWithAOT(string supportability, string message, Exception exception = null) {
            this.Write("AO Error", supportability + " " + message + (exception == null ? string.Empty : ": " + exception));
        }

        public void AOLogImportantInfo(string format, params object[] args) {
            this.Write("AO Important", format, args);
        }

        public void AOLogCriticalInfo(string format, params object[] args) {
            this.Write("AO Critical", format, args);
        }

        public void AOLogCriticalError(string format, params object[] args) {
            this.Write("AO Critical Error", format, args);
        }

        public void AOLogUserActivityInfo(string format, params object[] args) {
            this.Write("AO Activity Info", format, args);
        }

        public void AOLogUserActivityWarning(string format, params object[] args) {
            this.Write("AO Activity Warning", format, args);
        }

        public void AOLogUserActivityError(string format, params object[] args) {
            this.Write("AO Activity Error", format, args);
        }

        public void AOLogUserActivityFatal(string format, params object[] args) {
            this.Write("AO Activity Fatal", format, args);
        }

        /// <summary>
        /// The kind is prefixed to the block name, so both the Enter and the Exit line carry it.
        /// </summary>
        public IDisposable Block(TraceKind kind, string format, params object[] args) {
            return new TraceBlock(this, kind + " " + Format(format, args));
        }

        public void NetworkError(Exception exception, string format, params object[] args) {
            this.Write("Network Error", Format(format, args) + ": " + exception?.Message);
        }

        /// <summary>
        ///     Writes an XML document, e.g. a state dump, under a title.
        /// </summary>
        public void Trace(TraceKind kind, System.Xml.XmlDocument document, string title) {
            // A null document writes an empty text after the title.
            this.Write(kind.ToString(), "{0}: {1}", title, document?.OuterXml);
        }

        private static string Format(string format, object[] args) {
            // A message without arguments is written as it is: it may hold braces.
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// For module UI, kind Error, format "x={0}" and argument 5, the line is the local time
        /// followed by "[UI] Error: x=5".
        /// </summary>
        private void Write(string kind, string format, params object[] args) {
            System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.fff} [{1}] {2}: {3}",
                DateTime.Now, this.Name, kind, Format(format, args)));
        }

        /// <summary>
        /// Keeps the formatted name so that the Exit line repeats exactly the Enter text.
        /// </summary>
        private sealed class TraceBlock : IDisposable {
            private readonly TraceModule module;
            private readonly string name;
            /// <summary>
            /// The watch starts when the block is created, so the reported time includes the Enter
            /// write.
            /// </summary>
            private readonly Stopwatch watch = Stopwatch.StartNew();
            private bool disposed;

            public TraceBlock(TraceModule module, string name) {
                this.module = module;
                this.name = name;
                module.Write("Enter", name);
            }

            public void Dispose() {
                // The flag makes any later Dispose write nothing, so the Exit line appears only
                // once.
                if (!this.disposed) {
                    this.disposed = true;
                    this.module.Write("Exit", "{0} ({1} ms)", this.name, this.watch.ElapsedMilliseconds);
                }
            }
        }
    }
}
