/*
 * Declares the Win32 window-message and command constants and the native entry points this program
 * calls in the registry, GDI, kernel, shell, user-interface and desktop-composition libraries.
 * Each entry point is a raw extern, and most have a managed overload that turns SafeHandles,
 * spans, strings and out or ref arguments into raw handles and pinned pointers before calling the
 * extern of the same name. A SafeHandle argument has its reference count raised inside a try block
 * and lowered in the finally block, so the handle cannot be closed while a native call is still
 * using it. A handle that a call returns is placed in a wrapper that exists before the native call
 * and is filled with Marshal.InitHandle afterwards. The class holds no fields, so it has no shared
 * state and needs no order of calls.
 */
namespace Windows.Win32
{
    /// <summary>
    /// Every member is a constant, an extern declaration or a static overload that only adapts its
    /// arguments, so any thread can call any member without setting anything up first.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
    internal static class PInvoke
    {
        /// <summary>
        /// This is uint.MaxValue. Passed as dwMilliseconds to WaitForSingleObject,
        /// WaitForMultipleObjects or RegisterWaitForSingleObject, it makes the wait never time out.
        /// </summary>
        internal const uint INFINITE = 4294967295u;
        /// <summary>
        /// The four NID values are separate bit flags (8, 2, 4 and 1) that describe digitizer
        /// support as reported through GetSystemMetrics. Test a result with a bitwise AND:
        /// integrated touch plus integrated pen gives 1 | 4 = 5, and 5 &amp; NID_INTEGRATED_PEN is
        /// nonzero while 5 &amp; NID_EXTERNAL_PEN is zero.
        /// </summary>
        internal const uint NID_EXTERNAL_PEN = 8u;
        internal const uint NID_EXTERNAL_TOUCH = 2u;
        internal const uint NID_INTEGRATED_PEN = 4u;
        internal const uint NID_INTEGRATED_TOUCH = 1u;
        /// <summary>
        /// This value comes in as the wParam of WM_POWERBROADCAST when the system resumes from
        /// sleep, so it means something only after the message has been identified as
        /// WM_POWERBROADCAST.
        /// </summary>
        internal const uint PBT_APMRESUMEAUTOMATIC = 18u;
        /// <summary>
        /// The SC_ values are wParam values of WM_SYSCOMMAND. The system uses the low four bits of
        /// that wParam for itself, so compare wParam &amp; 0xFFF0 with these constants and not
        /// wParam itself.
        /// </summary>
        internal const uint SC_CLOSE = 61536u;
        internal const uint SC_MAXIMIZE = 61488u;
        internal const uint SC_MINIMIZE = 61472u;
        internal const uint SC_RESTORE = 61728u;
        /// <summary>
        /// This is compared with the low word of WM_ACTIVATE's wParam. Zero means the window is
        /// losing activation, and any other low word means it is gaining it.
        /// </summary>
        internal const uint WA_INACTIVE = 0u;
        /// <summary>
        /// The WM_ constants are matched against the message id that a window procedure or hook
        /// receives, or are passed as Msg to PostMessage and SendMessage below.
        /// </summary>
        internal const uint WM_ACTIVATE = 6u;
        internal const uint WM_CLOSE = 16u;
        /// <summary>
        /// WM_DPICHANGED carries the new DPI in both the low and high words of wParam, and a
        /// suggested new window rectangle through lParam. Moving a window to a monitor scaled to
        /// 150% gives 144 in each word.
        /// </summary>
        internal const uint WM_DPICHANGED = 736u;
        internal const uint WM_ENABLE = 10u;
        internal const uint WM_KEYDOWN = 256u;
        internal const uint WM_KEYUP = 257u;
        /// <summary>
        /// WM_NCACTIVATE asks for the caption and frame to be drawn as active or inactive. Its
        /// wParam is TRUE when the window is becoming active.
        /// </summary>
        internal const uint WM_NCACTIVATE = 134u;
        internal const uint WM_POWERBROADCAST = 536u;
        /// <summary>
        /// WM_STYLECHANGING arrives before a style change takes effect and WM_STYLECHANGED arrives
        /// after it. In both, wParam says whether the GWL_STYLE or the GWL_EXSTYLE slot changed,
        /// which matches the index given to SetWindowLong.
        /// </summary>
        internal const uint WM_STYLECHANGED = 125u;
        internal const uint WM_STYLECHANGING = 124u;
        internal const uint WM_SYSCOMMAND = 274u;
        /// <summary>
        /// WM_WINDOWPOSCHANGING arrives before a move or resize is applied, and the WINDOWPOS its
        /// lParam points to can still be changed. WM_WINDOWPOSCHANGED reports the final position
        /// afterwards.
        /// </summary>
        internal const uint WM_WINDOWPOSCHANGING = 70u;
        internal const uint WM_WINDOWPOSCHANGED = 71u;

        /// <summary>
        /// Every import here loads its DLL only from the System32 directory, so a DLL with the same
        /// name next to the application is never used. RegCloseKey reports failure through its
        /// WIN32_ERROR return, where zero is success, so no last error is captured for it.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("ADVAPI32.dll", ExactSpelling = true, EntryPoint = ("RegCloseKey"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.WIN32_ERROR RegCloseKey(global::Windows.Win32.System.Registry.HKEY hKey);

        /// <summary>
        /// This is the raw registry change notification, and the SafeHandle overload further down
        /// forwards here. With fAsynchronous TRUE the call returns at once and signals hEvent on
        /// the next change, so hEvent must then be a valid event. Each call arms a single
        /// notification, so the caller must register again after every signal to keep watching.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("ADVAPI32.dll", ExactSpelling = true, EntryPoint = ("RegNotifyChangeKeyValue"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.WIN32_ERROR RegNotifyChangeKeyValue(global::Windows.Win32.System.Registry.HKEY hKey, global::Windows.Win32.Foundation.BOOL bWatchSubtree, global::Windows.Win32.System.Registry.REG_NOTIFY_FILTER dwNotifyFilter, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HANDLE hEvent, global::Windows.Win32.Foundation.BOOL fAsynchronous);

