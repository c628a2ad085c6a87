/*
 * Creates and closes the Windows named pipe used for a virtual channel through P/Invoke.
 * CreateVCPipe builds a security descriptor whose owner is the current user, whose group is the
 * process token's primary group from GetPrimaryGroupSIDString, and whose protected DACL grants
 * only the current user read and write access. It then creates a single-instance, overlapped,
 * byte-mode duplex pipe with that descriptor. ClosePipe flushes, disconnects and closes such a
 * handle.
 */
using Obrotro.Diagnostics.Tracing;
using Microsoft.Win32.SafeHandles;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Security.Principal;

namespace Obrotro.RedirectionManager
{
    /// <summary>
    /// Callers and subclasses must hold unmanaged-code permission, since the members call native
    /// APIs.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    internal class UnsafeNamedPipe
    {
        private const uint PIPE_ACCESS_DUPLEX        = 0x00000003;
        private const uint FILE_FLAG_OVERLAPPED      = 0x40000000;
        /// <summary>
        /// PIPE_TYPE_BYTE and PIPE_WAIT are both zero, so combining them selects byte-stream,
        /// blocking mode.
        /// </summary>
        private const uint PIPE_TYPE_BYTE            = 0x00000000;
        private const uint PIPE_WAIT                 = 0x00000000;
        private const uint NMPWAIT_WAIT_FOREVER      = 0xffffffff;
        private const int  ERROR_INSUFFICIENT_BUFFER = 122;

        private const string SourceFile = @"C:\jenkins\workspace\e8b6cb80f3e91fc14e2261e3499adfc6\ObrotroReceiver\src\deprecated\RedirectionManager\Manager\Common\UnsafeNamedPipe.cs";

        /// <summary>
        /// Mirrors the Win32 TOKEN_PRIMARY_GROUP structure: one pointer to a SID held in the same
        /// buffer GetTokenInformation fills.
        /// </summary>
        public struct TOKEN_PRIMARY_GROUP
        {
            public IntPtr PrimaryGroup;
        }

        //
        // Creation of a pipe for ICA to read
        //
        internal static SafeFileHandle CreateVCPipe(string pipename)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(31, "CreateVCPipe", SourceFile)))
            {
                //
                // Getting the current user SID as SYSTEM needs to give access to the user.
                // ICA communication is in the context of the user not SYSTEM.
                //
                WindowsIdentity wi = WindowsIdentity.GetCurrent();
                // In this SDDL, O: sets the owner, G: the group, and D:P a protected DACL that
                // ignores inherited entries, holding one allow entry (A) with no-propagate
                // inheritance (NP) for generic read and write (GRGW) to the current user.
                string sddlString = "O:" + wi.User.ToString() + "G:" + GetPrimaryGroupSIDString() + "D:P(A;NP;GRGW;;;" + wi.User.ToString() + ")";
                wi.Dispose();
                wi = null;

                RawSecurityDescriptor pipeSD = new RawSecurityDescriptor(sddlString);
                UnsafeNativeMethods.SECURITY_ATTRIBUTES sa = new UnsafeNativeMethods.SECURITY_ATTRIBUTES();
                // CreateNamedPipe reads the structure size from nLength, so it must match the
                // marshaled layout.
                sa.nLength = Marshal.SizeOf(typeof (UnsafeNativeMethods.SECURITY_ATTRIBUTES));
                // Zero keeps the pipe handle from being inherited by child processes.
                sa.bInheritHandle = 0;
                byte[] sdBinary = new byte[pipeSD.BinaryLength];
                pipeSD.GetBinaryForm(sdBinary, 0);

                // The binary descriptor is copied to unmanaged memory because SECURITY_ATTRIBUTES
                // carries it as a pointer.
                sa.lpSecurityDescriptor = Marshal.AllocHGlobal(sdBinary.Length);
                Marshal.Copy(sdBinary, 0, sa.lpSecurityDescriptor, sdBinary.Length);

                // One instance and 4096-byte output and input buffers; FILE_FLAG_OVERLAPPED
                // permits asynchronous I/O on the handle.
                SafeFileHandle fHandle = UnsafeNativeMethods.CreateNamedPipe(pipename,
                                                                             PIPE_ACCESS_DUPLEX | FILE_FLAG_OVERLAPPED,
                                                                             PIPE_TYPE_BYTE | PIPE_WAIT,
                                                                             1,
                                                                             4096,
                                                                             4096,
                                                                             NMPWAIT_WAIT_FOREVER,
                                                                             sa);

                // The descriptor is applied when the pipe is created, so its memory can be freed
                // right after the call.
                Marshal.FreeHGlobal(sa.lpSecurityDescriptor);
                sa.lpSecurityDescriptor = IntPtr.Zero;

                // The handle is returned without a validity check, so callers test IsInvalid.
                return fHandle;
            }
        }

        internal static void ClosePipe(SafeFileHandle fHandle)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(65, "ClosePipe", SourceFile)))
            {
                // Skipping invalid or already closed handles makes a repeated call do nothing.
                // FlushFileBuffers waits until the client has read buffered data, so it runs
                // before the disconnect that would discard it.
                if ((!fHandle.IsInvalid) && (!fHandle.IsClosed))
                {
                    UnsafeNativeMethods.FlushFileBuffers(fHandle);
                    UnsafeNativeMethods.DisconnectNamedPipe(fHandle);
                    fHandle.Close();
                }
            }
        }

        private static string GetPrimaryGroupSIDString()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(81, "GetPrimaryGroupSIDString", SourceFile)))
            {
                string SIDString = "";
                uint tokeninfoLength = 0;
                SafeFileHandle mytoken;

                // TOKEN_QUERY is enough access for GetTokenInformation; a zero return means the
                // token was not opened and SIDString keeps its initial value.
                uint ret = UnsafeNativeMethods.OpenProcessToken(System.Diagnostics.Process.GetCurrentProcess().Handle, UnsafeNativeMethods.TOKEN_QUERY, out mytoken);

                if (ret != 0)
                {
                    //Getting the size of Token information. pass 0 as the last parameter.

                    UnsafeNativeMethods.GetTokenInformation(mytoken, (uint)UnsafeNativeMethods.TOKEN_INFORMATION_CLASS.TokenPrimaryGroup, IntPtr.Zero, 0, out tokeninfoLength);

                    // The sizing call above, made with no buffer, fails with
                    // ERROR_INSUFFICIENT_BUFFER and reports the required size in tokeninfoLength,
                    // which the second call then fills.
                    if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER && tokeninfoLength > 0)
                    {
                        //now, the size of token information is non-zero, which expected.

                        IntPtr tokeninfoPtr = Marshal.AllocHGlobal((int)tokeninfoLength);

                        if (tokeninfoPtr != IntPtr.Zero)
                        {
                            if (UnsafeNativeMethods.GetTokenInformation(mytoken, (uint)UnsafeNativeMethods.TOKEN_INFORMATION_CLASS.TokenPrimaryGroup, tokeninfoPtr, tokeninfoLength, out tokeninfoLength) != 0)
                            {
                                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(104, "GetPrimaryGroupSIDString", SourceFile), "UnsafeNamedPipe::GetPrimaryGroupSIDString : GetTokenInformation Succeeded {0} ", new object[] { tokeninfoLength });

                                // PrimaryGroup points into tokeninfoPtr, so the SID is turned into
                                // a string before that buffer is freed.
                                TOKEN_PRIMARY_GROUP myGroup = (TOKEN_PRIMARY_GROUP)Marshal.PtrToStructure(tokeninfoPtr, typeof(TOKEN_PRIMARY_GROUP));

                                SecurityIdentifier sid = new SecurityIdentifier(myGroup.PrimaryGroup);

                                SIDString = sid.ToString();

                                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(109, "GetPrimaryGroupSIDString", SourceFile), "UnsafeNamedPipe::GetPrimaryGroupSIDString : Received Sid {0}", new object[] { SIDString });
                            }

                            Marshal.FreeHGlobal(tokeninfoPtr);
                        }
                    }
                    else
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(116, "GetPrimaryGroupSIDString", SourceFile), "UnsafeNamedPipe::GetTokenInformation failed with Error code : {0}", new object[] { Marshal.GetLastWin32Error() });
                    }

                    // Once opened, the token handle is closed on both the success and failure
                    // paths.
                    mytoken.Close();
                }

                return SIDString;
            }
        }
    }
}
