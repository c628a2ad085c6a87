/*
 * Declares the bridge between managed code and native routines: a group of pinned static fields
 * holding module start-up and exit state, and extern entry points for memory, exception handling,
 * stream output, locale tables, timing, and the GalretiaNetworking URL/request and MeldeTo Gacs
 * APIs. No member has a managed body. The two kernel functions are bound by name through
 * DllImport, and every member marked MethodImplOptions.Unmanaged is a method whose body is native
 * code. Many of them return a pointer of the same type as one of their pointer arguments, in the
 * style of native constructors and out parameters. No managed objects are marshalled on these
 * calls, so any pointer into managed memory must stay pinned for the whole call.
 */
using System;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;

partial class Module1
{
    /// <summary>
    /// FixedAddressValueType pins this static so its address never moves under garbage collection,
    /// and native code may keep a pointer to it. Every field in this group carries the attribute
    /// for the same effect.
    /// </summary>
    [FixedAddressValueType]
    internal static int initialized;

    /// <summary>
    /// Typed as a pointer to parameterless function pointers, so adding one moves by one pointer
    /// size (8 bytes on 64-bit). Subtracting two such pointers counts entries: two pointers 24
    /// bytes apart differ by 3.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// One of four b.Progress fields kept beside the plain int flags initialized and uninitialized;
    /// each is read and written on its own.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress initializedVtables;

    /// <summary>
    /// Another b.Progress field, held at a fixed address like the rest of this group.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress initializedNative;

    /// <summary>
    /// A plain int counter. Increments from several threads need Interlocked to stay exact, because
    /// ++ on a static is not atomic.
    /// </summary>
    [FixedAddressValueType]
    internal static int domainCount;

    /// <summary>
    /// bool is a value type, so the fixed-address attribute applies to it as well as to the int and
    /// pointer fields.
    /// </summary>
    [FixedAddressValueType]
    internal static bool isDefaultDomain;

    /// <summary>
    /// b.Progress field pinned like its three siblings.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress initializedPerProcess;

    /// <summary>
    /// Last of the four b.Progress fields; none of them is read anywhere in this class.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress initializedPerAppDomain;

    /// <summary>
    /// Separate int from initialized; the two are not tied together by any code here.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitialized;

    /// <summary>
    /// The attribute pins the field that holds this untyped pointer, not the memory it points to;
    /// that memory is owned and freed elsewhere.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static void* atExitLock;

    /// <summary>
    /// Same element type as __onexitend_app_domain, so the two can be subtracted to give an entry
    /// count, as shown there.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Unsigned 64-bit count: it cannot go negative, and decrementing it from 0 wraps to
    /// 18446744073709551615 instead of failing.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Windows API that reverses EncodePointer within the same process. The ReliabilityContract
    /// declares that it succeeds without corrupting state, which lets it be called inside
    /// constrained execution regions.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static unsafe extern void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Encodes with a per-process secret, so an encoded value is not a usable address until
    /// DecodePointer turns it back. DecodePointer(EncodePointer(p)) returns p for any p, null
    /// included.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static unsafe extern void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Overload with a trailing std.pk* argument; the three-argument form further down lacks it.
    /// PreserveSig keeps the native signature exactly as declared, with no HRESULT-to-exception
    /// rewriting.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaUtils.GalretiaError* ConstructGalretiaError(GalretiaUtils.GalretiaError* _This, std.fn* p0, int _UseCopyFlags, std.pk* p2);

    /// <summary>
    /// SetLastError = true makes the runtime save the thread's last error right after the call, so
    /// a failure code must be read with Marshal.GetLastWin32Error before another such call
    /// overwrites it. Its int counts cap a single call at int.MaxValue units.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    /// <summary>
    /// Takes its size as a 64-bit unsigned value and returns an untyped pointer that the caller
    /// casts; memory from it goes back through a DeleteArray overload.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged ) ]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* NewArray(ulong p0);

    /// <summary>
    /// Counterpart of __ExceptionPtrCopy below; one destroy per filled slot keeps the shared
    /// exception's reference count balanced.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void __ExceptionPtrDestroy(void* p0); // __ExceptionPtrDestroy

    /// <summary>
    /// The @ prefix is optional here because delete is not a C# keyword, unlike new. The ulong
    /// carries a size alongside the pointer, as in the two-argument DeleteArray.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void @delete(void* p0, ulong p1);