        /// <summary>
        /// DeleteObject frees a GDI object such as a region from CreateRectRgn. It returns FALSE
        /// for an invalid handle or for an object still selected into a device context. No last
        /// error is captured because SetLastError is not requested.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("GDI32.dll", ExactSpelling = true, EntryPoint = ("DeleteObject"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL DeleteObject(global::Windows.Win32.Graphics.Gdi.HGDIOBJ ho);

        /// <summary>
        /// CombineRgn writes its result into hrgnDst, which must already be an existing region, and
        /// returns the region type of that result, where ERROR means failure. For a copy mode only
        /// hrgnSrc1 is read.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("GDI32.dll", ExactSpelling = true, EntryPoint = ("CombineRgn"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Graphics.Gdi.GDI_REGION_TYPE CombineRgn([global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Graphics.Gdi.HRGN hrgnDst, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Graphics.Gdi.HRGN hrgnSrc1, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Graphics.Gdi.HRGN hrgnSrc2, global::Windows.Win32.Graphics.Gdi.RGN_COMBINE_MODE iMode);

        /// <summary>
        /// The right and bottom edges are excluded from the region, so (0, 0, 100, 50) covers
        /// columns 0 to 99 and rows 0 to 49. A zero result means the region could not be created.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("GDI32.dll", ExactSpelling = true, EntryPoint = ("CreateRectRgn"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Graphics.Gdi.HRGN CreateRectRgn(int x1, int y1, int x2, int y2);

        /// <summary>
        /// CloseHandle closes a kernel handle such as a process handle. Because SetLastError is
        /// true, Marshal.GetLastWin32Error gives the reason after a FALSE result.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = ("CloseHandle"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL CloseHandle(global::Windows.Win32.Foundation.HANDLE hObject);

        /// <summary>
        /// OpenProcess returns a zero handle on failure, for example when the process has exited or
        /// the requested access is denied. The captured last error tells which.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = ("OpenProcess"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static extern global::Windows.Win32.Foundation.HANDLE OpenProcess(global::Windows.Win32.System.Threading.PROCESS_ACCESS_RIGHTS dwDesiredAccess, global::Windows.Win32.Foundation.BOOL bInheritHandle, uint dwProcessId);

        /// <summary>
        /// lpdwSize is read and written. On entry it holds the buffer capacity in characters. On
        /// success it holds the number of characters written, not counting the terminating null.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = ("QueryFullProcessImageNameW"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows6.0.6000")]
        internal static extern unsafe global::Windows.Win32.Foundation.BOOL QueryFullProcessImageName(global::Windows.Win32.Foundation.HANDLE hProcess, global::Windows.Win32.System.Threading.PROCESS_NAME_FORMAT dwFlags, global::Windows.Win32.Foundation.PWSTR lpExeName, uint* lpdwSize);

        /// <summary>
        /// The callback is marshalled as a native function pointer that the thread pool calls long
        /// after this call returns. The delegate must stay reachable until the wait is
        /// unregistered, because the marshaller keeps it alive only for the length of this call.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = ("RegisterWaitForSingleObject"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static extern unsafe global::Windows.Win32.Foundation.BOOL RegisterWaitForSingleObject(global::Windows.Win32.Foundation.HANDLE* phNewWaitObject, global::Windows.Win32.Foundation.HANDLE hObject, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] global::Windows.Win32.System.Threading.WAITORTIMERCALLBACK Callback, [global::System.Runtime.InteropServices.Optional] void* Context, uint dwMilliseconds, global::Windows.Win32.System.Threading.WORKER_THREAD_FLAGS dwFlags);

        /// <summary>
        /// FreeLibrary drops one load reference on a module, and the module is unloaded only when
        /// its count reaches zero.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = ("FreeLibrary"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static extern global::Windows.Win32.Foundation.BOOL FreeLibrary(global::Windows.Win32.Foundation.HMODULE hLibModule);

        /// <summary>
        /// The handle must have been opened with the terminate access right. uExitCode becomes the
        /// exit code that the terminated process reports.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = ("TerminateProcess"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static extern global::Windows.Win32.Foundation.BOOL TerminateProcess(global::Windows.Win32.Foundation.HANDLE hProcess, uint uExitCode);

        /// <summary>
        /// UnregisterWaitEx cancels a wait created by RegisterWaitForSingleObject. A zero
        /// CompletionEvent returns without waiting for a callback that is already running.
        /// INVALID_HANDLE_VALUE blocks until such callbacks finish, and an event handle is
        /// signalled when they do.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = ("UnregisterWaitEx"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static extern global::Windows.Win32.Foundation.BOOL UnregisterWaitEx(global::Windows.Win32.Foundation.HANDLE WaitHandle, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HANDLE CompletionEvent);

        /// <summary>
        /// Returns WAIT_OBJECT_0 when the handle is signalled, WAIT_TIMEOUT when dwMilliseconds
        /// runs out first, and WAIT_FAILED on error, with the reason in the captured last error.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = ("WaitForSingleObject"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static extern global::Windows.Win32.Foundation.WAIT_EVENT WaitForSingleObject(global::Windows.Win32.Foundation.HANDLE hHandle, uint dwMilliseconds);

        /// <summary>
        /// When bWaitAll is FALSE, the result minus WAIT_OBJECT_0 is the index of the handle that
        /// fired. With handles [a, b] and only b signalled, the result is WAIT_OBJECT_0 + 1.
        /// Windows accepts at most 64 handles in one call.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = ("WaitForMultipleObjects"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static extern unsafe global::Windows.Win32.Foundation.WAIT_EVENT WaitForMultipleObjects(uint nCount, global::Windows.Win32.Foundation.HANDLE* lpHandles, global::Windows.Win32.Foundation.BOOL bWaitAll, uint dwMilliseconds);

        /// <summary>
        /// The returned HINSTANCE is greater than 32 on success and is an error code of 32 or less
        /// on failure. It is not a module handle that can be used or freed.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("SHELL32.dll", ExactSpelling = true, EntryPoint = ("ShellExecuteW"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static extern global::Windows.Win32.Foundation.HINSTANCE ShellExecute([global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hwnd, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.PCWSTR lpOperation, global::Windows.Win32.Foundation.PCWSTR lpFile, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.PCWSTR lpParameters, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.PCWSTR lpDirectory, global::Windows.Win32.UI.WindowsAndMessaging.SHOW_WINDOW_CMD nShowCmd);

