/*
 * Creates, opens and closes the single-instance duplex named pipe used for a virtual channel. On
 * Windows, CreateVCPipe builds a security descriptor from the current user and the process token's
 * primary group and passes it to CreateNamedPipe. Elsewhere the pipe is a NamedPipeServerStream,
 * reached through a GCHandle packed into a SafeFileHandle. Callers create the pipe, pass its
 * handle to OpenStream to get a Stream, and later hand the same handle to ClosePipe. Each step
 * branches on IsWindows in the same way.
 */
using Obrotro.RedirectionManager.Manager;
using Obrotro.Diagnostics.Tracing;
using Microsoft.Win32.SafeHandles;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Obrotro.RedirectionManager.Manager.Common
{
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
    class UnsafeNamedPipe
    {
        const UInt32 PIPE_ACCESS_DUPLEX = 0x3;
        /// <summary>
        /// Makes the pipe handle asynchronous, which is why OpenStream opens it with isAsync: true.
        /// </summary>
        const UInt32 FILE_FLAG_OVERLAPPED = 0x40000000;
        const UInt32 PIPE_TYPE_BYTE = 0x0;
        const UInt32 PIPE_WAIT = 0x0;
        const UInt32 NMPWAIT_WAIT_FOREVER = 0xffffffff;
        const int ERROR_INSUFFICIENT_BUFFER = 122;

        static internal SafeFileHandle CreateVCPipe(string pipename)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                if (!IsWindows)
                {
                    return CreateMonoPipe(pipename);
                }

                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                // SDDL: the owner is the current user and the group is the primary group. 'D:P'
                // marks the DACL as protected from inherited entries. Its one ACE allows generic
                // read and write (GRGW) to the current user only, with no propagation (NP).
                string descriptor = "O:" + identity.User.ToString()
                  + "G:" + GetPrimaryGroupSIDString()
                  + "D:P(A;NP;GRGW;;;" + identity.User.ToString() + ")";

                identity.Dispose();
                identity = null;

                RawSecurityDescriptor sd = new RawSecurityDescriptor(descriptor);

                UnsafeNativeMethods.SECURITY_ATTRIBUTES securityAttributes = new UnsafeNativeMethods.SECURITY_ATTRIBUTES();
                securityAttributes.nLength = Marshal.SizeOf(typeof(UnsafeNativeMethods.SECURITY_ATTRIBUTES));
                // Zero means child processes do not inherit the pipe handle.
                securityAttributes.bInheritHandle = 0;

                byte[] sdBytes = new byte[sd.BinaryLength];
                sd.GetBinaryForm(sdBytes, 0);
                // The descriptor is copied to unmanaged memory because SECURITY_ATTRIBUTES carries
                // only a pointer to it. That memory is freed as soon as CreateNamedPipe returns.
                securityAttributes.lpSecurityDescriptor = Marshal.AllocHGlobal(sdBytes.Length);
                Marshal.Copy(sdBytes, 0, securityAttributes.lpSecurityDescriptor, sdBytes.Length);
                // The pipe allows at most one instance, uses 4096-byte in and out buffers, and
                // runs in byte mode with blocking waits.
                SafeFileHandle fHandle = UnsafeNativeMethods.CreateNamedPipe
                (
                    pipename,
                    PIPE_ACCESS_DUPLEX | FILE_FLAG_OVERLAPPED,
                    PIPE_TYPE_BYTE | PIPE_WAIT,
                    1,
                    4096,
                    4096,
                    NMPWAIT_WAIT_FOREVER,
                    securityAttributes
                );

                // Free the unmanaged copy of the security descriptor
                Marshal.FreeHGlobal(securityAttributes.lpSecurityDescriptor);
                securityAttributes.lpSecurityDescriptor = IntPtr.Zero;
                return fHandle;
            }
        }
        static internal void ClosePipe(SafeFileHandle fHandle)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                if (!IsWindows)
                {
                    CloseMonoPipe(fHandle);
                    return;
                }

                // Skips an invalid or already closed handle, so a second ClosePipe on the same
                // handle does nothing. FlushFileBuffers waits until the client has read what was
                // written; only then is the pipe disconnected and the handle closed.
                if (!fHandle.IsInvalid && !fHandle.IsClosed)
                {
                    UnsafeNativeMethods.FlushFileBuffers(fHandle);
                    UnsafeNativeMethods.DisconnectNamedPipe(fHandle);
                    fHandle.Close();
                }
            }
        }

        /// <summary>
        /// The stream over the pipe that CreateVCPipe made, once the virtual channel has opened its end.
        /// </summary>
        static internal Stream OpenStream(SafeFileHandle fHandle)
        {
            if (IsWindows)
            {
                // Uses a 1024-byte FileStream buffer. isAsync must match the overlapped flag the
                // pipe was created with.
                return new FileStream(fHandle, FileAccess.ReadWrite, 1024, isAsync: true);
            }

            // Mono's FileStream takes no pipe handle: the pipe is System.IO.Pipes' server stream.
            NamedPipeServerStream server = (NamedPipeServerStream)GCHandle.FromIntPtr(fHandle.DangerousGetHandle()).Target;
            // Blocks until a client connects to the server stream.
            server.WaitForConnection();
            return server;
        }

        static bool IsWindows
        {
            // Only Win32NT counts as Windows; every other platform takes the Mono branches.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Under Mono the pipe is a NamedPipeServerStream (a Unix socket named after the pipe); the
        /// returned handle refers to that stream and is not owned by the SafeFileHandle.
        /// </summary>
        static SafeFileHandle CreateMonoPipe(string pipename)
        {
            // Strips the Windows pipe prefix, so \\.\pipe\chan becomes chan. A name without the
            // prefix is used as given.
            string name = pipename.StartsWith(@"\\.\pipe\") ? pipename.Substring(@"\\.\pipe\".Length) : pipename;
            var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 4096, 4096);
            // The GCHandle keeps the server stream alive and lets OpenStream and CloseMonoPipe
            // recover it from the handle value. ownsHandle false stops SafeFileHandle from
            // releasing that value as an OS handle.
            return new SafeFileHandle(GCHandle.ToIntPtr(GCHandle.Alloc(server)), false);
        }

        static void CloseMonoPipe(SafeFileHandle fHandle)
        {
            if (!fHandle.IsInvalid && !fHandle.IsClosed)
            {
                // Disposes the stream and frees the GCHandle before closing the SafeFileHandle.
                // Closing it marks the handle closed, so a repeated call is skipped.
                GCHandle gch = GCHandle.FromIntPtr(fHandle.DangerousGetHandle());
                ((NamedPipeServerStream)gch.Target).Dispose();
                gch.Free();
                fHandle.Close();
            }
        }

        // Helper function to retrieve the SID of the primary group
        // of the current process token.
        private static string GetPrimaryGroupSIDString()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC()))
            {
                // Stays empty if opening the token, sizing the buffer or reading the group fails.
                string pgSid = "";

                // Open the process token.
                uint dwSize = 0;
                SafeFileHandle hToken;
                if (UnsafeNativeMethods.OpenProcessToken(Process.GetCurrentProcess().Handle,
                         8 /* TOKEN_QUERY */, out hToken) != 0)
                {
                    // Call GetTokenInformation first time to get the buffer size. This is expected to fail.
                    UnsafeNativeMethods.GetTokenInformation(hToken, (uint)UnsafeNativeMethods.TOKEN_INFORMATION_CLASS.TokenPrimaryGroup,
                                                            IntPtr.Zero, 0, out dwSize);
                    // Goes on only when the sizing call reported ERROR_INSUFFICIENT_BUFFER with a
                    // nonzero size. Any other outcome is traced and leaves the result empty.
                    if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER && dwSize > 0)
                    {
                        IntPtr pTokenInfoBuffer = Marshal.AllocHGlobal((int)dwSize);
                        if (pTokenInfoBuffer != IntPtr.Zero)
                        {
                            if (UnsafeNativeMethods.GetTokenInformation(
                                    hToken,
                                    (uint)UnsafeNativeMethods.TOKEN_INFORMATION_CLASS.TokenPrimaryGroup,
                                    pTokenInfoBuffer,
                                    dwSize,
                                    out dwSize) != 0)
                            {
                                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(),
                                    "UnsafeNamedPipe::GetPrimaryGroupSIDString : GetTokenInformation Succeeded {0} ", dwSize);

                                TOKEN_PRIMARY_GROUP primaryGroup =
                                       (TOKEN_PRIMARY_GROUP)Marshal.PtrToStructure(pTokenInfoBuffer, typeof(TOKEN_PRIMARY_GROUP));

                                // PrimaryGroup points to a SID inside the token buffer, so it is
                                // converted to a string before that buffer is freed below.
                                SecurityIdentifier pgSidStruct = new SecurityIdentifier(primaryGroup.PrimaryGroup);
                                pgSid = pgSidStruct.ToString();

                                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(),
                                    "UnsafeNamedPipe::GetPrimaryGroupSIDString : Received Sid {0}", pgSid);
                            }

                            Marshal.FreeHGlobal(pTokenInfoBuffer);
                        }
                    }
                    else
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(),
                            "UnsafeNamedPipe::GetTokenInformation failed with Error code : {0}", Marshal.GetLastWin32Error());
                    }
                    // Reached whenever OpenProcessToken succeeded, whether or not the group was
                    // read.
                    hToken.Close();
                }

                return pgSid;
            }
        }

        /// <summary>
        /// Managed view of the token's primary-group record: a single pointer to the SID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TOKEN_PRIMARY_GROUP
        {
            public IntPtr PrimaryGroup;
        }
    }
}