    /// <summary>
    /// Works on __std_exception_data blocks; every block it fills is later released with
    /// __std_exception_destroy.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    /// <summary>
    /// Only a pointer is passed, with no length, so the native side must find the end of the byte
    /// string itself.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void ThrowStdError(sbyte* p0);

    /// <summary>
    /// Copies between two untyped exception-pointer slots; the destination then owns a reference
    /// and needs __ExceptionPtrDestroy.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void __ExceptionPtrCopy(void* p0, void* p1);

    /// <summary>
    /// The @ prefix is required because new is a C# keyword. The ulong size allows requests beyond
    /// the int range.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* @new(ulong p0);

    /// <summary>
    /// Two-argument form passes a size with the pointer; the overload below releases by pointer
    /// alone.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DeleteArray(void* p0, ulong p1);

    /// <summary>
    /// Single-argument overload; C# chooses between the two by argument count alone.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DeleteArray(void* p0);

    /// <summary>
    /// Releases what __std_exception_copy stored; skipping it leaks the copied message.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void __std_exception_destroy(__std_exception_data* p0); // __std_exception_destroy

    /// <summary>
    /// Each owner releasing a std._Ref_count_base calls this once. Calling it twice for one owner
    /// drops the count early and can destroy the shared object while it is still in use.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DecrementRefCount(std._Ref_count_base* p0);

    /// <summary>
    /// Returns as an int the size the native side needs for an exception object, so the caller can
    /// reserve that much storage first.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int __CxxQueryExceptionSize();

    /// <summary>
    /// Raises a native exception built from the object at p0 and the throw description at p1; it
    /// does not return normally.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    /// <summary>
    /// Takes the same untyped exception record as the register/unregister pair and reports through
    /// its int result.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int __CxxDetectRethrow(void* p0); // __CxxDetectRethrow

    /// <summary>
    /// Counterpart of __CxxRegisterExceptionObject; the int argument is passed through unchanged.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    /// <summary>
    /// Filter helper with three pointers and an int; its int result is the filter's decision for
    /// the handler.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    /// <summary>
    /// Reverse direction of WideCharToMultiByte: bytes in through sbyte*, UTF-16 units out through
    /// char*, with int counts for both sides.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

    /// <summary>
    /// Compares two type descriptors and returns an int, in the same way strcmp-style comparisons
    /// use zero for a match.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int __std_type_info_compare(__std_type_info_data* p0, __std_type_info_data* p1);

    /// <summary>
    /// Registers an exception object for handling; __CxxUnregisterExceptionObject is its
    /// counterpart once handling ends.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    /// <summary>
    /// C standard memmove: copies p2 bytes from p1 to p0 correctly even when the ranges overlap,
    /// and returns p0. The ulong matches a 64-bit size_t.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* memmove(void* p0, void* p1, ulong p2);

    /// <summary>
    /// Same as the four-argument overload above without the trailing std.pk* argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaUtils.GalretiaError* ConstructGalretiaError(GalretiaUtils.GalretiaError* _This, std.fn* p0, int _UseCopyFlags);

    /// <summary>
    /// Returns a byte-string pointer for the type described by p0; p1 is a __type_info_node list
    /// passed by the caller.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern sbyte* __std_type_info_name(__std_type_info_data* p0, __type_info_node* p1);


    /// <summary>
    /// Builds a GalretiaUrl from a UrlComponents; the overload below builds one from a std.fn
    /// argument instead.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrl* ConstructGalretiaUrl(GalretiaNetworking.GalretiaUrl* p0, GalretiaNetworking.UrlComponents* p1);

    /// <summary>
    /// Same name as the constructor above; overload resolution picks by the pointer type of the
    /// second argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrl* ConstructGalretiaUrl(GalretiaNetworking.GalretiaUrl* p0, std.fn* p1);

    /// <summary>
    /// Returns a std.qw* rather than a GalretiaUrl*, unlike the constructors, so its result is a
    /// different type from a plain URL.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.qw* ParseOptionalUrl(std.qw* _This, std.fn* p0);

    /// <summary>
    /// Takes an existing GalretiaUrl and a UrlComponents and returns a GalretiaUrl*, the same shape
    /// as the components-based constructor.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrl* AssignUrlComponents(GalretiaNetworking.GalretiaUrl* p0, GalretiaNetworking.UrlComponents* p1);

    /// <summary>
    /// Resolves against the GalretiaUrl in p0 using p1, returning the same std.qw* shape as
    /// ParseOptionalUrl.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.qw* ResolveOptionalUrl(std.qw* _This, GalretiaNetworking.GalretiaUrl* p0, std.fn* p1);

