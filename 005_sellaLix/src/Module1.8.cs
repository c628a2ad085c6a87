/*
 * Helper routines on the partial Module1 class that act on raw native memory through typed
 * pointers. Most of them only reinterpret a pointer, or cast it and hand it to another Module1
 * routine, returning the same pointer so that calls can be chained. The rest do the small real
 * work here: copy-assignments that skip self-assignment, destructors that free 16-byte blocks
 * through the extern delete, capacity checks before growing, list-node iterators that store a node
 * address and expose the element 32 bytes into the node, and RPC client stubs that always report
 * false. No state is held in fields; all state lives in the memory behind the pointers, and the
 * caller must keep that memory alive.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using MeldeTo;
using GalretiaNetworking;
using GalretiaUtils;
using std;
using std.chrono;

internal partial class Module1
{
	/// <summary>
	/// Implemented outside managed code. Every free in this file goes through it and passes 16 as
	/// the size.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* pointer, ulong size);

	/// <summary>
	/// Treats blb as blc and hands it to ijf, with no work of its own.
	/// </summary>
	internal unsafe static void iip(blb* self)
	{
		ijf((blc*)self);
	}

	/// <summary>
	/// Reads the first 8 bytes of yy as a ServiceURL pointer, so that pointer must sit at offset 0
	/// of yy.
	/// </summary>
	internal unsafe static ServiceURL* npg(yy* self)
	{
		return *(ServiceURL**)self;
	}

	internal unsafe static void nph(yy* self, ServiceURL* _Val)
	{
		ijb(self, _Val);
	}

	/// <summary>
	/// Copy-assignment guarded by an address comparison. If self and _Right are the same address,
	/// nothing happens. Otherwise iar would clear the source before eaw could copy from it. The
	/// method returns self for chaining.
	/// </summary>
	internal unsafe static fr* now(fr* self, fr* _Right)
	{
		bool flag = (UIntPtr)((void*)self) != (UIntPtr)((void*)_Right);
		if (flag)
		{
			// The old contents are released first, then the new ones are copied in; swapping these
			// two calls would wipe the fresh copy.
			iar((gp*)self);
			eaw((gp*)self, (gp*)_Right);
		}
		return self;
	}

	/// <summary>
	/// Identity pass-through: the argument comes back unchanged. iiu, iiw, ijk, ijo, ijq, ikb and
	/// the other single-argument returns below behave the same way.
	/// </summary>
	internal unsafe static yy* iit(yy* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bool* iiu(bool* _Arg)
	{
		return _Arg;
	}

	internal unsafe static MockNativeGacsDiscoveryDocumentResponse* iiw(MockNativeGacsDiscoveryDocumentResponse* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Reads the MockNativeGacsDiscoveryDocumentResponse pointer stored at offset 0 of blc.
	/// </summary>
	internal unsafe static MockNativeGacsDiscoveryDocumentResponse* ijg(blc* self)
	{
		return *(MockNativeGacsDiscoveryDocumentResponse**)self;
	}

	/// <summary>
	/// The same guarded copy as now, but on gp directly. Self-assignment returns self untouched.
	/// </summary>
	internal unsafe static gp* nox(gp* self, gp* _Right)
	{
		bool flag = (UIntPtr)((void*)self) == (UIntPtr)((void*)_Right);
		gp* result;
		if (flag)
		{
			result = self;
		}
		else
		{
			iar(self);
			eaw(self, _Right);
			result = self;
		}
		return result;
	}

	/// <summary>
	/// Forwards every argument to ilf, except flag, which is dereferenced so ilf receives the bool
	/// value. flag must therefore point at readable memory.
	/// </summary>
	internal unsafe static void iji(MockNativeGacsDiscoveryDocumentResponse* _Obj, ServiceURL* serviceUrl, yy* firstList, yy* secondList, fn* firstText, fn* secondText, UrlComponents* firstComponents, UrlComponents* secondComponents, bool* flag, fn* thirdText)
	{
		ilf(_Obj, serviceUrl, firstList, secondList, firstText, secondText, firstComponents, secondComponents, *flag, thirdText);
	}

	internal unsafe static ServiceURL* ijk(ServiceURL* _Arg)
	{
		return _Arg;
	}

	internal unsafe static blb* ijo(blb* _Arg)
	{
		return _Arg;
	}

	internal unsafe static gp* ijq(gp* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Takes two hv pointers and does nothing.
	/// </summary>
	internal unsafe static void ijr(hv* _Left, hv* _Right)
	{
	}

	/// <summary>
	/// The allocator argument is ignored; only the target pointer and the value reach igs.
	/// </summary>
	internal unsafe static void iju(apf* allocator, ServiceURL* _Ptr, ServiceURL* value)
	{
		igs(_Ptr, value);
	}

	/// <summary>
	/// Placement new: returns the supplied address without allocating. size and tag are ignored,
	/// and the tag type only selects this overload.
	/// </summary>
	internal unsafe static void* @new(ulong size, void* _Where, ad.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Placement delete counterpart; it does nothing.
	/// </summary>
	internal unsafe static void delete(void* pointer, void* place, ad.__clr_placement_new_t tag)
	{
	}

	/// <summary>
	/// Destructor with a deallocation flag. It runs the ikj cleanup on self, then frees 16 bytes at
	/// self only when bit 0 of flags is set. For example, flags = 1 frees the block, while flags =
	/// 2 gives 2 &amp; 1 = 0, so only cleanup runs. The pointer is returned even after it has been
	/// freed.
	/// </summary>
	internal unsafe static void* ijv(bln* self, uint flags)
	{
		ikj((blo*)self);
		bool flag = (flags & 1U) > 0U;
		if (flag)
		{
			delete(self, 16UL);
		}
		return self;
	}

	/// <summary>
	/// The cleanup half of ijv without the free, for objects whose storage is owned elsewhere.
	/// </summary>
	internal unsafe static void ijy(bln* self)
	{
		ikj((blo*)self);
	}

	internal unsafe static GacsUrlInfo* ikb(GacsUrlInfo* _Arg)
	{
		return _Arg;
	}

	internal unsafe static MockNativeGacsPublicDocumentResponse* ikd(MockNativeGacsPublicDocumentResponse* _Val)
	{
		return _Val;
	}

	internal unsafe static MockNativeGacsPublicDocumentResponse* ikk(blo* self)
	{
		return *(MockNativeGacsPublicDocumentResponse**)self;
	}

	internal unsafe static bln* ikp(bln* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Ignores _Al and returns self unchanged.
	/// </summary>
	internal unsafe static aqd* iku(aqd* self, aqd* _Al)
	{
		return self;
	}

	internal unsafe static MigrationUrl** ikv(MigrationUrl** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Dereferences the iterator to yield the MigrationUrl pointer it refers to.
	/// </summary>
	internal unsafe static MigrationUrl* ikx(MigrationUrl** _It)
	{
		return *_It;
	}

	/// <summary>
	/// Releases the handle stored in the first 8 bytes through gzu, but only when it is non-zero;
	/// zero means nothing is held. The field itself is not reset here.
	/// </summary>
	internal unsafe static void iky(bly* self)
	{
		bool flag = *(long*)self != 0L;
		if (flag)
		{
			gzu(*(long*)self);
		}
	}

	/// <summary>
	/// Capacity check before growing. A request above 461168601842738790 calls iel first, and ilc
	/// runs only if iel returns. A request exactly at the limit passes straight to ilc.
	/// </summary>
	internal unsafe static void ikz(aqb* self, ulong _Newcapacity)
	{
		bool flag = _Newcapacity > 461168601842738790UL;
		if (flag)
		{
			iel();
		}
		ilc(self, _Newcapacity);
	}

	internal unsafe static MigrationUrl** ila(MigrationUrl** _Arg)
	{
		return _Arg;
	}

	internal unsafe static MigrationUrl* ild(MigrationUrl* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* @new(ulong size, void* _Where, bf.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Takes the interface pointer and does nothing.
	/// </summary>
	internal unsafe static void ilj(IGacsDiscoveryDocumentResponse* self)
	{
	}

	internal unsafe static apf* ilw(apf* self, apf* _Al)
	{
		return self;
	}

	internal unsafe static ServiceURL** ilx(ServiceURL** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same pattern as iky: the handle at offset 0 goes to gwr only when it is non-zero.
	/// </summary>
	internal unsafe static void ily(bmg* self)
	{
		bool flag = *(long*)self != 0L;
		if (flag)
		{
			gwr(*(long*)self);
		}
	}

	/// <summary>
	/// Same check as ikz, with limit 82351536043346212 and ihv as the over-limit call before ima.
	/// </summary>
	internal unsafe static void ilz(yy* self, ulong _Newcapacity)
	{
		bool flag = _Newcapacity > 82351536043346212UL;
		if (flag)
		{
			ihv();
		}
		ima(self, _Newcapacity);
	}

	internal unsafe static void* @new(ulong size, void* _Where, f.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void imf(IGacsPublicDocumentResponse* self)
	{
	}

	internal unsafe static void* @new(ulong size, void* _Where, aw.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void ims(_Container_base12* self)
	{
	}

	/// <summary>
	/// Stub: it ignores its arguments, writes nothing to error and always returns false. imv, imw
	/// and imx are identical. U1 marshals the bool as a single byte.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool imu(IGacsRpcClient* self, IGacsClientHandle* handle, mk* error)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool imv(IGacsRpcClient* self, IGacsClientHandle* handle, mk* error)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool imw(IGacsRpcClient* self, IGacsClientHandle* handle, mk* error)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool imx(IGacsRpcClient* self, IGacsClientHandle* handle, mk* error)
	{
		return false;
	}

	/// <summary>
	/// Returns false without reading configuration.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ina(MockNativeGacsRpcClient* self, IGacsConfiguration* configuration)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool inb(MockNativeGacsRpcClient* self, IGacsClientHandle* handle, mk* error)
	{
		return false;
	}

	/// <summary>
	/// Passes payload, viewed as ahg, to fop, then returns false whatever fop did. inq is
	/// identical.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool inp(MockNativeGacsRpcClient* self, IGacsClientHandle* handle, yz* payload, mk* error)
	{
		fop((ahg*)payload);
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool inq(MockNativeGacsRpcClient* self, IGacsClientHandle* handle, yz* payload, mk* error)
	{
		fop((ahg*)payload);
		return false;
	}

	internal unsafe static void iny(IGacsRpcClient* self)
	{
	}

	/// <summary>
	/// Runs jba, then takes the pointer held at offset 0, zeroes that field and frees 16 bytes at
	/// the old address. Because the field is zeroed before the free, self never keeps pointing at
	/// the released block.
	/// </summary>
	internal unsafe static void iod(bna* self)
	{
		jba((bny*)self);
		long pointer = *(long*)self;
		*(long*)self = 0L;
		delete((void*)pointer, 16UL);
	}

	/// <summary>
	/// Copies other into self through jcu and returns self, with no self-assignment check. ioj and
	/// ivz do the same.
	/// </summary>
	internal unsafe static MockNativeGacsRpcClient.DiscoveryMockData* ioi(MockNativeGacsRpcClient.DiscoveryMockData* self, MockNativeGacsRpcClient.DiscoveryMockData* other)
	{
		jcu((acs*)self, (acs*)other);
		return self;
	}

	internal unsafe static aco* ioj(aco* self, aco* other)
	{
		jcu((acs*)self, (acs*)other);
		return self;
	}

	/// <summary>
	/// Initialises self through jma with the tag cjj. irq and iwz follow the same path, and iwz
	/// takes the tag from its caller.
	/// </summary>
	internal unsafe static MockNativeGacsRpcClient.PublicDocMockData* iom(MockNativeGacsRpcClient.PublicDocMockData* self)
	{
		abt tag = cjj;
		jma((adg*)self, tag);
		return self;
	}

	/// <summary>
	/// Copies through jcn and returns self. iop and ivr use the same call.
	/// </summary>
	internal unsafe static MockNativeGacsRpcClient.PublicDocMockData* ioo(MockNativeGacsRpcClient.PublicDocMockData* self, MockNativeGacsRpcClient.PublicDocMockData* other)
	{
		jcn((adc*)self, (adc*)other);
		return self;
	}

	internal unsafe static acz* iop(acz* self, acz* other)
	{
		jcn((adc*)self, (adc*)other);
		return self;
	}

	/// <summary>
	/// Initialises through gbl with the tag cjj.
	/// </summary>
	internal unsafe static MockNativeGacsRpcClient.FinalizeConfigMockData* ios(MockNativeGacsRpcClient.FinalizeConfigMockData* self)
	{
		abt tag = cjj;
		gbl((adq*)self, tag);
		return self;
	}

	/// <summary>
	/// Copies through fpe, viewing both sides as adn.
	/// </summary>
	internal unsafe static MockNativeGacsRpcClient.FinalizeConfigMockData* iou(MockNativeGacsRpcClient.FinalizeConfigMockData* self, MockNativeGacsRpcClient.FinalizeConfigMockData* other)
	{
		fpe((adn*)self, (adn*)other);
		return self;
	}

	/// <summary>
	/// Runs irr on self and returns it.
	/// </summary>
	internal unsafe static MockNativeGacsRpcClient.SettingMockData* ioz(MockNativeGacsRpcClient.SettingMockData* self)
	{
		irr((bnf*)self);
		return self;
	}

	/// <summary>
	/// Runs ddo on self viewed as fn.
	/// </summary>
	internal unsafe static tl* hjo(tl* self)
	{
		ddo((fn*)self);
		return self;
	}

	/// <summary>
	/// Reinterprets bnk as another type at the same address, with no offset added, so the target
	/// view starts at the beginning of bnk. ipw, iqa and iqe, and jbr to jbu further down, do the
	/// same.
	/// </summary>
	internal unsafe static tn* ips(bnk* _Obj)
	{
		return (tn*)_Obj;
	}

	internal unsafe static mk* ipw(bnk* _Obj)
	{
		return (mk*)_Obj;
	}

	internal unsafe static to* iqa(bnk* _Obj)
	{
		return (to*)_Obj;
	}

	internal unsafe static tl* iqe(bnk* _Obj)
	{
		return (tl*)_Obj;
	}

	/// <summary>
	/// Same-address reinterpretation of adl; irh and nkr match it.
	/// </summary>
	internal unsafe static zt* irg(adl* _Obj)
	{
		return (zt*)_Obj;
	}

	internal unsafe static mk* irh(adl* _Obj)
	{
		return (mk*)_Obj;
	}

	/// <summary>
	/// Stores the 64-bit value read from _Val into the first 8 bytes of self.
	/// </summary>
	internal unsafe static ve* iro(ve* self, long* _Val)
	{
		*(long*)self = *_Val;
		return self;
	}

	internal unsafe static acz* irq(acz* self)
	{
		abt tag = cjj;
		jma((adg*)self, tag);
		return self;
	}

	/// <summary>
	/// Casts self and calls a k-routine with the tag cqd and _Obj, then returns self. Every method
	/// from here to itl follows this pattern; only the routine and the cast type change.
	/// </summary>
	internal unsafe static adk* irt(adk* self, pl* _Obj)
	{
		atu tag = cqd;
		kat((adn*)self, tag, _Obj);
		return self;
	}

	internal unsafe static adt* iry(adt* self, pl* _Obj)
	{
		atu tag = cqd;
		kau((adw*)self, tag, _Obj);
		return self;
	}

	internal unsafe static acz* isa(acz* self, pl* _Obj)
	{
		atu tag = cqd;
		kav((adc*)self, tag, _Obj);
		return self;
	}

	internal unsafe static aar* isd(aar* self, pl* _Obj)
	{
		atu tag = cqd;
		kaw((aex*)self, tag, _Obj);
		return self;
	}

	internal unsafe static aas* ise(aas* self, pl* _Obj)
	{
		atu tag = cqd;
		kax((afk*)self, tag, _Obj);
		return self;
	}

	internal unsafe static aat* isg(aat* self, pl* _Obj)
	{
		atu tag = cqd;
		kay((afn*)self, tag, _Obj);
		return self;
	}

	internal unsafe static MockNativeGacsRpcClient.DiscoveryMockData* isl(MockNativeGacsRpcClient.DiscoveryMockData* _Arg)
	{
		return _Arg;
	}

	internal unsafe static aco* isn(aco* self, mk* _Obj)
	{
		atu tag = cqd;
		kaz((acs*)self, tag, _Obj);
		return self;
	}

	internal unsafe static MockNativeGacsRpcClient.PublicDocMockData* isp(MockNativeGacsRpcClient.PublicDocMockData* _Arg)
	{
		return _Arg;
	}

	internal unsafe static acz* isr(acz* self, mk* _Obj)
	{
		atu tag = cqd;
		kba((adc*)self, tag, _Obj);
		return self;
	}

	internal unsafe static MockNativeGacsRpcClient.FinalizeConfigMockData* ist(MockNativeGacsRpcClient.FinalizeConfigMockData* _Arg)
	{
		return _Arg;
	}

	internal unsafe static adk* isv(adk* self, mk* _Obj)
	{
		atu tag = cqd;
		kbb((adn*)self, tag, _Obj);
		return self;
	}

	internal unsafe static MockNativeGacsRpcClient.SettingMockData* isx(MockNativeGacsRpcClient.SettingMockData* _Arg)
	{
		return _Arg;
	}

	internal unsafe static aar* ite(aar* self, mk* _Obj)
	{
		atu tag = cqd;
		kbd((aex*)self, tag, _Obj);
		return self;
	}

	internal unsafe static aas* iti(aas* self, mk* _Obj)
	{
		atu tag = cqd;
		kbf((afk*)self, tag, _Obj);
		return self;
	}

	/// <summary>
	/// Unlike its neighbours, this one passes the tag cjj and a tl value to juw.
	/// </summary>
	internal unsafe static aat* itk(aat* self, tl* _Obj)
	{
		abt tag = cjj;
		juw((aep*)self, tag, _Obj);
		return self;
	}

	internal unsafe static aat* itl(aat* self, mk* _Obj)
	{
		atu tag = cqd;
		kbh((afn*)self, tag, _Obj);
		return self;
	}

	internal unsafe static aco* itn(aco* _Arg)
	{
		return _Arg;
	}

	internal unsafe static acz* its(acz* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Passes tt through juz with the tag cjj; itx does the same for zt through jva.
	/// </summary>
	internal unsafe static acz* itu(acz* self, tt* _Obj)
	{
		abt tag = cjj;
		juz((adh*)self, tag, _Obj);
		return self;
	}

	internal unsafe static adk* itx(adk* self, zt* _Obj)
	{
		abt tag = cjj;
		jva((adr*)self, tag, _Obj);
		return self;
	}

	/// <summary>
	/// Forwards to jbb on self viewed as bny.
	/// </summary>
	internal unsafe static void iuc(bna* self)
	{
		jbb((bny*)self);
	}

	/// <summary>
	/// Hands the callback pointer on to jhe unchanged.
	/// </summary>
	internal unsafe static void iud(bna* self, MockNativeGacsRpcClient.DelayedCallback* _Val)
	{
		jhe((bny*)self, _Val);
	}

	/// <summary>
	/// Same release as iod, taking bny directly.
	/// </summary>
	internal unsafe static void iug(bny* self)
	{
		jba(self);
		long pointer = *(long*)self;
		*(long*)self = 0L;
		delete((void*)pointer, 16UL);
	}

	internal unsafe static void iul(bnx* self)
	{
		jbg(self);
	}

	internal unsafe static void iup(bnw* self)
	{
		jbi(self);
	}

	/// <summary>
	/// Reads the node address held in self and returns the address 32 bytes past it, where the
	/// element lives. For example, a node at 4096 yields 4128. ivd, ivk, ivs, jbk and jcd compute
	/// the same offset.
	/// </summary>
	internal unsafe static boa* iur(bnz* self)
	{
		return (boa*)(*(long*)self + 32L);
	}

	/// <summary>
	/// Iterators differ when they hold different node addresses. ive is the same inequality; ivl,
	/// ivt and jbl are the equality form.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ius(bob* self, bob* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	/// <summary>
	/// Stores the node address returned by izz for _Keyval into result, and returns result. ivf,
	/// ivm and ivu do the same with jac, jaf and jai.
	/// </summary>
	internal unsafe static bnz* iut(boc* self, bnz* result, fn* _Keyval)
	{
		*(long*)result = izz(self, _Keyval);
		return result;
	}

	/// <summary>
	/// Builds an iterator to the node that self holds at offset 0 by copying that address into
	/// result. ivg, ivn and ivv match.
	/// </summary>
	internal unsafe static bnz* iuu(boc* self, bnz* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	/// <summary>
	/// Reinterprets boe as to at the same address.
	/// </summary>
	internal unsafe static to* iuy(boe* self)
	{
		return (to*)self;
	}

	internal unsafe static tn* iuz(bnk* self)
	{
		return (tn*)self;
	}

	internal unsafe static bnk* ivc(bnm* self)
	{
		return (bnk*)self;
	}

	internal unsafe static boi* ivd(boh* self)
	{
		return (boi*)(*(long*)self + 32L);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ive(boj* self, boj* _Right)
	{
		return *(long*)self != *(long*)_Right;
	}

	internal unsafe static boh* ivf(bok* self, boh* result, fn* _Keyval)
	{
		*(long*)result = jac(self, _Keyval);
		return result;
	}

	internal unsafe static boh* ivg(bok* self, boh* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	/// <summary>
	/// Reinterprets adl as zt at the same address.
	/// </summary>
	internal unsafe static zt* nkr(adl* self)
	{
		return (zt*)self;
	}

	/// <summary>
	/// Reinterprets adn as adl at the same address.
	/// </summary>
	internal unsafe static adl* nkt(adn* self)
	{
		return (adl*)self;
	}

	internal unsafe static bom* ivk(bol* self)
	{
		return (bom*)(*(long*)self + 32L);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ivl(bon* self, bon* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal unsafe static bol* ivm(boo* self, bol* result, fn* _Keyval)
	{
		*(long*)result = jaf(self, _Keyval);
		return result;
	}

	internal unsafe static bol* ivn(boo* self, bol* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	/// <summary>
	/// Copies _That into self through jcn with no self-assignment check.
	/// </summary>
	internal unsafe static ade* ivr(ade* self, ade* _That)
	{
		jcn((adc*)self, (adc*)_That);
		return self;
	}

	internal unsafe static boq* ivs(bop* self)
	{
		return (boq*)(*(long*)self + 32L);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ivt(bor* self, bor* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal unsafe static bop* ivu(bos* self, bop* result, fn* _Keyval)
	{
		*(long*)result = jai(self, _Keyval);
		return result;
	}

	internal unsafe static bop* ivv(bos* self, bop* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal unsafe static act* ivz(act* self, act* _That)
	{
		jcu((acs*)self, (acs*)_That);
		return self;
	}

	/// <summary>
	/// Reads the IGalretiaError pointer stored at offset 0 of mk.
	/// </summary>
	internal unsafe static IGalretiaError* iwm(mk* self)
	{
		return *(IGalretiaError**)self;
	}

	/// <summary>
	/// Builds an iterator by storing only the node address; the list argument is not read. iwq to
	/// iww, jbj and jcc work the same way.
	/// </summary>
	internal unsafe static bnz* iwo(bnz* self, bou* node, bov* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	/// <summary>
	/// Takes bnm and does nothing.
	/// </summary>
	internal unsafe static void iwp(bnm* self)
	{
	}

	internal unsafe static boh* iwq(boh* self, bow* node, box* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal unsafe static bol* iwr(bol* self, boy* node, boz* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal unsafe static bop* iws(bop* self, bpa* node, bpb* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal unsafe static bob* iwt(bob* self, bou* node, bov* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal unsafe static boj* iwu(boj* self, bow* node, box* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal unsafe static bon* iwv(bon* self, boy* node, boz* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal unsafe static bor* iww(bor* self, bpa* node, bpb* list)
	{
		*(long*)self = (long)node;
		return self;
	}

	internal unsafe static ade* iwz(ade* self, abt tag)
	{
		jma((adg*)self, tag);
		return self;
	}

	internal unsafe static a.atn* ixb(a.atn* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same as irt, except the tag comes from the caller instead of cqd. ixh through iyn follow
	/// this caller-tag form.
	/// </summary>
	internal unsafe static ado* ixc(ado* self, atu tag, pl* value)
	{
		kat((adn*)self, tag, value);
		return self;
	}

	internal unsafe static a.ato* ixd(a.ato* _Arg)
	{
		return _Arg;
	}

	internal unsafe static a.atp* ixe(a.atp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static a.atq* ixf(a.atq* _Arg)
	{
		return _Arg;
	}

	internal unsafe static a.abq* ixg(a.abq* _Arg)
	{
		return _Arg;
	}

	internal unsafe static adx* ixh(adx* self, atu tag, pl* value)
	{
		kau((adw*)self, tag, value);
		return self;
	}

	internal unsafe static a.abo* ixi(a.abo* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ade* ixj(ade* self, atu tag, pl* value)
	{
		kav((adc*)self, tag, value);
		return self;
	}

	internal unsafe static a.abe* ixk(a.abe* _Arg)
	{
		return _Arg;
	}

	internal unsafe static a.abl* ixl(a.abl* _Arg)
	{
		return _Arg;
	}

	internal unsafe static aee* ixm(aee* self, atu tag, pl* value)
	{
		kaw((aex*)self, tag, value);
		return self;
	}

	internal unsafe static aei* ixn(aei* self, atu tag, pl* value)
	{
		kax((afk*)self, tag, value);
		return self;
	}

	internal unsafe static a.abc* ixo(a.abc* _Arg)
	{
		return _Arg;
	}

	internal unsafe static aem* ixp(aem* self, atu tag, pl* value)
	{
		kay((afn*)self, tag, value);
		return self;
	}

	internal unsafe static a.abj* ixq(a.abj* _Arg)
	{
		return _Arg;
	}

	internal unsafe static a.atr* ixr(a.atr* _Arg)
	{
		return _Arg;
	}

	internal unsafe static tq* ixs(tq* _Arg)
	{
		return _Arg;
	}

	internal unsafe static zt* ixt(zt* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Builds self through jea with a default _Exact_args_t marker, the _This_arg pointer and
	/// argument.
	/// </summary>
	internal unsafe static acp* ixu(acp* self, tq* _This_arg, zt* argument)
	{
		_Exact_args_t exactArgs = default;
		jea(self, exactArgs, _This_arg, argument);
		return self;
	}

	internal unsafe static act* ixx(act* self, atu tag, mk* value)
	{
		kaz((acs*)self, tag, value);
		return self;
	}

	internal unsafe static ade* iya(ade* self, atu tag, mk* value)
	{
		kba((adc*)self, tag, value);
		return self;
	}

	internal unsafe static ado* iyd(ado* self, atu tag, mk* value)
	{
		kbb((adn*)self, tag, value);
		return self;
	}

	internal unsafe static aee* iyj(aee* self, atu tag, mk* value)
	{
		kbd((aex*)self, tag, value);
		return self;
	}

	internal unsafe static aei* iyl(aei* self, atu tag, mk* value)
	{
		kbf((afk*)self, tag, value);
		return self;
	}

	internal unsafe static aem* iym(aem* self, abt tag, tl* value)
	{
		juw((aep*)self, tag, value);
		return self;
	}

	internal unsafe static aem* iyn(aem* self, atu tag, mk* value)
	{
		kbh((afn*)self, tag, value);
		return self;
	}

	/// <summary>
	/// Scales the count in _Right by 1000000 and adds it to _Left's value, writing the sum into
	/// self. For example, _Left = 500 and _Right = 3 give 3000500.
	/// </summary>
	internal unsafe static ve* iyp(ve* self, ve* _Left, vm* _Right)
	{
		long num = *(long*)_Right * 1000000L;
		*(long*)self = *(long*)_Left + num;
		return self;
	}

	internal unsafe static ca.__l5.bnn* iyq(ca.__l5.bnn* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ca.__l8.bnp* iyt(ca.__l8.bnp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ca.__l10.bnq* iyv(ca.__l10.bnq* _Arg)
	{
		return _Arg;
	}

	internal unsafe static cb.__l5.bnr* iyx(cb.__l5.bnr* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ade* iyz(ade* self, abt tag, tt* value)
	{
		juz((adh*)self, tag, value);
		return self;
	}

	internal unsafe static cb.__l8.bnt* iza(cb.__l8.bnt* _Arg)
	{
		return _Arg;
	}

	internal unsafe static cb.__l10.bnu* izc(cb.__l10.bnu* _Arg)
	{
		return _Arg;
	}

	internal unsafe static ado* ize(ado* self, abt tag, zt* value)
	{
		jva((adr*)self, tag, value);
		return self;
	}

	internal unsafe static a.bmp* izf(a.bmp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static MockNativeGacsRpcClient.DelayedCallback* izh(MockNativeGacsRpcClient.DelayedCallback* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Ignores other and returns self.
	/// </summary>
	internal unsafe static bpc* izi(bpc* self, bpd* other)
	{
		return self;
	}

	/// <summary>
	/// Exchange: writes the pointer read from _New_val into *_Val and returns the previous value.
	/// If *_Val held p and *_New_val held q, the slot now holds q and p is returned.
	/// </summary>
	internal unsafe static _Container_proxy* izj(_Container_proxy** _Val, void** _New_val)
	{
		_Container_proxy* result = *_Val;
		*_Val = (_Container_proxy*)*_New_val;
		return result;
	}

	/// <summary>
	/// Frees 16 bytes at the proxy; the allocator argument is not used.
	/// </summary>
	internal unsafe static void izk(bpc* _Al, _Container_proxy* _Ptr)
	{
		delete(_Ptr, 16UL);
	}

	internal unsafe static boq* jan(boq* _Val)
	{
		return _Val;
	}

	internal unsafe static bom* jao(bom* _Val)
	{
		return _Val;
	}

	internal unsafe static boi* jap(boi* _Val)
	{
		return _Val;
	}

	internal unsafe static boa* jaq(boa* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Stores the error pointer in the first field of self.
	/// </summary>
	internal unsafe static bpw* jav(bpw* self, GalretiaError* error)
	{
		*(long*)self = (long)error;
		return self;
	}

	/// <summary>
	/// Ignores _Al and returns self; jax does the same for bph.
	/// </summary>
	internal unsafe static bpf* jaw(bpf* self, bpf* _Al)
	{
		return self;
	}

	internal unsafe static bph* jax(bph* self, bph* _Al)
	{
		return self;
	}

	/// <summary>
	/// Reinterprets bny at the same address; jaz gives the bpd view.
	/// </summary>
	internal unsafe static bqc* jay(bny* self)
	{
		return (bqc*)self;
	}

	internal unsafe static bpd* jaz(bny* self)
	{
		return (bpd*)self;
	}

	/// <summary>
	/// Forwards the callback to jhe, like iud but on bny directly.
	/// </summary>
	internal unsafe static void jbc(bny* self, MockNativeGacsRpcClient.DelayedCallback* _Val)
	{
		jhe(self, _Val);
	}

	/// <summary>
	/// Reinterprets bnx as bpf; npr is identical, and jbh and nps do the same from bnw to bph.
	/// </summary>
	internal unsafe static bpf* jbf(bnx* self)
	{
		return (bpf*)self;
	}

	internal unsafe static bpf* npr(bnx* self)
	{
		return (bpf*)self;
	}

	internal unsafe static bph* jbh(bnw* self)
	{
		return (bph*)self;
	}

	internal unsafe static bph* nps(bnw* self)
	{
		return (bph*)self;
	}

	internal unsafe static bqd* jbj(bqd* self, bou* _Pnode, bov* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}

	internal unsafe static boa* jbk(bnz* self)
	{
		return (boa*)(*(long*)self + 32L);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool jbl(bob* self, bob* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	/// <summary>
	/// Reinterprets boc at the same address; jbn gives the bpj view.
	/// </summary>
	internal unsafe static bov* jbm(boc* self)
	{
		return (bov*)self;
	}

	internal unsafe static bpj* jbn(boc* self)
	{
		return (bpj*)self;
	}

	/// <summary>
	/// Takes bnk and does nothing.
	/// </summary>
	internal unsafe static void jbp(bnk* self)
	{
	}

	internal unsafe static tn* jbr(bnk* _Obj)
	{
		return (tn*)_Obj;
	}

	internal unsafe static to* jbs(bnk* _Obj)
	{
		return (to*)_Obj;
	}

	internal unsafe static tl* jbt(bnk* _Obj)
	{
		return (tl*)_Obj;
	}

	internal unsafe static mk* jbu(bnk* _Obj)
	{
		return (mk*)_Obj;
	}

	/// <summary>
	/// Accepts its argument by value and does nothing; jby and jbz are identical.
	/// </summary>
	internal static void jbx(ace _Ref)
	{
	}

	internal static void jby(bmu _Ref)
	{
	}

	internal static void jbz(bmv _Ref)
	{
	}

	internal unsafe static bqf* jcc(bqf* self, bow* _Pnode, box* _Plist)
	{
		*(long*)self = (long)_Pnode;
		return self;
	}

	internal unsafe static boi* jcd(boh* self)
	{
		return (boi*)(*(long*)self + 32L);
	}
}
