internal partial class Module1
{
    /// <summary>
    /// Releases the block at p0 given its byte size; callers here pass 56 for a response, 8 for a
    /// response owner slot, 8 per pointer slot, 88 per node, or a fixed 16 or 64.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, ulong p1);

    /// <summary>
    /// Exchanges the proxy configuration pointer in _Val for the one in _New_val and returns the
    /// earlier pointer, which the caller now holds. For example, if _Val held A and _New_val held
    /// B, _Val ends with B and A is returned. _New_val itself is left untouched.
    /// </summary>
    internal unsafe static global::GalretiaNetworking.IProxyConfiguration* hct(global::GalretiaNetworking.IProxyConfiguration** _Val, void** _New_val)
    {
        long num = *(long*)_Val;
        *(long*)_Val = *(long*)_New_val;
        return (global::GalretiaNetworking.IProxyConfiguration*)num;
    }

    /// <summary>
    /// Hands back the same address viewed as the other type; no data is read or moved.
    /// </summary>
    internal unsafe static global::std.arl* noe(global::std.ars* s)
    {
        return (global::std.arl*)s;
    }

    internal unsafe static global::GalretiaNetworking.IGalretiaAsynchronousHttpClient** hcu(global::GalretiaNetworking.IGalretiaAsynchronousHttpClient** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Placement form: nothing is allocated and the size argument is ignored, so _Where must
    /// already point at enough writable memory for the object built there.
    /// </summary>
    internal unsafe static void* @new(ulong __unnamed000, void* _Where, global::k.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Rejects ports outside the 16-bit port range. 0, negatives and 65536 or above throw
    /// ArgumentOutOfRangeException naming "port", while 1 and 65535 pass. It returns nothing on
    /// success, so callers use it only as a guard before storing the value.
    /// </summary>
    internal static void hcv(int port)
    {
        if (port <= 0 || port > 65535)
        {
            throw new global::System.ArgumentOutOfRangeException("port", "Proxy port must be between 1 and 65535");
        }
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool hcx(global::std.ark* s)
    {
        // True when the proxy configuration slot is non-null; the slot is read as a raw 64-bit
        // word.
        return *(long*)s != 0;
    }

    internal unsafe static global::GalretiaNetworking.IProxyConfiguration* hcy(global::std.ark* s)
    {
        // Reads the stored pointer without clearing it, so the slot keeps it.
        return (global::GalretiaNetworking.IProxyConfiguration*)*(long*)s;
    }

    internal unsafe static void* @new(ulong __unnamed000, void* _Where, global::ak.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal unsafe static void* @new(ulong __unnamed000, void* _Where, global::bi.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static global::GalretiaNetworking.CLI.HttpStatusCLI hcz(global::GalretiaNetworking.HttpStatus nativeStatus)
    {
        // Straight enum cast that keeps the numeric value. A status with no named member in the
        // target enum passes through unchanged rather than failing.
        return (global::GalretiaNetworking.CLI.HttpStatusCLI)nativeStatus;
    }

    internal static global::GalretiaNetworking.HttpStatus hda(global::GalretiaNetworking.CLI.HttpStatusCLI cliStatus)
    {
        // Inverse of hcz, so a round trip returns the same numeric value.
        return (global::GalretiaNetworking.HttpStatus)cliStatus;
    }

    /// <summary>
    /// Tears down a response owner slot. When the slot holds a response, dlr runs on it before its
    /// 56 bytes are released. Bit 0 of A_0 then decides whether the 8-byte slot itself is released
    /// too. With A_0 = 0 only the response goes; with A_0 = 1 both go. s is returned either way.
    /// </summary>
    internal unsafe static void* hdb(global::std.lw* s, uint A_0)
    {
        if (*(long*)s != 0)
        {
            global::GalretiaNetworking.HttpResponse* ptr = (global::GalretiaNetworking.HttpResponse*)*(long*)s;
            if (ptr != null)
            {
                dlr((global::GalretiaNetworking.HttpResponse*)ptr);
                delete(ptr, 56uL);
            }
        }
        if ((A_0 & 1) != 0)
        {
            delete(s, 8uL);
        }
        return s;
    }

    /// <summary>
    /// hde and hdf both read the response pointer without taking it; the slot keeps it.
    /// </summary>
    internal unsafe static global::GalretiaNetworking.HttpResponse* hde(global::std.lw* s)
    {
        return (global::GalretiaNetworking.HttpResponse*)*(long*)s;
    }

    internal unsafe static global::GalretiaNetworking.HttpResponse* hdf(global::std.lw* s)
    {
        return (global::GalretiaNetworking.HttpResponse*)*(long*)s;
    }

    internal unsafe static global::std.ass* hdg(global::std.ass* s)
    {
        // hee receives the same address read as std.ast, and s is returned for chaining.
        hee((global::std.ast*)s);
        return s;
    }

    /// <summary>
    /// Returns the address 32 bytes past the node pointer held in the slot; for a node at 0x1000
    /// the result is 0x1020. Nodes here span 88 bytes (hgp frees _Count * 88), and the value viewed
    /// as std.oh starts at that offset. Nothing checks for zero, so the slot must hold a real node.
    /// </summary>
    internal unsafe static global::std.oh* hdh(global::std.ass* s)
    {
        return (global::std.oh*)(*(long*)s + 32);
    }

    /// <summary>
    /// Same offset-32 lookup as hdh for the other iterator type; hef, heh and heu repeat it.
    /// </summary>
    internal unsafe static global::std.oh* hdj(global::std.asu* s)
    {
        return (global::std.oh*)(*(long*)s + 32);
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool hdk(global::std.asv* s, global::std.asv* _Right)
    {
        // True when the two slots hold different node pointers. Only identity is compared, never
        // the values stored in the nodes; hei below is its exact negation.
        return (*(long*)s != *(long*)_Right) ? true : false;
    }

    /// <summary>
    /// Writes the node pointer that hdz returns for _Keyval into t and returns t, so the caller
    /// gets t filled in place.
    /// </summary>
    internal unsafe static global::std.asu* hdl(global::std.no* s, global::std.asu* t, global::std.fn* _Keyval)
    {
        *(long*)t = (long)hdz(s, _Keyval);
        return t;
    }

    /// <summary>
    /// Copies the first word of s into t, treating the container's first word as a node pointer.
    /// </summary>
    internal unsafe static global::std.asu* hdo(global::std.no* s, global::std.asu* t)
    {
        *(long*)t = *(long*)s;
        return t;
    }

    /// <summary>
    /// Returns the element at _Pos in an array of 32-byte elements whose base pointer is the first
    /// word of s. For _Pos = 3 the address is base + 96. No bounds check is made, so _Pos must be
    /// below the element count.
    /// </summary>
    internal unsafe static global::std.fn* hdq(global::std.oj* s, ulong _Pos)
    {
        return (global::std.fn*)((long)(_Pos * 32) + *(long*)s);
    }

    /// <summary>
    /// hdt and nog both return the base pointer, that is, element 0.
    /// </summary>
    internal unsafe static global::std.fn* hdt(global::std.oj* s)
    {
        return (global::std.fn*)*(long*)s;
    }

    internal unsafe static global::std.fn* nog(global::std.oj* s)
    {
        return (global::std.fn*)*(long*)s;
    }

    internal unsafe static void hdu(global::std.oj* s, global::std.fn* _Val)
    {
        hec(s, _Val);
    }

    /// <summary>
    /// hdw, hdx and hdy build an iterator from a node pointer. The list argument A_1 is ignored, so
    /// only the node address is stored.
    /// </summary>
    internal unsafe static global::std.asu* hdw(global::std.asu* s, global::std.nz* A_0, global::std.nv* A_1)
    {
        *(long*)s = (long)A_0;
        return s;
    }

    internal unsafe static global::std.ass* hdx(global::std.ass* s, global::std.nz* A_0, global::std.nv* A_1)
    {
        *(long*)s = (long)A_0;
        return s;
    }

    internal unsafe static global::std.asv* hdy(global::std.asv* s, global::std.nz* A_0, global::std.nv* A_1)
    {
        *(long*)s = (long)A_0;
        return s;
    }

    /// <summary>
    /// Stores _Ptr in the slot. Whatever pointer was already there is overwritten without dlr or
    /// delete, so this suits only an empty slot.
    /// </summary>
    internal unsafe static global::std.lw* dgr(global::std.lw* s, global::GalretiaNetworking.HttpResponse* _Ptr)
    {
        *(long*)s = (long)_Ptr;
        return s;
    }

    internal unsafe static global::std.fn* heb(global::std.fn* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static global::std.oh* hed(global::std.oh* _Val)
    {
        return _Val;
    }

    internal unsafe static global::std.oh* hef(global::std.ast* s)
    {
        return (global::std.oh*)(*(long*)s + 32);
    }

    internal unsafe static global::std.ast* heg(global::std.ast* s, global::std.nz* _Pnode, global::std.nv* _Plist)
    {
        *(long*)s = (long)_Pnode;
        return s;
    }

    internal unsafe static global::std.oh* heh(global::std.asu* s)
    {
        return (global::std.oh*)(*(long*)s + 32);
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool hei(global::std.asv* s, global::std.asv* _Right)
    {
        return (*(long*)s == *(long*)_Right) ? true : false;
    }

    /// <summary>
    /// Copies the response pointer from t into s. The tag argument is ignored and t keeps its
    /// value.
    /// </summary>
    internal unsafe static global::std.nc* hek(global::std.nc* s, global::std._Zero_then_variadic_args_t __unnamed000, global::GalretiaNetworking.HttpResponse** t)
    {
        *(long*)s = *(long*)t;
        return s;
    }

    internal unsafe static global::std.oh* heu(global::std.asv* s)
    {
        return (global::std.oh*)(*(long*)s + 32);
    }

    internal unsafe static global::std.nv* nhx(global::std.no* s)
    {
        return (global::std.nv*)s;
    }

    internal unsafe static global::GalretiaNetworking.HttpResponse** hfa(global::GalretiaNetworking.HttpResponse** _Arg)
    {
        return _Arg;
    }

    internal unsafe static global::std.fn* hfb(global::std.oh* _Val)
    {
        // Reinterprets the node value address as an element pointer. std.fn elements are 32 bytes
        // apart (see hdq), and the node value sits 32 bytes into its node.
        return (global::std.fn*)_Val;
    }

    internal unsafe static global::std.nz** hfc(global::std.nz** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies the node pointer from s into _Obj; hgu below does the same.
    /// </summary>
    internal unsafe static void hfe(global::std.nz** _Obj, global::std.nz** s)
    {
        *(long*)_Obj = *(long*)s;
    }

    internal unsafe static global::std.nz** hff(global::std.nz** _Arg)
    {
        return _Arg;
    }

    internal unsafe static void hfg(global::std.om* __unnamed000, global::std.fn* _Ptr, global::std.fn* s)
    {
        // Forwards the pair to ddo and ignores the allocator argument. hgt does the same with ngz.
        ddo(_Ptr, s);
    }

    internal unsafe static global::std.fn* hfj(global::std.fn** _It)
    {
        return (global::std.fn*)*(long*)_It;
    }

    /// <summary>
    /// Same swap as hct for node pointers: _Val takes _New_val's pointer and the prior node is
    /// returned.
    /// </summary>
    internal unsafe static global::std.nz* hfk(global::std.nz** _Val, void** _New_val)
    {
        long num = *(long*)_Val;
        *(long*)_Val = *(long*)_New_val;
        return (global::std.nz*)num;
    }

    internal unsafe static global::std.nv* hfl(global::std.nv* _Val)
    {
        return _Val;
    }

    internal unsafe static global::std.hz* hfs(global::std.no* s)
    {
        return (global::std.hz*)s;
    }

    internal unsafe static void hft(global::std.no* s)
    {
        *(long*)s = (long)hgg((global::std.nw*)s);
    }

    internal unsafe static ulong hfu(global::std.no* s)
    {
        // Largest count of 88-byte nodes whose byte total still fits in 64 bits, the same bound
        // hgz enforces; hgo returns the same value.
        return 209622091746699450uL;
    }

    internal unsafe static void hfv(global::std.oj* s, global::std.fn* A_0, global::std.fn* A_1)
    {
    }

    internal unsafe static ulong hfz(global::std.oj* s)
    {
        // hfz and hgm return the largest count of 32-byte elements whose byte total fits in 64
        // bits, the bound hgv enforces.
        return 576460752303423487uL;
    }

    internal unsafe static global::std.nz** hgc(global::std.nz** _Val)
    {
        return _Val;
    }

    internal unsafe static global::std.nz** hgd(global::std.nz** _Arg)
    {
        return _Arg;
    }

    internal unsafe static ulong hgm(global::std.om* A_0)
    {
        return 576460752303423487uL;
    }

    internal unsafe static global::std.hz* hgn(global::std.atd* s)
    {
        return (global::std.hz*)s;
    }

    internal unsafe static ulong hgo(global::std.nw* A_0)
    {
        return 209622091746699450uL;
    }

    internal unsafe static void hgp(global::std.nw* s, global::std.nz* _Ptr, ulong _Count)
    {
        // Releases _Count nodes at once, passing _Count * 88 bytes: one node frees 88 bytes, three
        // free 264.
        delete(_Ptr, _Count * 88);
    }

    internal unsafe static global::std.nw* nhy(global::std.no* s)
    {
        return (global::std.nw*)s;
    }

    internal unsafe static global::std.om* nib(global::std.oj* s)
    {
        return (global::std.om*)s;
    }

    internal unsafe static void hgt(global::std.om* __unnamed000, global::std.fn* _Ptr, global::std.fn* s)
    {
        ngz(_Ptr, s);
    }

    internal unsafe static void hgu(global::std.nz** _Obj, global::std.nz** s)
    {
        *(long*)_Obj = *(long*)s;
    }

    /// <summary>
    /// Converts an element count to bytes for 32-byte elements. Counts above the bound go to dfm
    /// first. 576460752303423487 * 32 is 18446744073709551584, just under the ulong limit, while
    /// one more would wrap to 0. A count of 10 returns 320.
    /// </summary>
    internal static ulong hgv(ulong _Count)
    {
        if (_Count > 576460752303423487uL)
        {
            dfm();
        }
        return _Count * 32;
    }

    internal unsafe static global::std.om* nic(global::std.op* s)
    {
        return (global::std.om*)s;
    }

    internal unsafe static global::std.nw* nia(global::std.oa* s)
    {
        return (global::std.nw*)s;
    }

    internal unsafe static global::std.nw* hgy(global::std.nw* s)
    {
        return s;
    }

    /// <summary>
    /// Same guard for 88-byte nodes. The bound times 88 is 18446744073709551600, which fits; a
    /// count of 2 returns 176.
    /// </summary>
    internal static ulong hgz(ulong _Count)
    {
        if (_Count > 209622091746699450uL)
        {
            dfm();
        }
        return _Count * 88;
    }

    internal unsafe static global::std.om* hhe(global::std.om* s)
    {
        return s;
    }

    internal unsafe static void* @new(ulong __unnamed000, void* _Where, global::al.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// hhf and hhg copy through hhh, reading both arguments as std.aej so both types share one
    /// routine. hhi and hhj do the same through hhk.
    /// </summary>
    internal unsafe static global::std.aas* hhf(global::std.aas* s, global::std.aas* A_0)
    {
        hhh((global::std.aej*)s, (global::std.aej*)A_0);
        return s;
    }

    internal unsafe static global::std.aei* hhg(global::std.aei* s, global::std.aei* A_0)
    {
        hhh((global::std.aej*)s, (global::std.aej*)A_0);
        return s;
    }

    internal unsafe static global::std.aat* hhi(global::std.aat* s, global::std.aat* A_0)
    {
        hhk((global::std.aen*)s, (global::std.aen*)A_0);
        return s;
    }

    internal unsafe static global::std.aem* hhj(global::std.aem* s, global::std.aem* A_0)
    {
        hhk((global::std.aen*)s, (global::std.aen*)A_0);
        return s;
    }

    /// <summary>
    /// Reads the client pointer from the slot without taking it; hid does the same for the other
    /// holder type.
    /// </summary>
    internal unsafe static global::MeldeTo.MockNativeGacsRpcClient* hhn(global::std.atv* s)
    {
        return (global::MeldeTo.MockNativeGacsRpcClient*)*(long*)s;
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool hho(global::std.atv* s)
    {
        // True when the slot holds a non-null client pointer.
        return *(long*)s != 0;
    }

    internal unsafe static void hhp(global::std.atv* s)
    {
        hic((global::std.atw*)s);
    }

    internal unsafe static global::std.ty* hhz(global::std.ty* _Arg)
    {
        return _Arg;
    }

    internal unsafe static global::MeldeTo.MockNativeGacsRpcClient* hid(global::std.atw* s)
    {
        return (global::MeldeTo.MockNativeGacsRpcClient*)*(long*)s;
    }

    internal unsafe static global::MeldeTo.tl* hif(global::std.afl* _Obj)
    {
        return (global::MeldeTo.tl*)_Obj;
    }

    internal unsafe static global::std.mk* hig(global::std.afl* _Obj)
    {
        return (global::std.mk*)_Obj;
    }

    internal unsafe static global::MeldeTo.to* hij(global::std.afi* _Obj)
    {
        return (global::MeldeTo.to*)_Obj;
    }

    internal unsafe static global::std.mk* hik(global::std.afi* _Obj)
    {
        return (global::std.mk*)_Obj;
    }

    internal unsafe static global::std.afn* hio(global::std.afn* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Moves on to the next index: hiv receives _Idx + 1, with the function argument placed before
    /// the object. hir does the same through hiw.
    /// </summary>
    internal unsafe static void hip(ulong _Idx, global::std.afl* _Obj, global::std.aue* _Func)
    {
        hiv(_Idx + 1, _Func, _Obj);
    }

    internal unsafe static global::std.afk* hiq(global::std.afk* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void hir(ulong _Idx, global::std.afi* _Obj, global::std.auf* _Func)
    {
        hiw(_Idx + 1, _Func, _Obj);
    }

    internal unsafe static global::std.afl* nls(global::std.afn* s)
    {
        return (global::std.afl*)s;
    }

    internal unsafe static global::MeldeTo.to* nlu(global::std.afi* s)
    {
        return (global::MeldeTo.to*)s;
    }

    internal unsafe static global::std.afi* his(global::std.afi* s)
    {
        return s;
    }

    internal unsafe static global::std.afi* nlw(global::std.afk* s)
    {
        return (global::std.afi*)s;
    }

    internal unsafe static global::MeldeTo.tl* nlq(global::std.afl* s)
    {
        return (global::MeldeTo.tl*)s;
    }

    internal unsafe static global::std.afl* hit(global::std.afl* s)
    {
        return s;
    }

    internal unsafe static global::MeldeTo.to* hix(global::MeldeTo.to* _Arg)
    {
        return _Arg;
    }

    internal unsafe static global::MeldeTo.tl* hiy(global::MeldeTo.tl* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void hja(global::std.aue* s, global::std.auo* _Source)
    {
    }

    internal unsafe static void hjd(global::std.auf* s, global::std.auq* _Source)
    {
    }

    /// <summary>
    /// Moves the error pointer out of t into _Obj. The value is read into a local before t is
    /// cleared, so if both address one slot the pointer survives. Otherwise t ends empty and _Obj
    /// holds it. hjj, hjp and hjr repeat this, the last two also returning the target.
    /// </summary>
    internal unsafe static void hjh(global::std.afl* _Obj, global::std.uq* s, global::std.mk* t)
    {
        global::GalretiaUtils.IGalretiaError* ptr = (global::GalretiaUtils.IGalretiaError*)*(long*)t;
        *(long*)t = 0L;
        *(long*)_Obj = (long)ptr;
    }

    internal unsafe static void hjj(global::std.afi* _Obj, global::std.uq* s, global::std.mk* t)
    {
        global::GalretiaUtils.IGalretiaError* ptr = (global::GalretiaUtils.IGalretiaError*)*(long*)t;
        *(long*)t = 0L;
        *(long*)_Obj = (long)ptr;
    }

    internal unsafe static global::std.afl* hjp(global::std.afl* s, global::std.uq __unnamed000, global::std.mk* t)
    {
        global::GalretiaUtils.IGalretiaError* ptr = (global::GalretiaUtils.IGalretiaError*)*(long*)t;
        *(long*)t = 0L;
        *(long*)s = (long)ptr;
        return s;
    }

    internal unsafe static global::std.afi* hjr(global::std.afi* s, global::std.uq __unnamed000, global::std.mk* t)
    {
        global::GalretiaUtils.IGalretiaError* ptr = (global::GalretiaUtils.IGalretiaError*)*(long*)t;
        *(long*)t = 0L;
        *(long*)s = (long)ptr;
        return s;
    }

    internal unsafe static global::std.afl* hjs(global::std.afl* _Val)
    {
        return _Val;
    }

    internal unsafe static global::MeldeTo.tl* hjt(global::MeldeTo.tl* _Arg)
    {
        return _Arg;
    }

    internal unsafe static global::std.afi* hju(global::std.afi* _Val)
    {
        return _Val;
    }

    internal unsafe static global::MeldeTo.to* hjv(global::MeldeTo.to* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void* @new(ulong __unnamed000, void* _Where, global::af.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal unsafe static void delete(void* A_0, void* A_1, global::af.__clr_placement_new_t A_2)
    {
    }

    /// <summary>
    /// The integer error value is read from the first 4 bytes of the error_code.
    /// </summary>
    internal unsafe static int hjw(global::std.error_code* s)
    {
        return *(int*)s;
    }

    internal unsafe static void hkn(global::Concurrency.scheduler_ptr* s)
    {
        hor((global::std.avt*)s);
    }

    internal unsafe static void hkt(global::std.avy* s)
    {
        how((global::std.axs*)s);
    }

    internal unsafe static void hku(global::Concurrency.details._ContextCallback* s)
    {
        kir(s);
    }

    internal unsafe static global::Concurrency.details._ContextCallback* hkv(global::Concurrency.details._ContextCallback* s, global::Concurrency.details._ContextCallback* _Src)
    {
        // Hands the first word of _Src, read as a raw pointer, to kis on s, then returns s.
        kis(s, (void*)*(long*)_Src);
        return s;
    }

    internal unsafe static void hkw(global::Concurrency.task_continuation_context* s)
    {
        // The continuation context is passed to kir as if it were a context callback, the same
        // call hku makes.
        kir((global::Concurrency.details._ContextCallback*)s);
    }

    internal unsafe static void hli(global::Concurrency.awn* s)
    {
        hoh((global::std.ayu*)s);
    }

    internal unsafe static void hlj(global::Concurrency.awo* s)
    {
        hoi((global::std.axz*)s);
    }

    /// <summary>
    /// Stores an int in a 64-bit count. The conversion sign-extends, so -5 stays -5 and 1000 stays
    /// 1000.
    /// </summary>
    internal unsafe static global::std.chrono.vm* hlt(global::std.chrono.vm* s, int* _Val)
    {
        *(long*)s = *(int*)_Val;
        return s;
    }

    internal unsafe static global::std.avs* hlu(global::std.avs* _Arg)
    {
        return _Arg;
    }

    internal unsafe static global::std.avc* hlw(global::std.avc* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Moves the server pointer: it is taken from _Right, _Right is zeroed, and s receives it. Any
    /// pointer s held before is overwritten without release, so s should start empty.
    /// </summary>
    internal unsafe static global::std.avc* hlx(global::std.avc* s, global::std.avc* _Right)
    {
        global::MeldeTo.IGacsRpcServer* num = (global::MeldeTo.IGacsRpcServer*)*(long*)_Right;
        *(long*)_Right = 0L;
        *(long*)s = (long)num;
        return s;
    }

    internal unsafe static void hmb(global::std.axf* s)
    {
        hoi((global::std.axz*)s);
    }

    internal unsafe static void hmd(global::std.axa* s)
    {
        hoh((global::std.ayu*)s);
    }

    internal unsafe static void hme(global::std.awa* s)
    {
        hol((global::std.awg*)s);
    }

    internal unsafe static void hmi(global::std.awf* s)
    {
        hon((global::std.aya*)s);
    }

    internal unsafe static void hmm(global::std.avs* s)
    {
        hor((global::std.avt*)s);
    }

    internal unsafe static void hmo(global::std.avb* s)
    {
        hof((global::std.ayb*)s);
    }

    [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool hmq(global::std.avc* s)
    {
        // True when the server slot is non-null.
        return *(long*)s != 0;
    }

    internal unsafe static void hmu(global::std.axs* s)
    {
        how(s);
    }

    internal unsafe static global::std.aym* hnd(global::std.aym* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies the server pointer from t into s; the tag and _Val1 are ignored.
    /// </summary>
    internal unsafe static global::std.ayn* hne(global::std.ayn* s, global::std._One_then_variadic_args_t __unnamed000, global::std.aym* _Val1, global::MeldeTo.IGacsRpcServer** t)
    {
        *(long*)s = *(long*)t;
        return s;
    }

    internal unsafe static global::std.awa* hng(global::std.awa* _Arg)
    {
        return _Arg;
    }

    internal unsafe static global::std.ayp* hnl(global::std.ayp* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Exchange for a pointer slot: _Val takes _New_val's value and the prior value is returned.
    /// </summary>
    internal unsafe static void** hnm(void*** _Val, void** _New_val)
    {
        long num = *(long*)_Val;
        *(long*)_Val = *(long*)_New_val;
        return (void**)num;
    }

    internal unsafe static global::std.avb* hnu(global::std.avb* _Arg)
    {
        return _Arg;
    }

    internal unsafe static global::std.aqu* hnz(global::std.aqu* _Arg)
    {
        return _Arg;
    }

    internal unsafe static global::std.avy* hob(global::std.avy* _Arg)
    {
        return _Arg;
    }

    internal unsafe static global::std.sq* hoc(global::std.sq* _Arg)
    {
        return _Arg;
    }

    internal unsafe static global::std.aym* hoe(global::std.ayn* s)
    {
        return (global::std.aym*)s;
    }

    /// <summary>
    /// hoo and hpb return s unchanged and ignore the second argument.
    /// </summary>
    internal unsafe static global::std.ayp* hoo(global::std.ayp* s, global::std.ayp* _Al)
    {
        return s;
    }

    internal unsafe static global::std.ayp* hop(global::std.axo* s)
    {
        return (global::std.ayp*)s;
    }

    internal unsafe static global::std.ayp* nor(global::std.axo* s)
    {
        return (global::std.ayp*)s;
    }

    /// <summary>
    /// Gives up the pointer: it is returned and the slot is zeroed. Any later teardown of the slot
    /// finds nothing, and the caller becomes responsible for the object.
    /// </summary>
    internal unsafe static global::MeldeTo.IGacsRpcServer* hos(global::std.avc* s)
    {
        global::MeldeTo.IGacsRpcServer* num = (global::MeldeTo.IGacsRpcServer*)*(long*)s;
        *(long*)s = 0L;
        return num;
    }

    internal unsafe static global::std.aym* hot(global::std.avc* s)
    {
        return (global::std.aym*)s;
    }

    internal unsafe static global::std.ayp* hpb(global::std.ayp* s, global::std.ayp* A_0)
    {
        return s;
    }

    internal unsafe static global::MeldeTo.IGacsRpcServer** hpe(global::MeldeTo.IGacsRpcServer** _Arg)
    {
        return _Arg;
    }

    internal unsafe static void hpf(void** _First, void** _Last, global::std.ayp* _Al)
    {
    }

    internal unsafe static void*** hpg(void*** _Arg)
    {
        return _Arg;
    }

    internal unsafe static void** hph(void*** _It)
    {
        return (void**)*(long*)_It;
    }

    internal unsafe static global::std.ayp* hpi(global::std.ayp* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void*** hpj(void*** _Arg)
    {
        return _Arg;
    }

    internal unsafe static void*** hpk(void*** _Arg)
    {
        return _Arg;
    }

    internal unsafe static void** hpm(void*** _Val)
    {
        return (void**)*(long*)_Val;
    }

    internal unsafe static global::std.awb* hpo(global::std.awb* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Exchange for the server pointer, as hct does for proxy configurations.
    /// </summary>
    internal unsafe static global::MeldeTo.IGacsRpcServer* hpq(global::MeldeTo.IGacsRpcServer** _Val, void** _New_val)
    {
        long num = *(long*)_Val;
        *(long*)_Val = *(long*)_New_val;
        return (global::MeldeTo.IGacsRpcServer*)num;
    }

    internal unsafe static global::std.ayp* hpw(global::std.ayq* s)
    {
        return (global::std.ayp*)s;
    }

    internal unsafe static global::std.ayp* nos(global::std.ayq* s)
    {
        return (global::std.ayp*)s;
    }

    /// <summary>
    /// Checks the requested capacity of 8-byte slots against 2305843009213693951, the largest count
    /// whose byte total fits in 64 bits, calling hqp if it is exceeded. It then hands the capacity
    /// to hqq.
    /// </summary>
    internal unsafe static void hpz(global::std.axo* s, ulong _Newcapacity)
    {
        if (_Newcapacity > 2305843009213693951uL)
        {
            hqp();
        }
        hqq(s, _Newcapacity);
    }

    internal unsafe static void hqa(global::std.ayp* s, void** _Ptr, ulong _Count)
    {
        // Frees _Count pointer slots as _Count * 8 bytes; 4 slots release 32 bytes.
        delete(_Ptr, _Count * 8);
    }

    internal unsafe static global::std.ayp* hpb(global::std.ayp* s)
    {
        return s;
    }

    internal unsafe static void** hqi(void** _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static void hqm(global::std.bar* s)
    {
    }

    internal unsafe static ulong hqr(global::std.axo* s)
    {
        return 2305843009213693951uL;
    }

    internal unsafe static global::std.azz* hqt(global::std.azz* s, global::std.azz* A_0)
    {
        return s;
    }

    /// <summary>
    /// hqu and hre copy the single stored word from A_0 into s; hrc and hrd instead copy through
    /// hmv.
    /// </summary>
    internal unsafe static global::Concurrency.details.bz.__l5.awd* hqu(global::Concurrency.details.bz.__l5.awd* s, global::Concurrency.details.bz.__l5.awd* A_0)
    {
        *(long*)s = *(long*)A_0;
        return s;
    }

    internal unsafe static void** hqw(void** _Arg)
    {
        return _Arg;
    }

    internal unsafe static void hqx(global::std.ayp* __unnamed000, void** _Ptr, void** s)
    {
        *(long*)_Ptr = *(long*)s;
    }

    internal unsafe static void hqy(void*** _Val, long* _Off)
    {
    }

    internal unsafe static ulong hra(global::std.ayp* A_0)
    {
        return 2305843009213693951uL;
    }

    internal unsafe static global::Concurrency.details.bu.__l2.awk* hrc(global::Concurrency.details.bu.__l2.awk* s, global::Concurrency.details.bu.__l2.awk* A_0)
    {
        hmv((global::std.avy*)s, (global::std.avy*)A_0);
        return s;
    }

    internal unsafe static global::Concurrency.details.bv.__l2.awi* hrd(global::Concurrency.details.bv.__l2.awi* s, global::Concurrency.details.bv.__l2.awi* A_0)
    {
        hmv((global::std.avy*)s, (global::std.avy*)A_0);
        return s;
    }

    internal unsafe static global::Concurrency.details.bq.__l34.axh* hre(global::Concurrency.details.bq.__l34.axh* s, global::Concurrency.details.bq.__l34.axh* A_0)
    {
        *(long*)s = *(long*)A_0;
        return s;
    }

    /// <summary>
    /// Byte size for 8-byte slots with the same overflow guard. The bound times 8 is
    /// 18446744073709551608; 5 slots give 40.
    /// </summary>
    internal static ulong hrg(ulong _Count)
    {
        if (_Count > 2305843009213693951uL)
        {
            dfm();
        }
        return _Count * 8;
    }

    internal unsafe static void* @new(ulong __unnamed000, void* _Where, global::ax.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Reads the server pointer without releasing it, unlike hos.
    /// </summary>
    internal unsafe static global::MeldeTo.IGacsRpcServer* hri(global::std.avc* s)
    {
        return (global::MeldeTo.IGacsRpcServer*)*(long*)s;
    }

    internal unsafe static void* @new(ulong __unnamed000, void* _Where, global::e.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal unsafe static void hrl(global::MeldeTo.IGacsRpcServerDelegate* s)
    {
    }

    /// <summary>
    /// Runs hof on the object, then frees its 16 bytes only when bit 0 of A_0 is set; s is returned
    /// either way.
    /// </summary>
    internal unsafe static void* hru(global::std.avb* s, uint A_0)
    {
        hof((global::std.ayb*)s);
        if ((A_0 & 1) != 0)
        {
            delete(s, 16uL);
        }
        return s;
    }

    /// <summary>
    /// Recovers the managed service from the GCHandle whose value sits in the first word of s; hrx
    /// is identical. The slot must hold a handle made by hsa and not yet freed by hrz. Target is
    /// cast to the service type, so any other object there throws InvalidCastException.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    internal unsafe static global::MeldeTo.CLI.GalretiaHttpHeaderProviderServiceCLI hrw(global::bde* s)
    {
        global::System.IntPtr intPtr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle gCHandle =(global::System.Runtime.InteropServices.GCHandle)intPtr;
        return (global::MeldeTo.CLI.GalretiaHttpHeaderProviderServiceCLI)(gCHandle.Target);
    }

    [global::System.Security.SecuritySafeCritical]
    internal unsafe static global::MeldeTo.CLI.GalretiaHttpHeaderProviderServiceCLI hrx(global::bde* s)
    {
        global::System.IntPtr intPtr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle gCHandle =(global::System.Runtime.InteropServices.GCHandle)intPtr;
        return (global::MeldeTo.CLI.GalretiaHttpHeaderProviderServiceCLI)(gCHandle.Target);
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal unsafe static global::bde* hry(global::bde* s, global::MeldeTo.CLI.GalretiaHttpHeaderProviderServiceCLI t)
    {
        global::System.IntPtr ptr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle value = (global::System.Runtime.InteropServices.GCHandle)ptr;
        // GCHandle is a struct, but setting Target writes through to the runtime handle it names.
        // The object is therefore seen by every later read through the same slot, even though
        // value is a local copy.
        value.Target = t;
        return s;
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal unsafe static void hrz(global::bde* s)
    {
        // Frees the handle so the managed object can be collected, then zeroes the slot to record
        // that nothing is held. hsa must run again before hry or hrw use the slot.
        global::System.IntPtr intPtr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle gCHandle =(global::System.Runtime.InteropServices.GCHandle)intPtr;
        gCHandle.Free();
        *(long*)s = 0L;
    }

    [global::System.Security.SecuritySafeCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal unsafe static global::bde* hsa(global::bde* s)
    {
        // Allocates a handle with no target and stores it in the slot; hry fills in the object
        // later. The order is hsa, then hry, then any reads, then hrz.
        global::System.IntPtr intPtr = (global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*)s = (long)intPtr.ToPointer();
        return s;
    }

    /// <summary>
    /// Same handle-backed slot for the authenticating delegate: hsf allocates, hsd sets, hsb and
    /// hsc read, and hse frees and zeroes.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    internal unsafe static global::MeldeTo.CLI.GalretiaAuthenticatingHttpDelegateCLI hsb(global::bdf* s)
    {
        global::System.IntPtr intPtr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle gCHandle =(global::System.Runtime.InteropServices.GCHandle)intPtr;
        return (global::MeldeTo.CLI.GalretiaAuthenticatingHttpDelegateCLI)(gCHandle.Target);
    }

    [global::System.Security.SecuritySafeCritical]
    internal unsafe static global::MeldeTo.CLI.GalretiaAuthenticatingHttpDelegateCLI hsc(global::bdf* s)
    {
        global::System.IntPtr intPtr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle gCHandle =(global::System.Runtime.InteropServices.GCHandle)intPtr;
        return (global::MeldeTo.CLI.GalretiaAuthenticatingHttpDelegateCLI)(gCHandle.Target);
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal unsafe static global::bdf* hsd(global::bdf* s, global::MeldeTo.CLI.GalretiaAuthenticatingHttpDelegateCLI t)
    {
        global::System.IntPtr ptr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle value = (global::System.Runtime.InteropServices.GCHandle)ptr;
        value.Target = t;
        return s;
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal unsafe static void hse(global::bdf* s)
    {
        global::System.IntPtr intPtr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle gCHandle =(global::System.Runtime.InteropServices.GCHandle)intPtr;
        gCHandle.Free();
        *(long*)s = 0L;
    }

    [global::System.Security.SecuritySafeCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal unsafe static global::bdf* hsf(global::bdf* s)
    {
        global::System.IntPtr intPtr = (global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*)s = (long)intPtr.ToPointer();
        return s;
    }

    /// <summary>
    /// Reads the server delegate held through the slot's handle. hsj or hsh must have stored it,
    /// and hsi ends its life.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    internal unsafe static global::MeldeTo.CLI.IGacsRpcServerDelegateCLI hsg(global::bdg* s)
    {
        global::System.IntPtr intPtr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle gCHandle =(global::System.Runtime.InteropServices.GCHandle)intPtr;
        return (global::MeldeTo.CLI.IGacsRpcServerDelegateCLI)(gCHandle.Target);
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal unsafe static global::bdg* hsh(global::bdg* s, global::MeldeTo.CLI.IGacsRpcServerDelegateCLI t)
    {
        global::System.IntPtr intPtr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle target = (global::System.Runtime.InteropServices.GCHandle)intPtr;
        target.Target = t;
        return s;
    }

    [global::System.Security.SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal unsafe static void hsi(global::bdg* s)
    {
        global::System.IntPtr intPtr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle gCHandle =(global::System.Runtime.InteropServices.GCHandle)intPtr;
        gCHandle.Free();
        *(long*)s = 0L;
    }

    internal unsafe static global::bdg* hsj(global::bdg* s, global::MeldeTo.CLI.IGacsRpcServerDelegateCLI t)
    {
        // Unlike hsa and hsf, the handle is created already holding t, so no separate set call is
        // needed before reading.
        global::System.IntPtr intPtr = (global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(t);
        *(long*)s = (long)intPtr.ToPointer();
        return s;
    }

    internal unsafe static global::std.bdi* hsp(global::std.bdi* s, global::MeldeTo.CLI.NativeServerDelegateAdapter* _Ptr_)
    {
        *(long*)s = (long)_Ptr_;
        return s;
    }

    internal unsafe static void hsr(global::std.bdh* s)
    {
    }

    internal unsafe static void* @new(ulong __unnamed000, void* _Where, global::z.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal unsafe static void* hss(global::std.bdz* s, uint A_0)
    {
        // huq runs first; then bit 0 of A_0 decides whether the 64-byte object is also freed.
        huq((global::std.bee*)s);
        if ((A_0 & 1) != 0)
        {
            delete(s, 64uL);
        }
        return s;
    }

    internal unsafe static void hst(global::std.bdz* s)
    {
        huq((global::std.bee*)s);
    }

    internal unsafe static void hsw(global::GalretiaNetworking.IGalretiaAuthenticatingHttpDelegate* s)
    {
    }

    internal unsafe static void* htb(global::std.tw* s, uint A_0)
    {
        // Same pattern with ekr and a 16-byte block.
        ekr((global::std.vx*)s);
        if ((A_0 & 1) != 0)
        {
            delete(s, 16uL);
        }
        return s;
    }

    /// <summary>
    /// Moves the GalretiaError pointer from _Right into s and leaves _Right empty.
    /// </summary>
    internal unsafe static global::std.mk* htc(global::std.mk* s, global::std.pl* _Right)
    {
        // Reading into a local before clearing keeps the pointer intact when both arguments
        // address the same slot.
        global::GalretiaUtils.GalretiaError* num = (global::GalretiaUtils.GalretiaError*)*(long*)_Right;
        *(long*)_Right = 0L;
        *(long*)s = (long)num;
        return s;
    }

    internal unsafe static global::std.lw* dgr(global::std.lw* s, void* A_0)
    {
        *(long*)s = 0L;
        return s;
    }

    /// <summary>
    /// Move-assign for the response owner. The incoming pointer is detached from _Right and
    /// installed before the old one gets dlr and a 56-byte release. If s and _Right are the same
    /// slot, _Right is zeroed, ptr2 reads zero, s gets ptr back and nothing is freed, so the
    /// response survives.
    /// </summary>
    internal unsafe static global::std.lw* hte(global::std.lw* s, global::std.lw* _Right)
    {
        global::GalretiaNetworking.HttpResponse* ptr = (global::GalretiaNetworking.HttpResponse*)*(long*)_Right;
        *(long*)_Right = 0L;
        global::GalretiaNetworking.HttpResponse* ptr2 = (global::GalretiaNetworking.HttpResponse*)*(long*)s;
        *(long*)s = (long)ptr;
        if (ptr2 != null)
        {
            dlr((global::GalretiaNetworking.HttpResponse*)ptr2);
            delete(ptr2, 56uL);
        }
        return s;
    }

    internal unsafe static global::std.pl* htg(global::std.pl* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void htm(global::std.bec* s)
    {
        huo((global::std.bef*)s);
    }

    /// <summary>
    /// Reads the authenticating delegate interface through the handle in the slot's first word. The
    /// slot must hold a live handle, and its target must implement that interface for the cast to
    /// succeed.
    /// </summary>
    [global::System.Security.SecuritySafeCritical]
    internal unsafe static global::MeldeTo.CLI.IGalretiaAuthenticatingHttpDelegateCLI htn(global::msclr.bed* s)
    {
        global::System.IntPtr intPtr = new global::System.IntPtr(*(long*)s);
        global::System.Runtime.InteropServices.GCHandle gCHandle =(global::System.Runtime.InteropServices.GCHandle)intPtr;
        return (global::MeldeTo.CLI.IGalretiaAuthenticatingHttpDelegateCLI)(gCHandle.Target);
    }
}