        /// <summary>
        /// This lets the process with the given id bring a window to the foreground later. Without
        /// it, that process's own SetForegroundWindow call may be refused.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("AllowSetForegroundWindow"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL AllowSetForegroundWindow(uint dwProcessId);

        /// <summary>
        /// The return value is the earlier state, not success: nonzero means the window was
        /// disabled before the call.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("EnableWindow"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL EnableWindow(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.Foundation.BOOL bEnable);

        /// <summary>
        /// The callback runs once for each top-level window until it returns FALSE, and lParam is
        /// passed to each call unchanged. EnumWindows does not return until enumeration ends, so
        /// the delegate only has to stay alive for this call.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("EnumWindows"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL EnumWindows([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] global::Windows.Win32.UI.WindowsAndMessaging.WNDENUMPROC lpEnumFunc, global::Windows.Win32.Foundation.LPARAM lParam);

        /// <summary>
        /// Only top-level windows are searched. A null class or title pointer matches any value,
        /// and a zero result means no window matched.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("FindWindowW"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.HWND FindWindow([global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.PCWSTR lpClassName, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.PCWSTR lpWindowName);

        /// <summary>
        /// With bInvert TRUE the caption flips once between its active and inactive look. FALSE
        /// restores the normal look. The result reports the state before the call.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("FlashWindow"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static extern global::Windows.Win32.Foundation.BOOL FlashWindow(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.Foundation.BOOL bInvert);

        /// <summary>
        /// Client coordinates are relative to the client area, so left and top come back as zero
        /// and right and bottom are the client width and height.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetClientRect"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern unsafe global::Windows.Win32.Foundation.BOOL GetClientRect(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.Foundation.RECT* lpRect);

        /// <summary>
        /// The result is in screen coordinates and is written straight into a System.Drawing.Point,
        /// whose two int fields have the same layout as the native POINT.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetCursorPos"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern unsafe global::Windows.Win32.Foundation.BOOL GetCursorPos(global::System.Drawing.Point* lpPoint);

        /// <summary>
        /// 96 DPI is 100% scale, so a result of 144 means 150%. A zero result means the window
        /// handle was invalid. This needs at least the OS build named in its SupportedOSPlatform
        /// attribute.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetDpiForWindow"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows10.0.14393")]
        internal static extern uint GetDpiForWindow(global::Windows.Win32.Foundation.HWND hwnd);

        /// <summary>
        /// A zero result is returned both for an unknown index and for a metric whose real value is
        /// zero, so zero cannot be taken as failure.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetSystemMetrics"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern int GetSystemMetrics(global::Windows.Win32.UI.WindowsAndMessaging.SYSTEM_METRICS_INDEX nIndex);

        /// <summary>
        /// Returns zero when no window has the requested relation, for example when asking for the
        /// owner of a window that has none.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetWindow"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.HWND GetWindow(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.UI.WindowsAndMessaging.GET_WINDOW_CMD uCmd);

        /// <summary>
        /// Style bits come back as a signed int, so a style with its top bit set reads as a
        /// negative number. Convert it to an unsigned type before testing flags.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetWindowLongW"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern int GetWindowLong(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.UI.WindowsAndMessaging.WINDOW_LONG_PTR_INDEX nIndex);

        /// <summary>
        /// The structure's length field must hold the structure size before the call, otherwise the
        /// call fails.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetWindowPlacement"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern unsafe global::Windows.Win32.Foundation.BOOL GetWindowPlacement(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.UI.WindowsAndMessaging.WINDOWPLACEMENT* lpwndpl);

        /// <summary>
        /// Unlike GetClientRect, this returns the outer frame in screen coordinates, so left and
        /// top are usually not zero.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetWindowRect"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern unsafe global::Windows.Win32.Foundation.BOOL GetWindowRect(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.Foundation.RECT* lpRect);

        /// <summary>
        /// At most nMaxCount - 1 characters are copied, followed by a null. The result is the
        /// number of characters copied, without the null.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetWindowTextW"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern int GetWindowText(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.Foundation.PWSTR lpString, int nMaxCount);

        /// <summary>
        /// The length excludes the terminating null, so a buffer for GetWindowText needs one more
        /// character than this result. The value can be larger than the text actually copied later.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetWindowTextLengthW"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern int GetWindowTextLength(global::Windows.Win32.Foundation.HWND hWnd);