    /// <summary>
    /// Same signature as CombineUrlEscaped below; only the native body tells the two apart.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrl* CombineUrl(GalretiaNetworking.GalretiaUrl* p0, std.fn* p1, std.fn* p2);

    /// <summary>
    /// Escaped counterpart of CombineUrl with identical arguments.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrl* CombineUrlEscaped(GalretiaNetworking.GalretiaUrl* p0, std.fn* p1, std.fn* p2);

    /// <summary>
    /// Each string getter in this run takes the URL plus one result argument of the type it
    /// returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.fn* GetUrlScheme(GalretiaNetworking.GalretiaUrl* p0, std.fn* p1);

    /// <summary>
    /// Host getter with the same url-plus-result shape.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.fn* GetUrlHost(GalretiaNetworking.GalretiaUrl* p0, std.fn* p1);

    /// <summary>
    /// Path getter with the same url-plus-result shape.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.fn* GetUrlPath(GalretiaNetworking.GalretiaUrl* p0, std.fn* p1);

    /// <summary>
    /// Query getter with the same url-plus-result shape.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.fn* GetUrlQuery(GalretiaNetworking.GalretiaUrl* p0, std.fn* p1);

    /// <summary>
    /// The only getter here whose result type is std.re rather than std.fn.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.re* GetUrlPort(GalretiaNetworking.GalretiaUrl* p0, std.re* p1);

    /// <summary>
    /// Full-string getter with the same url-plus-result shape.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.fn* GetUrlString(GalretiaNetworking.GalretiaUrl* p0, std.fn* p1);

    /// <summary>
    /// Takes two GalretiaUrl pointers plus one std.fn argument and returns a GalretiaUrl*.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrl* WithUrlPath(GalretiaNetworking.GalretiaUrl* p0, GalretiaNetworking.GalretiaUrl* p1, std.fn* p2);

    /// <summary>
    /// Like WithUrlPath but with two std.fn arguments instead of one.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrl* WithQueryParameter(GalretiaNetworking.GalretiaUrl* p0, GalretiaNetworking.GalretiaUrl* p1, std.fn* p2, std.fn* p3);

    /// <summary>
    /// Same shape as WithUrlPath, with a single std.fn argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrl* WithUrlFragment(GalretiaNetworking.GalretiaUrl* p0, GalretiaNetworking.GalretiaUrl* p1, std.fn* p2);

    /// <summary>
    /// U1 marshals the native one-byte bool. The default four-byte BOOL marshalling would read
    /// three extra bytes, and stray bits there could turn false into true. Each bool-returning
    /// member here uses it for that reason.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool IsUrlValid(GalretiaNetworking.GalretiaUrl* _This);

    /// <summary>
    /// One-byte bool result, marshalled like IsUrlValid.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool IsUrlSecure(GalretiaNetworking.GalretiaUrl* _This);

    /// <summary>
    /// One-byte bool result, marshalled like IsUrlValid.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool IsUrlEmpty(GalretiaNetworking.GalretiaUrl* _This);

    /// <summary>
    /// Compares two GalretiaUrl pointers; the result is a one-byte bool.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool UrlEquals(GalretiaNetworking.GalretiaUrl* _This, GalretiaNetworking.GalretiaUrl* p0);

    /// <summary>
    /// Takes no result argument, unlike the string getters, and returns a UrlComponents pointer
    /// directly.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.UrlComponents* GetUrlComponents(GalretiaNetworking.GalretiaUrl* _This);

    /// <summary>
    /// Turns a UrlComponents back into text through a result argument, mirroring GetUrlString for
    /// GalretiaUrl.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.fn* UrlComponentsToString(GalretiaNetworking.UrlComponents* _This, std.fn* p0);

    /// <summary>
    /// One of two request constructors sharing a std.fr* argument: this one from a GalretiaUrl, the
    /// next from a UrlComponents.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrlRequest* ConstructUrlRequest(GalretiaNetworking.GalretiaUrlRequest* p0, GalretiaNetworking.GalretiaUrl* p1, std.fr* p2);

    /// <summary>
    /// Components-based overload of ConstructUrlRequest; everything else matches.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrlRequest* ConstructUrlRequest(GalretiaNetworking.GalretiaUrlRequest* p0, GalretiaNetworking.UrlComponents* p1, std.fr* p2);

