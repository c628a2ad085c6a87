/*
 * Helpers that let managed code hold and move native objects: GCHandle slots keep managed
 * interface objects reachable from native memory, and pointer-sized slots are set, exchanged or
 * released. Destructor wrappers optionally free their own 16-byte block, and size helpers bound a
 * count before multiplying it into a byte size. Enum converters map store types both ways, and
 * time helpers scale a stored count by 10,000,000 per second. Each GCHandle slot follows one
 * order: an allocating method writes the handle into the slot's first eight bytes, setters and
 * getters use it, and a freeing method frees it and zeroes the slot. Many methods only return or
 * reinterpret their argument.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using Microsoft.VisualC;
using msclr;

internal partial class Module1
{
	/// <summary>
	/// Native release entry point; every call in this class passes the byte count with the pointer,
	/// such as 56 for the response object in huy and 16 for the blocks freed by the destructor
	/// wrappers.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern unsafe void delete(void* p0, ulong p1);

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe msclr.bed* hto(msclr.bed* s, MeldeTo.CLI.IGalretiaAuthenticatingHttpDelegateCLI t)
	{
		// Reads the handle stored in the first eight bytes of s, so htq must already have filled
		// the slot; after htp the slot is zero and holds no handle.
		GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)s);
		// Retargets the existing handle in place, so no new handle is allocated and the slot value
		// stays the same.
		gcHandle.Target = t;
		return s;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void htp(msclr.bed* s)
	{
		// Frees the handle and then zeroes the slot, so the slot afterwards holds no handle value.
		GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)s);
		gcHandle.Free();
		*(long*)s = 0L;
	}

	internal static unsafe msclr.bed* htq(msclr.bed* s, MeldeTo.CLI.IGalretiaAuthenticatingHttpDelegateCLI t)
	{
		// Allocates a normal handle that keeps t reachable until it is freed and writes its
		// pointer-sized value into the slot; whatever the slot held before is overwritten without
		// being read.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
		*(long*)s = (long)intPtr.ToPointer();
		return s;
	}

	internal static unsafe void htr(std.bee* s)
	{
		huq(s);
	}

	internal static unsafe std.pl* htx(std.pl* s, GalretiaUtils.GalretiaError* _Ptr)
	{
		*(long*)s = (long)_Ptr;
		return s;
	}

	/// <summary>
	/// Returns its argument unchanged; the many one-line methods of this shape below do the same
	/// for their own pointer types.
	/// </summary>
	internal static unsafe std.pr* hty(std.pr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.nf* htz(std.nf* s, std._One_then_variadic_args_t __unnamed000, std.pr* _Val1, GalretiaUtils.GalretiaError** t)
	{
		*(long*)s = *(long*)t;
		return s;
	}

	internal static unsafe std.nc* hua(std.nc* s, std._Zero_then_variadic_args_t A_0)
	{
		*(long*)s = 0L;
		return s;
	}

	internal static unsafe GalretiaNetworking.HttpResponse* hub(GalretiaNetworking.HttpResponse* _Arg)
	{
		return _Arg;
	}

	internal static unsafe a.avn* huc(a.avn* _Arg)
	{
		return _Arg;
	}

	internal static unsafe int* hud(int* _Arg)
	{
		return _Arg;
	}

	internal static unsafe a.bea* hue(a.bea* _Arg)
	{
		return _Arg;
	}

	internal static unsafe a.beb* huf(a.beb* _Arg)
	{
		return _Arg;
	}

	internal static unsafe MeldeTo.CLI.IGalretiaAuthenticatingHttpDelegateCLI* hug(MeldeTo.CLI.IGalretiaAuthenticatingHttpDelegateCLI* _Arg)
	{
		return _Arg;
	}

	internal static unsafe MeldeTo.CLI.NativeAuthenticatedHttpDelegateAdapter* hui(MeldeTo.CLI.NativeAuthenticatedHttpDelegateAdapter* _Val)
	{
		return _Val;
	}

	internal static unsafe std.pr* huu(std.pz* s)
	{
		return (std.pr*)s;
	}

	internal static unsafe GalretiaUtils.GalretiaError* huv(std.pl* s)
	{
		// Release pattern: returns the stored pointer and leaves the slot zero, so only the caller
		// holds it afterwards; an empty slot yields null.
		long result = *(long*)s;
		*(long*)s = 0L;
		return (GalretiaUtils.GalretiaError*)result;
	}

	internal static unsafe std.pr* huw(std.pl* s)
	{
		return (std.pr*)s;
	}

	internal static unsafe void huy(std.lw* s, GalretiaNetworking.HttpResponse* _Ptr)
	{
		// The new pointer is written before the old object is torn down, so s already holds _Ptr
		// while dlr runs on the previous value.
		GalretiaNetworking.HttpResponse* value = (GalretiaNetworking.HttpResponse*)*(long*)s;
		*(long*)s = (long)_Ptr;
		// A null previous value is skipped, so resetting an empty slot only writes _Ptr; otherwise
		// dlr runs on the old object before its 56 bytes are released.
		if (value != null)
		{
			dlr(value);
			delete((void*)value, 56uL);
		}
	}

	internal static unsafe std.mh* hva(std.mh* s, std.pr* A_0)
	{
		// Returns s without reading A_0; hvn, hgy, hwk, hhe, ieo and ihg follow the same shape.
		return s;
	}

	internal static unsafe std.pz* hvb(std.pz* s, std._Zero_then_variadic_args_t __unnamed000, GalretiaUtils.GalretiaError** t)
	{
		*(long*)s = *(long*)t;
		return s;
	}

	internal static unsafe GalretiaUtils.GalretiaError** hvc(GalretiaUtils.GalretiaError** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void hvd(MeldeTo.CLI.NativeAuthenticatedHttpDelegateAdapter* _Obj, MeldeTo.CLI.IGalretiaAuthenticatingHttpDelegateCLI* s)
	{
		hsx(_Obj, *s);
	}

	internal static unsafe std.bec* hvf(std.bec* _Arg)
	{
		return _Arg;
	}

	internal static unsafe GalretiaUtils.GalretiaError* hvh(GalretiaUtils.GalretiaError** _Val, void** _New_val)
	{
		// Exchange: writes the new pointer-sized value and returns the old one, e.g. a slot
		// holding A given B ends holding B and returns A.
		long value = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (GalretiaUtils.GalretiaError*)value;
	}

	internal static unsafe GalretiaNetworking.HttpResponse* hvi(GalretiaNetworking.HttpResponse** _Val, GalretiaNetworking.HttpResponse** _New_val)
	{
		// Same exchange as hvh for response pointers; the old value is returned, not freed.
		long value = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (GalretiaNetworking.HttpResponse*)value;
	}

	internal static unsafe std.nw* hvn(std.nw* s, std.nw* _Al)
	{
		return s;
	}

	[SpecialName]
	internal static unsafe std.nw* hgy(std.nw* s, std.nw* A_0)
	{
		return s;
	}

	internal static unsafe GalretiaUtils.GalretiaError** hvo(GalretiaUtils.GalretiaError** _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.nw* hvp(std.nw* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.hz* hvv(std.no* s, std.hz* t)
	{
		return t;
	}

	internal static unsafe std.nz* hvz(std.no* s, std.oh* _Val)
	{
		// Reads the first eight bytes of s as the head value and passes it to hwe with s viewed as
		// std.nw; hwb below makes the identical call.
		long head = *(long*)s;
		return hwe((std.nw*)s, head, _Val);
	}

	internal static unsafe std.nz* hwb(std.no* s, std.oh* t)
	{
		long head = *(long*)s;
		return hwe((std.nw*)s, head, t);
	}

	internal static unsafe std.oh* hwd(std.oh* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void hwf(std.nv* s, std.nz* _Ptr)
	{
	}

	internal static unsafe void hwg(std.nw* __unnamed000, std.oh* _Ptr, std.oh* s)
	{
		hwh(_Ptr, s);
	}

	internal static unsafe std.om* hwk(std.om* s, std.om* _Al)
	{
		return s;
	}

	[SpecialName]
	internal static unsafe std.om* hhe(std.om* s, std.om* A_0)
	{
		return s;
	}

	internal static unsafe std.om* hwl(std.om* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.fn** hwm(std.fn** _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.fn* hwo(std.fn** _It)
	{
		return (std.fn*)*(long*)_It;
	}

	internal static unsafe void hwp(std.bel* s)
	{
		// dsn is called only when the stored value is non-zero, so an empty slot is a no-op.
		if (*(long*)s != 0L)
		{
			dsn(*(long*)s);
		}
	}

	internal static unsafe void hwq(std.oj* s, ulong _Newcapacity)
	{
		// Capacities above this bound call hfw before hwt is reached; at or below it the request
		// goes straight to hwt.
		if (_Newcapacity > 576460752303423487uL)
		{
			hfw();
		}
		hwt(s, _Newcapacity);
	}

	internal static unsafe std.fn** hwr(std.fn** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void hwu(std.om* __unnamed000, std.fn* _Ptr, std.fn* s)
	{
		ddo(_Ptr, s);
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, h.__clr_placement_new_t __unnamed002)
	{
		// Placement form: the size is ignored and no memory is obtained, the caller-supplied
		// _Where is returned; the other @new overloads behave the same for their tag types.
		return _Where;
	}

	internal static unsafe void hwx(std.vb* s)
	{
		hyh((std.vz*)s);
	}

	internal static unsafe void hxa(MeldeTo.IGalretiaHttpHeaderProviderService* s)
	{
	}

	internal static unsafe void* hxj(std.tv* s, uint A_0)
	{
		// Cleanup always runs first; bit 0 of A_0 then decides whether the 16-byte block at s is
		// also released. For A_0 = 1 both happen, for A_0 = 0 only the cleanup, and s is returned
		// either way.
		eks((std.vy*)s);
		if ((A_0 & 1) != 0)
		{
			delete((void*)s, 16uL);
		}
		return s;
	}

	internal static unsafe void hxn(std.bew* s)
	{
		hyf((std.bey*)s);
	}

	[SecuritySafeCritical]
	internal static unsafe MeldeTo.CLI.IGalretiaHttpHeaderProviderServiceCLI hxo(msclr.bex* s)
	{
		// Reads the handle's target and casts it; a target of another type makes the cast throw
		// InvalidCastException.
		GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)s);
		return (MeldeTo.CLI.IGalretiaHttpHeaderProviderServiceCLI)gcHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe msclr.bex* hxp(msclr.bex* s, MeldeTo.CLI.IGalretiaHttpHeaderProviderServiceCLI t)
	{
		// Same retargeting as hto, for the header provider slot.
		GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)s);
		gcHandle.Target = t;
		return s;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void hxq(msclr.bex* s)
	{
		// Frees the header provider handle and zeroes the slot, mirroring htp.
		GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)s);
		gcHandle.Free();
		*(long*)s = 0L;
	}

	internal static unsafe msclr.bex* hxr(msclr.bex* s, MeldeTo.CLI.IGalretiaHttpHeaderProviderServiceCLI t)
	{
		// Allocates the header provider handle, mirroring htq; prior slot contents are
		// overwritten.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
		*(long*)s = (long)intPtr.ToPointer();
		return s;
	}

	internal static unsafe void hxs(std.vz* s)
	{
		hyh(s);
	}

	internal static unsafe MeldeTo.CLI.IGalretiaHttpHeaderProviderServiceCLI* hxx(MeldeTo.CLI.IGalretiaHttpHeaderProviderServiceCLI* _Arg)
	{
		return _Arg;
	}

	internal static unsafe MeldeTo.CLI.NativeHttpHeaderProviderServiceAdapter* hxz(MeldeTo.CLI.NativeHttpHeaderProviderServiceAdapter* _Val)
	{
		return _Val;
	}

	internal static unsafe void hyk(MeldeTo.CLI.NativeHttpHeaderProviderServiceAdapter* _Obj, MeldeTo.CLI.IGalretiaHttpHeaderProviderServiceCLI* s)
	{
		hxb(_Obj, *s);
	}

	internal static unsafe std.bew* hym(std.bew* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, aa.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static MeldeTo.CLI.GacsStoreTypeCLI hyr(MeldeTo.GacsStoreType nativeType)
	{
		// Maps each of the three native store types to the managed value of the same name; any
		// other value, including an integer cast to the enum, throws ArgumentException.
		switch (nativeType)
		{
		case MeldeTo.GacsStoreType.StorefrontOnPrem:
			return MeldeTo.CLI.GacsStoreTypeCLI.StorefrontOnPrem;
		case MeldeTo.GacsStoreType.StorefrontCloud:
			return MeldeTo.CLI.GacsStoreTypeCLI.StorefrontCloud;
		case MeldeTo.GacsStoreType.CustomPortal:
			return MeldeTo.CLI.GacsStoreTypeCLI.CustomPortal;
		default:
			throw new ArgumentException("Unknown native store type");
		}
	}

	internal static MeldeTo.GacsStoreType hys(MeldeTo.CLI.GacsStoreTypeCLI managedType)
	{
		// Inverse of hyr, so a round trip through both returns the input for the three named
		// members.
		switch (managedType)
		{
		case MeldeTo.CLI.GacsStoreTypeCLI.StorefrontOnPrem:
			return MeldeTo.GacsStoreType.StorefrontOnPrem;
		case MeldeTo.CLI.GacsStoreTypeCLI.StorefrontCloud:
			return MeldeTo.GacsStoreType.StorefrontCloud;
		case MeldeTo.CLI.GacsStoreTypeCLI.CustomPortal:
			return MeldeTo.GacsStoreType.CustomPortal;
		default:
			throw new ArgumentException("Unknown managed store type");
		}
	}

	internal static unsafe void* hza(std.aax* s, uint A_0)
	{
		// Same destructor pattern as hxj: fpm runs, then bit 0 of A_0 decides whether the 16 bytes
		// at s are released.
		fpm((std.ahc*)s);
		if ((A_0 & 1) != 0)
		{
			delete((void*)s, 16uL);
		}
		return s;
	}

	internal static unsafe std.bfl* hzb(std.bfl* s, GalretiaNetworking.UrlComponents* _Right)
	{
		hzq((std.bfq*)s, _Right);
		return s;
	}

	internal static unsafe std.bfr* hzc(std.bfr* _Arg)
	{
		return _Arg;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool hzf(std.aax* s)
	{
		// True when the stored pointer is non-zero; the U1 marshalling returns the result as a
		// single byte.
		return *(long*)s != 0L;
	}

	internal static unsafe GalretiaNetworking.UrlComponents* hzp(GalretiaNetworking.UrlComponents* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.bfk* hzr(std.bfk* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.bfk* hzx(std.bfw* s)
	{
		return (std.bfk*)s;
	}

	internal static unsafe MeldeTo.IGacsStore* hzz(std.bfr* s)
	{
		// Release pattern: hands the stored pointer to the caller and zeroes the slot.
		long result = *(long*)s;
		*(long*)s = 0L;
		return (MeldeTo.IGacsStore*)result;
	}

	internal static unsafe MeldeTo.IGacsStore* iaa(std.bfr* s)
	{
		// Reads the pointer without clearing it, unlike hzz, so s keeps holding it.
		return (MeldeTo.IGacsStore*)*(long*)s;
	}

	internal static unsafe std.bfk* iab(std.bfr* s)
	{
		return (std.bfk*)s;
	}

	internal static unsafe void iaf(std.bfv* s)
	{
	}

	internal static unsafe std.bfk* iah(std.bfk* _Val)
	{
		return _Val;
	}

	internal static unsafe std.bfk* iai(std.bfk* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.bfw* iaj(std.bfw* s, std._One_then_variadic_args_t __unnamed000, std.bfk* _Val1, MeldeTo.IGacsStore** t)
	{
		*(long*)s = *(long*)t;
		return s;
	}

	internal static unsafe MeldeTo.IGacsStore* iak(MeldeTo.IGacsStore** _Val, void** _New_val)
	{
		// Exchange: stores the new value and returns the previous store pointer.
		long value = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (MeldeTo.IGacsStore*)value;
	}

	internal static unsafe std.bfk* nou(std.bfw* s)
	{
		return (std.bfk*)s;
	}

	internal static unsafe std.fr* ial(std.fr* s, std.fr* _Right)
	{
		// The identity check skips both calls when an object is assigned to itself, so iar never
		// runs on the source that dnw then reads.
		if ((long)s != (long)_Right)
		{
			iar((std.gp*)s);
			dnw((std.gp*)s, (std.gp*)_Right);
		}
		return s;
	}

	internal static unsafe void iam(GalretiaNetworking.UrlComponents* _Obj, GalretiaNetworking.UrlComponents* s)
	{
		nim(_Obj, s);
	}

	internal static unsafe MeldeTo.IGacsStore** ian(MeldeTo.IGacsStore** _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.gp* iao(std.gp* s, std.gp* _Right)
	{
		// Same self-assignment guard as ial, written as an early return.
		if ((long)s == (long)_Right)
		{
			return s;
		}
		iar(s);
		dnw(s, _Right);
		return s;
	}

	internal static unsafe std.gp* iap(std.gp* _Val)
	{
		return _Val;
	}

	internal static unsafe void iaq(std.hv* _Left, std.hv* _Right)
	{
	}

	internal static unsafe std.hz* nhw(std.gp* s)
	{
		return (std.hz*)s;
	}

	internal static unsafe std.hz* nhz(std.iu* s)
	{
		return (std.hz*)s;
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, p.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void iax(std.hk* s)
	{
	}

	internal static unsafe void iay(std.ho* s)
	{
	}

	internal static unsafe std.hr* iaz(std.hr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void ibc(std.ho._Bxty* s)
	{
	}

	internal static unsafe std.hr* ibe(std.fo* s)
	{
		return (std.hr*)s;
	}

	internal static unsafe std.hr* ibi(std.hr* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void ibk(char** _Obj, char** s)
	{
		*(long*)_Obj = *(long*)s;
	}

	internal static unsafe char* ibl(char* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe std.ho* ibm(std.ho* _Val)
	{
		return _Val;
	}

	internal static unsafe void ibn(char** _Obj, char** s)
	{
		*(long*)_Obj = *(long*)s;
	}

	internal static unsafe std.hr* ibp(std.hk* s)
	{
		return (std.hr*)s;
	}

	internal static unsafe void ibq(std.ho._Bxty* s)
	{
	}

	internal static unsafe void ibr(std.ho* s)
	{
	}

	internal static unsafe std.hr* ibu(std.hr* s, std.hr* _Al)
	{
		return s;
	}

	internal static unsafe std.hr* noz(std.fo* s)
	{
		return (std.hr*)s;
	}

	internal static unsafe void ibv(std.fo* s, std.fo* _Right)
	{
	}

	internal static unsafe ulong ibx(std.fo* s)
	{
		// Returns this fixed value regardless of s.
		return 9223372036854775806uL;
	}

	internal static unsafe void iby(std.hr* _Al, char* _Old_ptr, ulong _Capacity)
	{
		// Releases the capacity plus one 2-byte char, e.g. capacity 7 gives 7 * 2 + 2 = 16 bytes.
		delete((void*)_Old_ptr, _Capacity * 2uL + 2uL);
	}

	/// <summary>
	/// Copies one 16-bit char from _Right to _Left.
	/// </summary>
	internal static unsafe void ibz(char* _Left, char* _Right)
	{
		*(ushort*)_Left = *(ushort*)_Right;
	}

	internal static unsafe char** icb(char** _Val)
	{
		return _Val;
	}

	internal static unsafe char** icc(char** _Arg)
	{
		return _Arg;
	}

	internal static unsafe char** icd(char** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void ice(char** _Obj)
	{
	}

	internal static unsafe std.hr* npa(std.hk* s)
	{
		return (std.hr*)s;
	}

	internal static unsafe ulong icg(std.hr* A_0)
	{
		// Returns this fixed value regardless of the argument.
		return 9223372036854775807uL;
	}

	internal static unsafe void ich(std.hr* s, char* _Ptr, ulong _Count)
	{
		// Byte count is two per char with no extra char, unlike iby, e.g. 10 chars release 20
		// bytes.
		delete((void*)_Ptr, _Count * 2uL);
	}

	internal static ulong icj(ulong _Count)
	{
		// Counts above this bound call dfm before the multiply; at the bound the product is 2^64 -
		// 2, which still fits in a ulong, and e.g. 5 chars give 10 bytes.
		if (_Count > 9223372036854775807uL)
		{
			dfm();
		}
		return _Count * 2uL;
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, w.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void icm(MeldeTo.IGacsRpcChangeObserver* s)
	{
	}

	internal static unsafe void icn(MeldeTo.IGacsSyncObserver* s)
	{
	}

	internal static unsafe void* icw(std.yz* s, uint A_0)
	{
		// Same destructor pattern as hxj, running fop before the optional 16-byte release.
		fop((std.ahg*)s);
		if ((A_0 & 1) != 0)
		{
			delete((void*)s, 16uL);
		}
		return s;
	}

	internal static unsafe void icz(std.bio* s)
	{
		idq((std.biq*)s);
	}

	[SecuritySafeCritical]
	internal static unsafe MeldeTo.CLI.IGacsSyncObserverCLI ida(bip* s)
	{
		// Reads the sync observer handle's target; idb below is identical.
		GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)s);
		return (MeldeTo.CLI.IGacsSyncObserverCLI)gcHandle.Target;
	}

	[SecuritySafeCritical]
	internal static unsafe MeldeTo.CLI.IGacsSyncObserverCLI idb(bip* s)
	{
		GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)s);
		return (MeldeTo.CLI.IGacsSyncObserverCLI)gcHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe bip* idc(bip* s, MeldeTo.CLI.IGacsSyncObserverCLI t)
	{
		// Retargets the existing sync observer handle without allocating a new one.
		GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)s);
		gcHandle.Target = t;
		return s;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void idd(bip* s)
	{
		// Frees the sync observer handle and zeroes the slot.
		GCHandle gcHandle = (GCHandle)new IntPtr(*(long*)s);
		gcHandle.Free();
		*(long*)s = 0L;
	}

	internal static unsafe bip* ide(bip* s, MeldeTo.CLI.IGacsSyncObserverCLI t)
	{
		// Allocates the sync observer handle and writes it into the slot, overwriting prior
		// contents.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
		*(long*)s = (long)intPtr.ToPointer();
		return s;
	}

	internal static unsafe MeldeTo.CLI.IGacsSyncObserverCLI* idh(MeldeTo.CLI.IGacsSyncObserverCLI* _Arg)
	{
		return _Arg;
	}

	internal static unsafe MeldeTo.CLI.NativeSyncObserverAdapter* idj(MeldeTo.CLI.NativeSyncObserverAdapter* _Val)
	{
		return _Val;
	}

	internal static unsafe std.bio* idl(std.bio* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void ids(MeldeTo.CLI.NativeSyncObserverAdapter* _Obj, MeldeTo.CLI.IGacsSyncObserverCLI* s, GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI* t)
	{
		// Dereferences both managed-reference slots and passes the values to ico for _Obj.
		ico(_Obj, *s, *t);
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, bg.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe MeldeTo.MigrationUrl* idy(std.aqb* s)
	{
		// Reads the stored pointer without clearing the slot.
		return (MeldeTo.MigrationUrl*)*(long*)s;
	}

	internal static unsafe void iea(std.aqb* s, MeldeTo.MigrationUrl* _Val)
	{
		ief(s, _Val);
	}

	internal static unsafe MeldeTo.MigrationUrl* iec(MeldeTo.MigrationUrl* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe MeldeTo.MigrationUrl* iee(MeldeTo.MigrationUrl* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.aqd* ieg(std.aqd* _Arg)
	{
		return _Arg;
	}

	internal static unsafe MeldeTo.MigrationUrl* ieh(MeldeTo.MigrationUrl** _Val, void** _New_val)
	{
		// Exchange: stores the new value and returns the previous pointer.
		long value = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (MeldeTo.MigrationUrl*)value;
	}

	internal static unsafe ulong ien(std.aqb* s)
	{
		// Returns this fixed value regardless of s; iez below returns the same value.
		return 461168601842738790uL;
	}

	[SpecialName]
	internal static unsafe std.aqd* ieo(std.aqd* s, std.aqd* A_0)
	{
		return s;
	}

	internal static unsafe MeldeTo.MigrationUrl* ier(MeldeTo.MigrationUrl** _It)
	{
		// Dereferences the iterator slot to the element pointer it holds.
		return (MeldeTo.MigrationUrl*)*(long*)_It;
	}

	internal static unsafe MeldeTo.MigrationUrl* ies(MeldeTo.MigrationUrl* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.aqd* iev(std.aqd* _Arg)
	{
		return _Arg;
	}

	internal static unsafe MeldeTo.MigrationUrl** iew(MeldeTo.MigrationUrl** _Arg)
	{
		return _Arg;
	}

	internal static unsafe ulong iez(std.aqd* A_0)
	{
		return 461168601842738790uL;
	}

	internal static unsafe std.aqd* nob(std.aqb* s)
	{
		return (std.aqd*)s;
	}

	internal static unsafe std.aqd* ieo(std.aqd* s)
	{
		return s;
	}

	internal static unsafe std.aqd* noc(std.aql* s)
	{
		return (std.aqd*)s;
	}

	/// <summary>
	/// Takes a range but does nothing with it.
	/// </summary>
	internal static unsafe void ifi(std.aqb* s, MeldeTo.MigrationUrl* A_0, MeldeTo.MigrationUrl* A_1)
	{
	}

	internal static unsafe MeldeTo.MigrationUrl* ifm(MeldeTo.MigrationUrl* _Val)
	{
		return _Val;
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, j.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* ifn(std.aay* s, uint A_0)
	{
		// Same destructor pattern as hxj, running foz before the optional 16-byte release.
		foz((std.ahb*)s);
		if ((A_0 & 1) != 0)
		{
			delete((void*)s, 16uL);
		}
		return s;
	}

	internal static unsafe MeldeTo.IGacsUser* ifo(std.aay* s)
	{
		// Non-releasing read: the slot keeps the user pointer.
		return (MeldeTo.IGacsUser*)*(long*)s;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ifq(std.aay* s)
	{
		return *(long*)s != 0L;
	}

	internal static unsafe MeldeTo.IGacsUser* ifr(std.bjt* s)
	{
		// Release pattern: returns the user pointer and zeroes the slot, so later ifs checks on it
		// return false.
		long result = *(long*)s;
		*(long*)s = 0L;
		return (MeldeTo.IGacsUser*)result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ifs(std.bjt* s)
	{
		return *(long*)s != 0L;
	}

	internal static unsafe MeldeTo.IGacsUser* ifv(MeldeTo.IGacsUser** _Val, void** _New_val)
	{
		// Exchange: stores the new value and returns the previous user pointer.
		long value = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (MeldeTo.IGacsUser*)value;
	}

	/// <summary>
	/// Stores the raw pointer as the slot's only value, overwriting any earlier one without reading
	/// it.
	/// </summary>
	internal static unsafe std.bjv* iga(std.bjv* s, MeldeTo.IGacsUser* _Ptr_)
	{
		*(long*)s = (long)_Ptr_;
		return s;
	}

	internal static unsafe std.bjx* igb(std.bjw* s)
	{
		return (std.bjx*)s;
	}

	internal static unsafe void ige(std.bju* s)
	{
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, ac.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, az.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe long igf(std.chrono.wc* _Time)
	{
		// Truncates to whole seconds by integer division by 10,000,000, e.g. 25,000,000 gives 2;
		// negative values round toward zero.
		return *(long*)_Time / 10000000L;
	}

	internal static unsafe DateTime ConvertTimePointToDateTime(std.chrono.wc* timePoint)
	{
		// Fractional seconds are dropped before the epoch is added, e.g. 15,000,000 becomes 1
		// second, giving 1970-01-01 00:00:01 UTC.
		long seconds = *(long*)timePoint / 10000000L;
		// The UTC kind makes the returned DateTime a UTC value rather than local time.
		DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		return epoch.AddSeconds((double)seconds);
	}

	internal static unsafe std.chrono.wc* igh(std.chrono.wc* s)
	{
		*(long*)s = 0L;
		return s;
	}

	internal static unsafe std.chrono.vf* igi(std.chrono.vf* s, long* _Val)
	{
		*(long*)s = *_Val;
		return s;
	}

	internal static unsafe std.chrono.vg* igj(std.chrono.vg* s, std.chrono.vf* _Dur)
	{
		*(long*)s = *(long*)_Dur / 10000000L;
		return s;
	}

	internal static unsafe std.chrono.vg* igk(std.chrono.vg* s, long* _Val)
	{
		*(long*)s = *_Val;
		return s;
	}

	internal static unsafe std.chrono.vf* igl(std.chrono.vf* s, std.chrono.vg* _Dur)
	{
		*(long*)s = *(long*)_Dur * 10000000L;
		return s;
	}

	internal static unsafe std.chrono.vf* ign(std.chrono.vf* s)
	{
		*(long*)s = 0L;
		return s;
	}

	internal static unsafe long igo(std.chrono.vg* s)
	{
		return *(long*)s;
	}

	internal static unsafe std.chrono.vf* igp(std.chrono.vf* s, std.chrono.vg* _Dur)
	{
		*(long*)s = *(long*)_Dur * 10000000L;
		return s;
	}

	internal static long igq()
	{
		// Always returns zero regardless of any state.
		return 0L;
	}

	internal static unsafe long igr(std.chrono.vf* s)
	{
		return *(long*)s;
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, ar.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe MeldeTo.ServiceURL* igv(std.yy* s)
	{
		// Reads the stored pointer without clearing the slot.
		return (MeldeTo.ServiceURL*)*(long*)s;
	}

	internal static unsafe void igw(std.yy* s, MeldeTo.ServiceURL* _Val)
	{
		iha(s, _Val);
	}

	internal static unsafe MeldeTo.ServiceURL* igy(MeldeTo.ServiceURL* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe MeldeTo.ServiceURL* igz(MeldeTo.ServiceURL* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.apf* ihb(std.apf* _Arg)
	{
		return _Arg;
	}

	internal static unsafe MeldeTo.ServiceURL* ihc(MeldeTo.ServiceURL** _Val, void** _New_val)
	{
		// Exchange: stores the new value and returns the previous pointer.
		long value = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (MeldeTo.ServiceURL*)value;
	}

	[SpecialName]
	internal static unsafe std.apf* ihg(std.apf* s, std.apf* A_0)
	{
		return s;
	}

	internal static unsafe MeldeTo.ServiceURL* ihh(MeldeTo.ServiceURL* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.apf* ihk(std.apf* _Arg)
	{
		return _Arg;
	}

	internal static unsafe MeldeTo.ServiceURL** ihl(MeldeTo.ServiceURL** _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.apf* ihg(std.apf* s)
	{
		return s;
	}

	internal static unsafe void ihn(std.apf* __unnamed000, MeldeTo.ServiceURL* _Ptr, MeldeTo.ServiceURL* s)
	{
		npe(_Ptr, s);
	}

	internal static unsafe MeldeTo.ServiceURL* ihq(MeldeTo.ServiceURL** _It)
	{
		return (MeldeTo.ServiceURL*)*(long*)_It;
	}

	internal static unsafe MeldeTo.ServiceURL* ihs(MeldeTo.ServiceURL** _It)
	{
		return (MeldeTo.ServiceURL*)*(long*)_It;
	}

	internal static unsafe void ihu(std.yy* s, MeldeTo.ServiceURL* A_0, MeldeTo.ServiceURL* A_1)
	{
	}

	internal static unsafe ulong ihy(std.yy* s)
	{
		// Returns this fixed value regardless of s; iif below returns the same value and iik uses
		// it as its bound.
		return 82351536043346212uL;
	}

	internal static unsafe MeldeTo.ServiceURL** ihz(MeldeTo.ServiceURL** _Arg)
	{
		return _Arg;
	}

	internal static unsafe ulong iif(std.apf* A_0)
	{
		return 82351536043346212uL;
	}

	internal static unsafe std.apf* nnz(std.yy* s)
	{
		return (std.apf*)s;
	}

	internal static unsafe MeldeTo.ServiceURL* iii(MeldeTo.ServiceURL* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void iij(std.apf* __unnamed000, MeldeTo.ServiceURL* _Ptr, MeldeTo.ServiceURL* s)
	{
		igs(_Ptr, s);
	}

	internal static ulong iik(ulong _Count)
	{
		// Counts above this bound call dfm before the multiply; at the bound, 82351536043346212 *
		// 224 = 18446744073709551488, which fits below 2^64, so e.g. 3 gives 672.
		if (_Count > 82351536043346212uL)
		{
			dfm();
		}
		return _Count * 224uL;
	}

	internal static unsafe std.apf* noa(std.aph* s)
	{
		return (std.apf*)s;
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, ai.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static unsafe void* iil(std.blb* s, uint A_0)
	{
		// Same destructor pattern as hxj, running ijf before the optional 16-byte release.
		ijf((std.blc*)s);
		if ((A_0 & 1) != 0)
		{
			delete((void*)s, 16uL);
		}
		return s;
	}

	internal static unsafe MeldeTo.MockNativeGacsDiscoveryDocumentResponse* iin(std.blb* s)
	{
		// Reads the stored pointer as the mock response type without clearing the slot.
		return (MeldeTo.MockNativeGacsDiscoveryDocumentResponse*)*(long*)s;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool euk(std.fn* _Left, sbyte* _Right)
	{
		// Forwards to evy and returns its result, marshalled as a one-byte bool.
		return evy(_Left, _Right);
	}
}