        /// <summary>
        /// Returns the id of the thread that created the window and, when the pointer is not null,
        /// stores the process id through it. Zero means the window handle was invalid.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("GetWindowThreadProcessId"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern unsafe uint GetWindowThreadProcessId(global::Windows.Win32.Foundation.HWND hWnd, [global::System.Runtime.InteropServices.Optional] uint* lpdwProcessId);

        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("IsWindowEnabled"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL IsWindowEnabled(global::Windows.Win32.Foundation.HWND hWnd);

        /// <summary>
        /// Returns zero when uCode has no translation under the chosen map type, so zero must be
        /// checked before the result is used.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("MapVirtualKeyW"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern uint MapVirtualKey(uint uCode, global::Windows.Win32.UI.Input.KeyboardAndMouse.MAP_VIRTUAL_KEY_TYPE uMapType);

        /// <summary>
        /// PostMessage queues the message and returns at once. Anything that wParam or lParam
        /// points to must therefore outlive the call, because the window reads it later.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("PostMessageW"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL PostMessage([global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWnd, uint Msg, global::Windows.Win32.Foundation.WPARAM wParam, global::Windows.Win32.Foundation.LPARAM lParam);

        /// <summary>
        /// The same string gives the same message id in every process of the session, inside the
        /// range 0xC000 to 0xFFFF. Zero means failure.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("RegisterWindowMessageW"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern uint RegisterWindowMessage(global::Windows.Win32.Foundation.PCWSTR lpString);

        /// <summary>
        /// SendMessage blocks until the target window procedure has handled the message and returns
        /// that procedure's result. If the target's thread is hung, the caller blocks with it.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("SendMessageW"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.LRESULT SendMessage(global::Windows.Win32.Foundation.HWND hWnd, uint Msg, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.WPARAM wParam, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.LPARAM lParam);

        /// <summary>
        /// Windows may refuse the request under its foreground rules, and the result is then FALSE.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("SetForegroundWindow"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL SetForegroundWindow(global::Windows.Win32.Foundation.HWND hWnd);

        /// <summary>
        /// The previous value is returned. Because a previous value of zero and a failure both
        /// return zero, the last error must be cleared before the call and read after it to tell
        /// them apart.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("SetWindowLongW"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern int SetWindowLong(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.UI.WindowsAndMessaging.WINDOW_LONG_PTR_INDEX nIndex, int dwNewLong);

        /// <summary>
        /// In a 32-bit process, user32 has no SetWindowLongPtrW export, so calling this there
        /// throws EntryPointNotFoundException. SetWindowLong is the entry point available in that
        /// case.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("SetWindowLongPtrW"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern nint SetWindowLongPtr(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.UI.WindowsAndMessaging.WINDOW_LONG_PTR_INDEX nIndex, nint dwNewLong);

        /// <summary>
        /// uFlags decides which of X, Y, cx, cy and hWndInsertAfter are used. For example,
        /// SWP_NOSIZE ignores cx and cy. Frame style changes made with SetWindowLong take visible
        /// effect only after a call that includes SWP_FRAMECHANGED.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("SetWindowPos"), SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL SetWindowPos(global::Windows.Win32.Foundation.HWND hWnd, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWndInsertAfter, int X, int Y, int cx, int cy, global::Windows.Win32.UI.WindowsAndMessaging.SET_WINDOW_POS_FLAGS uFlags);

        /// <summary>
        /// On success the system owns the region, so it must not be changed or deleted afterwards.
        /// A zero result means failure.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("SetWindowRgn"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern int SetWindowRgn(global::Windows.Win32.Foundation.HWND hWnd, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Graphics.Gdi.HRGN hRgn, global::Windows.Win32.Foundation.BOOL bRedraw);

        /// <summary>
        /// The result is the earlier visibility, not success: nonzero means the window was visible
        /// before the call.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("USER32.dll", ExactSpelling = true, EntryPoint = ("ShowWindow"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL ShowWindow(global::Windows.Win32.Foundation.HWND hWnd, global::Windows.Win32.UI.WindowsAndMessaging.SHOW_WINDOW_CMD nCmdShow);

        /// <summary>
        /// dwAttribute is marshalled as a four-byte unsigned value. This import is only reached
        /// through the DwmSetWindowAttribute overloads below, and they carry the platform attribute
        /// it lacks.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("dwmapi.dll", ExactSpelling = true, EntryPoint = ("DwmSetWindowAttribute"))]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPaths(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        internal static extern unsafe global::Windows.Win32.Foundation.HRESULT DwmSetWindowAttributeNative(global::Windows.Win32.Foundation.HWND hwnd, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U4)] global::Windows.Win32.Graphics.Dwm.DWMWINDOWATTRIBUTE dwAttribute, void* pvAttribute, uint cbAttribute);

        /// <summary>
        /// hKey is required, and null throws before any native call. hEvent is optional, and null
        /// is passed as a zero handle. Both references are held for the length of the call, so
        /// another thread closing either SafeHandle cannot free the handle while the registry call
        /// uses it.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static global::Windows.Win32.Foundation.WIN32_ERROR RegNotifyChangeKeyValue(global::System.Runtime.InteropServices.SafeHandle hKey, global::Windows.Win32.Foundation.BOOL bWatchSubtree, global::Windows.Win32.System.Registry.REG_NOTIFY_FILTER dwNotifyFilter, [global::System.Runtime.InteropServices.Optional] global::System.Runtime.InteropServices.SafeHandle hEvent, global::Windows.Win32.Foundation.BOOL fAsynchronous)
        {
            // Each flag turns true only once DangerousAddRef has raised that handle's count. The
            // finally block therefore releases only references that were really taken, including
            // when an exception happens partway through.
            bool hKey_gen_AddRef = false;
            bool hEvent_gen_AddRef = false;
            try
            {
                global::Windows.Win32.System.Registry.HKEY __hKey_native;
                if (hKey is not null)
                {
                    // DangerousAddRef throws ObjectDisposedException if the handle is already
                    // closed. In that case the flag stays false and nothing is released for it.
                    hKey.DangerousAddRef(ref hKey_gen_AddRef);
                    __hKey_native = (global::Windows.Win32.System.Registry.HKEY)hKey.DangerousGetHandle();
                }
                else
                {
                    // This is thrown inside the try block, so the finally block still runs. Both
                    // flags are false at this point, so no release happens.
                    throw new global::System.ArgumentNullException(nameof(hKey));
                }

                global::Windows.Win32.Foundation.HANDLE __hEvent_native;
                if (hEvent is not null)
                {
                    hEvent.DangerousAddRef(ref hEvent_gen_AddRef);
                    __hEvent_native = (global::Windows.Win32.Foundation.HANDLE)hEvent.DangerousGetHandle();
                }
                else
                {
                    // A zero event handle is accepted by the native call only when fAsynchronous
                    // is FALSE. An asynchronous request with a null hEvent therefore fails with an
                    // error code rather than an exception.
                    __hEvent_native = (global::Windows.Win32.Foundation.HANDLE)global::System.IntPtr.Zero;
                }

                // Overload resolution picks the extern declared above, because these arguments are
                // native handle structs and not SafeHandles.
                global::Windows.Win32.Foundation.WIN32_ERROR __result = RegNotifyChangeKeyValue(__hKey_native, bWatchSubtree, dwNotifyFilter, __hEvent_native, fAsynchronous);
                return __result;
            }
            finally
            {
                // Each release matches exactly one successful add-ref. If hKey was added but
                // hEvent threw while being added, only hKey is released.
                if (hKey_gen_AddRef)
                    hKey.DangerousRelease();
                if (hEvent_gen_AddRef)
                    hEvent.DangerousRelease();
            }
        }

        /// <summary>
        /// The span's byte length becomes cbAttribute. A four-byte int value passed as a four-byte
        /// span gives cbAttribute 4. An empty span passes a null pointer and a size of zero.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows6.0.6000")]
        internal static unsafe global::Windows.Win32.Foundation.HRESULT DwmSetWindowAttribute(global::Windows.Win32.Foundation.HWND hwnd, global::Windows.Win32.Graphics.Dwm.DWMWINDOWATTRIBUTE dwAttribute, global::System.ReadOnlySpan<byte> pvAttribute)
        {
            // For an empty span, GetPinnableReference returns a null reference, so the pinned
            // pointer is null and not a pointer to zero bytes.
            fixed (byte* pvAttribute_ptr = &pvAttribute.GetPinnableReference())
            {
                global::Windows.Win32.Foundation.HRESULT __result = DwmSetWindowAttribute(hwnd, dwAttribute, pvAttribute_ptr, (uint)pvAttribute.Length);
                return __result;
            }
        }

        [global::System.Runtime.Versioning.SupportedOSPlatform("windows6.0.6000")]
        internal static unsafe global::Windows.Win32.Foundation.HRESULT DwmSetWindowAttribute(global::Windows.Win32.Foundation.HWND hwnd, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U4)] global::Windows.Win32.Graphics.Dwm.DWMWINDOWATTRIBUTE dwAttribute, void* pvAttribute, uint cbAttribute)
        {
            // Forwards unchanged to the native import. The only work is adding the platform
            // requirement to a pointer-based entry point.
            return DwmSetWindowAttributeNative(hwnd, dwAttribute, pvAttribute, cbAttribute);
        }

