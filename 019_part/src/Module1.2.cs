/*
 * Pointer-level helpers for native containers, strings and allocators, most of which treat the
 * first 8 bytes of a struct as one raw 64-bit address. Iterators are built by storing an element
 * or node pointer, compared by address, advanced by a fixed byte stride (912 for Store, 32 for
 * _MSIDetail) and dereferenced by reading that address back. Size helpers check a count against a
 * largest allowed value before multiplying by the element size, and the release helpers free that
 * same count times size. Destroy-and-free helpers run the element cleanup before freeing, and
 * paired routines hand exit callbacks to _atexit_m.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Writes zero into the first 8 bytes of the struct, which leaves its leading pointer null, and
    /// returns the same address so calls can be chained. The ten helpers that follow do the same
    /// for other struct types.
    /// </summary>
    internal static unsafe ATL.bov* ozy(ATL.bov* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe ATL.box* ozz(ATL.box* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe ATL.boz* paa(ATL.boz* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe ATL.bpb* pab(ATL.bpb* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe ATL.bpd* pac(ATL.bpd* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe ATL.bpf* pad(ATL.bpf* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe ATL.bph* pae(ATL.bph* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe ATL.bpj* paf(ATL.bpj* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe ATL.bpl* pag(ATL.bpl* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe ATL.bpn* pah(ATL.bpn* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe ATL.bpp* pai(ATL.bpp* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal static unsafe std.bor* pal(std.bmv* a)
    {
        // Reads the stored address out of the first 8 bytes and returns it as a std.bor pointer;
        // the struct itself is not changed.
        return ((std.bor*)(*(long*)a));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool pan(std.bps* a, std.bps* _Right)
    {
        // Two iterators are equal only when both hold the same address; no container check is
        // made, so iterators into different containers compare by address alone.
        return ((*(long*)a) == (*(long*)_Right));
    }

    internal static unsafe std.bps* pao(std.bps* a)
    {
        *(long*)a = (*(long*)a) + 912L;
        return a;
    }

    internal static unsafe std.bps* pap(std.bps* a, Store* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)a = ((long)(void*)_Parg);
        return a;
    }

    internal static unsafe std.bql* paq(std.bpu* a)
    {
        // Reinterprets the same address as the allocator view std.bql; no bytes are read or
        // written.
        return ((std.bql*)a);
    }

    internal static unsafe std.bqx* pas(std.bqx* a, std.bqd* _Pnode, std.bqe* _Plist)
    {
        *(long*)a = ((long)(void*)_Pnode);
        return a;
    }

    internal static unsafe std.bmn* pat(std.bpv* a)
    {
        // Returns the address 32 bytes past the node the iterator points to, which is where the
        // value sits inside a node. pfs uses the same offset.
        return ((std.bmn*)((*(long*)a) + 32L));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool pau(std.bpw* a, std.bpw* _Right)
    {
        // Equality for these iterators is plain equality of the stored node addresses.
        return ((*(long*)a) == (*(long*)_Right));
    }

    internal static unsafe std.bqe* pav(std.bpx* a)
    {
        // pav and paw return the same address under two views, std.bqe and std.bqm.
        return ((std.bqe*)a);
    }

    internal static unsafe std.bqm* paw(std.bpx* a)
    {
        return ((std.bqm*)a);
    }

    internal static unsafe std.bqh* paz(std.bqi* a)
    {
        return ((std.bqh*)a);
    }

    internal static unsafe std.bqg* pba(std.bqf* a)
    {
        return ((std.bqg*)a);
    }

    internal static unsafe char* pbb(std.bnx* a)
    {
        // Reads the held pointer and then clears the slot, so the caller gets the pointer and the
        // holder no longer refers to it. Calling it a second time returns null.
        long _Tmp0 = *(long*)a;
        *(long*)a = 0L;
        return ((char*)_Tmp0);
    }

    internal static unsafe std.bqg* pbc(std.bnx* a)
    {
        return ((std.bqg*)a);
    }

    internal static unsafe std.filesystem._Dir_enum_impl* pbe(std.bnu* a)
    {
        // Returns the directory enumeration object that the first 8 bytes of the holder point to,
        // or null if none is stored.
        return ((std.filesystem._Dir_enum_impl*)(*(long*)a));
    }

    internal static unsafe sbyte* pbh(sbyte* _Val)
    {
        return _Val;
    }

    internal static unsafe std.ayf* pbk(std.ayf* a, std.ayf* _Al)
    {
        // Returns the object unchanged; the allocator argument is not copied into it.
        return a;
    }

    internal static int pbw()
    {
        // -1 is the end-of-stream value that pbx and pby compare against.
        return -1;
    }

    internal static int pbx(int _Meta)
    {
        // Maps the end-of-stream value to 0 and passes every other value through, so -1 gives 0
        // and 65 gives 65.
        if (_Meta != -1)
        {
            return _Meta;
        }
        else
        {
            return 0;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool pby(int _Left, int _Right)
    {
        // Compares two int values for exact equality; used together with pbw to test for the end
        // value.
        return (_Left == _Right);
    }

    internal static int pbz(sbyte _Ch)
    {
        // Casts to byte first so that negative chars become 128 to 255 and never collide with -1.
        // For example, sbyte -1 becomes 255, not -1.
        return ((int)((byte)_Ch));
    }

    internal static sbyte pca(int _Meta)
    {
        // Truncates to the low 8 bits. 255 becomes -1 and 65 stays 65, which reverses pbz.
        return ((sbyte)_Meta);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool pcb(sbyte _Left, sbyte _Right)
    {
        // Equality of two sbyte characters.
        return (_Left == _Right);
    }

    internal static unsafe std.vt* pch(std.vt* a, std.vd* _Pnode, std.ve* _Plist)
    {
        *(long*)a = ((long)(void*)_Pnode);
        return a;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool pci(std.st* a, std.st* _Right)
    {
        // Iterator equality by stored address.
        return ((*(long*)a) == (*(long*)_Right));
    }

    internal static unsafe ATL.nh* pck(std.st* a)
    {
        // The string value is stored 16 bytes into the node the iterator points to, so this
        // returns node address plus 16.
        return ((ATL.nh*)((*(long*)a) + 16L));
    }

    internal static unsafe ATL.nh* pcn(std.bml* a)
    {
        // pcn and pco read the stored pointer and return it as an ATL.nh pointer.
        return ((ATL.nh*)(*(long*)a));
    }

    internal static unsafe ATL.nh* pco(std.sv* a)
    {
        return ((ATL.nh*)(*(long*)a));
    }

    internal static unsafe void pcp(std.sv* a, std.sv* _Right)
    {
    }

    internal static unsafe std.sv* pcq(std.sv* a, ATL.nh* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)a = ((long)(void*)_Parg);
        return a;
    }

    internal static unsafe void pcs(std.qo* a)
    {
        // pex runs first and gets the stored pointer while it is still valid. Only after that does
        // delete free the 24-byte block at that address. Reversing the two steps would hand pex
        // freed memory.
        pex(((std.we*)a), *(long*)a);
        delete((void*)(*(long*)a), 24UL);
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.bpr* otn(std.bpr* a, std.bpr* A_0)
    {
        // Returns the destination unchanged; the source argument is not read. pcu, pcv and kkz
        // below follow the same pattern.
        return a;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.ic* pcu(std.ic* a, std.ic* A_0)
    {
        return a;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.ie* pcv(std.ie* a, std.ie* A_0)
    {
        return a;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.vp* kkz(std.vp* a, std.vp* A_0)
    {
        return a;
    }

    internal static unsafe std.filesystem._Dir_enum_impl._Creator* pcy(std.filesystem._Dir_enum_impl._Creator* _Arg)
    {
        // Identity helpers from here on return their argument unchanged, so a pointer can be
        // passed on without any conversion.
        return _Arg;
    }

    internal static unsafe std.filesystem.directory_options* pcz(std.filesystem.directory_options* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.filesystem._Dir_enum_impl* pdb(std.filesystem._Dir_enum_impl* _Val)
    {
        return _Val;
    }

    internal static unsafe ATL.nh** pdd(ATL.nh** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.anj* pdf(std.anj* a, d.mm* _Arg)
    {
        *(long*)a = ((long)(void*)_Arg);
        return a;
    }

    internal static unsafe std.anj* pdg(std.anj* a, d.mh* _Arg)
    {
        *(long*)a = ((long)(void*)_Arg);
        return a;
    }

    internal static unsafe std.bpr* pdj(std.bpr* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.bor** pdl(std.bor** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.bor* pdn(std.bor** _It)
    {
        // Dereferences an iterator slot: it reads the std.bor pointer stored at _It.
        return ((std.bor*)(*(long*)_It));
    }

    internal static unsafe AnalyticsProperty* pdo(AnalyticsProperty* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void pdu(std.bqm* _Al, std.bqd* _Ptr)
    {
        // Frees one 48-byte list node; pjb and pmm free _Count nodes of that same size.
        delete((void*)_Ptr, 48UL);
    }

    internal static unsafe std.fj* pdv(std.fj* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.ayf* pdy(std.ayf* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.fj** pdz(std.fj** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.fj** pea(std.fj** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.fj* pec(std.fj** _It)
    {
        // Reads the std.fj pointer held in the slot at _It.
        return ((std.fj*)(*(long*)_It));
    }

    internal static unsafe std.vp* pef(std.vp* _Arg)
    {
        return _Arg;
    }

    internal static unsafe ATL.nh* peh(ATL.nh** _It)
    {
        // Reads the ATL.nh pointer held at _It.
        return ((ATL.nh*)(*(long*)_It));
    }

    internal static unsafe std.bmn* pei(std.bmn* _Val)
    {
        return _Val;
    }

    internal static unsafe long* pej(std.ig* _Source)
    {
        // pej and yit hand the same address back as a long pointer to the source's first field.
        return ((long*)_Source);
    }

    internal static unsafe long* yit(std.ig* _Source)
    {
        return ((long*)_Source);
    }

    internal static unsafe void pek(std.bor* _First, std.bor* _Last, std.bpr* _Al)
    {
    }

    internal static unsafe void pel(AnalyticsProperty* _First, AnalyticsProperty* _Last, std.bql* _Al)
    {
    }

    internal static unsafe std.bqe* pem(std.bqe* _Val)
    {
        return _Val;
    }

    internal static unsafe sbyte* pep(sbyte* _Val)
    {
        return _Val;
    }

    internal static unsafe std.ha* pes(std.ha* _Val)
    {
        return _Val;
    }

    internal static unsafe void pew(std.vd** _Obj, std.vd** a)
    {
        *(long*)_Obj = *(long*)a;
    }

    internal static unsafe void pey(std.we* _Al, std.vd* _Ptr)
    {
        // Frees a single 24-byte node, the same size pcs frees.
        delete((void*)_Ptr, 24UL);
    }

    internal static unsafe std.bpr* pfh(std.bob* a)
    {
        return ((std.bpr*)a);
    }

    internal static unsafe void pfi(std.bob* a, ulong _Newcapacity)
    {
        // 576460752303423487 is the largest count whose size at 32 bytes per element still fits in
        // 64 bits; pit and pkt return this same limit. pir is called before pis when a larger
        // capacity is asked for.
        if (_Newcapacity > 576460752303423487UL)
        {
            pir();
        }
        pis(a, _Newcapacity);
    }

    internal static unsafe void pfj(std.bpr* a, std.bor* _Ptr, ulong _Count)
    {
        // Frees a block of _Count 32-byte elements, so _Count must equal the count the block was
        // sized for. For example, 3 elements free 96 bytes.
        delete((void*)_Ptr, _Count * 32UL);
    }

    internal static unsafe void pfk(std.bps* a, std.bps* _Right)
    {
    }

    internal static unsafe std.bql* pfl(std.bqk* a)
    {
        return ((std.bql*)a);
    }

    internal static unsafe void pfn(std.bql* a, AnalyticsProperty* _Ptr, ulong _Count)
    {
        // Frees _Count 16-byte AnalyticsProperty elements; 4 elements free 64 bytes.
        delete((void*)_Ptr, _Count * 16UL);
    }

    internal static unsafe std.bql* pfo(std.bql* a)
    {
        return ((std.bql*)a);
    }

    internal static unsafe std.bqm* pfp(std.brp* a)
    {
        return ((std.bqm*)a);
    }

    internal static unsafe std.bmn* pfr(std.bmm* a)
    {
        // Returns the std.bmn pointer held in the first 8 bytes.
        return ((std.bmn*)(*(long*)a));
    }

    internal static unsafe std.bmn* pfs(std.bpw* a)
    {
        // Same 32-byte offset into the node as pat, here for std.bpw iterators.
        return ((std.bmn*)((*(long*)a) + 32L));
    }

    internal static unsafe std.bqe* yiq(std.bpx* a)
    {
        return ((std.bqe*)a);
    }

    internal static unsafe void pft(std.bpx* a)
    {
        *(long*)a = ((long)(void*)pif(((std.bqm*)a)));
    }

    internal static unsafe std.brj* pfv(std.fz* a)
    {
        return ((std.brj*)a);
    }

    internal static unsafe void pfw(std.brj* a, std.fi* _Ptr, ulong _Count)
    {
        // Frees _Count 32-byte std.fi elements.
        delete((void*)_Ptr, _Count * 32UL);
    }

    internal static unsafe std.brk* pfx(std.bqa* a)
    {
        return ((std.brk*)a);
    }

    internal static unsafe void pfy(std.brk* a, Store* _Ptr, ulong _Count)
    {
        // Frees _Count Store elements at 912 bytes each; 2 elements free 1824 bytes.
        delete((void*)_Ptr, _Count * 912UL);
    }

    internal static int pgb(int _Mode)
    {
        // Builds the mask bit by bit from _Mode. Mode 0 gives 4|2 = 6, mode 3 gives 0, and mode 12
        // gives 6|8|16 = 30.
        int _Mask = 0;
        // Bits 1 and 2 add to the mask when they are clear, while bits 8 and 4 add to it when they
        // are set.
        if ((_Mode & 1) == 0)
        {
            _Mask = 4;
        }
        if ((_Mode & 2) == 0)
        {
            _Mask = (int)(_Mask | 2);
        }
        if ((_Mode & 8) != 0)
        {
            _Mask = (int)(_Mask | 8);
        }
        if ((_Mode & 4) != 0)
        {
            _Mask = (int)(_Mask | 16);
        }
        return _Mask;
    }

    internal static unsafe std.we* pgf(std.we* a)
    {
        return a;
    }

    internal static unsafe void pgg(std.sv* a, ATL.nh* _It)
    {
        *(long*)a = ((long)(void*)_It);
    }

    internal static unsafe void pgh(std.brr* a)
    {
        // Calls kib only when the held pointer is non-null, so an empty holder is left alone.
        if ((*(long*)a) != 0L)
        {
            kib((*(long*)a));
        }
    }

    internal static unsafe std.we* pgi(std.qo* a)
    {
        return ((std.we*)a);
    }

    internal static unsafe ulong pgj(std.qo* a)
    {
        // 768614336404564650 is the largest count whose size at 24 bytes each fits in 64 bits, the
        // same limit pii enforces.
        return 768614336404564650UL;
    }

    internal static unsafe void pgk(std.qn* a, ulong _Newcapacity)
    {
        // 2305843009213693951 is the largest count whose size at 8 bytes each fits in 64 bits. kia
        // is called before pjm when that limit is exceeded.
        if (_Newcapacity > 2305843009213693951UL)
        {
            kia();
        }
        pjm(a, _Newcapacity);
    }

    internal static unsafe void pgo(std.filesystem._Dir_enum_impl* _Obj, std.filesystem._Dir_enum_impl._Creator* a, std.filesystem.directory_options* b)
    {
        // Reads the options as an int and passes them by value to ojv, along with the object and
        // creator pointers.
        ojv(_Obj, a, ((std.filesystem.directory_options)(*(int*)b)));
    }

    internal static unsafe std.anj* pgq(std.anj* a, char** _Arg)
    {
        *(long*)a = ((long)(void*)(*(long*)_Arg));
        return a;
    }

    internal static unsafe std.bor** pgt(std.bor** _Arg)
    {
        return _Arg;
    }

    internal static unsafe AnalyticsProperty* pgx(AnalyticsProperty* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe AnalyticsProperty* pha(AnalyticsProperty** _It)
    {
        // Reads the AnalyticsProperty pointer stored at _It.
        return ((AnalyticsProperty*)(*(long*)_It));
    }

    internal static unsafe ATL.nh* phb(std.bmn* _Val)
    {
        // Reinterprets the node value address as an ATL.nh string pointer.
        return ((ATL.nh*)_Val);
    }

    internal static unsafe std.bqd* phc(std.bqd** _Val, std.bqd** _New_val)
    {
        // Exchange: saves the old pointer, writes the new one, then returns the old one so the
        // caller can dispose of it. The read must come before the write, or the old value is lost.
        long _Result = *(long*)_Val;
        *(long*)_Val = *(long*)_New_val;
        return ((std.bqd*)_Result);
    }

    internal static unsafe void phe(std.bqd** _Obj)
    {
    }

    internal static unsafe void phf(std.fj* _Obj, std.fj* a)
    {
        // phf and phg both hand the destination and source to ygw.
        ygw(_Obj, a);
    }

    internal static unsafe void phg(std.ayf* __unnamed000, std.fj* _Ptr, std.fj* a)
    {
        ygw(_Ptr, a);
    }

    internal static unsafe std.fj* phi(std.fj** _It)
    {
        return ((std.fj*)(*(long*)_It));
    }

    internal static unsafe std.fj** phj(std.fj** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void phl(std.we* __unnamed000, ATL.nh* _Ptr, ATL.nh* a)
    {
        // phl, phm and phn all hand the destination and source to tnm, differing only in the
        // allocator type they take.
        tnm(_Ptr, a);
    }

    internal static unsafe void phm(std.we* __unnamed000, ATL.nh* _Ptr, ATL.nh* a)
    {
        tnm(_Ptr, a);
    }

    internal static unsafe void phn(std.vp* __unnamed000, ATL.nh* _Ptr, ATL.nh* a)
    {
        tnm(_Ptr, a);
    }

    internal static unsafe ATL.nh** pho(ATL.nh** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.bqy* phr(std.bqy* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.fi* phs(std.fi* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe Store* phu(Store* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe void phv(std.brk* __unnamed000, Store* _Ptr)
    {
        // Runs pjq on one Store; the allocator argument is not used by the call.
        pjq(_Ptr);
    }

    internal static unsafe std.vd** phw(std.vd** _Val)
    {
        return _Val;
    }

    internal static unsafe std.vd** phx(std.vd** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void phz(std.vd** _Obj)
    {
    }

    internal static unsafe void pia(std.vd** _Obj, std.vd** a)
    {
        *(long*)_Obj = *(long*)a;
    }

    internal static unsafe void pib(std.we* __unnamed000, ATL.nh* _Ptr)
    {
        // Runs tnl on the string at _Ptr.
        tnl(_Ptr);
    }

    internal static unsafe std.bqe* pid(std.bqe* _Val)
    {
        return _Val;
    }

    internal static unsafe void pig(std._Ref_count_base** _Left, std._Ref_count_base** _Right)
    {
        // Swaps the two pointer slots through a temporary; afterwards each slot holds what the
        // other held. pih below does the same for directory enumeration pointers.
        std._Ref_count_base* _Tmp = (std._Ref_count_base*)(*(long*)_Left);
        *(long*)_Left = *(long*)_Right;
        *(long*)_Right = ((long)(void*)_Tmp);
    }

    internal static unsafe void pih(std.filesystem._Dir_enum_impl** _Left, std.filesystem._Dir_enum_impl** _Right)
    {
        std.filesystem._Dir_enum_impl* _Tmp = (std.filesystem._Dir_enum_impl*)(*(long*)_Left);
        *(long*)_Left = *(long*)_Right;
        *(long*)_Right = ((long)(void*)_Tmp);
    }

    internal static ulong pii(ulong _Count)
    {
        // Guards the multiply below. Any count above 768614336404564650 would overflow at 24 bytes
        // each, so kan is called first. pii(2) returns 48.
        if (_Count > 768614336404564650UL)
        {
            kan();
        }
        return _Count * 24UL;
    }

    internal static unsafe ATL.nh* pij(ATL.nh* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe void pil(std.brt* a)
    {
    }

    internal static unsafe std.bpr* piq(std.bqj* a)
    {
        return ((std.bpr*)a);
    }

    internal static unsafe ulong pit(std.bob* a)
    {
        // Largest allowed element count for 32-byte elements.
        return 576460752303423487UL;
    }

    internal static unsafe std.brk* piu(std.brz* a)
    {
        return ((std.brk*)a);
    }

    internal static unsafe void piw(std.bpu* a, AnalyticsProperty* A_0, AnalyticsProperty* A_1)
    {
    }

    internal static unsafe ulong pja(std.bpu* a)
    {
        // 1152921504606846975 is the largest count whose size at 16 bytes each fits in 64 bits.
        return 1152921504606846975UL;
    }

    internal static unsafe void pjb(std.bqm* _Al, std.bqd* _Ptr, ulong _Count)
    {
        // Frees _Count 48-byte nodes; 2 nodes free 96 bytes.
        delete((void*)_Ptr, _Count * 48UL);
    }

    internal static unsafe std.bqy* pjc(std.bpx* a)
    {
        return ((std.bqy*)a);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool pjd(std.bqy* a, ATL.nh* _Left, ATL.nh* _Right)
    {
        // Less-than for strings: tnv compares _Left against the value tnp produces from _Right,
        // and a negative result means _Left orders first. plf uses the same rule.
        return (tnv(_Left, tnp(((ATL.uo*)_Right))) < 0);
    }

    internal static unsafe std.brj* pje(std.bsb* a)
    {
        return ((std.brj*)a);
    }

    internal static unsafe void pjg(std.aye* a, std.fj* A_0, std.fj* A_1)
    {
    }

    internal static unsafe std.we* pjj(std.vn* a)
    {
        return ((std.we*)a);
    }

    internal static unsafe ulong pjk(std.we* A_0)
    {
        // Largest allowed count for 24-byte nodes, the same value as pgj.
        return 768614336404564650UL;
    }

    internal static unsafe void pjl(std.we* _Al, std.vd* _Ptr, ulong _Count)
    {
        // Frees _Count 24-byte nodes.
        delete((void*)_Ptr, _Count * 24UL);
    }

    internal static unsafe std.we* yiy(std.qo* a)
    {
        return ((std.we*)a);
    }

    internal static unsafe void* pjo(Store* a, uint A_0)
    {
        // Runs pjq to clean up the Store first. It then frees the 912 bytes only when bit 0 of A_0
        // is set, so the same routine serves both destroy-only and destroy-and-free. The pointer
        // is returned either way.
        pjq(a);
        if ((A_0 & 1u) != 0u)
        {
            delete((void*)a, 912UL);
        }
        return ((void*)a);
    }

    internal static unsafe std.bsc* pjr(std.bsc* a, std._Exact_args_t __unnamed000, int* _This_arg)
    {
        byte _Tmp0;
        // Stores the int flag as one byte normalized to 1 or 0, so 5 is stored as 1. plm does the
        // same.
        if ((*_This_arg) != 0)
        {
            _Tmp0 = 1;
        }
        else
        {
            _Tmp0 = 0;
        }
        *(byte*)a = _Tmp0;
        return a;
    }

    internal static unsafe std.anj* pjs(std.anj* a, d.lo* _Arg)
    {
        *(long*)a = ((long)(void*)_Arg);
        return a;
    }

    internal static unsafe std.anj* pjt(std.anj* a, ATL.nh* _Arg)
    {
        *(long*)a = tnp(((ATL.uo*)_Arg));
        return a;
    }

    internal static unsafe std.bor* pju(std.bor* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe std.bor* pjv(std.bor* _Arg)
    {
        return _Arg;
    }

    internal static unsafe AnalyticsProperty* pjx(AnalyticsProperty* _Val)
    {
        return _Val;
    }

    internal static unsafe void pka(std.bqm* __unnamed000, std.bmn* _Ptr)
    {
        // Runs tnl on the value stored inside the node.
        tnl(((ATL.nh*)_Ptr));
    }

    internal static unsafe std.fj* pkc(std.fj* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void pkd(std.ayf* __unnamed000, std.fj* _Ptr, std.fj* a)
    {
        // Passes the destination and source to ket.
        ket(_Ptr, a);
    }

    internal static unsafe std.bmn* pkf(std.bmn* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.vd** pkh(std.vd** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void pki(std.bqd** _Obj, std.bqd** a)
    {
        *(long*)_Obj = *(long*)a;
    }

    internal static unsafe std._Ref_count_base** pkj(std._Ref_count_base** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.filesystem._Dir_enum_impl** pkk(std.filesystem._Dir_enum_impl** _Arg)
    {
        return _Arg;
    }

    internal static ulong pkm(ulong _Count)
    {
        // Any count above 2^60 - 1 would overflow at 16 bytes each, so kan is called first. pkm(3)
        // returns 48.
        if (_Count > 1152921504606846975UL)
        {
            kan();
        }
        return _Count * 16UL;
    }

    internal static unsafe ATL.nh* pko(std.bmn* _Val)
    {
        return ((ATL.nh*)_Val);
    }

    internal static unsafe void pkr(std.bse* a)
    {
    }

    internal static unsafe ulong pkt(std.bpr* A_0)
    {
        return 576460752303423487UL;
    }

    internal static unsafe std.bpr* yiu(std.bob* a)
    {
        return ((std.bpr*)a);
    }

    internal static unsafe ulong pku(std.bql* A_0)
    {
        // Largest allowed count for 16-byte AnalyticsProperty elements.
        return 1152921504606846975UL;
    }

    internal static unsafe std.bql* yip(std.bpu* a)
    {
        return ((std.bql*)a);
    }

    internal static unsafe std.bqy* pkx(std.bri* a)
    {
        return ((std.bqy*)a);
    }

    internal static unsafe std.bqm* plb(std.bqm* a)
    {
        return a;
    }

    internal static unsafe std.we* yjb(std.vn* a)
    {
        return ((std.we*)a);
    }

    internal static unsafe void ple(std.we* a, std.vd* _Ptr, ulong _Count)
    {
        // Same 24-byte node release as pjl.
        delete((void*)_Ptr, _Count * 24UL);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool plf(ATL.nh* str1, ATL.nh* str2)
    {
        return (tnv(str1, tnp(((ATL.uo*)str2))) < 0);
    }

    internal static unsafe void* plk(std.bmn* a, uint A_0)
    {
        // Cleans up the string with tnl, then frees its 16 bytes only when bit 0 of A_0 is set.
        tnl(((ATL.nh*)a));
        if ((A_0 & 1u) != 0u)
        {
            delete((void*)a, 16UL);
        }
        return ((void*)a);
    }

    internal static unsafe std.bsm* plm(std.bsm* a, int* _Arg)
    {
        byte _Tmp0;
        if ((*_Arg) != 0)
        {
            _Tmp0 = 1;
        }
        else
        {
            _Tmp0 = 0;
        }
        *(byte*)a = _Tmp0;
        return a;
    }

    internal static unsafe AnalyticsProperty* plo(AnalyticsProperty** _Val)
    {
        // Reads the element pointer stored at _Val.
        return ((AnalyticsProperty*)(*(long*)_Val));
    }

    internal static unsafe void plq(std.bqd** _Obj, std.bqd** a)
    {
        *(long*)_Obj = *(long*)a;
    }

    internal static unsafe std.bqd** plr(std.bqd** _Val)
    {
        return _Val;
    }

    internal static unsafe std.bqd** pls(std.bqd** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.bqd* plt(std.bqd** _Val, void** _New_val)
    {
        // Exchange in the same shape as phc, except the new value comes through a void pointer
        // slot.
        long _Result = *(long*)_Val;
        *(long*)_Val = *((long*)_New_val);
        return ((std.bqd*)_Result);
    }

    internal static unsafe std.bpr* yiz(std.bqj* a)
    {
        return ((std.bpr*)a);
    }

    internal static unsafe std.bql* yiv(std.bqk* a)
    {
        return ((std.bql*)a);
    }

    internal static unsafe ulong pmb(std.bpx* a)
    {
        // 384307168202282325 is the largest count whose size at 48 bytes each fits in 64 bits,
        // matching the 48-byte frees in pjb and pmm.
        return 384307168202282325UL;
    }

    internal static unsafe void pmd(AnalyticsProperty** _Val, long* _Off)
    {
    }

    internal static unsafe AnalyticsProperty** pme(AnalyticsProperty** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.bqd** pmg(std.bqd** _Arg)
    {
        return _Arg;
    }

    internal static unsafe ulong pml(std.bqm* A_0)
    {
        return 384307168202282325UL;
    }

    internal static unsafe void pmm(std.bqm* a, std.bqd* _Ptr, ulong _Count)
    {
        // Frees _Count 48-byte nodes.
        delete((void*)_Ptr, _Count * 48UL);
    }

    internal static unsafe std.bqm* yir(std.bpx* a)
    {
        return ((std.bqm*)a);
    }

    internal static unsafe std.bqm* yiw(std.brp* a)
    {
        return ((std.bqm*)a);
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, aa.__clr_placement_new_t __unnamed002)
    {
        // Placement new: no allocation happens, and the caller's _Where buffer is returned for
        // construction in place. The other @new overloads below behave the same.
        return _Where;
    }

    internal static unsafe void pnz()
    {
        // Registers poa to run at exit through _atexit_m; pob calls jzu. Each later pair does the
        // same with its own callback.
        _atexit_m(&poa);
    }

    internal static unsafe void pob()
    {
        jzu();
    }

    internal static unsafe std.fj* ppy(std.fj* a, char* _Ptr)
    {
        // Forwards to kzy and returns its result.
        return kzy(a, _Ptr);
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, u.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void delete(void* A_0, void* A_1, u.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void prj()
    {
        _atexit_m(&prk);
    }

    internal static unsafe void prl()
    {
        jzu();
    }

    internal static unsafe int pti(d.bvx* _Destination, char* _Source, ulong _Count)
    {
        // Copies at most _Count characters into a destination of 4 wide chars and returns the
        // wcsncpy_s error code, which is 0 on success.
        return wcsncpy_s(((char*)_Destination), 4UL, _Source, _Count);
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, am.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void puu()
    {
        _atexit_m(&puv);
    }

    internal static unsafe void puw()
    {
        jzu();
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, af.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void delete(void* A_0, void* A_1, af.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void pyc()
    {
        _atexit_m(&pyd);
    }

    internal static unsafe void pye()
    {
        jzu();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsWindows10OrGreater()
    {
        // Asks the Windows API whether the running system is at version 10.0.0 or later.
        return ((bool)(IsWindowsVersionOrGreater(((ushort)(10)), ((ushort)(0)), ((ushort)(0)))));
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, ah.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void delete(void* A_0, void* A_1, ah.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void qbm()
    {
        _atexit_m(&qbn);
    }

    internal static unsafe void qbo()
    {
        jzu();
    }

    internal static unsafe char* qdl(ATL.cae* a)
    {
        // Returns the character pointer stored in the first 8 bytes.
        return ((char*)(*(long*)a));
    }

    internal static unsafe void qdm(ATL.cae* a)
    {
    }

    internal static unsafe ATL.cae* qdn(ATL.cae* a, char* psz)
    {
        *(long*)a = ((long)(void*)psz);
        return a;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, bd.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void delete(void* A_0, void* A_1, bd.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void qey()
    {
        _atexit_m(&qez);
    }

    internal static unsafe void qfa()
    {
        jzu();
    }

    internal static unsafe void qha(char** _First, char** _Last)
    {
    }

    internal static unsafe char* qhd(char** _It)
    {
        // Reads the character pointer held at _It.
        return ((char*)(*(long*)_It));
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, ab.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void qip()
    {
        _atexit_m(&qiq);
    }

    internal static unsafe void qir()
    {
        jzu();
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, aw.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void delete(void* A_0, void* A_1, aw.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void qlz()
    {
        _atexit_m(&qma);
    }

    internal static unsafe void qmb()
    {
        jzu();
    }

    internal static unsafe int qmd(CtxHLib.CVersion* a, CtxHLib.CVersion* version)
    {
        // Returns 1 when lgm reports a below b, which is a negative result, and 0 otherwise,
        // including when the two are equal.
        return (lgm(a, version) < 0) ? 1 : 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool qoo(std.cep* a, std.cep* _Right)
    {
        // Inequality of two iterators by stored address; qpf is its equality counterpart.
        return ((*(long*)a) != (*(long*)_Right));
    }

    internal static unsafe std.ceq* qop(std.ceq* a)
    {
        *(long*)a = (*(long*)a) + 32L;
        return a;
    }

    internal static unsafe OldClientsHandler._MSIDetail* qoq(std.ceq* a)
    {
        // Returns the _MSIDetail the iterator points at.
        return ((OldClientsHandler._MSIDetail*)(*(long*)a));
    }

    internal static unsafe std.ceq* qos(std.cer* a, std.ceq* b)
    {
        *(long*)b = *(long*)a;
        return b;
    }

    internal static unsafe void qot(std.cer* a)
    {
        // Passes a to qpk.
        qpk(a);
    }

    internal static unsafe std.ces* qov(std.ces* a)
    {
        return a;
    }

    internal static unsafe std.ceq* qow(std.ceq* a, OldClientsHandler._MSIDetail* A_0, std._Container_base0* A_1)
    {
        *(long*)a = ((long)(void*)A_0);
        return a;
    }

    internal static unsafe std.cet* qox(std.cet* _Val)
    {
        return _Val;
    }

    internal static unsafe OldClientsHandler._MSIDetail* qpe(std.cee* a)
    {
        // Returns the first _MSIDetail pointer stored in the container.
        return ((OldClientsHandler._MSIDetail*)(*(long*)a));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool qpf(std.cep* a, std.cep* _Right)
    {
        return ((*(long*)a) == (*(long*)_Right));
    }

    internal static unsafe std.cep* qpg(std.cep* a)
    {
        *(long*)a = (*(long*)a) + 32L;
        return a;
    }

    internal static unsafe std.cep* qph(std.cep* a, OldClientsHandler._MSIDetail* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)a = ((long)(void*)_Parg);
        return a;
    }

    internal static unsafe std.ces* qpi(std.ces* a, std.ces* _Al)
    {
        return a;
    }

    internal static unsafe std.ces* qpj(std.cer* a)
    {
        // Reinterprets the container address as the allocator view std.ces.
        return ((std.ces*)a);
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.ces* qov(std.ces* a, std.ces* A_0)
    {
        return a;
    }

    internal static unsafe std.ces* qpl(std.ces* _Arg)
    {
        return _Arg;
    }

    internal static unsafe OldClientsHandler._MSIDetail** qpn(OldClientsHandler._MSIDetail** _Arg)
    {
        return _Arg;
    }

    internal static unsafe OldClientsHandler._MSIDetail* qpp(OldClientsHandler._MSIDetail** _It)
    {
        // qpp and qpt read the _MSIDetail pointer stored at _It.
        return ((OldClientsHandler._MSIDetail*)(*(long*)_It));
    }

    internal static unsafe std.ces* qpq(std.ces* _Arg)
    {
        return _Arg;
    }

    internal static unsafe OldClientsHandler._MSIDetail** qpr(OldClientsHandler._MSIDetail** _Arg)
    {
        return _Arg;
    }

    internal static unsafe OldClientsHandler._MSIDetail* qpt(OldClientsHandler._MSIDetail** _It)
    {
        return ((OldClientsHandler._MSIDetail*)(*(long*)_It));
    }
}
