/*
 * Bridges managed and native code in two ways: switch-based enum mappers, and raw-pointer helpers
 * for single-pointer holder types. The mappers convert platform, fallback-option and document-type
 * values between native and CLI enums, and throw ArgumentException on any value they do not list.
 * The pointer helpers treat each holder as 8 bytes whose first long is a pointer, with zero
 * meaning empty. They move a pointer (read the source, zero it, store it), release it (return it
 * and zero the slot), exchange, peek, test for non-zero, and free fixed byte sizes. A GCHandle
 * slot keeps a managed delegate reachable from native memory through the sequence har, then
 * hao/hap, then haq. Many members just return their argument, and the placement @new overloads
 * return _Where without allocating.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using std.chrono;
using MeldeTo;
using MeldeTo.CLI;

internal partial class Module1
{
	/// <summary>
	/// Maps each of the six native platform values to the same-named CLI value; any other value,
	/// such as an integer cast to the enum, skips every case and reaches the throw below.
	/// </summary>
	internal static GacsPlatformCLI gpr(GacsPlatform nativeType)
	{
		switch (nativeType)
		{
			case GacsPlatform.Windows:
				return GacsPlatformCLI.Windows;
			case GacsPlatform.MacOS:
				return GacsPlatformCLI.MacOS;
			case GacsPlatform.Linux:
				return GacsPlatformCLI.Linux;
			case GacsPlatform.iOS:
				return GacsPlatformCLI.iOS;
			case GacsPlatform.Android:
				return GacsPlatformCLI.Android;
			case GacsPlatform.ChromeOS:
				return GacsPlatformCLI.ChromeOS;
		}
		throw new ArgumentException("Unknown native platform type");
	}

	/// <summary>
	/// Inverse of gpr; a platform added to one mapper must be added to the other, or a round trip
	/// throws.
	/// </summary>
	internal static GacsPlatform gps(GacsPlatformCLI managedType)
	{
		switch (managedType)
		{
			case GacsPlatformCLI.Windows:
				return GacsPlatform.Windows;
			case GacsPlatformCLI.MacOS:
				return GacsPlatform.MacOS;
			case GacsPlatformCLI.Linux:
				return GacsPlatform.Linux;
			case GacsPlatformCLI.iOS:
				return GacsPlatform.iOS;
			case GacsPlatformCLI.Android:
				return GacsPlatform.Android;
			case GacsPlatformCLI.ChromeOS:
				return GacsPlatform.ChromeOS;
		}
		throw new ArgumentException("Unknown managed platform type");
	}

	/// <summary>
	/// The U1 marshal attribute makes the bool cross the boundary as a single byte; the value
	/// itself comes straight from gqi.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool gpx(GacsDevice* s)
	{
		return gqi(s);
	}

	internal unsafe static void gqo(IGacsDevice* s)
	{
	}

	/// <summary>
	/// nnm, nnn and nno reinterpret both operands as std.anr and delegate to nns, then return the
	/// destination so the call can be chained; the casts assume the three types share std.anr's
	/// layout.
	/// </summary>
	internal unsafe static std.anl* nnm(std.anl* s, std.anl* A_0)
	{
		nns((std.anr*)s, (std.anr*)A_0);
		return s;
	}

	internal unsafe static std.ann* nnn(std.ann* s, std.ann* A_0)
	{
		nns((std.anr*)s, (std.anr*)A_0);
		return s;
	}

	internal unsafe static std.ano* nno(std.ano* s, std.ano* A_0)
	{
		nns((std.anr*)s, (std.anr*)A_0);
		return s;
	}

	/// <summary>
	/// Same shape as nnm, but over std.ans and delegating to nnt; nnq and nnr follow.
	/// </summary>
	internal unsafe static std.amr* nnp(std.amr* s, std.amr* A_0)
	{
		nnt((std.ans*)s, (std.ans*)A_0);
		return s;
	}

	internal unsafe static std.anp* nnq(std.anp* s, std.anp* A_0)
	{
		nnt((std.ans*)s, (std.ans*)A_0);
		return s;
	}

	internal unsafe static std.anq* nnr(std.anq* s, std.anq* A_0)
	{
		nnt((std.ans*)s, (std.ans*)A_0);
		return s;
	}

	/// <summary>
	/// gqs, gqt and gqu route through gqw rather than nnt, again returning the destination;
	/// SpecialName flags them for special treatment by tools and the runtime.
	/// </summary>
	[SpecialName]
	internal unsafe static std.amr* gqs(std.amr* s, std.amr* A_0)
	{
		gqw((std.ans*)s, (std.ans*)A_0);
		return s;
	}

	[SpecialName]
	internal unsafe static std.anp* gqt(std.anp* s, std.anp* A_0)
	{
		gqw((std.ans*)s, (std.ans*)A_0);
		return s;
	}

	[SpecialName]
	internal unsafe static std.anq* gqu(std.anq* s, std.anq* A_0)
	{
		gqw((std.ans*)s, (std.ans*)A_0);
		return s;
	}

	/// <summary>
	/// Runs etv on the object first, then frees it only when bit 0 of A_0 is set: A_0 = 1 cleans up
	/// and deletes 16 bytes, while A_0 = 0 cleans up and leaves the memory to its owner. s is
	/// returned either way.
	/// </summary>
	internal unsafe static void* gri(std.zd* s, uint A_0)
	{
		etv((std.ze*)s);
		bool flag = (A_0 & 1u) != 0u;
		if (flag)
		{
			delete(s, 16uL);
		}
		return s;
	}

	internal unsafe static std.anl* grj(std.anl* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.amr* grk(std.amr* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Moves ownership: the pointer in _Right is read first, _Right is zeroed, and only then is the
	/// pointer stored in s, so exactly one holder owns it afterwards. This order also gives the
	/// right result when s and _Right are the same object.
	/// </summary>
	internal unsafe static std.anm* gro(std.anm* s, std.anx* _Right)
	{
		GacsDevice* ptr = *(GacsDevice**)_Right;
		*(long*)_Right = 0L;
		*(GacsDevice**)s = ptr;
		return s;
	}

	/// <summary>
	/// Reinterprets s as std.anv and lets gsy fill it from _Right; grq does the same through
	/// std.anw and gsz.
	/// </summary>
	internal unsafe static std.anl* grp(std.anl* s, std.tu* _Right)
	{
		gsy((std.anv*)s, _Right);
		return s;
	}

	internal unsafe static std.amr* grq(std.amr* s, std.fn* _Right)
	{
		gsz((std.anw*)s, _Right);
		return s;
	}

	/// <summary>
	/// Reads the held pointer without clearing it, so ownership stays with s.
	/// </summary>
	internal unsafe static IGacsDevice* grt(std.zd* s)
	{
		return *(IGacsDevice**)s;
	}

	internal unsafe static std.anm* gru(std.anm* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.zd* grw(std.zd* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void grx(std.anz* s)
	{
		gtr((std.aoe*)s);
	}

	/// <summary>
	/// Reports whether s holds a pointer by testing its first 8 bytes for non-zero.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool gsd(std.zd* s)
	{
		return *(long*)s != 0L;
	}

	/// <summary>
	/// Same pattern as gri, but with eky as the cleanup step and a 24-byte block freed when bit 0
	/// of A_0 is set.
	/// </summary>
	internal unsafe static void* gsm(std.tu* s, uint A_0)
	{
		eky(s);
		bool flag = (A_0 & 1u) != 0u;
		if (flag)
		{
			delete(s, 24uL);
		}
		return s;
	}

	internal unsafe static GacsPlatform* gsr(GacsPlatform* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.anl* gss(std.anl* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.amr* gst(std.amr* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Stores _Ptr in the first 8 bytes of s; whatever s held before is overwritten without being
	/// read.
	/// </summary>
	internal unsafe static std.anx* gsu(std.anx* s, GacsDevice* _Ptr)
	{
		*(GacsDevice**)s = _Ptr;
		return s;
	}

	internal unsafe static std.aof* gsv(std.aof* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Only t is used: its 8 bytes are copied into s. The tag and _Val1 parameters do not affect
	/// the result.
	/// </summary>
	internal unsafe static std.aog* gsw(std.aog* s, std._One_then_variadic_args_t __unnamed000, std.aof* _Val1, GacsDevice** t)
	{
		*(long*)s = *(long*)t;
		return s;
	}

	internal unsafe static std.tu* gsx(std.tu* _Arg)
	{
		return _Arg;
	}

	internal unsafe static GacsPlatform* gta(GacsPlatform* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.anl* gtb(std.anl* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.amr* gtc(std.amr* _Arg)
	{
		return _Arg;
	}

	internal unsafe static GacsDevice* gte(GacsDevice* _Val)
	{
		return _Val;
	}

	internal unsafe static std.ank* gth(std.ank* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.aof* gts(std.aok* s)
	{
		return (std.aof*)s;
	}

	/// <summary>
	/// Releases ownership: returns the held GacsDevice pointer and zeroes s, so s no longer frees
	/// it.
	/// </summary>
	internal unsafe static GacsDevice* gtt(std.anx* s)
	{
		GacsDevice* result = *(GacsDevice**)s;
		*(long*)s = 0L;
		return result;
	}

	internal unsafe static std.aof* gtu(std.anx* s)
	{
		return (std.aof*)s;
	}

	internal unsafe static std.ank* gtw(std.aog* s)
	{
		return (std.ank*)s;
	}

	internal unsafe static std.fn* gty(std.anw* s)
	{
		return (std.fn*)s;
	}

	/// <summary>
	/// Same release step as gtt, typed for IGacsDevice and held in std.anm.
	/// </summary>
	internal unsafe static IGacsDevice* gua(std.anm* s)
	{
		IGacsDevice* result = *(IGacsDevice**)s;
		*(long*)s = 0L;
		return result;
	}

	/// <summary>
	/// Peek counterpart of gua: returns the pointer but leaves s owning it.
	/// </summary>
	internal unsafe static IGacsDevice* gub(std.anm* s)
	{
		return *(IGacsDevice**)s;
	}

	internal unsafe static std.ank* guc(std.anm* s)
	{
		return (std.ank*)s;
	}

	internal unsafe static void gug(std.aoj* s)
	{
	}

	internal unsafe static std.anv* guh(std.anv* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.anw* gui(std.anw* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.anv* guj(std.anv* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.anw* guk(std.anw* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns s unchanged; A_0 is not read.
	/// </summary>
	internal unsafe static std.ank* gul(std.ank* s, std.aof* A_0)
	{
		return s;
	}

	/// <summary>
	/// Copies the 8 bytes at t into s, the zero-argument form of the copy done by gsw.
	/// </summary>
	internal unsafe static std.aok* guq(std.aok* s, std._Zero_then_variadic_args_t __unnamed000, GacsDevice** t)
	{
		*(long*)s = *(long*)t;
		return s;
	}

	internal unsafe static GacsDevice** gur(GacsDevice** _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.ank* gut(std.ank* _Val)
	{
		return _Val;
	}

	internal unsafe static std.ank* guu(std.ank* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.aog* guv(std.aog* s, std._One_then_variadic_args_t __unnamed000, std.ank* _Val1, IGacsDevice** t)
	{
		*(long*)s = *(long*)t;
		return s;
	}

	internal unsafe static std.anz* gux(std.anz* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Exchange: returns the old pointer and writes the 8 bytes of _New_val in its place. With
	/// *_Val = p and *_New_val = 0, it returns p and leaves the slot empty.
	/// </summary>
	internal unsafe static GacsDevice* guz(GacsDevice** _Val, void** _New_val)
	{
		GacsDevice* value = *_Val;
		*(long*)_Val = *(long*)_New_val;
		return value;
	}

	internal unsafe static IGacsDevice* gva(IGacsDevice** _Val, void** _New_val)
	{
		IGacsDevice* value = *_Val;
		*(long*)_Val = *(long*)_New_val;
		return value;
	}

	internal unsafe static std.ank* nnv(std.aog* s)
	{
		return (std.ank*)s;
	}

	internal unsafe static std.fn* nnw(std.anw* s)
	{
		return (std.fn*)s;
	}

	internal unsafe static std.tu* gvc(std.anv* s)
	{
		return (std.tu*)s;
	}

	internal unsafe static std.tu* nnx(std.anv* s)
	{
		return (std.tu*)s;
	}

	/// <summary>
	/// The self-assignment check returns early because otherwise dea would run on s, which is also
	/// _Right, before deb reads from it.
	/// </summary>
	internal unsafe static std.fn* nhj(std.fn* s, std.fn* _Right)
	{
		bool flag = s == _Right;
		if (flag)
		{
			return s;
		}
		dea(s);
		deb(s, _Right);
		return s;
	}

	internal unsafe static void gve(std.tu* _Obj, std.tu* s)
	{
		niz(_Obj, s);
	}

	internal unsafe static std.tu* gvf(std.tu* _Arg)
	{
		return _Arg;
	}

	internal unsafe static GacsDevice** gvh(GacsDevice** _Arg)
	{
		return _Arg;
	}

	internal unsafe static IGacsDevice** gvi(IGacsDevice** _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.tu* gvj(std.tu* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.tu* gvk(std.tu* _Val)
	{
		return _Val;
	}

	internal unsafe static void gvl(std.wi* _Left, std.wi* _Right)
	{
	}

	internal unsafe static void gvm(std.hq* _Left, std.hq* _Right)
	{
	}

	internal unsafe static std.wi* gvq(std.wi* s, std.wi* _Al)
	{
		return s;
	}

	internal unsafe static std.wi* nja(std.tu* s)
	{
		return (std.wi*)s;
	}

	internal unsafe static GacsPlugin** gvr(GacsPlugin** _Arg)
	{
		return _Arg;
	}

	internal unsafe static GacsPlugin* gvt(GacsPlugin** _It)
	{
		return *_It;
	}

	internal unsafe static std.wi* njb(std.wj* s)
	{
		return (std.wi*)s;
	}

	/// <summary>
	/// Calls eky on the held value only when the first 8 bytes are non-zero, so an empty holder
	/// needs no cleanup.
	/// </summary>
	internal unsafe static void gvu(std.aol* s)
	{
		bool flag = *(long*)s != 0L;
		if (flag)
		{
			eky(*(long*)s);
		}
	}

	/// <summary>
	/// 288230376151711743 is ulong.MaxValue / 64 (2^58 − 1), the largest count whose size at 64
	/// bytes per element still fits in a ulong. Larger capacities call gwb before gwc is reached.
	/// </summary>
	internal unsafe static void gvv(std.tu* s, ulong _Newcapacity)
	{
		bool flag = _Newcapacity > 288230376151711743uL;
		if (flag)
		{
			gwb();
		}
		gwc(s, _Newcapacity);
	}

	internal unsafe static GacsPlugin** gvw(GacsPlugin** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the same 2^58 − 1 element limit that gvv checks against; gwh returns it for std.wi.
	/// </summary>
	internal unsafe static ulong gwd(std.tu* s)
	{
		return 288230376151711743uL;
	}

	internal unsafe static GacsPlugin* gwe(GacsPlugin* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ulong gwh(std.wi* A_0)
	{
		return 288230376151711743uL;
	}

	/// <summary>
	/// Converts an element count to a byte size at 64 bytes each, calling dfm before the multiply
	/// when the count exceeds 2^58 − 1. For example, 3 gives 192, while 2^58 goes to dfm.
	/// </summary>
	internal static ulong gwk(ulong _Count)
	{
		bool flag = _Count > 288230376151711743uL;
		if (flag)
		{
			dfm();
		}
		return _Count * 64uL;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, bb.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, x.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// gwm and gwn both peek at the held response pointer without clearing it.
	/// </summary>
	internal unsafe static IGacsDiscoveryDocumentResponse* gwm(std.tq* s)
	{
		return *(IGacsDiscoveryDocumentResponse**)s;
	}

	internal unsafe static IGacsDiscoveryDocumentResponse* gwn(std.tq* s)
	{
		return *(IGacsDiscoveryDocumentResponse**)s;
	}

	/// <summary>
	/// Non-empty test for std.tq, matching gsd.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool gwo(std.tq* s)
	{
		return *(long*)s != 0L;
	}

	internal unsafe static void gwp(std.yy* s)
	{
		gwr(s);
	}

	internal unsafe static IGacsDiscoveryDocumentResponse* gwq(std.ahf* s)
	{
		return *(IGacsDiscoveryDocumentResponse**)s;
	}

	internal unsafe static std.apf* gwt(std.yy* s)
	{
		return (std.apf*)s;
	}

	/// <summary>
	/// Frees a block of _Count ServiceURL entries at 224 bytes each; _Count = 3 frees 672 bytes.
	/// _Count must match the count used when the block was allocated.
	/// </summary>
	internal unsafe static void gwu(std.apf* s, ServiceURL* _Ptr, ulong _Count)
	{
		delete(_Ptr, _Count * 224uL);
	}

	internal unsafe static ServiceURL* gwv(ServiceURL* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.apf* gwx(std.aph* s)
	{
		return (std.apf*)s;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, o.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Maps the four native fallback options to their CLI counterparts by name; any other value
	/// throws.
	/// </summary>
	internal static GacsGetFallbackOptionCLI gwz(GacsGetFallbackOption nativeType)
	{
		switch (nativeType)
		{
			case GacsGetFallbackOption.NoFallback:
				return GacsGetFallbackOptionCLI.NoFallback;
			case GacsGetFallbackOption.ReturnExpiredOnExpiry:
				return GacsGetFallbackOptionCLI.ReturnExpiredOnExpiry;
			case GacsGetFallbackOption.SyncSilent:
				return GacsGetFallbackOptionCLI.SyncSilent;
			case GacsGetFallbackOption.SyncInteractive:
				return GacsGetFallbackOptionCLI.SyncInteractive;
		}
		throw new ArgumentException("Unknown native fallback option type");
	}

	/// <summary>
	/// Inverse of gwz; the two mappers must list the same four options.
	/// </summary>
	internal static GacsGetFallbackOption gxa(GacsGetFallbackOptionCLI managedType)
	{
		switch (managedType)
		{
			case GacsGetFallbackOptionCLI.NoFallback:
				return GacsGetFallbackOption.NoFallback;
			case GacsGetFallbackOptionCLI.ReturnExpiredOnExpiry:
				return GacsGetFallbackOption.ReturnExpiredOnExpiry;
			case GacsGetFallbackOptionCLI.SyncSilent:
				return GacsGetFallbackOption.SyncSilent;
			case GacsGetFallbackOptionCLI.SyncInteractive:
				return GacsGetFallbackOption.SyncInteractive;
		}
		throw new ArgumentException("Unknown managed fallback option type");
	}

	/// <summary>
	/// Converts the three managed document types to native; any other value throws
	/// ArgumentException.
	/// </summary>
	internal static GacsGetSettingDocumentType gxb(GacsGetSettingDocumentTypeCLI managedType)
	{
		switch (managedType)
		{
			case GacsGetSettingDocumentTypeCLI.Public:
				return GacsGetSettingDocumentType.Public;
			case GacsGetSettingDocumentTypeCLI.Private:
				return GacsGetSettingDocumentType.Private;
			case GacsGetSettingDocumentTypeCLI.Any:
				return GacsGetSettingDocumentType.Any;
		}
		throw new ArgumentException("Unknown managed document type");
	}

	/// <summary>
	/// Unlike gri, no cleanup call runs before the optional free; bit 0 of A_0 alone decides
	/// whether the 16-byte object is deleted.
	/// </summary>
	internal unsafe static void* gxf(GacsGetSettingOptions* s, uint A_0)
	{
		bool flag = (A_0 & 1u) != 0u;
		if (flag)
		{
			delete(s, 16uL);
		}
		return s;
	}

	internal unsafe static void gxh(GacsGetSettingOptions* s)
	{
	}

	internal unsafe static void gxk(IGacsGetSettingOptions* s)
	{
	}

	internal unsafe static void gxm(IGacsGetOptions* s)
	{
	}

	/// <summary>
	/// Ownership move for GacsGetSettingOptions: reads the source pointer, zeroes the source, then
	/// stores the pointer in s.
	/// </summary>
	internal unsafe static std.yl* gxq(std.yl* s, std.apq* _Right)
	{
		GacsGetSettingOptions* ptr = *(GacsGetSettingOptions**)_Right;
		*(long*)_Right = 0L;
		*(GacsGetSettingOptions**)s = ptr;
		return s;
	}

	/// <summary>
	/// Deletes the held options object as 16 bytes when the slot is non-zero; the slot itself is
	/// not cleared afterwards.
	/// </summary>
	internal unsafe static void gxr(std.apq* s)
	{
		bool flag = *(long*)s != 0L;
		if (flag)
		{
			GacsGetSettingOptions* ptr = *(GacsGetSettingOptions**)s;
			bool flag2 = ptr != null;
			if (flag2)
			{
				delete(ptr, 16uL);
			}
		}
	}

	/// <summary>
	/// True when the holder's first 8 bytes are non-zero.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool gxs(std.yl* s)
	{
		return *(long*)s != 0L;
	}

	internal unsafe static IGacsGetSettingOptions* gxt(std.yl* s)
	{
		return *(IGacsGetSettingOptions**)s;
	}

	internal unsafe static IGacsGetSettingOptions* gxu(std.yl* s)
	{
		return *(IGacsGetSettingOptions**)s;
	}

	internal unsafe static GacsGetFallbackOption* gxv(GacsGetFallbackOption* _Arg)
	{
		return _Arg;
	}

	internal unsafe static GacsGetSettingDocumentType* gxw(GacsGetSettingDocumentType* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.apq* gxx(std.apq* s, GacsGetSettingOptions* _Ptr)
	{
		*(GacsGetSettingOptions**)s = _Ptr;
		return s;
	}

	internal unsafe static std.apr* gxy(std.apr* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.wh* gxz(std.wh* s, std._One_then_variadic_args_t __unnamed000, std.apr* _Val1, GacsGetSettingOptions** t)
	{
		*(long*)s = *(long*)t;
		return s;
	}

	internal unsafe static std.apr* gya(std.aps* s)
	{
		return (std.apr*)s;
	}

	/// <summary>
	/// Release: returns the held options pointer and zeroes the slot, passing ownership to the
	/// caller.
	/// </summary>
	internal unsafe static GacsGetSettingOptions* gyb(std.apq* s)
	{
		GacsGetSettingOptions* result = *(GacsGetSettingOptions**)s;
		*(long*)s = 0L;
		return result;
	}

	internal unsafe static std.apr* gyc(std.apq* s)
	{
		return (std.apr*)s;
	}

	/// <summary>
	/// Frees _Ptr as a 16-byte object and does nothing for null; s is not read.
	/// </summary>
	internal unsafe static void gyd(std.apr* s, GacsGetSettingOptions* _Ptr)
	{
		bool flag = _Ptr != null;
		if (flag)
		{
			delete(_Ptr, 16uL);
		}
	}

	internal unsafe static std.ahh* gye(std.ahh* s, std.apr* A_0)
	{
		return s;
	}

	internal unsafe static std.aps* gyf(std.aps* s, std._Zero_then_variadic_args_t __unnamed000, GacsGetSettingOptions** t)
	{
		*(long*)s = *(long*)t;
		return s;
	}

	internal unsafe static GacsGetSettingOptions** gyg(GacsGetSettingOptions** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Exchange for options pointers, with the same semantics as guz.
	/// </summary>
	internal unsafe static GacsGetSettingOptions* gyh(GacsGetSettingOptions** _Val, void** _New_val)
	{
		GacsGetSettingOptions* value = *_Val;
		*(long*)_Val = *(long*)_New_val;
		return value;
	}

	internal unsafe static GacsGetSettingOptions** gyi(GacsGetSettingOptions** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, y.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, c.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Copies the int at _Val into the first 4 bytes of s.
	/// </summary>
	internal unsafe static vj* gyj(vj* s, int* _Val)
	{
		*(int*)s = *_Val;
		return s;
	}

	/// <summary>
	/// Reads the configuration's first byte as a flag, where any non-zero value counts as true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool gyl(GacsPeriodicSyncConfiguration* s)
	{
		return *(byte*)s != 0;
	}

	/// <summary>
	/// Computes less-or-equal as the negation of Right &lt; Left, so only the strict comparison is
	/// needed: (5, 5) gives true and (6, 5) gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool gyp(vj* _Left, vj* _Right)
	{
		return !(*(int*)_Right < *(int*)_Left);
	}

	/// <summary>
	/// Strict less-than on the int at offset 0 of each operand.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool gyq(vj* _Left, vj* _Right)
	{
		return *(int*)_Left < *(int*)_Right;
	}

	internal unsafe static int gyr(vj* s)
	{
		return *(int*)s;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, ab.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Returns the first pointer stored in std.tu without changing it.
	/// </summary>
	internal unsafe static GacsPlugin* gyu(std.tu* s)
	{
		return *(GacsPlugin**)s;
	}

	internal unsafe static GacsPlugin* gyw(GacsPlugin* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static GacsPlugin* gyx(GacsPlugin* _Arg)
	{
		return _Arg;
	}

	internal unsafe static GacsPlugin* gza(GacsPlugin* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.wi* elz(std.wi* s)
	{
		return s;
	}

	internal unsafe static GacsPlugin* gzg(GacsPlugin** _It)
	{
		return *_It;
	}

	internal unsafe static void gzi(std.tu* s, GacsPlugin* A_0, GacsPlugin* A_1)
	{
	}

	internal unsafe static GacsPlugin* gzl(GacsPlugin* _Val)
	{
		return _Val;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, m.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// gzp and gzq both peek at the held public-document response pointer.
	/// </summary>
	internal unsafe static IGacsPublicDocumentResponse* gzp(std.tt* s)
	{
		return *(IGacsPublicDocumentResponse**)s;
	}

	internal unsafe static IGacsPublicDocumentResponse* gzq(std.tt* s)
	{
		return *(IGacsPublicDocumentResponse**)s;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool gzr(std.tt* s)
	{
		return *(long*)s != 0L;
	}

	internal unsafe static void gzs(std.aqb* s)
	{
		gzu(s);
	}

	internal unsafe static IGacsPublicDocumentResponse* gzt(std.ahe* s)
	{
		return *(IGacsPublicDocumentResponse**)s;
	}

	internal unsafe static std.aqd* gzw(std.aqb* s)
	{
		return (std.aqd*)s;
	}

	/// <summary>
	/// Frees _Count MigrationUrl entries at 40 bytes each; _Count = 2 frees 80 bytes.
	/// </summary>
	internal unsafe static void gzx(std.aqd* s, MigrationUrl* _Ptr, ulong _Count)
	{
		delete(_Ptr, _Count * 40uL);
	}

	internal unsafe static MigrationUrl* gzy(MigrationUrl* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.aqd* haa(std.aql* s)
	{
		return (std.aqd*)s;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, r.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Cast only: the ProcessDetails pointer has the same address as the ConnectionInfo it came
	/// from.
	/// </summary>
	internal unsafe static GalretiaIPC.ConnectionInfo.ProcessDetails* had(GalretiaIPC.ConnectionInfo* s)
	{
		return (GalretiaIPC.ConnectionInfo.ProcessDetails*)s;
	}

	internal unsafe static void hag(IGacsRpcClientDelegate* s)
	{
	}

	/// <summary>
	/// Runs hbc cleanup, then deletes 16 bytes only when bit 0 of A_0 is set; has performs just the
	/// cleanup step.
	/// </summary>
	internal unsafe static void* ham(std.aqu* s, uint A_0)
	{
		hbc((std.aqx*)s);
		bool flag = (A_0 & 1u) != 0u;
		if (flag)
		{
			delete(s, 16uL);
		}
		return s;
	}

	/// <summary>
	/// Rebuilds the GCHandle from the 8 bytes in s and returns its target. The slot must hold a
	/// handle made by har and not yet freed by haq; converting zero throws
	/// InvalidOperationException, and a target of another type throws InvalidCastException.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static IGacsRpcClientDelegateCLI hao(msclr.aqw* s)
	{
		nint handlePointer = new IntPtr(*(long*)s);
		GCHandle handle = (GCHandle)handlePointer;
		return (IGacsRpcClientDelegateCLI)handle.Target;
	}

	/// <summary>
	/// Although GCHandle is a struct, setting Target updates the runtime's handle table, so the new
	/// delegate is seen by any later hao on the same slot.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static msclr.aqw* hap(msclr.aqw* s, IGacsRpcClientDelegateCLI t)
	{
		nint handlePointer = new IntPtr(*(long*)s);
		GCHandle handle = (GCHandle)handlePointer;
		handle.Target = t;
		return s;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot, so the delegate can be collected and the slot holds no
	/// stale handle; a later hao on it throws rather than reading a freed handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void haq(msclr.aqw* s)
	{
		nint handlePointer = new IntPtr(*(long*)s);
		GCHandle handle = (GCHandle)handlePointer;
		handle.Free();
		*(long*)s = 0L;
	}

	/// <summary>
	/// GCHandle.Alloc creates a normal handle that keeps t alive until haq frees it; its IntPtr
	/// value is stored in the first 8 bytes of s, and any earlier contents are overwritten.
	/// </summary>
	internal unsafe static msclr.aqw* har(msclr.aqw* s, IGacsRpcClientDelegateCLI t)
	{
		nint handlePointer = (nint)GCHandle.Alloc(t);
		*(long*)s = handlePointer;
		return s;
	}

	internal unsafe static void has(std.aqu* s)
	{
		hbc((std.aqx*)s);
	}

	/// <summary>
	/// Stores the adapter pointer in s; the earlier value is not read.
	/// </summary>
	internal unsafe static std.aqz* hbb(std.aqz* s, NativeClientDelegateAdapter* _Ptr_)
	{
		*(NativeClientDelegateAdapter**)s = _Ptr_;
		return s;
	}

	internal unsafe static void hbe(std.aqy* s)
	{
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, aj.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal unsafe static std.ark* hbh(std.ark* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Ownership move for the proxy configuration pointer: the source is zeroed before the
	/// destination is written.
	/// </summary>
	internal unsafe static std.ark* hbi(std.ark* s, std.ark* _Right)
	{
		GalretiaNetworking.IProxyConfiguration* ptr = *(GalretiaNetworking.IProxyConfiguration**)_Right;
		*(long*)_Right = 0L;
		*(GalretiaNetworking.IProxyConfiguration**)s = ptr;
		return s;
	}

	internal unsafe static std.arm* hbj(std.arm* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Release: returns the held HTTP client pointer and zeroes the slot.
	/// </summary>
	internal unsafe static GalretiaNetworking.IGalretiaAsynchronousHttpClient* hbl(std.arm* s)
	{
		GalretiaNetworking.IGalretiaAsynchronousHttpClient* result = *(GalretiaNetworking.IGalretiaAsynchronousHttpClient**)s;
		*(long*)s = 0L;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool hbm(std.arm* s)
	{
		return *(long*)s != 0L;
	}

	internal unsafe static std.arn* hbq(std.arn* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.aro* hbr(std.aro* s, std._One_then_variadic_args_t __unnamed000, std.arn* _Val1, GalretiaNetworking.IProxyConfiguration** t)
	{
		*(long*)s = *(long*)t;
		return s;
	}

	internal unsafe static std.arl* hbs(std.arl* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Exchange for HTTP client pointers: returns the old pointer and writes the new value in its
	/// place.
	/// </summary>
	internal unsafe static GalretiaNetworking.IGalretiaAsynchronousHttpClient* hbt(GalretiaNetworking.IGalretiaAsynchronousHttpClient** _Val, void** _New_val)
	{
		GalretiaNetworking.IGalretiaAsynchronousHttpClient* value = *_Val;
		*(long*)_Val = *(long*)_New_val;
		return value;
	}

	internal unsafe static std.arr* hcc(std.arr* s, GalretiaNetworking.IGalretiaAsynchronousHttpClient* _Ptr_)
	{
		*(GalretiaNetworking.IGalretiaAsynchronousHttpClient**)s = _Ptr_;
		return s;
	}

	internal unsafe static std.arn* hcd(std.aro* s)
	{
		return (std.arn*)s;
	}

	internal unsafe static std.arl* hce(std.ars* s)
	{
		return (std.arl*)s;
	}

	internal unsafe static GalretiaNetworking.IGalretiaAsynchronousHttpClient* hcf(std.arm* s)
	{
		return *(GalretiaNetworking.IGalretiaAsynchronousHttpClient**)s;
	}

	internal unsafe static std.arl* hcg(std.arm* s)
	{
		return (std.arl*)s;
	}

	/// <summary>
	/// Release for the proxy configuration pointer, the counterpart of hbl.
	/// </summary>
	internal unsafe static GalretiaNetworking.IProxyConfiguration* hci(std.ark* s)
	{
		GalretiaNetworking.IProxyConfiguration* result = *(GalretiaNetworking.IProxyConfiguration**)s;
		*(long*)s = 0L;
		return result;
	}

	internal unsafe static std.arn* hcj(std.ark* s)
	{
		return (std.arn*)s;
	}

	internal unsafe static void hcm(std.arp* s)
	{
	}

	internal unsafe static void hco(std.arq* s)
	{
	}

	internal unsafe static GalretiaNetworking.IProxyConfiguration** hcp(GalretiaNetworking.IProxyConfiguration** _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.arl* hcq(std.arl* _Val)
	{
		return _Val;
	}

	internal unsafe static std.arl* hcr(std.arl* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Copies the 8-byte client pointer at t into s; the tag and _Val1 are not read.
	/// </summary>
	internal unsafe static std.ars* hcs(std.ars* s, std._One_then_variadic_args_t __unnamed000, std.arl* _Val1, GalretiaNetworking.IGalretiaAsynchronousHttpClient** t)
	{
		*(long*)s = *(long*)t;
		return s;
	}
}