        /// <summary>
        /// All three regions are optional, and null becomes a zero handle. Because the destination
        /// must be an existing region, passing null for hrgnDst makes the native call report ERROR
        /// rather than throw.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static global::Windows.Win32.Graphics.Gdi.GDI_REGION_TYPE CombineRgn([global::System.Runtime.InteropServices.Optional] global::System.Runtime.InteropServices.SafeHandle hrgnDst, [global::System.Runtime.InteropServices.Optional] global::System.Runtime.InteropServices.SafeHandle hrgnSrc1, [global::System.Runtime.InteropServices.Optional] global::System.Runtime.InteropServices.SafeHandle hrgnSrc2, global::Windows.Win32.Graphics.Gdi.RGN_COMBINE_MODE iMode)
        {
            // There is one flag per handle. If hrgnSrc2 turns out to be already disposed while
            // being added, the finally block releases only hrgnDst and hrgnSrc1.
            bool hrgnDst_gen_AddRef = false;
            bool hrgnSrc1_gen_AddRef = false;
            bool hrgnSrc2_gen_AddRef = false;
            try
            {
                global::Windows.Win32.Graphics.Gdi.HRGN __hrgnDst_native;
                if (hrgnDst is not null)
                {
                    hrgnDst.DangerousAddRef(ref hrgnDst_gen_AddRef);
                    __hrgnDst_native = (global::Windows.Win32.Graphics.Gdi.HRGN)hrgnDst.DangerousGetHandle();
                }
                else
                {
                    __hrgnDst_native = (global::Windows.Win32.Graphics.Gdi.HRGN)global::System.IntPtr.Zero;
                }

                global::Windows.Win32.Graphics.Gdi.HRGN __hrgnSrc1_native;
                if (hrgnSrc1 is not null)
                {
                    hrgnSrc1.DangerousAddRef(ref hrgnSrc1_gen_AddRef);
                    __hrgnSrc1_native = (global::Windows.Win32.Graphics.Gdi.HRGN)hrgnSrc1.DangerousGetHandle();
                }
                else
                {
                    __hrgnSrc1_native = (global::Windows.Win32.Graphics.Gdi.HRGN)global::System.IntPtr.Zero;
                }

                global::Windows.Win32.Graphics.Gdi.HRGN __hrgnSrc2_native;
                if (hrgnSrc2 is not null)
                {
                    hrgnSrc2.DangerousAddRef(ref hrgnSrc2_gen_AddRef);
                    __hrgnSrc2_native = (global::Windows.Win32.Graphics.Gdi.HRGN)hrgnSrc2.DangerousGetHandle();
                }
                else
                {
                    __hrgnSrc2_native = (global::Windows.Win32.Graphics.Gdi.HRGN)global::System.IntPtr.Zero;
                }

                // All three references are still held here, so none of the regions can be deleted
                // by another thread while GDI combines them.
                global::Windows.Win32.Graphics.Gdi.GDI_REGION_TYPE __result = CombineRgn(__hrgnDst_native, __hrgnSrc1_native, __hrgnSrc2_native, iMode);
                return __result;
            }
            finally
            {
                if (hrgnDst_gen_AddRef)
                    hrgnDst.DangerousRelease();
                if (hrgnSrc1_gen_AddRef)
                    hrgnSrc1.DangerousRelease();
                if (hrgnSrc2_gen_AddRef)
                    hrgnSrc2.DangerousRelease();
            }
        }

        /// <summary>
        /// The wrapper is created before the native call, so a failure to allocate it cannot leave
        /// a new region with no owner. With ownsHandle true, the wrapper releases the region when
        /// it is disposed. A failed CreateRectRgn gives a wrapper around zero, and no check is made
        /// here.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static global::Windows.Win32.DeleteObjectSafeHandle CreateRectRgn_SafeHandle(int x1, int y1, int x2, int y2)
        {
            var __result_SafeHandle = new global::Windows.Win32.DeleteObjectSafeHandle(global::System.IntPtr.Zero, ownsHandle: true);
            global::Windows.Win32.Graphics.Gdi.HRGN __result = CreateRectRgn(x1, y1, x2, y2);
            // InitHandle puts the raw value into the existing wrapper without creating a new
            // object, so no allocation happens between getting the handle and owning it.
            global::System.Runtime.InteropServices.Marshal.InitHandle(__result_SafeHandle, (nint)__result);
            return __result_SafeHandle;
        }

