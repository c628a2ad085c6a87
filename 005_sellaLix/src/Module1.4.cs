/*
 * Helpers that Module1 uses to move between native struct layouts and to keep managed callbacks
 * reachable from native memory. Most helpers return their argument unchanged, view the same
 * address as another struct type, or write a pointer into or read one from the first eight bytes
 * of a slot. A paired group handles managed objects: one helper allocates a GCHandle and stores
 * its value in an eight-byte slot, another reads the object back through that value, and a third
 * frees the handle and zeroes the slot. These must run in order: store once, read any number of
 * times, then free once, because a zeroed or freed slot can no longer be read or freed. The
 * remaining helpers forward to cleanup or visiting routines elsewhere in Module1, free fixed-size
 * blocks when a flag asks for it, or swap a stored pointer and return the old one.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
/// <summary>
/// Returns the address unchanged without reading through it, so a null argument comes back as null.
/// </summary>
internal static unsafe global::std.acx* fjd(global::std.acx* _Arg)
{
return _Arg;
}
/// <summary>
/// The same pass-through for a pointer-to-pointer: the inner pointer is neither read nor changed.
/// </summary>
internal static unsafe global::MeldeTo.CLI.acy** fjg(global::MeldeTo.CLI.acy** _Arg)
{
return _Arg;
}
/// <summary>
/// Writes the address _This_arg as a 64-bit value into the first eight bytes of s and returns s, so
/// s holds a single pointer field afterwards. A null _This_arg stores 0, and fsi later reads this
/// value back.
/// </summary>
internal static unsafe global::std.afd* fjh(global::std.afd* s, global::std.acz* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
internal static unsafe global::std.adi* fji(global::std.adi* _Arg)
{
return _Arg;
}
internal static unsafe global::MeldeTo.CLI.adj** fjl(global::MeldeTo.CLI.adj** _Arg)
{
return _Arg;
}
/// <summary>
/// The same single store for aff and adk. fsl reads the stored pointer back.
/// </summary>
internal static unsafe global::std.aff* fjm(global::std.aff* s, global::std.adk* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
internal static unsafe global::std.ads* fjn(global::std.ads* _Arg)
{
return _Arg;
}
/// <summary>
/// Copies __param0 into a local and passes that local to gbl, with s viewed as adq. The method then
/// returns s unchanged for the caller to keep using.
/// </summary>
internal static unsafe global::std.ado* fjp(global::std.ado* s, global::std.abt __param0)
{
global::std.abt t = __param0;
gbl((global::std.adq*)s, t);
return s;
}
/// <summary>
/// Clears the first eight bytes of s, which leaves its pointer field null. The tag argument is
/// never read.
/// </summary>
internal static unsafe global::std.nf* fjq(global::std.nf* s, global::std._Zero_then_variadic_args_t _)
{
*(long*)s = 0;
return s;
}
internal static unsafe global::MeldeTo.CLI.aeb** fjs(global::MeldeTo.CLI.aeb** _Arg)
{
return _Arg;
}
/// <summary>
/// Stores the mk address into the afh slot. fso reads it back.
/// </summary>
internal static unsafe global::std.afh* fjt(global::std.afh* s, global::std.mk* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
internal static unsafe global::std.aec* fju(global::std.aec* _Arg)
{
return _Arg;
}
/// <summary>
/// Views the aev address as tn at offset 0 without moving it. fkb gives the mk view of the same
/// address.
/// </summary>
internal static unsafe global::MeldeTo.tn* fka(global::std.aev* _Obj)
{
return (global::MeldeTo.tn*)_Obj;
}
internal static unsafe global::std.mk* fkb(global::std.aev* _Obj)
{
return (global::std.mk*)_Obj;
}
/// <summary>
/// The same zero-offset reinterpretation for afi: the to view here and the mk view in fkh.
/// </summary>
internal static unsafe global::MeldeTo.to* fkg(global::std.afi* _Obj)
{
return (global::MeldeTo.to*)_Obj;
}
internal static unsafe global::std.mk* fkh(global::std.afi* _Obj)
{
return (global::std.mk*)_Obj;
}
internal static unsafe global::std.aas* fkk(global::std.aas* _Arg)
{
return _Arg;
}
/// <summary>
/// Stores the aas address t into the first field of s. ftf reads it back.
/// </summary>
internal static unsafe global::std.ahm* fkl(global::std.ahm* s, global::std.aas* t)
{
*(long*)s = (long)t;
return s;
}
/// <summary>
/// Views afo at offset 0 as tp here, or as mk in fkx.
/// </summary>
internal static unsafe global::MeldeTo.tp* fkw(global::std.afo* _Obj)
{
return (global::MeldeTo.tp*)_Obj;
}
internal static unsafe global::std.mk* fkx(global::std.afo* _Obj)
{
return (global::std.mk*)_Obj;
}
internal static unsafe global::std.aau* fla(global::std.aau* _Arg)
{
return _Arg;
}
/// <summary>
/// Stores the aau address into the aht slot. ftt reads it back.
/// </summary>
internal static unsafe global::std.aht* flb(global::std.aht* s, global::std.aau* t)
{
*(long*)s = (long)t;
return s;
}
internal static unsafe global::MeldeTo.CLI.afw** fle(global::MeldeTo.CLI.afw** _Arg)
{
return _Arg;
}
/// <summary>
/// Stores the aat address into the afy slot for fsr to read. fll below does the same for aar in
/// aga, which fsu reads.
/// </summary>
internal static unsafe global::std.afy* flf(global::std.afy* s, global::std.aat* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
internal static unsafe global::std.aeu* flg(global::std.aeu* _Arg)
{
return _Arg;
}
internal static unsafe global::MeldeTo.CLI.aey** flk(global::MeldeTo.CLI.aey** _Arg)
{
return _Arg;
}
internal static unsafe global::std.aga* fll(global::std.aga* s, global::std.aar* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
internal static unsafe global::std.aez* flm(global::std.aez* _Arg)
{
return _Arg;
}
/// <summary>
/// A run of pass-through helpers for several std types: each returns its argument untouched and
/// never dereferences it.
/// </summary>
internal static unsafe global::std.yr* flr(global::std.yr* _Arg)
{
return _Arg;
}
internal static unsafe global::std.tt* fls(global::std.tt* _Arg)
{
return _Arg;
}
internal static unsafe global::std.yt* flv(global::std.yt* _Arg)
{
return _Arg;
}
internal static unsafe global::std.tq* flw(global::std.tq* _Arg)
{
return _Arg;
}
internal static unsafe global::std.aed* flz(global::std.aed* _Arg)
{
return _Arg;
}
internal static unsafe global::std.aav* fma(global::std.aav* _Arg)
{
return _Arg;
}
internal static unsafe global::std.yp* fmb(global::std.yp* _Arg)
{
return _Arg;
}
internal static unsafe global::std.yq* fmc(global::std.yq* _Arg)
{
return _Arg;
}
internal static unsafe global::std.ys* fmd(global::std.ys* _Arg)
{
return _Arg;
}
internal static unsafe global::std.yz* fme(global::std.yz* _Arg)
{
return _Arg;
}
/// <summary>
/// Rebuilds the GCHandle from the 64-bit value in the slot, frees it, then writes 0 so the slot no
/// longer names a handle. After that the callback can be collected once nothing else references it.
/// A second call on the same slot fails at the conversion, because turning IntPtr.Zero into a
/// GCHandle throws InvalidOperationException.
/// </summary>
[DebuggerStepThrough, SecurityCritical]
internal static unsafe void fmu(global::msclr.agc* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
/// <summary>
/// Allocates a normal GCHandle for the callback, which keeps the delegate alive while native code
/// holds the slot, and stores the handle value as 64 bits in s. Calling this again on a filled slot
/// without fmu first overwrites the old value, and that handle can then never be freed.
/// </summary>
internal static unsafe global::msclr.agc* fmv(global::msclr.agc* s, global::MeldeTo.CLI.GacsAreSettingsOverridableCallbackCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
/// <summary>
/// Turns the slot value back into a GCHandle and casts its Target to the expected callback type.
/// The slot must have been filled by fmz and not yet cleared by fmy. A Target of any other type
/// throws InvalidCastException.
/// </summary>
[SecuritySafeCritical]
internal static unsafe global::MeldeTo.CLI.GacsGetAllSettingsCallbackCLI fmx(global::msclr.ahz* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
return (global::MeldeTo.CLI.GacsGetAllSettingsCallbackCLI)handle.Target;
}
/// <summary>
/// The release half of the ahz slot: it frees the handle stored by fmz and zeroes the slot, so fmx
/// can no longer be used on it.
/// </summary>
[SecurityCritical, DebuggerStepThrough]
internal static unsafe void fmy(global::msclr.ahz* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
/// <summary>
/// Fills an ahz slot with a new handle to the callback. Pair each call with exactly one fmy.
/// </summary>
internal static unsafe global::msclr.ahz* fmz(global::msclr.ahz* s, global::MeldeTo.CLI.GacsGetAllSettingsCallbackCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
/// <summary>
/// Casts the slot address itself to tp. This differs from fox and similar helpers below, which read
/// the pointer stored inside their slot.
/// </summary>
internal static unsafe global::MeldeTo.tp* fnf(global::std.afo* s)
{
return (global::MeldeTo.tp*)s;
}
/// <summary>
/// Does nothing, so calling it on any afo address, null included, has no effect.
/// </summary>
internal static unsafe void fng(global::std.afo* s)
{
}
/// <summary>
/// Takes its argument by value and ignores it.
/// </summary>
internal static void fnj(global::std.abw _Ref)
{
}
internal static unsafe global::std.afo* fnl(global::std.afq* s)
{
return (global::std.afo*)s;
}
/// <summary>
/// nlp below performs the identical cast, so both names give the same tl address.
/// </summary>
internal static unsafe global::MeldeTo.tl* fnm(global::std.afl* s)
{
return (global::MeldeTo.tl*)s;
}
internal static unsafe global::MeldeTo.tl* nlp(global::std.afl* s)
{
return (global::MeldeTo.tl*)s;
}
internal static unsafe void fnn(global::std.afl* s)
{
}
internal static void fnq(global::std.abz _Ref)
{
}
/// <summary>
/// Views afn as afl at offset 0. nlr repeats the same cast under another name.
/// </summary>
internal static unsafe global::std.afl* fns(global::std.afn* s)
{
return (global::std.afl*)s;
}
internal static unsafe global::std.afl* nlr(global::std.afn* s)
{
return (global::std.afl*)s;
}
internal static unsafe global::MeldeTo.to* fnt(global::std.afi* s)
{
return (global::MeldeTo.to*)s;
}
/// <summary>
/// Another empty body: calling it releases nothing for afi.
/// </summary>
internal static unsafe void fnu(global::std.afi* s)
{
}
internal static void fnw(global::std.acc _Ref)
{
}
internal static void fnx(global::std.acb _Ref)
{
}
internal static unsafe global::std.afi* fnz(global::std.afk* s)
{
return (global::std.afi*)s;
}
internal static unsafe void foa(global::std.aev* s)
{
}
/// <summary>
/// foc and fod repeat fka and fkb, viewing the aev address as tn or mk with no offset.
/// </summary>
internal static unsafe global::MeldeTo.tn* foc(global::std.aev* _Obj)
{
return (global::MeldeTo.tn*)_Obj;
}
internal static unsafe global::std.mk* fod(global::std.aev* _Obj)
{
return (global::std.mk*)_Obj;
}
internal static void fof(global::std.ace _Ref)
{
}
internal static void fog(global::std.acd _Ref)
{
}
/// <summary>
/// Releases the handle that foo placed in an agl slot and zeroes the slot.
/// </summary>
[DebuggerStepThrough, SecurityCritical]
internal static unsafe void fon(global::msclr.agl* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
/// <summary>
/// Stores a new GCHandle for the document-sync callback into an agl slot. fon must release it once.
/// </summary>
internal static unsafe global::msclr.agl* foo(global::msclr.agl* s, global::MeldeTo.CLI.GacsSyncDocumentsCallbackCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
internal static unsafe void foq(global::std.adu* s)
{
}
internal static void fou(global::std.acf _Ref)
{
}
/// <summary>
/// Dereferences s and returns the pointer held in its first eight bytes as an IGacsConfiguration
/// address, so a slot holding 0 yields null. s itself must point to readable memory.
/// </summary>
internal static unsafe global::MeldeTo.IGacsConfiguration* fox(global::std.ahd* s)
{
return (global::MeldeTo.IGacsConfiguration*)(*(long*)s);
}
/// <summary>
/// The same load as fox, returning the stored IGacsUser pointer.
/// </summary>
internal static unsafe global::MeldeTo.IGacsUser* fpa(global::std.ahb* s)
{
return (global::MeldeTo.IGacsUser*)(*(long*)s);
}
/// <summary>
/// Frees the configuration-callback handle stored by fpc and clears the slot.
/// </summary>
[DebuggerStepThrough, SecurityCritical]
internal static unsafe void fpb(global::msclr.ago* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
/// <summary>
/// Creates the handle that fpb later frees.
/// </summary>
internal static unsafe global::msclr.ago* fpc(global::msclr.ago* s, global::MeldeTo.CLI.GacsConfigurationCallbackCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
internal static unsafe void fpd(global::std.adl* s)
{
}
/// <summary>
/// Views adl as zt or, in fpg, as mk at the same address.
/// </summary>
internal static unsafe global::std.zt* fpf(global::std.adl* _Obj)
{
return (global::std.zt*)_Obj;
}
internal static unsafe global::std.mk* fpg(global::std.adl* _Obj)
{
return (global::std.mk*)_Obj;
}
internal static void fpj(global::std.ach _Ref)
{
}
/// <summary>
/// Loads the IGacsStore pointer kept in the first field of s.
/// </summary>
internal static unsafe global::MeldeTo.IGacsStore* fpn(global::std.ahc* s)
{
return (global::MeldeTo.IGacsStore*)(*(long*)s);
}
/// <summary>
/// Frees the fetch-public-document handle from fpp and zeroes its agr slot.
/// </summary>
[DebuggerStepThrough, SecurityCritical]
internal static unsafe void fpo(global::msclr.agr* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
internal static unsafe global::msclr.agr* fpp(global::msclr.agr* s, global::MeldeTo.CLI.GacsFetchPublicDocumentCallbackCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
internal static unsafe void fpq(global::std.ada* s)
{
}
internal static void fpt(global::std.acj _Ref)
{
}
/// <summary>
/// Frees the fetch-discovery-document handle from fpy and zeroes its agu slot.
/// </summary>
[SecurityCritical, DebuggerStepThrough]
internal static unsafe void fpx(global::msclr.agu* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
internal static unsafe global::msclr.agu* fpy(global::msclr.agu* s, global::MeldeTo.CLI.GacsFetchDiscoveryDocumentCallbackCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
/// <summary>
/// Views agv as mk at offset 0.
/// </summary>
internal static unsafe global::std.mk* nkw(global::std.agv* s)
{
return (global::std.mk*)s;
}
internal static unsafe void fpz(global::std.acq* s)
{
}
internal static void fqc(global::std.acl _Ref)
{
}
/// <summary>
/// Loads the IGacsRpcClient pointer held in the first field of s.
/// </summary>
internal static unsafe global::MeldeTo.IGacsRpcClient* fqf(global::std.we* s)
{
return (global::MeldeTo.IGacsRpcClient*)(*(long*)s);
}
[DebuggerStepThrough, SecurityCritical]
internal static unsafe void fqg(global::msclr.agy* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
/// <summary>
/// Keeps the AdapterHolder reachable through a handle in an agy slot until fqg frees it.
/// </summary>
internal static unsafe global::msclr.agy* fqh(global::msclr.agy* s, global::MeldeTo.CLI.AdapterHolder t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
[DebuggerStepThrough, SecurityCritical]
internal static unsafe void fqi(global::msclr.agz* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
/// <summary>
/// Does the same for the marshaller object, which fqi releases.
/// </summary>
internal static unsafe global::msclr.agz* fqj(global::msclr.agz* s, global::MeldeTo.CLI.GacsClientAPIMarshaller t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
[SecurityCritical, DebuggerStepThrough]
internal static unsafe void fqk(global::msclr.aha* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
/// <summary>
/// Does the same for the logger delegate, which fqk releases.
/// </summary>
internal static unsafe global::msclr.aha* fql(global::msclr.aha* s, global::GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
internal static unsafe global::std.ahh* frg(global::std.wh* s)
{
return (global::std.ahh*)s;
}
/// <summary>
/// Moves ownership out of the slot: it reads the stored pointer, clears the slot to 0, and returns
/// the old value. If the slot holds address A, A is returned and the slot becomes 0, so the caller
/// now answers for A. An empty slot returns null.
/// </summary>
internal static unsafe global::MeldeTo.IGacsGetSettingOptions* fri(global::std.yl* s)
{
long t = *(long*)s;
*(long*)s = 0L;
return (global::MeldeTo.IGacsGetSettingOptions*)t;
}
/// <summary>
/// Unlike fri, leaves the stored pointer in place and only reinterprets the slot address.
/// </summary>
internal static unsafe global::std.ahh* frj(global::std.yl* s)
{
return (global::std.ahh*)s;
}
/// <summary>
/// Runs fqe on the object first, then frees its 16-byte block only when bit 0 of _Flags is set.
/// Flags 1 or 3 free the block, while 0 or 2 only clean up. Once the block is freed, the returned
/// address no longer refers to live storage.
/// </summary>
internal static unsafe void* frv(global::std.tq* s, uint _Flags)
{
fqe((global::std.ahf*)s);
if ((_Flags & 1u) != 0u)
{
delete((void*)s, 16UL);
}
return (void*)s;
}
/// <summary>
/// Has the same shape as frv, with fpv as the cleanup step and the same 16-byte size.
/// </summary>
internal static unsafe void* frw(global::std.tt* s, uint _Flags)
{
fpv((global::std.ahe*)s);
if ((_Flags & 1u) != 0u)
{
delete((void*)s, 16UL);
}
return (void*)s;
}
/// <summary>
/// Forwards to evt with s viewed as aaa. fsd does the same for ail, and fsc forwards aik to fqe.
/// </summary>
internal static unsafe void fsb(global::std.aij* s)
{
evt((global::std.aaa*)s);
}
internal static unsafe void fsc(global::std.aik* s)
{
fqe((global::std.ahf*)s);
}
internal static unsafe void fsd(global::std.ail* s)
{
evt((global::std.aaa*)s);
}
/// <summary>
/// Returns _Tid as given; _Ut is never read.
/// </summary>
internal static unsafe global::MeldeTo.CLI.acn** fse(global::MeldeTo.CLI.acn** _Tid, global::std.afb* _Ut)
{
return _Tid;
}
/// <summary>
/// Ignores _Tid and loads the aco pointer that ftx wrote into the first field of _Ut.
/// </summary>
internal static unsafe global::std.aco* fsf(global::std.mn* _Tid, global::std.afb* _Ut)
{
return (global::std.aco*)(*(long*)_Ut);
}
internal static unsafe global::MeldeTo.CLI.acy** fsh(global::MeldeTo.CLI.acy** _Tid, global::std.afd* _Ut)
{
return _Tid;
}
/// <summary>
/// Reads back the acz pointer that fjh or fua stored in afd.
/// </summary>
internal static unsafe global::std.acz* fsi(global::std.mn* _Tid, global::std.afd* _Ut)
{
return (global::std.acz*)(*(long*)_Ut);
}
internal static unsafe global::MeldeTo.CLI.adj** fsk(global::MeldeTo.CLI.adj** _Tid, global::std.aff* _Ut)
{
return _Tid;
}
/// <summary>
/// Reads back the adk pointer that fjm or fud stored.
/// </summary>
internal static unsafe global::std.adk* fsl(global::std.mn* _Tid, global::std.aff* _Ut)
{
return (global::std.adk*)(*(long*)_Ut);
}
internal static unsafe global::MeldeTo.CLI.aeb** fsn(global::MeldeTo.CLI.aeb** _Tid, global::std.afh* _Ut)
{
return _Tid;
}
/// <summary>
/// Reads back the mk pointer that fjt or fug stored.
/// </summary>
internal static unsafe global::std.mk* fso(global::std.mn* _Tid, global::std.afh* _Ut)
{
return (global::std.mk*)(*(long*)_Ut);
}
internal static unsafe global::MeldeTo.CLI.afw** fsq(global::MeldeTo.CLI.afw** _Tid, global::std.afy* _Ut)
{
return _Tid;
}
/// <summary>
/// Reads back the aat pointer that flf or fvf stored.
/// </summary>
internal static unsafe global::std.aat* fsr(global::std.mn* _Tid, global::std.afy* _Ut)
{
return (global::std.aat*)(*(long*)_Ut);
}
internal static unsafe global::MeldeTo.CLI.aey** fst(global::MeldeTo.CLI.aey** _Tid, global::std.aga* _Ut)
{
return _Tid;
}
/// <summary>
/// Reads back the aar pointer that fll or fvi stored.
/// </summary>
internal static unsafe global::std.aar* fsu(global::std.mn* _Tid, global::std.aga* _Ut)
{
return (global::std.aar*)(*(long*)_Ut);
}
/// <summary>
/// Like fjp, but passes __param0 to gbl without the extra local copy.
/// </summary>
internal static unsafe global::std.adp* fsw(global::std.adp* s, global::std.abt __param0)
{
gbl((global::std.adq*)s, __param0);
return s;
}
internal static unsafe global::MeldeTo.CLI.ahi** fsy(global::MeldeTo.CLI.ahi** _Tid, global::std.aga* _Ut)
{
return _Tid;
}
/// <summary>
/// Views the tuple at offset 0 as mn. fte, ftj and ftn do the same for their tuple types.
/// </summary>
internal static unsafe global::std.mn* fsz(global::std.ahj* _Tuple)
{
return (global::std.mn*)_Tuple;
}
internal static unsafe global::std.ahm* ftc(global::std.ahm* _Arg)
{
return _Arg;
}
internal static unsafe global::MeldeTo.CLI.ahk** ftd(global::MeldeTo.CLI.ahk** _Tid, global::std.ahm* _Ut)
{
return _Tid;
}
internal static unsafe global::std.mn* fte(global::std.ahl* _Tuple)
{
return (global::std.mn*)_Tuple;
}
/// <summary>
/// Reads back the aas pointer that fkl or fup stored.
/// </summary>
internal static unsafe global::std.aas* ftf(global::std.mn* _Tid, global::std.ahm* _Ut)
{
return (global::std.aas*)(*(long*)_Ut);
}
internal static unsafe global::MeldeTo.CLI.ahn** fti(global::MeldeTo.CLI.ahn** _Tid, global::std.afy* _Ut)
{
return _Tid;
}
internal static unsafe global::std.mn* ftj(global::std.aho* _Tuple)
{
return (global::std.mn*)_Tuple;
}
internal static unsafe global::MeldeTo.CLI.ahp** ftm(global::MeldeTo.CLI.ahp** _Tid, global::std.afy* _Ut)
{
return _Tid;
}
internal static unsafe global::std.mn* ftn(global::std.ahq* _Tuple)
{
return (global::std.mn*)_Tuple;
}
internal static unsafe global::std.aht* ftq(global::std.aht* _Arg)
{
return _Arg;
}
internal static unsafe global::MeldeTo.CLI.ahr** ftr(global::MeldeTo.CLI.ahr** _Tid, global::std.aht* _Ut)
{
return _Tid;
}
internal static unsafe global::std.mn* fts(global::std.ahs* _Tuple)
{
return (global::std.mn*)_Tuple;
}
/// <summary>
/// Reads back the aau pointer that flb or fvc stored.
/// </summary>
internal static unsafe global::std.aau* ftt(global::std.mn* _Tid, global::std.aht* _Ut)
{
return (global::std.aau*)(*(long*)_Ut);
}
internal static unsafe global::MeldeTo.IGacsGetSettingOptions** ftw(global::MeldeTo.IGacsGetSettingOptions** _Arg)
{
return _Arg;
}
/// <summary>
/// Stores _This_arg into s and returns s. The tag is never read, so the result matches the
/// two-argument store for the same types.
/// </summary>
internal static unsafe global::std.afb* ftx(global::std.afb* s, global::std._Exact_args_t _Tag, global::std.aco* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
/// <summary>
/// Reports true without looking at _Arg, null included. The result is marshalled as a one-byte
/// value.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool fty(global::std.acx* _Arg)
{
return true;
}
internal static unsafe global::std.afd* fua(global::std.afd* s, global::std._Exact_args_t _Tag, global::std.acz* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
/// <summary>
/// Returns the same constant true as fty, as do fue, fuh, fvg and fvj.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool fub(global::std.adi* _Arg)
{
return true;
}
internal static unsafe global::std.aff* fud(global::std.aff* s, global::std._Exact_args_t _Tag, global::std.adk* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool fue(global::std.ads* _Arg)
{
return true;
}
internal static unsafe global::std.afh* fug(global::std.afh* s, global::std._Exact_args_t _Tag, global::std.mk* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool fuh(global::std.aec* _Arg)
{
return true;
}
internal static unsafe global::MeldeTo.CLI.ahi** fuk(global::MeldeTo.CLI.ahi** _Arg)
{
return _Arg;
}
internal static unsafe global::std.afr* ful(global::std.afr* _Arg)
{
return _Arg;
}
internal static unsafe global::MeldeTo.CLI.ahk** fuo(global::MeldeTo.CLI.ahk** _Arg)
{
return _Arg;
}
internal static unsafe global::std.ahm* fup(global::std.ahm* s, global::std.aas* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
internal static unsafe global::std.afs* fuq(global::std.afs* _Arg)
{
return _Arg;
}
internal static unsafe global::MeldeTo.CLI.ahn** fut(global::MeldeTo.CLI.ahn** _Arg)
{
return _Arg;
}
internal static unsafe global::std.aft* fuu(global::std.aft* _Arg)
{
return _Arg;
}
internal static unsafe global::MeldeTo.CLI.ahp** fux(global::MeldeTo.CLI.ahp** _Arg)
{
return _Arg;
}
internal static unsafe global::std.afu* fuy(global::std.afu* _Arg)
{
return _Arg;
}
internal static unsafe global::MeldeTo.CLI.ahr** fvb(global::MeldeTo.CLI.ahr** _Arg)
{
return _Arg;
}
internal static unsafe global::std.aht* fvc(global::std.aht* s, global::std.aau* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
internal static unsafe global::std.afv* fvd(global::std.afv* _Arg)
{
return _Arg;
}
internal static unsafe global::std.afy* fvf(global::std.afy* s, global::std._Exact_args_t _Tag, global::std.aat* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool fvg(global::std.aeu* _Arg)
{
return true;
}
internal static unsafe global::std.aga* fvi(global::std.aga* s, global::std._Exact_args_t _Tag, global::std.aar* _This_arg)
{
*(long*)s = (long)_This_arg;
return s;
}
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool fvj(global::std.aez* _Arg)
{
return true;
}
/// <summary>
/// Forwards to gcw with the index advanced by one and _Obj viewed as cm. For example, _Idx 0
/// reaches gcw as 1, while ulong.MaxValue wraps to 0 in an unchecked context.
/// </summary>
internal static unsafe void fvn(ulong _Idx, global::std.afo* _Obj, global::std.cm.__l3.aia* _Func)
{
gcw(_Idx + 1UL, _Func, (global::std.cm*)_Obj);
}
/// <summary>
/// Applies the same +1 forwarding for cl through gcx.
/// </summary>
internal static unsafe void fvo(ulong _Idx, global::std.afl* _Obj, global::std.cl.__l3.aib* _Func)
{
gcx(_Idx + 1UL, _Func, (global::std.cl*)_Obj);
}
internal static unsafe void fvp(ulong _Idx, global::std.afi* _Obj, global::std.ck.__l3.aic* _Func)
{
gcy(_Idx + 1UL, _Func, (global::std.ck*)_Obj);
}
internal static unsafe global::std.aex* fvq(global::std.aex* _Arg)
{
return _Arg;
}
/// <summary>
/// Applies the same +1 forwarding for co through gda.
/// </summary>
internal static unsafe void fvs(ulong _Idx, global::std.aev* _Obj, global::std.co.__l3.aid* _Func)
{
gda(_Idx + 1UL, _Func, (global::std.co*)_Obj);
}
internal static unsafe void fvu(ulong _Idx, global::std.adu* _Obj, global::std.cq.__l3.aie* _Func)
{
gdb(_Idx + 1UL, _Func, (global::std.cq*)_Obj);
}
internal static unsafe global::std.adn* fvw(global::std.adn* _Arg)
{
return _Arg;
}
/// <summary>
/// Applies the same +1 forwarding for cp through gdd, and the two methods below do likewise for cr
/// and cs.
/// </summary>
internal static unsafe void fvy(ulong _Idx, global::std.adl* _Obj, global::std.cp.__l3.aif* _Func)
{
gdd(_Idx + 1UL, _Func, (global::std.cp*)_Obj);
}
internal static unsafe void fwa(ulong _Idx, global::std.ada* _Obj, global::std.cr.__l3.aig* _Func)
{
gde(_Idx + 1UL, _Func, (global::std.cr*)_Obj);
}
internal static unsafe void fwc(ulong _Idx, global::std.acq* _Obj, global::std.cs.__l3.aih* _Func)
{
gdf(_Idx + 1UL, _Func, (global::std.cs*)_Obj);
}
/// <summary>
/// Swaps in a new pointer and returns the one it replaces. If *_Val holds A and *_New_val holds B,
/// *_Val becomes B and A is returned, while *_New_val is left as is. The read and the write are
/// separate steps, so the exchange is not atomic.
/// </summary>
internal static unsafe global::MeldeTo.IGacsGetSettingOptions* fwd(global::MeldeTo.IGacsGetSettingOptions** _Val, global::MeldeTo.IGacsGetSettingOptions** _New_val)
{
global::MeldeTo.IGacsGetSettingOptions* s = (global::MeldeTo.IGacsGetSettingOptions*)(*(long*)_Val);
*(long*)_Val = *(long*)_New_val;
return s;
}
/// <summary>
/// Performs the same exchange, with the new value taken through a void** slot.
/// </summary>
internal static unsafe global::MeldeTo.IGacsGetSettingOptions* fwe(global::MeldeTo.IGacsGetSettingOptions** _Val, void** _New_val)
{
global::MeldeTo.IGacsGetSettingOptions* s = (global::MeldeTo.IGacsGetSettingOptions*)(*(long*)_Val);
*(long*)_Val = *(long*)_New_val;
return s;
}
/// <summary>
/// Does no cleanup of its own. When _Dealloc is true it frees the 32-byte block at s; otherwise it
/// returns without touching memory.
/// </summary>
internal static unsafe void fwf(global::std.aix* s, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
{
if (_Dealloc)
{
delete((void*)s, 32UL);
}
}
/// <summary>
/// Performs the same conditional 32-byte free as fwf.
/// </summary>
internal static unsafe void fwl(global::std.aiw* s, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
{
if (_Dealloc)
{
delete((void*)s, 32UL);
}
}
internal static unsafe void fwr(global::std.aiv* s, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
{
if (_Dealloc)
{
delete((void*)s, 32UL);
}
}
internal static unsafe void fwx(global::std.aiu* s, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
{
if (_Dealloc)
{
delete((void*)s, 32UL);
}
}
internal static unsafe void fxd(global::std.ait* s, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
{
if (_Dealloc)
{
delete((void*)s, 32UL);
}
}
/// <summary>
/// Ends the run of 32-byte conditional frees; with _Dealloc false, s stays allocated.
/// </summary>
internal static unsafe void fxj(global::std.ais* s, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
{
if (_Dealloc)
{
delete((void*)s, 32UL);
}
}
/// <summary>
/// Recovers the GetAnySetting callback from the handle stored by fxs. It works only between fxs and
/// fxr.
/// </summary>
[SecuritySafeCritical]
internal static unsafe global::MeldeTo.CLI.GacsGetAnySettingCallbackCLI fxq(global::msclr.ajb* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
return (global::MeldeTo.CLI.GacsGetAnySettingCallbackCLI)handle.Target;
}
/// <summary>
/// Frees the handle stored by fxs and zeroes the slot.
/// </summary>
[DebuggerStepThrough, SecurityCritical]
internal static unsafe void fxr(global::msclr.ajb* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
internal static unsafe global::msclr.ajb* fxs(global::msclr.ajb* s, global::MeldeTo.CLI.GacsGetAnySettingCallbackCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
/// <summary>
/// Recovers the JSON-setting callback that fxx stored. It is valid only until fxw runs.
/// </summary>
[SecuritySafeCritical]
internal static unsafe global::MeldeTo.CLI.GacsGetJsonSettingCallbackCLI fxv(global::msclr.ajc* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
return (global::MeldeTo.CLI.GacsGetJsonSettingCallbackCLI)handle.Target;
}
[SecurityCritical, DebuggerStepThrough]
internal static unsafe void fxw(global::msclr.ajc* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
/// <summary>
/// Allocates the handle that fxv reads and fxw frees.
/// </summary>
internal static unsafe global::msclr.ajc* fxx(global::msclr.ajc* s, global::MeldeTo.CLI.GacsGetJsonSettingCallbackCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
/// <summary>
/// Recovers the string-setting callback stored by fyc, which fyb later frees.
/// </summary>
[SecuritySafeCritical]
internal static unsafe global::MeldeTo.CLI.GacsGetStringSettingCallbackCLI fya(global::msclr.ajd* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
return (global::MeldeTo.CLI.GacsGetStringSettingCallbackCLI)handle.Target;
}
[DebuggerStepThrough, SecurityCritical]
internal static unsafe void fyb(global::msclr.ajd* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
internal static unsafe global::msclr.ajd* fyc(global::msclr.ajd* s, global::MeldeTo.CLI.GacsGetStringSettingCallbackCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
/// <summary>
/// Recovers the int-setting callback stored by fyh, which fyg later frees.
/// </summary>
[SecuritySafeCritical]
internal static unsafe global::MeldeTo.CLI.GacsGetIntSettingCallbackCLI fyf(global::msclr.aje* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
return (global::MeldeTo.CLI.GacsGetIntSettingCallbackCLI)handle.Target;
}
[DebuggerStepThrough, SecurityCritical]
internal static unsafe void fyg(global::msclr.aje* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
internal static unsafe global::msclr.aje* fyh(global::msclr.aje* s, global::MeldeTo.CLI.GacsGetIntSettingCallbackCLI t)
{
nint d = (nint)GCHandle.Alloc((object)t);
*(long*)s = d.ToInt64();
return s;
}
/// <summary>
/// Recovers the bool-setting callback. The slot must still hold a live handle, so this must run
/// before fyl.
/// </summary>
[SecuritySafeCritical]
internal static unsafe global::MeldeTo.CLI.GacsGetBoolSettingCallbackCLI fyk(global::msclr.ajf* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
return (global::MeldeTo.CLI.GacsGetBoolSettingCallbackCLI)handle.Target;
}
/// <summary>
/// Frees the bool-setting handle and zeroes the slot, which ends any further use of fyk on it.
/// </summary>
[DebuggerStepThrough, SecurityCritical]
internal static unsafe void fyl(global::msclr.ajf* s)
{
nint t = new global::System.IntPtr(*(long*)s);
GCHandle handle = (GCHandle)t;
handle.Free();
*(long*)s = 0L;
}
}
