/*
 * Holds one shared TraceModule per program area as static readonly fields, created once when the
 * class is first used; callers write through these instances rather than making their own.
 */
namespace Dazzle.Logger {
    /// <summary>
    ///     The trace modules of the program, one per area.
    /// </summary>
    public static class Tracer {
        /// <summary>
        /// The constructor string, not the field name, is what TraceModule writes between brackets;
        /// here the two are the same for this field and every field below.
        /// </summary>
        public static readonly TraceModule AADSSO = new TraceModule("AADSSO");
        public static readonly TraceModule AML = new TraceModule("AML");
        public static readonly TraceModule AMLJS = new TraceModule("AMLJS");
        public static readonly TraceModule AccountConfig = new TraceModule("AccountConfig");
        public static readonly TraceModule AuthMan = new TraceModule("AuthMan");
        public static readonly TraceModule BaseClassLibrary = new TraceModule("BaseClassLibrary");
        public static readonly TraceModule CEB = new TraceModule("CEB");
        public static readonly TraceModule CleanUp = new TraceModule("CleanUp");
        public static readonly TraceModule ConnectionLeasing = new TraceModule("ConnectionLeasing");
        public static readonly TraceModule Controller = new TraceModule("Controller");
        public static readonly TraceModule DServices = new TraceModule("DServices");
        public static readonly TraceModule GACS = new TraceModule("GACS");
        public static readonly TraceModule Icon = new TraceModule("Icon");
        public static readonly TraceModule Install = new TraceModule("Install");
        public static readonly TraceModule Launch = new TraceModule("Launch");
        public static readonly TraceModule Misc = new TraceModule("Misc");
        public static readonly TraceModule PersistentICA = new TraceModule("PersistentICA");
        public static readonly TraceModule SessionRecording = new TraceModule("SessionRecording");
        public static readonly TraceModule StoreBrowse = new TraceModule("StoreBrowse");
        public static readonly TraceModule UI = new TraceModule("UI");
        public static readonly TraceModule Web = new TraceModule("Web");
        /// <summary>
        /// Static readonly fields are initialized in textual order, though no field here depends on
        /// another.
        /// </summary>
        public static readonly TraceModule WebToNativeAccountMigration = new TraceModule("WebToNativeAccountMigration");
    }
}