        /// <summary>
        /// SafeFileHandle with ownsHandle true closes the process handle with CloseHandle when
        /// disposed. If OpenProcess fails, the wrapper holds zero and its IsInvalid is true, which
        /// callers use to detect failure.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static global::Microsoft.Win32.SafeHandles.SafeFileHandle OpenProcess_SafeHandle(global::Windows.Win32.System.Threading.PROCESS_ACCESS_RIGHTS dwDesiredAccess, global::Windows.Win32.Foundation.BOOL bInheritHandle, uint dwProcessId)
        {
            var __result_SafeHandle = new global::Microsoft.Win32.SafeHandles.SafeFileHandle(global::System.IntPtr.Zero, ownsHandle: true);
            global::Windows.Win32.Foundation.HANDLE __result = OpenProcess(dwDesiredAccess, bInheritHandle, dwProcessId);
            global::System.Runtime.InteropServices.Marshal.InitHandle(__result_SafeHandle, (nint)__result);
            return __result_SafeHandle;
        }

        /// <summary>
        /// lpdwSize is not derived from lpExeName, so the caller sets it to no more than the span
        /// length. With a 260-character span and lpdwSize 260, an image path of 40 characters
        /// leaves lpdwSize at 40 and fills span[0..40].
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows6.0.6000")]
        internal static unsafe global::Windows.Win32.Foundation.BOOL QueryFullProcessImageName(global::System.Runtime.InteropServices.SafeHandle hProcess, global::Windows.Win32.System.Threading.PROCESS_NAME_FORMAT dwFlags, global::System.Span<char> lpExeName, ref uint lpdwSize)
        {
            bool hProcess_gen_AddRef = false;
            try
            {
                // Both the size and the buffer stay pinned for the whole native call, because the
                // native code writes through both pointers.
                fixed (uint* lpdwSize_ptr = &lpdwSize)
                {
                    fixed (char* lpExeName_ptr = &lpExeName.GetPinnableReference())
                    {
                        global::Windows.Win32.Foundation.HANDLE __hProcess_native;
                        if (hProcess is not null)
                        {
                            hProcess.DangerousAddRef(ref hProcess_gen_AddRef);
                            __hProcess_native = (global::Windows.Win32.Foundation.HANDLE)hProcess.DangerousGetHandle();
                        }
                        else
                        {
                            // This is thrown inside the fixed blocks and the try block, so the
                            // finally block runs with the flag still false and releases nothing.
                            throw new global::System.ArgumentNullException(nameof(hProcess));
                        }

                        global::Windows.Win32.Foundation.PWSTR __lpExeName_native;
                        __lpExeName_native = (global::Windows.Win32.Foundation.PWSTR)lpExeName_ptr;
                        global::Windows.Win32.Foundation.BOOL __result = QueryFullProcessImageName(__hProcess_native, dwFlags, __lpExeName_native, lpdwSize_ptr);
                        return __result;
                    }
                }
            }
            finally
            {
                if (hProcess_gen_AddRef)
                    hProcess.DangerousRelease();
            }
        }

        /// <summary>
        /// The wait handle comes back through an out SafeFileHandle, and hObject is required. A
        /// TRUE result means the wrapper holds a live registration, which is later passed to
        /// UnregisterWaitEx.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static unsafe global::Windows.Win32.Foundation.BOOL RegisterWaitForSingleObject(out global::Microsoft.Win32.SafeHandles.SafeFileHandle phNewWaitObject, global::System.Runtime.InteropServices.SafeHandle hObject, global::Windows.Win32.System.Threading.WAITORTIMERCALLBACK Callback, [global::System.Runtime.InteropServices.Optional] void* Context, uint dwMilliseconds, global::Windows.Win32.System.Threading.WORKER_THREAD_FLAGS dwFlags)
        {
            bool hObject_gen_AddRef = false;
            try
            {
                // The out wrapper exists before the native call, so a registration that succeeds
                // always has an owner by the time this method returns.
                phNewWaitObject = new global::Microsoft.Win32.SafeHandles.SafeFileHandle(global::System.IntPtr.Zero, ownsHandle: true);
                global::Windows.Win32.Foundation.HANDLE __phNewWaitObject_native;
                global::Windows.Win32.Foundation.HANDLE __hObject_native;
                if (hObject is not null)
                {
                    hObject.DangerousAddRef(ref hObject_gen_AddRef);
                    __hObject_native = (global::Windows.Win32.Foundation.HANDLE)hObject.DangerousGetHandle();
                }
                else
                {
                    throw new global::System.ArgumentNullException(nameof(hObject));
                }

                // The native code writes into a local HANDLE, and that value is copied into the
                // wrapper afterwards. On a FALSE result the wrapper still receives whatever the
                // local holds, so the BOOL result, not the wrapper, decides whether a wait exists.
                global::Windows.Win32.Foundation.BOOL __result = RegisterWaitForSingleObject(&__phNewWaitObject_native, __hObject_native, Callback, Context, dwMilliseconds, dwFlags);
                global::System.Runtime.InteropServices.Marshal.InitHandle(phNewWaitObject, (nint)__phNewWaitObject_native);
                return __result;
            }
            finally
            {
                if (hObject_gen_AddRef)
                    hObject.DangerousRelease();
            }
        }

        /// <summary>
        /// The reference on hProcess is held only for the call. A null hProcess throws before the
        /// native call and nothing is terminated.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static global::Windows.Win32.Foundation.BOOL TerminateProcess(global::System.Runtime.InteropServices.SafeHandle hProcess, uint uExitCode)
        {
            bool hProcess_gen_AddRef = false;
            try
            {
                global::Windows.Win32.Foundation.HANDLE __hProcess_native;
                if (hProcess is not null)
                {
                    hProcess.DangerousAddRef(ref hProcess_gen_AddRef);
                    __hProcess_native = (global::Windows.Win32.Foundation.HANDLE)hProcess.DangerousGetHandle();
                }
                else
                {
                    throw new global::System.ArgumentNullException(nameof(hProcess));
                }

                global::Windows.Win32.Foundation.BOOL __result = TerminateProcess(__hProcess_native, uExitCode);
                return __result;
            }
            finally
            {
                if (hProcess_gen_AddRef)
                    hProcess.DangerousRelease();
            }
        }

