/*
 * Wraps advapi32's GetTokenInformation so that callers pass a byte span rather than a raw pointer.
 * The internal overload pins the span and forwards its address and length to the private extern.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Security;

namespace Windows.Win32
{
    /// <summary>
    /// The Win32 entry points this library calls (the form CsWin32 would generate for them).
    /// </summary>
    internal static partial class PInvoke
    {
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern unsafe bool GetTokenInformation(SafeHandle TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, void* TokenInformation, uint TokenInformationLength, out uint ReturnLength);

        internal static unsafe bool GetTokenInformation(SafeHandle TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, Span<byte> TokenInformation, out uint ReturnLength)
        {
            // Pinning keeps the buffer from moving while native code writes into it. An empty span
            // yields a null pointer and length 0, which is how GetTokenInformation is asked only
            // for the size it needs, returned through ReturnLength.
            fixed (byte* buffer = TokenInformation)
            {
                return GetTokenInformation(TokenHandle, TokenInformationClass, buffer, (uint)TokenInformation.Length, out ReturnLength);
            }
        }
    }
}