    /// <summary>
    /// Adds a std.rt* argument to the plain constructor; the next overload takes UrlComponents
    /// instead of GalretiaUrl.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrlRequest* ConstructUrlRequestWithBody(GalretiaNetworking.GalretiaUrlRequest* p0, GalretiaNetworking.GalretiaUrl* p1, std.fr* p2, std.rt* p3);

    /// <summary>
    /// Components-based overload of ConstructUrlRequestWithBody.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrlRequest* ConstructUrlRequestWithBody(GalretiaNetworking.GalretiaUrlRequest* p0, GalretiaNetworking.UrlComponents* p1, std.fr* p2, std.rt* p3);

    /// <summary>
    /// POST and PUT builders take the extra std.rt* argument; the GET builder below does not.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrlRequest* CreatePostRequest(GalretiaNetworking.GalretiaUrlRequest* p0, GalretiaNetworking.GalretiaUrl* p1, std.fr* p2, std.rt* p3);

    /// <summary>
    /// Has the same arguments as the plain ConstructUrlRequest with a GalretiaUrl.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrlRequest* CreateGetRequest(GalretiaNetworking.GalretiaUrlRequest* p0, GalretiaNetworking.GalretiaUrl* p1, std.fr* p2);

    /// <summary>
    /// Same signature as CreatePostRequest; only the native body differs.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.GalretiaUrlRequest* CreatePutRequest(GalretiaNetworking.GalretiaUrlRequest* p0, GalretiaNetworking.GalretiaUrl* p1, std.fr* p2, std.rt* p3);

    /// <summary>
    /// C99 rules: writes at most p1 - 1 bytes plus a terminating zero and returns the length the
    /// full output needs. A result of p1 or more means truncation: a 16-byte buffer with a
    /// 20-character result holds 15 characters and returns 20. A negative result signals an
    /// encoding error.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int vsnprintf(sbyte* p0, ulong p1, sbyte* p2, sbyte* p3);

    /// <summary>
    /// One-byte bool, marshalled the same way as the URL predicates.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool IosGood(std.ios_base* p0);

    /// <summary>
    /// Returns the flag word as an int bit mask; test individual flags with bitwise AND.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int IosFlags(std.ios_base* p0);

    /// <summary>
    /// Read-only width getter; the overload below also sets the width.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern long IosWidth(std.ios_base* p0);

    /// <summary>
    /// In the standard stream API, setting the width returns the previous one, so a caller can
    /// restore it afterwards.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern long IosWidth(std.ios_base* p0, long p1);

    /// <summary>
    /// Returns the same pointer type it receives, which lets calls chain; the inserted value is an
    /// unsigned 64-bit size.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.he* OstreamInsertSize(std.he* p0, ulong p1);

    /// <summary>
    /// Returns its argument type for chaining, like the other stream members here.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.he* OstreamFlush(std.he* p0);

    /// <summary>
    /// Writes a single sbyte; the returned pointer allows chaining.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.he* OstreamPut(std.he* p0, sbyte p1);

    /// <summary>
    /// Returns the number of bytes accepted as a long; a result below p2 means the write stopped
    /// early.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern long StreambufPutN(std.hg* p0, sbyte* p1, long p2);
    /// <summary>
    /// Returns an int rather than an sbyte so a failure value can be told apart from every byte
    /// value.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int StreambufPutC(std.hg* p0, sbyte p1);
    /// <summary>
    /// Maps one sbyte to another through the std.hh argument.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern sbyte IosWiden(std.hh* p0, sbyte p1);
    /// <summary>
    /// Returns the current fill byte as an sbyte.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern sbyte IosFill(std.hh* p0);
    /// <summary>
    /// Returns a std.hg pointer, the same type that StreambufPutN and StreambufPutC take.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.hg* IosRdbuf(std.hh* p0);
    /// <summary>
    /// The int is a state bit mask. The bool is marshalled as one byte and passed straight through.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void IosSetState(std.hh* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);
    /// <summary>
    /// Takes the same std.he pointer type as the insertion calls and returns nothing.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void OstreamOsfx(std.he* p0);

    /// <summary>
    /// Returns a std.he pointer from a std.hh, linking the two pointer types used by the stream
    /// members.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.he* IosTie(std.hh* p0);

    /// <summary>
    /// Takes no arguments and reports a one-byte bool.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool UncaughtException();