        /// <summary>
        /// WaitHandle is required, and CompletionEvent is optional. A null CompletionEvent becomes
        /// zero, which means the call does not wait for a running callback, so state that the
        /// callback uses must not be freed straight afterwards.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static global::Windows.Win32.Foundation.BOOL UnregisterWaitEx(global::System.Runtime.InteropServices.SafeHandle WaitHandle, [global::System.Runtime.InteropServices.Optional] global::System.Runtime.InteropServices.SafeHandle CompletionEvent)
        {
            bool WaitHandle_gen_AddRef = false;
            bool CompletionEvent_gen_AddRef = false;
            try
            {
                global::Windows.Win32.Foundation.HANDLE __WaitHandle_native;
                if (WaitHandle is not null)
                {
                    WaitHandle.DangerousAddRef(ref WaitHandle_gen_AddRef);
                    __WaitHandle_native = (global::Windows.Win32.Foundation.HANDLE)WaitHandle.DangerousGetHandle();
                }
                else
                {
                    throw new global::System.ArgumentNullException(nameof(WaitHandle));
                }

                global::Windows.Win32.Foundation.HANDLE __CompletionEvent_native;
                if (CompletionEvent is not null)
                {
                    CompletionEvent.DangerousAddRef(ref CompletionEvent_gen_AddRef);
                    __CompletionEvent_native = (global::Windows.Win32.Foundation.HANDLE)CompletionEvent.DangerousGetHandle();
                }
                else
                {
                    __CompletionEvent_native = (global::Windows.Win32.Foundation.HANDLE)global::System.IntPtr.Zero;
                }

                global::Windows.Win32.Foundation.BOOL __result = UnregisterWaitEx(__WaitHandle_native, __CompletionEvent_native);
                return __result;
            }
            finally
            {
                if (WaitHandle_gen_AddRef)
                    WaitHandle.DangerousRelease();
                if (CompletionEvent_gen_AddRef)
                    CompletionEvent.DangerousRelease();
            }
        }

        /// <summary>
        /// The reference is held across the whole blocking wait. With INFINITE, the handle
        /// therefore cannot be closed by another thread until the wait returns.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static global::Windows.Win32.Foundation.WAIT_EVENT WaitForSingleObject(global::System.Runtime.InteropServices.SafeHandle hHandle, uint dwMilliseconds)
        {
            bool hHandle_gen_AddRef = false;
            try
            {
                global::Windows.Win32.Foundation.HANDLE __hHandle_native;
                if (hHandle is not null)
                {
                    hHandle.DangerousAddRef(ref hHandle_gen_AddRef);
                    __hHandle_native = (global::Windows.Win32.Foundation.HANDLE)hHandle.DangerousGetHandle();
                }
                else
                {
                    throw new global::System.ArgumentNullException(nameof(hHandle));
                }

                global::Windows.Win32.Foundation.WAIT_EVENT __result = WaitForSingleObject(__hHandle_native, dwMilliseconds);
                return __result;
            }
            finally
            {
                if (hHandle_gen_AddRef)
                    hHandle.DangerousRelease();
            }
        }

        /// <summary>
        /// The handle count is the span length, so a two-element span passes nCount 2. An empty
        /// span passes a null pointer and a count of zero, which the native call rejects with
        /// WAIT_FAILED.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static unsafe global::Windows.Win32.Foundation.WAIT_EVENT WaitForMultipleObjects(global::System.ReadOnlySpan<global::Windows.Win32.Foundation.HANDLE> lpHandles, global::Windows.Win32.Foundation.BOOL bWaitAll, uint dwMilliseconds)
        {
            fixed (global::Windows.Win32.Foundation.HANDLE* lpHandles_ptr = &lpHandles.GetPinnableReference())
            {
                global::Windows.Win32.Foundation.WAIT_EVENT __result = WaitForMultipleObjects((uint)lpHandles.Length, lpHandles_ptr, bWaitAll, dwMilliseconds);
                return __result;
            }
        }

