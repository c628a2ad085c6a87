internal unsafe partial class Module1
{
    /// <summary>
    /// Compares two positions by their first 64-bit word only. They count as equal exactly when
    /// that word holds the same value; nothing past the first eight bytes takes part.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool jce(std.boj* s, std.boj* _Right)
    {
        return *(long*)(s) == *(long*)(_Right);
    }

    /// <summary>
    /// Reinterprets the same address as std.box. Nothing is read or written, so the result always
    /// aliases s.
    /// </summary>
    internal static std.box* jcf(std.bok* s)
    {
        return (std.box*)(s);
    }

    /// <summary>
    /// The same address seen as std.bpl. jkm and jkp also reach this bpl view from other holder
    /// types.
    /// </summary>
    internal static std.bpl* jcg(std.bok* s)
    {
        return (std.bpl*)(s);
    }

    /// <summary>
    /// Puts _Pnode into the first word of s and returns s for chaining. _Plist is accepted but
    /// never read, so the result carries only the node pointer.
    /// </summary>
    internal static std.bqg* jci(std.bqg* s, std.boy* _Pnode, std.boz* _Plist)
    {
        *(std.boy**)(s) = _Pnode;
        return s;
    }

    /// <summary>
    /// Loads the pointer held in the first word of s and steps 32 bytes past it, so a stored
    /// pointer p gives p + 32.
    /// </summary>
    internal static std.bom* jcj(std.bol* s)
    {
        // Nothing checks the loaded word, so s must already hold a pointer to a live block, or the
        // offset address points nowhere useful.
        return (std.bom*)(*(byte**)(s) + 32);
    }

    /// <summary>
    /// Plain reinterpretation of s as std.boz, with no memory access.
    /// </summary>
    internal static std.boz* jck(std.boo* s)
    {
        return (std.boz*)(s);
    }

    internal static std.bpn* jcl(std.boo* s)
    {
        return (std.bpn*)(s);
    }

    /// <summary>
    /// Works like jci for the bqh/bpa pair: only _Pnode is stored in the first word, and _Plist is
    /// ignored.
    /// </summary>
    internal static std.bqh* jcp(std.bqh* s, std.bpa* _Pnode, std.bpb* _Plist)
    {
        *(std.bpa**)(s) = _Pnode;
        return s;
    }

    /// <summary>
    /// Same 32-byte step as jcj, starting from std.bop: the pointer in the first word plus 32.
    /// </summary>
    internal static std.boq* jcq(std.bop* s)
    {
        return (std.boq*)(*(byte**)(s) + 32);
    }

    internal static std.bpb* jcr(std.bos* s)
    {
        return (std.bpb*)(s);
    }

    internal static std.bpp* jcs(std.bos* s)
    {
        return (std.bpp*)(s);
    }

    /// <summary>
    /// Returns s unchanged. A_0 is never read, so nothing moves from it into s, whatever it holds.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static std.bpf* jcy(std.bpf* s, std.bpf* A_0)
    {
        return s;
    }

    /// <summary>
    /// Same as jcy for std.bph: s comes back untouched and A_0 is ignored.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static std.bph* jcz(std.bph* s, std.bph* A_0)
    {
        return s;
    }

    /// <summary>
    /// Empty body, so a call has no effect for any s, null included.
    /// </summary>
    internal static void jdb(std.bpv* s)
    {
    }

    /// <summary>
    /// Hands s, viewed as std.adg, to jma together with __param0, then returns s so the caller can
    /// keep using the same object.
    /// </summary>
    internal static std.adf* jdd(std.adf* s, std.abt __param0)
    {
        jma((std.adg*)(s), __param0); return s;
    }

    /// <summary>
    /// Copies __param0 into a local and passes it with __param1 to kat on the std.adn view of s.
    /// The result is s itself. jmc makes the identical call for std.adq.
    /// </summary>
    internal static std.adp* jdf(std.adp* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kat((std.adn*)(s), t, __param1); return s;
    }

    /// <summary>
    /// kau does the work on the std.adw view of s, and s is returned. jmd is the std.adz twin.
    /// </summary>
    internal static std.ady* jdg(std.ady* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kau((std.adw*)(s), t, __param1); return s;
    }

    /// <summary>
    /// Forwards to kav through the std.adc view of s. jme is the std.adg twin.
    /// </summary>
    internal static std.adf* jdh(std.adf* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kav((std.adc*)(s), t, __param1); return s;
    }

    /// <summary>
    /// Forwards to kaw through std.aex. jmf does the same for std.aeg.
    /// </summary>
    internal static std.aef* jdi(std.aef* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kaw((std.aex*)(s), t, __param1); return s;
    }

    /// <summary>
    /// Forwards to kax through std.afk. jmg does the same for std.aek.
    /// </summary>
    internal static std.aej* jdj(std.aej* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kax((std.afk*)(s), t, __param1); return s;
    }

    /// <summary>
    /// Forwards to kay through std.afn. jmh does the same for std.aeo.
    /// </summary>
    internal static std.aen* jdk(std.aen* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kay((std.afn*)(s), t, __param1); return s;
    }

    /// <summary>
    /// The std.mk-taking variants start here and call the kaz…kbh family. This one calls kaz on
    /// std.acs, and jmi repeats it for std.acv.
    /// </summary>
    internal static std.acu* jdl(std.acu* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kaz((std.acs*)(s), t, __param1); return s;
    }

    /// <summary>
    /// kba through std.adc, returning s. jmj is the std.adg twin.
    /// </summary>
    internal static std.adf* jdm(std.adf* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kba((std.adc*)(s), t, __param1); return s;
    }

    /// <summary>
    /// kbb through std.adn. jmk is the std.adq twin.
    /// </summary>
    internal static std.adp* jdn(std.adp* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kbb((std.adn*)(s), t, __param1); return s;
    }

    /// <summary>
    /// kbd through std.aex. jmm is the std.aeg twin.
    /// </summary>
    internal static std.aef* jdp(std.aef* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kbd((std.aex*)(s), t, __param1); return s;
    }

    /// <summary>
    /// kbf through std.afk. jmo is the std.aek twin.
    /// </summary>
    internal static std.aej* jdr(std.aej* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kbf((std.afk*)(s), t, __param1); return s;
    }

    /// <summary>
    /// Keeps __param0 as std.abt and passes it with the MeldeTo.tl pointer to juw on the std.aep
    /// view of s. jmp makes the same call without the local copy.
    /// </summary>
    internal static std.aen* jds(std.aen* s, std.abt __param0, MeldeTo.tl* __param1)
    {
        std.abt t = __param0; juw((std.aep*)(s), (std.abt)t, __param1); return s;
    }

    /// <summary>
    /// kbh through std.afn. jmq is the std.aeo twin.
    /// </summary>
    internal static std.aen* jdt(std.aen* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kbh((std.afn*)(s), t, __param1); return s;
    }

    /// <summary>
    /// Passes the std.abt value and the std.tt pointer to juz on the std.adh view of s, then
    /// returns s. jms matches this for std.adg.
    /// </summary>
    internal static std.adf* jdv(std.adf* s, std.abt __param0, std.tt* __param1)
    {
        std.abt t = __param0; juz((std.adh*)(s), (std.abt)t, (std.tt*)(__param1)); return s;
    }

    /// <summary>
    /// Passes the std.abt value and the std.zt pointer to jva on the std.adr view of s. jmt matches
    /// this for std.adq.
    /// </summary>
    internal static std.adp* jdw(std.adp* s, std.abt __param0, std.zt* __param1)
    {
        std.abt t = __param0; jva((std.adr*)(s), (std.abt)t, (std.zt*)(__param1)); return s;
    }

    /// <summary>
    /// Identity: returns _Arg as given.
    /// </summary>
    internal static std.tq* jdx(std.tq* _Arg)
    {
        return _Arg;
    }

    internal static std.aij* jdy(std.aij* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Passes both objects, viewed as std.zt, to gko. It then returns s recast to std.aij, so the
    /// caller gets back the first argument.
    /// </summary>
    internal static std.aij* jdz(std.aij* s, std.aij* _Right)
    {
        gko((std.zt*)(s), (std.zt*)(_Right)); return(std.aij*)(s);
    }

    /// <summary>
    /// Dereferences s and passes the std.ur value itself, not the pointer, to jmz along with _Obj
    /// and t. s must therefore be non-null.
    /// </summary>
    internal static void jeg(std.bnk* _Obj, std.ur* s, MeldeTo.tl* t)
    {
        jmz(_Obj, *s, t);
    }

    /// <summary>
    /// Stores the 64-bit count of _Dur multiplied by 1000000 into s and returns s. For example, a
    /// count of 3 becomes 3000000. A count above 9223372036854 no longer fits in a long after the
    /// multiply.
    /// </summary>
    internal static std.chrono.ve* jeh(std.chrono.ve* s, std.chrono.vm* _Dur)
    {
        *(long*)(s) = *(long*)(_Dur) * 1000000; return s;
    }

    /// <summary>
    /// Returns true for every input; _Arg is never read.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool jei(MeldeTo.ca.__l5.bnn* _Arg)
    {
        return true;
    }

    /// <summary>
    /// Frees the 88-byte block whose pointer sits in the first word of s, but only when that word
    /// is nonzero.
    /// </summary>
    internal static void jek(std.bqk* s)
    {
        // A zero first word means there is nothing to release, so an empty holder passes through
        // without any delete call.
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 88);
        }
    }

    /// <summary>
    /// Always true; _Arg is not examined.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool jel(MeldeTo.ca.__l8.bnp* _Arg)
    {
        return true;
    }

    /// <summary>
    /// Same pattern as jek, but the held block is released as 104 bytes.
    /// </summary>
    internal static void jen(std.bqm* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 104);
        }
    }

    /// <summary>
    /// Always true regardless of _Arg.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool jeo(MeldeTo.ca.__l10.bnq* _Arg)
    {
        return true;
    }

    /// <summary>
    /// Frees an 88-byte block held in the first word, and skips the call when that word is zero.
    /// </summary>
    internal static void jeq(std.bqo* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 88);
        }
    }

    /// <summary>
    /// Always true regardless of _Arg.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool jer(MeldeTo.cb.__l5.bnr* _Arg)
    {
        return true;
    }

    /// <summary>
    /// Same nonzero check followed by an 88-byte release.
    /// </summary>
    internal static void jet(std.bqq* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 88);
        }
    }

    /// <summary>
    /// Always true regardless of _Arg.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool jeu(MeldeTo.cb.__l8.bnt* _Arg)
    {
        return true;
    }

    /// <summary>
    /// Same nonzero check followed by an 88-byte release.
    /// </summary>
    internal static void jew(std.bqs* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 88);
        }
    }

    /// <summary>
    /// Always true regardless of _Arg.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool jex(MeldeTo.cb.__l10.bnu* _Arg)
    {
        return true;
    }

    /// <summary>
    /// Same nonzero check followed by an 88-byte release.
    /// </summary>
    internal static void jez(std.bqu* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 88);
        }
    }

    /// <summary>
    /// Orders two time points by their raw 64-bit counts with strict less-than. A count of 5
    /// against 7 gives true, and 7 against 7 gives false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool jfa(std.chrono.ve* _Left, std.chrono.ve* _Right)
    {
        return *(long*)(_Left) < *(long*)(_Right);
    }

    /// <summary>
    /// Releases the 16-byte block at _Ptr. The _Al argument is not used.
    /// </summary>
    internal static void jfb(std.bpc* _Al, std._Container_proxy* _Ptr)
    {
        delete((void*)_Ptr, 16);
    }

    internal static std._Container_proxy* jfc(std._Container_proxy* _Ptr)
    {
        return _Ptr;
    }

    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* jfe(MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Runs irb on the call object in place. The first argument is ignored and no memory is freed
    /// here; jlf is the path that can also free.
    /// </summary>
    internal static void jff(std.bpf* __unnamed000, MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* _Ptr)
    {
        irb(_Ptr);
    }

    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* jfg(MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* _Arg)
    {
        return _Arg;
    }

    internal static std.bpf* jfj(std.bpf* _Arg)
    {
        return _Arg;
    }

    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall** jfk(MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reads the pointer stored in the slot _It points to, so _It must address a valid slot.
    /// </summary>
    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* jfm(MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall** _It)
    {
        return *_It;
    }

    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall* jfn(MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall* _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Runs iqo on the discovery call object in place, with the first argument ignored and no
    /// memory freed; jlg adds the optional free.
    /// </summary>
    internal static void jfo(std.bph* __unnamed000, MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall* _Ptr)
    {
        iqo(_Ptr);
    }

    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall* jfp(MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall* _Arg)
    {
        return _Arg;
    }

    internal static std.bph* jfs(std.bph* _Arg)
    {
        return _Arg;
    }

    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall** jft(MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Dereferences the iterator slot and returns the stored call pointer.
    /// </summary>
    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall* jfv(MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall** _It)
    {
        return *_It;
    }

    /// <summary>
    /// Frees the 112-byte block at _Ptr; the allocator view _Al is not read.
    /// </summary>
    internal static void jfz(std.bpj* _Al, std.bou* _Ptr)
    {
        delete((void*)_Ptr, 112);
    }

    /// <summary>
    /// Same kind of release for an 88-byte std.bow block.
    /// </summary>
    internal static void jgg(std.bpl* _Al, std.bow* _Ptr)
    {
        delete((void*)_Ptr, 88);
    }

    /// <summary>
    /// Releases an 88-byte std.boy block.
    /// </summary>
    internal static void jgn(std.bpn* _Al, std.boy* _Ptr)
    {
        delete((void*)_Ptr, 88);
    }

    /// <summary>
    /// Releases a 104-byte std.bpa block.
    /// </summary>
    internal static void jgu(std.bpp* _Al, std.bpa* _Ptr)
    {
        delete((void*)_Ptr, 104);
    }

    internal static std.boq* jgz(std.boq* _Val)
    {
        return _Val;
    }

    internal static std.bom* jha(std.bom* _Val)
    {
        return _Val;
    }

    internal static std.boi* jhb(std.boi* _Val)
    {
        return _Val;
    }

    internal static std.boa* jhc(std.boa* _Val)
    {
        return _Val;
    }

    internal static std.bov* jhf(std.bov* _Val)
    {
        return _Val;
    }

    internal static std.bnm* jhh(std.bnm* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Calls jpo with the next index, _Idx + 1, and passes the function before the object, the
    /// reverse of this method's own parameter order. An _Idx of 0 reaches jpo as 1.
    /// </summary>
    internal static void jhi(ulong _Idx, std.bnk* _Obj, std.brf* _Func)
    {
        jpo(_Idx + 1, _Func, _Obj);
    }

    /// <summary>
    /// Same shape as jhi: jpp receives _Idx + 1, then _Func, then _Obj.
    /// </summary>
    internal static void jhj(ulong _Idx, std.bnk* _Obj, std.cn.__l3.bqe* _Func)
    {
        jpp(_Idx + 1, _Func, _Obj);
    }

    internal static std.box* jhk(std.box* _Val)
    {
        return _Val;
    }

    internal static std.boz* jhm(std.boz* _Val)
    {
        return _Val;
    }

    internal static std.bpb* jhp(std.bpb* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Returns null for every input; neither s nor _Where is read. jik, jiq, jiw, jjc and jji
    /// behave identically for their own holder types.
    /// </summary>
    internal static std.azl* jie(std.bqt* s, void* _Where)
    {
        return null;
    }

    internal static std.azl* jik(std.bqr* s, void* _Where)
    {
        return null;
    }

    internal static std.azl* jiq(std.bqp* s, void* _Where)
    {
        return null;
    }

    internal static std.azl* jiw(std.bqn* s, void* _Where)
    {
        return null;
    }

    internal static std.azl* jjc(std.bql* s, void* _Where)
    {
        return null;
    }

    internal static std.azl* jji(std.bqj* s, void* _Where)
    {
        return null;
    }

    /// <summary>
    /// The same address viewed as std.bpf. nqc below is a second entry point with the same body.
    /// </summary>
    internal static std.bpf* jjk(std.bpg* s)
    {
        return (std.bpf*)(s);
    }

    internal static std.bpf* nqc(std.bpg* s)
    {
        return (std.bpf*)(s);
    }

    /// <summary>
    /// When the first word of s is nonzero, passes that 64-bit value to jbg.
    /// </summary>
    internal static void jjm(std.brq* s)
    {
        // A zero word skips jbg entirely, so an empty s needs no special handling by callers.
        if (*(long*)(s) != 0)
        {
            jbg(*(long*)(s));
        }
    }

    internal static std.bph* jjn(std.bpi* s)
    {
        return (std.bph*)(s);
    }

    internal static std.bph* nqd(std.bpi* s)
    {
        return (std.bph*)(s);
    }

    /// <summary>
    /// Same guard as jjm, but the nonzero value goes to jbi.
    /// </summary>
    internal static void jjp(std.brs* s)
    {
        if (*(long*)(s) != 0)
        {
            jbi(*(long*)(s));
        }
    }

    internal static std.bpd* jjq(std.bpe* s)
    {
        return (std.bpd*)(s);
    }

    /// <summary>
    /// Empty body; has no effect on s.
    /// </summary>
    internal static void jjy(std.bny* s)
    {
    }

    internal static std.bpd* jkb(std.bpd* s)
    {
        return s;
    }

    /// <summary>
    /// Rejects a requested capacity above 209622091746699450 by calling jsp, then hands the value
    /// to jsr. That bound is the largest ulong divided by 88, rounded down.
    /// </summary>
    internal static void jkc(std.bnx* s, ulong _Newcapacity)
    {
        if (_Newcapacity > 209622091746699450)
        {
            // The branch does not skip jsr, so control reaches jsr after this only if jsp returns.
            jsp();
        }

        jsr(s, _Newcapacity);
    }

    /// <summary>
    /// Frees _Count call objects as one block of _Count × 88 bytes, so 3 objects make 264 bytes. s
    /// is not used.
    /// </summary>
    internal static void jkd(std.bpf* s, MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* _Ptr, ulong _Count)
    {
        delete((void*)_Ptr, _Count * 88);
    }

    /// <summary>
    /// Single-argument form of jcy; returns s unchanged.
    /// </summary>
    internal static std.bpf* jcy(std.bpf* s)
    {
        return s;
    }

    /// <summary>
    /// Same guard shape as jkc, with a bound of 329406144173384850, the largest ulong divided by 56
    /// and rounded down. jsv is called first when the bound is exceeded, then jsx.
    /// </summary>
    internal static void jke(std.bnw* s, ulong _Newcapacity)
    {
        if (_Newcapacity > 329406144173384850)
        {
            jsv();
        }

        jsx(s, _Newcapacity);
    }

    /// <summary>
    /// Frees _Count discovery call objects as one block of _Count × 56 bytes, so 3 objects make 168
    /// bytes.
    /// </summary>
    internal static void jkf(std.bph* s, MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall* _Ptr, ulong _Count)
    {
        delete((void*)_Ptr, _Count * 56);
    }

    internal static std.bph* jcz(std.bph* s)
    {
        return s;
    }

    internal static std.bpj* jkg(std.brt* s)
    {
        return (std.bpj*)(s);
    }

    /// <summary>
    /// The 32-byte step again: the pointer held in the first word of s, plus 32, read as std.boa.
    /// </summary>
    internal static std.boa* jkh(std.bob* s)
    {
        return (std.boa*)(*(byte**)(s) + 32);
    }

    internal static std.bov* npt(std.boc* s)
    {
        return (std.bov*)(s);
    }

    /// <summary>
    /// Calls jre with s viewed as std.bpj and writes the returned pointer into the first word of s,
    /// replacing what was there. jkp, jku and jkz do the same through jrh, jrk and jrn.
    /// </summary>
    internal static void jkj(std.boc* s)
    {
        *(void**)(s) = jre((std.bpj*)s);
    }

    internal static MeldeTo.to* npl(std.boe* s)
    {
        return (MeldeTo.to*)(s);
    }

    internal static MeldeTo.tn* npm(std.bnk* s)
    {
        return (MeldeTo.tn*)(s);
    }

    internal static std.bnk* npn(std.bnm* s)
    {
        return (std.bnk*)(s);
    }

    internal static std.bpl* jkm(std.bru* s)
    {
        return (std.bpl*)(s);
    }

    /// <summary>
    /// Pointer in the first word of s, plus 32, read as std.boi. As with jcj, that word must be
    /// live.
    /// </summary>
    internal static std.boi* jkn(std.boj* s)
    {
        return (std.boi*)(*(byte**)(s) + 32);
    }

    internal static std.box* npv(std.bok* s)
    {
        return (std.box*)(s);
    }

    internal static void jkp(std.bok* s)
    {
        *(void**)(s) = jrh((std.bpl*)s);
    }

    internal static std.bpn* jkr(std.brv* s)
    {
        return (std.bpn*)(s);
    }

    /// <summary>
    /// Pointer in the first word plus 32, read as std.bom.
    /// </summary>
    internal static std.bom* jks(std.bon* s)
    {
        return (std.bom*)(*(byte**)(s) + 32);
    }

    internal static std.boz* npx(std.boo* s)
    {
        return (std.boz*)(s);
    }

    internal static void jku(std.boo* s)
    {
        *(void**)(s) = jrk((std.bpn*)s);
    }

    internal static std.bpp* jkw(std.brw* s)
    {
        return (std.bpp*)(s);
    }

    /// <summary>
    /// Pointer in the first word plus 32, read as std.boq.
    /// </summary>
    internal static std.boq* jkx(std.bor* s)
    {
        return (std.boq*)(*(byte**)(s) + 32);
    }

    internal static std.bpb* npz(std.bos* s)
    {
        return (std.bpb*)(s);
    }

    internal static void jkz(std.bos* s)
    {
        *(void**)(s) = jrn((std.bpp*)s);
    }

    internal static std.aij* jlc(std.acp* s)
    {
        return (std.aij*)(s);
    }

    /// <summary>
    /// Returns the raw 64-bit count of the time point, the same value jfa compares.
    /// </summary>
    internal static long jle(std.chrono.ve* s)
    {
        return *(long*)(s);
    }

    /// <summary>
    /// Runs irb on the object first, then frees its 88 bytes only when bit 0 of A_0 is set. An A_0
    /// of 1 or 3 frees the object; 0 or 2 does not.
    /// </summary>
    internal static void* jlf(MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* s, uint A_0)
    {
        irb(s); if ((A_0 & 1) != 0)
        {
            delete((void*)s, 88);
        }

        // The same pointer value is returned whether or not the block was freed.
        return (void*)s;
    }

    /// <summary>
    /// Counterpart of jlf for the discovery call: iqo first, then a 56-byte release only when bit 0
    /// of A_0 is set.
    /// </summary>
    internal static void* jlg(MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall* s, uint A_0)
    {
        iqo(s); if ((A_0 & 1) != 0)
        {
            delete((void*)s, 56);
        }

        return (void*)s;
    }

    /// <summary>
    /// Sets the first word of s to zero and returns s, leaving a null pointer in that slot.
    /// </summary>
    internal static std._Container_base12* jls(std._Container_base12* s)
    {
        *(long*)(s) = 0; return s;
    }

    /// <summary>
    /// Same forwarding to kat as jdf, for the std.adq type.
    /// </summary>
    internal static std.adq* jmc(std.adq* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kat((std.adn*)(s), t, __param1); return s;
    }

    internal static std.adz* jmd(std.adz* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kau((std.adw*)(s), t, __param1); return s;
    }

    internal static std.adg* jme(std.adg* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kav((std.adc*)(s), t, __param1); return s;
    }

    internal static std.aeg* jmf(std.aeg* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kaw((std.aex*)(s), t, __param1); return s;
    }

    internal static std.aek* jmg(std.aek* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kax((std.afk*)(s), t, __param1); return s;
    }

    internal static std.aeo* jmh(std.aeo* s, std.atu __param0, std.pl* __param1)
    {
        std.atu t = __param0; kay((std.afn*)(s), t, __param1); return s;
    }

    /// <summary>
    /// Same call into kaz as jdl, for std.acv.
    /// </summary>
    internal static std.acv* jmi(std.acv* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kaz((std.acs*)(s), t, __param1); return s;
    }

    internal static std.adg* jmj(std.adg* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kba((std.adc*)(s), t, __param1); return s;
    }

    internal static std.adq* jmk(std.adq* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kbb((std.adn*)(s), t, __param1); return s;
    }

    internal static std.aeg* jmm(std.aeg* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kbd((std.aex*)(s), t, __param1); return s;
    }

    internal static std.aek* jmo(std.aek* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kbf((std.afk*)(s), t, __param1); return s;
    }

    /// <summary>
    /// Passes __param0 directly to juw with no local copy; the result is the same as jds.
    /// </summary>
    internal static std.aeo* jmp(std.aeo* s, std.abt __param0, MeldeTo.tl* __param1)
    {
        juw((std.aep*)(s), (std.abt)__param0, __param1); return s;
    }

    internal static std.aeo* jmq(std.aeo* s, std.atu __param0, std.mk* __param1)
    {
        std.atu t = __param0; kbh((std.afn*)(s), t, __param1); return s;
    }

    internal static std.adg* jms(std.adg* s, std.abt __param0, std.tt* __param1)
    {
        juz((std.adh*)(s), (std.abt)__param0, (std.tt*)(__param1)); return s;
    }

    internal static std.adq* jmt(std.adq* s, std.abt __param0, std.zt* __param1)
    {
        jva((std.adr*)(s), (std.abt)__param0, (std.zt*)(__param1)); return s;
    }

    internal static std.tt* jng(std.tt* _Arg)
    {
        return _Arg;
    }

    internal static std.bnk* jnh(std.bnk* _Val)
    {
        return _Val;
    }

    internal static MeldeTo.tn* jni(MeldeTo.tn* _Arg)
    {
        return _Arg;
    }

    internal static MeldeTo.to* jnj(MeldeTo.to* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same conversion as jeh: the duration count times 1000000 is written into s.
    /// </summary>
    internal static std.chrono.ve* jnk(std.chrono.ve* s, std.chrono.vm* _Dur)
    {
        *(long*)(s) = *(long*)(_Dur) * 1000000; return s;
    }

    /// <summary>
    /// Exchanges one pointer slot. It returns the old *_Val and writes *_New_val into it, leaving
    /// _New_val as it was. With A in *_Val and B in *_New_val, the call returns A and both slots
    /// then hold B.
    /// </summary>
    internal static void* jnm(void** _Val, void** _New_val)
    {
        void* s = *_Val; *_Val = *_New_val; return s;
    }

    internal static std._Container_proxy* jns(std._Container_proxy* _Val)
    {
        return _Val;
    }

    internal static std._Container_base12** jnt(std._Container_base12** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Forwards to ira with _Ptr first and s second. The first parameter is not used.
    /// </summary>
    internal static void jnu(std.bpf* __unnamed000, MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* _Ptr, MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* s)
    {
        ira(_Ptr, s);
    }

    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall* jnx(MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall** _It)
    {
        return *_It;
    }

    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall** jny(MeldeTo.MockNativeGacsRpcClient.AsyncFetchPublicDocumentCall** _Arg)
    {
        return _Arg;
    }

    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall* jod(MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall** _It)
    {
        return *_It;
    }

    internal static MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall** joe(MeldeTo.MockNativeGacsRpcClient.AsyncFetchDiscoveryDocumentCall** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reinterprets _Val as std.fn without reading it.
    /// </summary>
    internal static std.fn* jog(std.boa* _Val)
    {
        return (std.fn*)(_Val);
    }

    /// <summary>
    /// Same exchange as jnm, typed for std.bou. jop, jox and jpf repeat it for bow, boy and bpa.
    /// </summary>
    internal static std.bou* joh(std.bou** _Val, std.bou** _New_val)
    {
        std.bou* s = *_Val; *_Val = *_New_val; return s;
    }

    /// <summary>
    /// Empty body; the slot is left as it is.
    /// </summary>
    internal static void joj(std.bou** _Obj)
    {
    }

    internal static std.bou** jok(std.bou** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies the 8-byte pointer from s into _Obj. s keeps its value, so both slots then refer to
    /// the same node. jou, jpc and jpk do this for their types.
    /// </summary>
    internal static void jom(std.bou** _Obj, std.bou** s)
    {
        *(long*)(_Obj) = *(long*)(s);
    }

    internal static std.bou** jon(std.bou** _Arg)
    {
        return _Arg;
    }

    internal static std.fn* joo(std.boi* _Val)
    {
        return (std.fn*)(_Val);
    }

    internal static std.bow* jop(std.bow** _Val, std.bow** _New_val)
    {
        std.bow* s = *_Val; *_Val = *_New_val; return s;
    }

    internal static void jor(std.bow** _Obj)
    {
    }

    internal static std.bow** jos(std.bow** _Arg)
    {
        return _Arg;
    }

    internal static void jou(std.bow** _Obj, std.bow** s)
    {
        *(long*)(_Obj) = *(long*)(s);
    }

    internal static std.bow** jov(std.bow** _Arg)
    {
        return _Arg;
    }

    internal static std.fn* jow(std.bom* _Val)
    {
        return (std.fn*)(_Val);
    }

    internal static std.boy* jox(std.boy** _Val, std.boy** _New_val)
    {
        std.boy* s = *_Val; *_Val = *_New_val; return s;
    }

    internal static void joz(std.boy** _Obj)
    {
    }

    internal static std.boy** jpa(std.boy** _Arg)
    {
        return _Arg;
    }

    internal static void jpc(std.boy** _Obj, std.boy** s)
    {
        *(long*)(_Obj) = *(long*)(s);
    }

    internal static std.boy** jpd(std.boy** _Arg)
    {
        return _Arg;
    }

    internal static std.fn* jpe(std.boq* _Val)
    {
        return (std.fn*)(_Val);
    }

    internal static std.bpa* jpf(std.bpa** _Val, std.bpa** _New_val)
    {
        std.bpa* s = *_Val; *_Val = *_New_val; return s;
    }

    internal static void jph(std.bpa** _Obj)
    {
    }

    internal static std.bpa** jpi(std.bpa** _Arg)
    {
        return _Arg;
    }

    internal static void jpk(std.bpa** _Obj, std.bpa** s)
    {
        *(long*)(_Obj) = *(long*)(s);
    }

    internal static std.bpa** jpl(std.bpa** _Arg)
    {
        return _Arg;
    }

    internal static MeldeTo.MockNativeGacsRpcClient.DelayedCallback* jpm(MeldeTo.MockNativeGacsRpcClient.DelayedCallback* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Exchange where the new value arrives through a void** and is cast to std.bpa*; the old
    /// pointer is returned. jpu, jpw and jpy match this for boy, bow and bou.
    /// </summary>
    internal static std.bpa* jps(std.bpa** _Val, void** _New_val)
    {
        std.bpa* s = *_Val; *_Val = (std.bpa*)(*_New_val); return s;
    }

    /// <summary>
    /// Passes _Ptr to juc, with the allocator argument unused. jpv, jpx and jpz route to jud, jue
    /// and juf the same way.
    /// </summary>
    internal static void jpt(std.bpp* __unnamed000, std.boq* _Ptr)
    {
        juc(_Ptr);
    }

    internal static std.boy* jpu(std.boy** _Val, void** _New_val)
    {
        std.boy* s = *_Val; *_Val = (std.boy*)(*_New_val); return s;
    }

    internal static void jpv(std.bpn* __unnamed000, std.bom* _Ptr)
    {
        jud(_Ptr);
    }

    internal static std.bow* jpw(std.bow** _Val, void** _New_val)
    {
        std.bow* s = *_Val; *_Val = (std.bow*)(*_New_val); return s;
    }

    internal static void jpx(std.bpl* __unnamed000, std.boi* _Ptr)
    {
        jue(_Ptr);
    }

    internal static std.bou* jpy(std.bou** _Val, void** _New_val)
    {
        std.bou* s = *_Val; *_Val = (std.bou*)(*_New_val); return s;
    }

    internal static void jpz(std.bpj* __unnamed000, std.boa* _Ptr)
    {
        juf(_Ptr);
    }

    internal static MeldeTo.cb.__l10.bnu* jqa(MeldeTo.cb.__l10.bnu* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Runs iqy on the object in place without freeing it.
    /// </summary>
    internal static void jqb(MeldeTo.cb.__l10.bnu* _Obj)
    {
        iqy(_Obj);
    }

    /// <summary>
    /// Releases an 88-byte held block only when the first word is nonzero.
    /// </summary>
    internal static void jqd(std.bsr* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 88);
        }
    }

    internal static MeldeTo.cb.__l8.bnt* jqe(MeldeTo.cb.__l8.bnt* _Val)
    {
        return _Val;
    }

    internal static void jqh(std.bss* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 88);
        }
    }

    internal static MeldeTo.cb.__l5.bnr* jqi(MeldeTo.cb.__l5.bnr* _Val)
    {
        return _Val;
    }

    internal static void jqj(MeldeTo.cb.__l5.bnr* _Obj)
    {
        iqu(_Obj);
    }

    internal static void jql(std.bst* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 88);
        }
    }

    internal static MeldeTo.ca.__l10.bnq* jqm(MeldeTo.ca.__l10.bnq* _Val)
    {
        return _Val;
    }

    internal static void jqn(MeldeTo.ca.__l10.bnq* _Obj)
    {
        iql(_Obj);
    }

    internal static void jqp(std.bsu* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 88);
        }
    }

    internal static MeldeTo.ca.__l8.bnp* jqq(MeldeTo.ca.__l8.bnp* _Val)
    {
        return _Val;
    }

    internal static void jqr(MeldeTo.ca.__l8.bnp* _Obj)
    {
        iqj(_Obj);
    }

    /// <summary>
    /// Same guard, but the held block is released as 104 bytes.
    /// </summary>
    internal static void jqt(std.bsv* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 104);
        }
    }

    internal static MeldeTo.ca.__l5.bnn* jqu(MeldeTo.ca.__l5.bnn* _Val)
    {
        return _Val;
    }

    internal static void jqv(MeldeTo.ca.__l5.bnn* _Obj)
    {
        iqh(_Obj);
    }

    internal static void jqx(std.bsw* s)
    {
        if (*(long*)(s) != 0)
        {
            delete(*(void**)(s), 88);
        }
    }

    internal static MeldeTo.MockNativeGacsRpcClient.DelayedCallback* jqy(MeldeTo.MockNativeGacsRpcClient.DelayedCallback* _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Turns an element count into a byte size of _Count × 16, so a count of 4 gives 64.
    /// </summary>
    internal static ulong jqz(ulong _Count)
    {
        // 1152921504606846975 is 2^60 − 1. A count of 2^60 would give 2^64 bytes, which no longer
        // fits in a ulong, so larger counts go to dfm first.
        if (_Count > 1152921504606846975)
        {
            dfm();
        }

        // If dfm returns, the multiply still runs.
        return _Count * 16;
    }

    /// <summary>
    /// Empty body; the pointer slot is not touched.
    /// </summary>
    internal static void jra(MeldeTo.MockNativeGacsRpcClient.DelayedCallback** _Obj)
    {
    }

    /// <summary>
    /// Returns s, and A_0 is never read.
    /// </summary>
    internal static std.bsx* jrb(std.bsx* s, std.bpd* A_0)
    {
        return s;
    }

    internal static std.bov* jrc(std.bov* _Val)
    {
        return _Val;
    }

    internal static std.box* jrf(std.box* _Val)
    {
        return _Val;
    }

    internal static std.boz* jri(std.boz* _Val)
    {
        return _Val;
    }

    internal static std.bpb* jrl(std.bpb* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Frees _Count proxies as one block of _Count × 16 bytes, so 2 proxies make 32 bytes. _Al is
    /// not used.
    /// </summary>
    internal static void jru(std.bpc* _Al, std._Container_proxy* _Ptr, ulong _Count)
    {
        delete((void*)_Ptr, _Count * 16);
    }

    /// <summary>
    /// Frees an array of callback pointers at 8 bytes per slot, so 5 slots release 40 bytes.
    /// </summary>
    internal static void jsh(std.bsx* s, MeldeTo.MockNativeGacsRpcClient.DelayedCallback** _Ptr, ulong _Count)
    {
        delete((void*)_Ptr, _Count * 8);
    }
}
