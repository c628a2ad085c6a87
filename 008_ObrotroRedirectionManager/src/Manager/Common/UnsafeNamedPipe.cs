/*
 * Creates the server end of a named pipe restricted to the current user, and closes such pipes.
 * CreateVCPipe builds an SDDL descriptor and copies its binary form into unmanaged memory for
 * SECURITY_ATTRIBUTES. It then calls CreateNamedPipe and frees that memory, and callers check
 * IsInvalid on the returned handle to detect failure.
 */
using System;
using System.Runtime.InteropServices;
using Obrotro.Diagnostics.Tracing;
using System.Security.AccessControl;
using Microsoft.Win32.SafeHandles;
using System.Security.Principal;

namespace Obrotro.RedirectionManager.Manager.Common
{
    internal partial class UnsafeNamedPipe
    {
        /// <summary>
        /// Win32 CreateNamedPipe flag values: duplex access, overlapped I/O so reads can be
        /// asynchronous, and byte-stream mode with blocking waits.
        /// </summary>
        private const uint PIPE_ACCESS_DUPLEX = 0x00000003;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const uint PIPE_TYPE_BYTE = 0x00000000;
        private const uint PIPE_WAIT = 0x00000000;
        private const uint NMPWAIT_WAIT_FOREVER = 0xffffffff;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        [StructLayout(LayoutKind.Sequential)]
        public struct TOKEN_PRIMARY_GROUP
        {
            public IntPtr PrimaryGroup;
        }

        #region Pipe Methods

        // Servers

        internal static SafeFileHandle CreateVCPipe(string pipename)
        {
            using var _ = TraceModule.TraceEntryExit();
            SafeFileHandle pipeHandle = null;

            var identity = WindowsIdentity.GetCurrent();
            var owner = "O:" + identity.User.ToString();
            var group = "G:" + GetPrimaryGroupSIDString();
            // The SDDL string has the form O:<user SID>G:<primary group SID>D:P(A;NP;GRGW;;;<user
            // SID>). It is a protected DACL with no inherited entries and one allow entry, which
            // gives only the current user generic read and write.
            var dacl = "D:P(A;NP;GRGW;;;" + identity.User.ToString() + ")";

            var sddlString = owner + group + dacl;

            identity.Dispose();
            identity = null;

            var security = new RawSecurityDescriptor(sddlString);

            var sa = new UnsafeNativeMethods.SECURITY_ATTRIBUTES();
            sa.nLength = Marshal.SizeOf(typeof(UnsafeNativeMethods.SECURITY_ATTRIBUTES));
            sa.bInheritHandle = 0;

            var buffer = new byte[security.BinaryLength];
            security.GetBinaryForm(buffer, 0);

            sa.lpSecurityDescriptor = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, sa.lpSecurityDescriptor, buffer.Length);

            // Allows a single instance of this pipe name, with 4096-byte buffers. The descriptor
            // memory is freed after the call returns.
            pipeHandle = UnsafeNativeMethods.CreateNamedPipe(pipename,
                    PIPE_ACCESS_DUPLEX | FILE_FLAG_OVERLAPPED,
                    PIPE_TYPE_BYTE | PIPE_WAIT,
                    1,
                    4096,
                    4096,
                    NMPWAIT_WAIT_FOREVER,
                    sa);

            Marshal.FreeHGlobal(sa.lpSecurityDescriptor);
            sa.lpSecurityDescriptor = IntPtr.Zero;

            return pipeHandle;
        }

        internal static void ClosePipe(SafeFileHandle fHandle)
        {
            using var _ = TraceModule.TraceEntryExit();
            // Skips handles that are invalid or already closed. Flushing first lets the client
            // read what is buffered before the disconnect.
            if (!fHandle.IsInvalid && !fHandle.IsClosed)
            {
                UnsafeNativeMethods.FlushFileBuffers(fHandle);
                UnsafeNativeMethods.DisconnectNamedPipe(fHandle);
                fHandle.Close();
            }
        }

        #endregion
    }
}
