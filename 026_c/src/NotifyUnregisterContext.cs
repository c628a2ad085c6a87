/*
 * A 32-byte native-layout value type whose static Destruct hands a non-null instance pointer, with
 * the second pointer, to Module1.eem.
 */
namespace c {
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 32)]
    [System.Runtime.CompilerServices.NativeCppClass]
    [System.Runtime.CompilerServices.UnsafeValueType]
    internal struct NotifyUnregisterContext
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void Destruct(NotifyUnregisterContext* _this, NotifyUnregisterContext* returnUdt)
        {
            // A null instance pointer does nothing; returnUdt is passed along without its own null
            // check.
            if (_this != null)
            {
                Module1.eem(_this, returnUdt);
            }
        }
    }
}