    /// <summary>
    /// Six inputs, of which only the device and configuration types are named MeldeTo types; the
    /// result goes out through the std.tx pointer type.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.tx* CreatePeriodicSync(std.tx* p0, MeldeTo.IGacsDevice* p1, std.sq* p2, std.fn* p3, std.ma* p4, MeldeTo.GacsPeriodicSyncConfiguration* p5);

    /// <summary>
    /// memory_order sets the ordering guarantee of the load; a weaker order than the one used by
    /// the writer can miss its preceding writes.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool AtomicLoad(std.zx* p0, std.memory_order p1);

    /// <summary>
    /// Initial value passed as a one-byte bool, matching how AtomicLoad returns one.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.zv* ConstructAtomicBool(std.zv* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    /// <summary>
    /// Runtime cast helper: with the final int zero, a failed cast returns null, while a nonzero
    /// final int asks for reference semantics, which raise an exception instead.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

    /// <summary>
    /// The GacsEnvironment is passed by value as an enum, not by pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern MeldeTo.GacsConfiguration* ConstructGacsConfiguration(MeldeTo.GacsConfiguration* p0, std.fn* p1, MeldeTo.GacsEnvironment p2);

    /// <summary>
    /// Client built from an environment, a store, a user and a channel; the enums pass by value and
    /// the store and user by pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.amo* CreateGacsClient(std.amo* p0, MeldeTo.GacsEnvironment p1, MeldeTo.IGacsStore* p2, MeldeTo.IGacsUser* p3, MeldeTo.GacsChannel p4);

    /// <summary>
    /// Same signature as CreateGacsDeviceEx below; the two differ only in their native bodies.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.zd* CreateGacsDevice(std.zd* p0, std.fn* p1, std.fn* p2, MeldeTo.GacsPlatform p3, std.anl* p4, std.fn* p5);

    /// <summary>
    /// Extended counterpart of CreateGacsDevice with identical arguments.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.zd* CreateGacsDeviceEx(std.zd* p0, std.fn* p1, std.fn* p2, MeldeTo.GacsPlatform p3, std.anl* p4, std.fn* p5);

    /// <summary>
    /// The only options builder taking a GacsGetFallbackOption; the four variants below take just
    /// the document type.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.yl* MakeGetOptions(std.yl* p0, MeldeTo.GacsGetFallbackOption p1, MeldeTo.GacsGetSettingDocumentType p2);

    /// <summary>
    /// Cached variant: document type only.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.yl* MakeGetOptionsCached(std.yl* p0, MeldeTo.GacsGetSettingDocumentType p1);

    /// <summary>
    /// Remote variant: document type only.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.yl* MakeGetOptionsRemote(std.yl* p0, MeldeTo.GacsGetSettingDocumentType p1);

    /// <summary>
    /// Local variant: document type only.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.yl* MakeGetOptionsLocal(std.yl* p0, MeldeTo.GacsGetSettingDocumentType p1);

    /// <summary>
    /// Default variant: document type only.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.yl* MakeGetOptionsDefault(std.yl* p0, MeldeTo.GacsGetSettingDocumentType p1);

    /// <summary>
    /// One of two store-handle builders; this one takes no endpoint.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.arm* CreateStoreHandle(std.arm* p0, std.sq* p1);

    /// <summary>
    /// Adds a std.ark endpoint, the type built by ConstructEndpoint.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.arm* CreateStoreHandleWithEndpoint(std.arm* p0, std.sq* p1, std.ark* p2);

    /// <summary>
    /// The ushort argument limits its value to the range 0 to 65535.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.ark* ConstructEndpoint(std.ark* p0, std.fn* p1, ushort p2);

    /// <summary>
    /// Weak-count counterpart of DecrementRefCount on the same std._Ref_count_base type; it is
    /// called once per weak holder.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DecrementWeakRefCount(std._Ref_count_base* p0);

    /// <summary>
    /// Takes only the object pointer and returns nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void DestroyScheduler(std.axd* _This);

    /// <summary>
    /// Two std.chrono.vm arguments come last; their order follows the native declaration, so
    /// swapping them compiles but changes meaning.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.ty* ConstructSyncTask(std.ty* _This, std.fn* p0, std.fn* p1, std.sq* p2, std.aqu* p3, std.chrono.vm* p4, std.chrono.vm* p5);

    /// <summary>
    /// Takes a std.avb pointer between its string-style and std.sq arguments.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.avc* ConstructStoreWriter(std.avc* p0, std.fn* p1, std.avb* p2, std.sq* p3);

    /// <summary>
    /// Takes only the object pointer to build.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.zt* ConstructSyncState(std.zt* _This);