        /// <summary>
        /// Using fixed on a null string gives a null pointer, so an optional string left null
        /// reaches the shell as a null PCWSTR. A pinned non-null string points at null-terminated
        /// UTF-16 characters, which is the form ShellExecuteW reads.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.1.2600")]
        internal static unsafe global::Windows.Win32.FreeLibrarySafeHandle ShellExecute([global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hwnd, [global::System.Runtime.InteropServices.Optional] string lpOperation, string lpFile, [global::System.Runtime.InteropServices.Optional] string lpParameters, [global::System.Runtime.InteropServices.Optional] string lpDirectory, global::Windows.Win32.UI.WindowsAndMessaging.SHOW_WINDOW_CMD nShowCmd)
        {
            fixed (char* lpDirectory_ptr = lpDirectory)
            {
                fixed (char* lpParameters_ptr = lpParameters)
                {
                    fixed (char* lpFile_ptr = lpFile)
                    {
                        fixed (char* lpOperation_ptr = lpOperation)
                        {
                            // ownsHandle is false, so disposing the returned wrapper frees
                            // nothing. The value is only a status code, and success means it is
                            // greater than 32.
                            var __result_SafeHandle = new global::Windows.Win32.FreeLibrarySafeHandle(global::System.IntPtr.Zero, ownsHandle: false);
                            global::Windows.Win32.Foundation.HINSTANCE __result = ShellExecute(hwnd, (global::Windows.Win32.Foundation.PCWSTR)lpOperation_ptr, (global::Windows.Win32.Foundation.PCWSTR)lpFile_ptr, (global::Windows.Win32.Foundation.PCWSTR)lpParameters_ptr, (global::Windows.Win32.Foundation.PCWSTR)lpDirectory_ptr, nShowCmd);
                            global::System.Runtime.InteropServices.Marshal.InitHandle(__result_SafeHandle, (nint)__result);
                            return __result_SafeHandle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null string becomes a null pointer, which matches any class or any title.
        /// FindWindow(null, "Title") therefore searches by title alone.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static unsafe global::Windows.Win32.Foundation.HWND FindWindow([global::System.Runtime.InteropServices.Optional] string lpClassName, [global::System.Runtime.InteropServices.Optional] string lpWindowName)
        {
            fixed (char* lpWindowName_ptr = lpWindowName)
            {
                fixed (char* lpClassName_ptr = lpClassName)
                {
                    global::Windows.Win32.Foundation.HWND __result = FindWindow((global::Windows.Win32.Foundation.PCWSTR)lpClassName_ptr, (global::Windows.Win32.Foundation.PCWSTR)lpWindowName_ptr);
                    return __result;
                }
            }
        }

        /// <summary>
        /// The out variable may live inside a heap object, so it is pinned while the native call
        /// writes the RECT into it.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static unsafe global::Windows.Win32.Foundation.BOOL GetClientRect(global::Windows.Win32.Foundation.HWND hWnd, out global::Windows.Win32.Foundation.RECT lpRect)
        {
            fixed (global::Windows.Win32.Foundation.RECT* lpRect_ptr = &lpRect)
            {
                global::Windows.Win32.Foundation.BOOL __result = GetClientRect(hWnd, lpRect_ptr);
                return __result;
            }
        }

        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static unsafe global::Windows.Win32.Foundation.BOOL GetCursorPos(out global::System.Drawing.Point lpPoint)
        {
            fixed (global::System.Drawing.Point* lpPoint_ptr = &lpPoint)
            {
                global::Windows.Win32.Foundation.BOOL __result = GetCursorPos(lpPoint_ptr);
                return __result;
            }
        }

        /// <summary>
        /// This is ref and not out because the caller's length field must already be set when the
        /// structure reaches the native call.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static unsafe global::Windows.Win32.Foundation.BOOL GetWindowPlacement(global::Windows.Win32.Foundation.HWND hWnd, ref global::Windows.Win32.UI.WindowsAndMessaging.WINDOWPLACEMENT lpwndpl)
        {
            fixed (global::Windows.Win32.UI.WindowsAndMessaging.WINDOWPLACEMENT* lpwndpl_ptr = &lpwndpl)
            {
                global::Windows.Win32.Foundation.BOOL __result = GetWindowPlacement(hWnd, lpwndpl_ptr);
                return __result;
            }
        }

        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static unsafe global::Windows.Win32.Foundation.BOOL GetWindowRect(global::Windows.Win32.Foundation.HWND hWnd, out global::Windows.Win32.Foundation.RECT lpRect)
        {
            fixed (global::Windows.Win32.Foundation.RECT* lpRect_ptr = &lpRect)
            {
                global::Windows.Win32.Foundation.BOOL __result = GetWindowRect(hWnd, lpRect_ptr);
                return __result;
            }
        }

        /// <summary>
        /// The span length becomes nMaxCount. For the title "Notes", GetWindowTextLength gives 5,
        /// so a span of 6 receives "Notes" plus the null and the call returns 5.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static unsafe int GetWindowText(global::Windows.Win32.Foundation.HWND hWnd, global::System.Span<char> lpString)
        {
            fixed (char* lpString_ptr = &lpString.GetPinnableReference())
            {
                int __result = GetWindowText(hWnd, (global::Windows.Win32.Foundation.PWSTR)lpString_ptr, lpString.Length);
                return __result;
            }
        }

        /// <summary>
        /// The process id is written through the pinned out variable, and the thread id is
        /// returned. Both are zero for an invalid window.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static unsafe uint GetWindowThreadProcessId(global::Windows.Win32.Foundation.HWND hWnd, out uint lpdwProcessId)
        {
            fixed (uint* lpdwProcessId_ptr = &lpdwProcessId)
            {
                uint __result = GetWindowThreadProcessId(hWnd, lpdwProcessId_ptr);
                return __result;
            }
        }

        /// <summary>
        /// Passing a null pointer asks only for the thread id, so no process id is written
        /// anywhere.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static unsafe uint GetWindowThreadProcessId(global::Windows.Win32.Foundation.HWND hWnd)
        {
            uint __result = GetWindowThreadProcessId(hWnd, null);
            return __result;
        }

        /// <summary>
        /// The string is pinned as a null-terminated UTF-16 pointer for the call. The same text
        /// always maps to the same message id within a session.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static unsafe uint RegisterWindowMessage(string lpString)
        {
            fixed (char* lpString_ptr = lpString)
            {
                uint __result = RegisterWindowMessage((global::Windows.Win32.Foundation.PCWSTR)lpString_ptr);
                return __result;
            }
        }

        /// <summary>
        /// The reference is held only for the length of the call. On success the system owns the
        /// region, so a caller whose SafeHandle owns it must give up that ownership, for example
        /// with SetHandleAsInvalid, so the region is not deleted while the window still uses it.
        /// </summary>
        [global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
        internal static int SetWindowRgn(global::Windows.Win32.Foundation.HWND hWnd, [global::System.Runtime.InteropServices.Optional] global::System.Runtime.InteropServices.SafeHandle hRgn, global::Windows.Win32.Foundation.BOOL bRedraw)
        {
            bool hRgn_gen_AddRef = false;
            try
            {
                global::Windows.Win32.Graphics.Gdi.HRGN __hRgn_native;
                if (hRgn is not null)
                {
                    hRgn.DangerousAddRef(ref hRgn_gen_AddRef);
                    __hRgn_native = (global::Windows.Win32.Graphics.Gdi.HRGN)hRgn.DangerousGetHandle();
                }
                else
                {
                    // A null region becomes zero, which removes any region from the window and
                    // returns it to its normal rectangular shape.
                    __hRgn_native = (global::Windows.Win32.Graphics.Gdi.HRGN)global::System.IntPtr.Zero;
                }

                int __result = SetWindowRgn(hWnd, __hRgn_native, bRedraw);
                return __result;
            }
            finally
            {
                if (hRgn_gen_AddRef)
                    hRgn.DangerousRelease();
            }
        }
    }
}