    /// <summary>
    /// Capture must run before _ContextCallback_CallInContext uses the same _ContextCallback.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void _ContextCallback_Capture(Concurrency.details._ContextCallback* p0);

    /// <summary>
    /// Runs the untyped payload p1 in the context captured into p0.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void _ContextCallback_CallInContext(Concurrency.details._ContextCallback* p0, void* p1);

    /// <summary>
    /// Takes no arguments; it is the last step after capture and call.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ReleaseContext();

    /// <summary>
    /// The store type is passed as an enum by value, and the location as UrlComponents.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.aax* CreateGacsStore(std.aax* _This, MeldeTo.GacsStoreType p0, GalretiaNetworking.UrlComponents* p1, std.bfl* p2, std.amr* p3);

    /// <summary>
    /// Fills the _Cvtvec at p1 from the locale data at p0 and returns a pointer of the same type.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern _Cvtvec* GetConversionInfo(std._Locinfo* p0, _Cvtvec* p1);

    /// <summary>
    /// Returns a table of ushort class masks, one entry per character value.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern ushort* GetCtypeTable(std._Locinfo* p0);

    /// <summary>
    /// Wide-character counterpart of GetCtypeTable, with the same ushort entry type.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern ushort* GetWideCtypeTable(std._Locinfo* p0);

    /// <summary>
    /// Ends the process and does not return, like terminate and abort below.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void __std_terminate();

    /// <summary>
    /// C standard calloc: p0 elements of p1 bytes each, zero-filled; it returns null when the
    /// memory cannot be allocated, so callers must check the result.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* calloc(ulong p0, ulong p1);

    /// <summary>
    /// Builds a std.aay from a single std.fn argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.aay* ConstructFilePath(std.aay* _This, std.fn* p0);

    /// <summary>
    /// Raw tick count; divide elapsed ticks by _Query_perf_frequency to get time, e.g. 30000000
    /// ticks at a frequency of 10000000 make 3 seconds.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern long _Query_perf_counter();

    /// <summary>
    /// Ticks per second for _Query_perf_counter. Multiply before dividing, or do the math in
    /// floating point, to avoid losing sub-second precision.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern long _Query_perf_frequency();

    /// <summary>
    /// The int p3 sits between the std.fr and trailing std.fn arguments; the escaped variant below
    /// uses the same order.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.UrlComponents* ConstructUrlComponents(GalretiaNetworking.UrlComponents* _This, std.fn* p0, std.fn* p1, std.fr* p2, int p3, std.fn* p4);

    /// <summary>
    /// Same arguments as ConstructUrlComponents; only the native body differs.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.UrlComponents* ConstructUrlComponentsEscaped(GalretiaNetworking.UrlComponents* _This, std.fn* p0, std.fn* p1, std.fr* p2, int p3, std.fn* p4);

    /// <summary>
    /// Reports its outcome as a UrlParseStatus enum value; the parsed parts go into the
    /// UrlComponents at p1.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern GalretiaNetworking.UrlParseStatus ParseUrl(std.fn* p0, GalretiaNetworking.UrlComponents* p1);

    /// <summary>
    /// Three std.fn pointers; the result type matches the first argument.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern std.fn* JoinStrings(std.fn* p0, std.fn* p1, std.fn* p2);

    /// <summary>
    /// Components counterpart of UrlEquals, with the same one-byte bool result.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe extern bool UrlComponentsEqual(GalretiaNetworking.UrlComponents* _This, GalretiaNetworking.UrlComponents* p0);

    /// <summary>
    /// Its int result is the decision of an exception filter given the exception pointers.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* param0);

    /// <summary>
    /// Returns a pointer to a pointer slot; read it before another exception replaces its contents.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void** __current_exception_context();

    /// <summary>
    /// Does not return.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    /// <summary>
    /// Same double-pointer shape as __current_exception_context.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void** __current_exception();

    /// <summary>
    /// Returns an untyped pointer used as an identifier value.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged )]
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe extern void* _getFiberPtrId();

    /// <summary>
    /// Runs the runtime's exit cleanup without ending the process.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    /// <summary>
    /// Windows Sleep takes milliseconds: Sleep(1500) pauses 1.5 seconds, and Sleep(0) only gives up
    /// the rest of the time slice.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    /// <summary>
    /// Ends the process at once and does not return.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    /// <summary>
    /// Sets up the stack-protection cookie; it must run before any function that checks the cookie,
    /// or that check fails.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();
}
