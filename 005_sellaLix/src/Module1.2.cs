/*
 * Small static helpers that work on raw native memory through pointer casts. Accessors read or
 * write the first pointer-sized field of an object, pass-through helpers hand a pointer back
 * unchanged, and placement-new overloads return the address they are given. Cleanup routines run a
 * release step and then free a fixed number of bytes, but only when bit 0 of a flags argument is
 * set. Size helpers cap element counts so that count times element size stays within 64 bits, and
 * several node helpers find data 32 bytes into a node. A few members reach managed code: two go
 * through a GCHandle stored in the first field to read or replace a logger delegate, and one maps
 * native document-type values to managed enum values.
 */
using System;
using std;
using GalretiaNetworking;
using GalretiaUtils;

internal partial class Module1
{
    /// <summary>
    /// Reads the first pointer-sized slot of s and returns it as a transaction interface pointer,
    /// which may be null; ownership stays with s.
    /// </summary>
    internal static unsafe IGalretiaAsynchronousTransaction* dsx(mc* s)
    {
        return ((IGalretiaAsynchronousTransaction**)s)[0];
    }

    /// <summary>
    /// Placement form: nothing is allocated and the size argument is ignored, so the caller
    /// constructs in place at _Where and gets that same address back.
    /// </summary>
    internal static unsafe void* @new(ulong __unnamed000, void* _Where, l.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Does nothing with either argument, so calling it has no effect.
    /// </summary>
    internal static unsafe void dsy(_Iterator_base0* s, void* A_0)
    {
    }

    /// <summary>
    /// Returns null for every type_info passed, so any caller asking for a typed payload through
    /// this path gets nothing.
    /// </summary>
    internal static unsafe void* dti(_Ref_count_base* s, type_info* A_0)
    {
        return null;
    }

    /// <summary>
    /// Runs dko on the object first, then frees 16 bytes only if bit 0 of A_0 is set, and returns s
    /// either way. Example: A_0 = 1 frees, while A_0 = 0 or A_0 = 2 only cleans up; after a freeing
    /// call the returned pointer no longer refers to live memory.
    /// </summary>
    internal static unsafe void* dtk(lx* s, uint A_0)
    {
        dko((mx*)s);
        if ((A_0 & 1u) != 0u)
        {
            delete(s, 16uL);
        }

        return s;
    }

    /// <summary>
    /// Returns the error interface pointer held in the first slot without clearing it, so the
    /// wrapper still holds it afterwards.
    /// </summary>
    internal static unsafe IGalretiaError* dtp(lx* s)
    {
        return ((IGalretiaError**)s)[0];
    }

    /// <summary>
    /// Forwards to dvh after reinterpreting the pointer; no null check is made here.
    /// </summary>
    internal static unsafe void dtx(pm* s)
    {
        dvh((pq*)s);
    }

    /// <summary>
    /// Follows the node pointer held in the first slot of s and returns the address 32 bytes past
    /// that node's start, so the slot must hold a real node.
    /// </summary>
    internal static unsafe po* dua(pn* s)
    {
        return (po*)((byte*)((qa**)s)[0] + 32);
    }

    /// <summary>
    /// True when the first slot of s holds a non-null pointer; the result is marshalled as a
    /// one-byte boolean.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool duf(lx* s)
    {
        return (IntPtr*) ((IGalretiaError**) s)[0] != null;
    }

    /// <summary>
    /// Returns the argument unchanged. Like the other one-argument pass-through helpers below, it
    /// makes no copy and no null check.
    /// </summary>
    internal static unsafe fn* dul(fn* _Arg)
    {
        return _Arg;
    }

    internal static unsafe int* dum(int* _Arg)
    {
        return _Arg;
    }

    internal static unsafe GalretiaError* duo(GalretiaError* _Val)
    {
        return _Val;
    }

    internal static unsafe fn* dur(fn* _Arg)
    {
        return _Arg;
    }

    internal static unsafe pk* dus(pk* _Arg)
    {
        return _Arg;
    }

    internal static unsafe fn* duu(fn* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Overwrites the first slot of s with _Ptr_ and releases nothing that was stored there before;
    /// returns s so calls can be chained.
    /// </summary>
    internal static unsafe py* dvc(py* s, IGalretiaError* _Ptr_)
    {
        ((IGalretiaError**)s)[0] = _Ptr_;
        return s;
    }

    /// <summary>
    /// Same first-slot read as dtp, made on a different wrapper type.
    /// </summary>
    internal static unsafe IGalretiaError* dvg(mx* s)
    {
        return ((IGalretiaError**)s)[0];
    }

    /// <summary>
    /// Stores only the node pointer in the first slot; _Plist is accepted but not written anywhere.
    /// </summary>
    internal static unsafe pn* dvi(pn* s, qa* _Pnode, pu* _Plist)
    {
        ((qa**)s)[0] = _Pnode;
        return s;
    }

    /// <summary>
    /// Reinterpret cast: the result is s itself viewed as another type, so the bytes at s must
    /// match the layout the target type expects. nii below does the same.
    /// </summary>
    internal static unsafe pu* dvk(pp* s)
    {
        return (pu*)s;
    }

    internal static unsafe pu* nii(pp* s)
    {
        return (pu*)s;
    }

    internal static unsafe pv* dvl(pp* s)
    {
        return (pv*)s;
    }

    internal static unsafe void dvp(px* s)
    {
    }

    /// <summary>
    /// Dereferences t, so t must not be null, and passes the int by value to kgi along with the
    /// other two pointers.
    /// </summary>
    internal static unsafe void dvr(GalretiaError* _Obj, fn* s, int* t)
    {
        kgi(_Obj, s, *t);
    }

    internal static unsafe void dvs(GalretiaError* _Obj, fn* s, int* t, pk* @as)
    {
        kgi(_Obj, s, *t, @as);
    }

    /// <summary>
    /// Frees one 128-byte block at _Ptr; the _Al argument is not consulted.
    /// </summary>
    internal static unsafe void dwa(pv* _Al, qa* _Ptr)
    {
        delete(_Ptr, 128uL);
    }

    /// <summary>
    /// Writes t into the first slot of s and returns s.
    /// </summary>
    internal static unsafe qc* dwe(qc* s, fn* t)
    {
        ((fn**)s)[0] = t;
        return s;
    }

    internal static unsafe pm* dwi(pm* _Arg)
    {
        return _Arg;
    }

    internal static unsafe pu* dwk(pu* _Val)
    {
        return _Val;
    }

    internal static unsafe pu* dwl(pu* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Reinterpret cast to pv; the address does not change.
    /// </summary>
    internal static unsafe pv* dwr(qg* s)
    {
        return (pv*)s;
    }

    /// <summary>
    /// Calls dxp on s viewed as pv and stores the returned node pointer in the first slot of s. The
    /// call finishes before the store happens.
    /// </summary>
    internal static unsafe void dwt(pp* s)
    {
        ((qa**)s)[0] = dxp((pv*)s);
    }

    /// <summary>
    /// Delegates to ngz. dwz and dyc use ddo instead, so which helper a caller picks decides which
    /// routine runs.
    /// </summary>
    internal static unsafe void dwx(fn* _Obj, fn* s)
    {
        ngz(_Obj, s);
    }

    /// <summary>
    /// Casts both untyped pointers to fn* and runs ddo with the target first.
    /// </summary>
    internal static unsafe void dwz(void* _Target, void* _Source)
    {
        ddo((fn*)_Target, (fn*)_Source);
    }

    /// <summary>
    /// Untyped-pointer version of dwx; it routes to ngz.
    /// </summary>
    internal static unsafe void dxa(void* _Target, void* _Source)
    {
        ngz((fn*)_Target, (fn*)_Source);
    }

    /// <summary>
    /// Exchange: saves the current first slot, copies *_New_val into it, and returns the saved
    /// value, leaving _New_val untouched. Example: with *_Val = A and *_New_val = B, both end up
    /// holding B and A is returned.
    /// </summary>
    internal static unsafe qa* dxb(qa** _Val, qa** _New_val)
    {
        var result = ((qa**)_Val)[0];

        ((qa**)_Val)[0] = _New_val[0];

        return result;
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    internal static unsafe void dxd(qa** _Obj)
    {
    }

    /// <summary>
    /// Reinterprets the node-data address as fn* with no offset.
    /// </summary>
    internal static unsafe fn* dxe(po* _Val)
    {
        return (fn*)_Val;
    }

    internal static unsafe qa** dxf(qa** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same store as dwe: it puts _This_arg into the first slot and returns s.
    /// </summary>
    internal static unsafe qc* dxg(qc* s, fn* _This_arg)
    {
        ((fn**)s)[0] = _This_arg;
        return s;
    }

    internal static unsafe po* dxh(po* _Val)
    {
        return _Val;
    }

    internal static unsafe qc* dxi(qc* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies one pointer from *s into *_Obj; both addresses must be valid.
    /// </summary>
    internal static unsafe void dxk(qa** _Obj, qa** s)
    {
        ((qa**)_Obj)[0] = s[0];
    }

    internal static unsafe qa** dxl(qa** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Exchange like dxb, but the new value is read through a void** source.
    /// </summary>
    internal static unsafe qa* dxm(qa** _Val, void** _New_val)
    {
        var result = ((qa**)_Val)[0];

        ((void**)_Val)[0] = _New_val[0];

        return result;
    }

    /// <summary>
    /// Ignores the first argument and calls dya on _Ptr.
    /// </summary>
    internal static unsafe void dxn(pv* __unnamed000, po* _Ptr)
    {
        dya(_Ptr);
    }

    internal static unsafe fn* dxq(fn* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Frees _Count * 128 bytes at _Ptr; for example, _Count = 3 passes 384 as the size.
    /// </summary>
    internal static unsafe void dxv(pv* _Al, qa* _Ptr, ulong _Count)
    {
        delete(_Ptr, _Count * 128uL);
    }

    /// <summary>
    /// Reinterpret cast to hz.
    /// </summary>
    internal static unsafe hz* dxw(pp* s)
    {
        return (hz*)s;
    }

    /// <summary>
    /// Fixed maximum element count that ignores s. 144115188075855871 is 2^57 - 1, and times the
    /// 128-byte element size it gives 2^64 - 128, the largest multiple of 128 that fits in a ulong.
    /// </summary>
    internal static unsafe ulong dxx(pp* s)
    {
        return 144115188075855871uL;
    }

    /// <summary>
    /// Runs dya, then frees 96 bytes only if bit 0 of A_0 is set; returns s either way.
    /// </summary>
    internal static unsafe void* dxz(po* s, uint A_0)
    {
        dya(s);
        if ((A_0 & 1u) != 0u)
        {
            delete(s, 96uL);
        }

        return s;
    }

    internal static unsafe void dyc(fn* _Obj, fn* s)
    {
        ddo(_Obj, s);
    }

    /// <summary>
    /// The tag argument only selects this overload; the effect is the same as dwe.
    /// </summary>
    internal static unsafe qc* dyd(qc* s, _Exact_args_t __unnamed000, fn* _This_arg)
    {
        ((fn**)s)[0] = _This_arg;
        return s;
    }

    internal static unsafe qa** dyf(qa** _Val)
    {
        return _Val;
    }

    internal static unsafe qa** dyg(qa** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void dyh(qa** _Obj, qa** s)
    {
        ((qa**)_Obj)[0] = s[0];
    }

    /// <summary>
    /// Reinterpret cast to hz.
    /// </summary>
    internal static unsafe hz* dyk(qe* s)
    {
        return (hz*)s;
    }

    /// <summary>
    /// Same element-count limit as dxx; the argument is not read.
    /// </summary>
    internal static unsafe ulong dym(pv* A_0)
    {
        return 144115188075855871uL;
    }

    /// <summary>
    /// Same sized free as dxv, reached through a different first-argument type.
    /// </summary>
    internal static unsafe void dyo(pv* s, qa* _Ptr, ulong _Count)
    {
        delete(_Ptr, _Count * 128uL);
    }

    internal static unsafe pv* dyp(pv* s)
    {
        return s;
    }

    internal static unsafe pv* nij(pp* s)
    {
        return (pv*)s;
    }

    internal static unsafe qk* dyq(qk* s, fn* _Arg)
    {
        ((fn**)s)[0] = _Arg;
        return s;
    }

    /// <summary>
    /// Reads the first slot of the tuple as an fn* pointer.
    /// </summary>
    internal static unsafe fn* dys(qc* _Tuple)
    {
        return ((fn**)_Tuple)[0];
    }

    /// <summary>
    /// Turns an element count into a byte size. A count above 2^57 - 1 goes to dfm first; otherwise
    /// the result is _Count * 128, for example 10 gives 1280. At the limit itself the product is
    /// 2^64 - 128, so it does not wrap.
    /// </summary>
    internal static ulong dyt(ulong _Count)
    {
        if (_Count > 144115188075855871uL)
        {
            dfm();
        }

        return _Count * 128;
    }

    internal static unsafe pv* nik(qg* s)
    {
        return (pv*)s;
    }

    internal static unsafe qc* dyu(qc* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, i.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Runs eah on the object viewed as rf, then frees 16 bytes only if bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* dyx(pg* s, uint A_0)
    {
        eah((rf*)s);
        if ((A_0 & 1u) != 0u)
        {
            delete(s, 16uL);
        }

        return s;
    }

    /// <summary>
    /// Treats the URL object as UrlComponents and cleans it up with dyw, which relies on both
    /// sharing a starting layout.
    /// </summary>
    internal static unsafe void dze(GalretiaUrl* s)
    {
        dyw((UrlComponents*)s);
    }

    /// <summary>
    /// Returns the URL pointer held in the first slot; dzk below does exactly the same.
    /// </summary>
    internal static unsafe GalretiaUrl* dzj(pg* s)
    {
        return ((GalretiaUrl**)s)[0];
    }

    internal static unsafe GalretiaUrl* dzk(pg* s)
    {
        return ((GalretiaUrl**)s)[0];
    }

    /// <summary>
    /// True when the first slot holds a non-null URL pointer.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool dzq(pg* s)
    {
        return (IntPtr*)((GalretiaUrl**)s)[0] != null;
    }

    /// <summary>
    /// Cleanup only: the same eah step as dyx, with no free.
    /// </summary>
    internal static unsafe void dzr(pg* s)
    {
        eah((rf*)s);
    }

    /// <summary>
    /// Runs dyw on the object viewed as UrlComponents, then frees 136 bytes only if bit 0 of A_0 is
    /// set. Compare efg, which frees 128 for a plain UrlComponents.
    /// </summary>
    internal static unsafe void* dzu(GalretiaUrl* s, uint A_0)
    {
        dyw((UrlComponents*)s);
        if ((A_0 & 1u) != 0u)
        {
            delete(s, 136uL);
        }

        return s;
    }

    internal static unsafe GalretiaUrl* dzw(GalretiaUrl* _Val)
    {
        return _Val;
    }

    internal static unsafe UrlComponents* dzz(UrlComponents* _Arg)
    {
        return _Arg;
    }

    internal static unsafe GalretiaUrl* eab(GalretiaUrl* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reads the URL pointer from the first slot of an rf object.
    /// </summary>
    internal static unsafe GalretiaUrl* eai(rf* s)
    {
        return ((GalretiaUrl**)s)[0];
    }

    /// <summary>
    /// Both eal and eam forward to eas; the source pointer's type decides which eas overload runs.
    /// </summary>
    internal static unsafe void eal(GalretiaUrl* _Obj, fn* s)
    {
        eas(_Obj, s);
    }

    internal static unsafe void eam(GalretiaUrl* _Obj, UrlComponents* s)
    {
        eas(_Obj, s);
    }

    /// <summary>
    /// Runs the UrlComponents cleanup on the URL object.
    /// </summary>
    internal static unsafe void eao(GalretiaUrl* _Obj)
    {
        dyw((UrlComponents*)_Obj);
    }

    internal static unsafe pg* eap(pg* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Returns s and ignores _Al.
    /// </summary>
    internal static unsafe hv* eav(hv* s, hv* _Al)
    {
        return s;
    }

    /// <summary>
    /// Loads the head pointer held at the start of s and passes it, with s viewed as hv and _Val,
    /// to ebi, returning ebi's result. ebf does the same.
    /// </summary>
    internal static unsafe il* ebd(gp* s, jc* _Val)
    {
        var t = ((hu**)s)[0];
        return ebi((hv*)s, t, _Val);
    }

    internal static unsafe il* ebf(gp* s, jc* t)
    {
        var @as = ((hu**)s)[0];
        return ebi((hv*)s, @as, t);
    }

    internal static unsafe jc* ebh(jc* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Does nothing; _Ptr is not released here.
    /// </summary>
    internal static unsafe void ebj(hu* s, il* _Ptr)
    {
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, am.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void ebv(IGalretiaUrlRequest* s)
    {
    }

    /// <summary>
    /// Runs dkl, then frees 16 bytes only if bit 0 of A_0 is set; returns s either way.
    /// </summary>
    internal static unsafe void* ebw(lv* s, uint A_0)
    {
        dkl((ne*)s);
        if ((A_0 & 1u) != 0u)
        {
            delete(s, 16uL);
        }

        return s;
    }

    internal static unsafe GalretiaUrlRequest* ebx(GalretiaUrlRequest* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reads the request interface pointer from the first slot.
    /// </summary>
    internal static unsafe IGalretiaUrlRequest* eca(lv* s)
    {
        return ((IGalretiaUrlRequest**)s)[0];
    }

    /// <summary>
    /// Forwards to edy after reinterpreting the pointer.
    /// </summary>
    internal static unsafe void ecc(ru* s)
    {
        edy((rx*)s);
    }

    /// <summary>
    /// Returns the byte pointer stored in the first slot.
    /// </summary>
    internal static unsafe byte* ecf(rt* s)
    {
        return ((byte**)s)[0];
    }

    /// <summary>
    /// Runs eed on s viewed as rw, then returns s itself rather than a new object.
    /// </summary>
    internal static unsafe rv* ecj(rv* s)
    {
        eed((rw*)s);
        return s;
    }

    /// <summary>
    /// Same as dua for another node type: the address 32 bytes past the node held in the first
    /// slot.
    /// </summary>
    internal static unsafe jc* eck(rv* s)
    {
        return (jc*)((byte*)((hu**)s)[0] + 32);
    }

    /// <summary>
    /// True when the first slot holds a non-null pointer.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool eco(lv* s)
    {
        return (IntPtr*)((ne**)s)[0] != null;
    }

    /// <summary>
    /// Stores node A_0 in the first slot; A_1 is accepted but not stored.
    /// </summary>
    internal static unsafe rv* ect(rv* s, il* A_0, hu* A_1)
    {
        ((il**)s)[0] = A_0;
        return s;
    }

    internal static unsafe GalretiaUrlRequest* ecu(GalretiaUrlRequest* _Arg)
    {
        return _Arg;
    }

    internal static unsafe GalretiaUrlRequest* ecw(GalretiaUrlRequest* _Val)
    {
        return _Val;
    }

    internal static unsafe ru* ecy(ru* _Arg)
    {
        return _Arg;
    }

    internal static unsafe UrlComponents* eda(UrlComponents* _Arg)
    {
        return _Arg;
    }

    internal static unsafe UrlComponents* edc(UrlComponents* _Val)
    {
        return _Val;
    }

    internal static unsafe byte* ede(byte* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe sc* edg(sc* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Exchange for a byte pointer: it returns the old first slot after copying *_New_val into it.
    /// </summary>
    internal static unsafe byte* edh(byte** _Val, void** _New_val)
    {
        var result = ((byte**)_Val)[0];

        ((void**)_Val)[0] = _New_val[0];

        return result;
    }

    internal static unsafe lv* edn(lv* _Arg)
    {
        return _Arg;
    }

    internal static unsafe lu* edq(lu* _Arg)
    {
        return _Arg;
    }

    internal static unsafe IGalretiaUrlRequest* edz(ne* s)
    {
        return ((IGalretiaUrlRequest**)s)[0];
    }

    /// <summary>
    /// Returns s and ignores _Al.
    /// </summary>
    internal static unsafe sc* eea(sc* s, sc* _Al)
    {
        return s;
    }

    /// <summary>
    /// Reinterpret cast to sc; nip below does the same.
    /// </summary>
    internal static unsafe sc* eeb(rt* s)
    {
        return (sc*)s;
    }

    internal static unsafe sc* nip(rt* s)
    {
        return (sc*)s;
    }

    /// <summary>
    /// Address 32 bytes past the node held in the first slot, typed as jc*.
    /// </summary>
    internal static unsafe jc* eee(rw* s)
    {
        return (jc*)((byte*)((il**)s)[0] + 32);
    }

    /// <summary>
    /// Stores _Pnode in the first slot and ignores _Plist.
    /// </summary>
    internal static unsafe rw* eef(rw* s, il* _Pnode, hu* _Plist)
    {
        ((il**)s)[0] = _Pnode;
        return s;
    }

    /// <summary>
    /// Returns s and leaves both objects untouched, so this assignment copies no data.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe sc* eei(sc* s, sc* A_0)
    {
        return s;
    }

    /// <summary>
    /// Forwards to efe with the target first.
    /// </summary>
    internal static unsafe void eej(GalretiaUrlRequest* _Obj, GalretiaUrlRequest* s)
    {
        efe(_Obj, s);
    }

    /// <summary>
    /// Forwards to eat with the target first.
    /// </summary>
    internal static unsafe void eek(UrlComponents* _Obj, UrlComponents* s)
    {
        eat(_Obj, s);
    }

    /// <summary>
    /// Does nothing with the range or _Al.
    /// </summary>
    internal static unsafe void eel(byte* _First, byte* _Last, sc* _Al)
    {
    }

    internal static unsafe sc* eeo(sc* _Arg)
    {
        return _Arg;
    }

    internal static unsafe byte** eep(byte** _Arg)
    {
        return _Arg;
    }

    internal static unsafe byte** eeq(byte** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies the bytes in [_First, _Last) to _Dest through efq and returns the address just past
    /// the copied bytes, _Dest + (_Last - _First). Example: 5 bytes copied to address D gives D +
    /// 5, and when _First equals _Last the result is _Dest. The arithmetic is done on long values.
    /// </summary>
    internal static unsafe byte* eer(byte* _First, byte* _Last, byte* _Dest, sc* _Al)
    {
        byte* end = null;

        byte* v1 = _First;
        end = _Last;

        efq(v1, end, _Dest);

        return (byte*) ((long) end - (long) v1 + (long) _Dest);
    }

    /// <summary>
    /// Dereferences the iterator slot and returns the byte pointer it holds.
    /// </summary>
    internal static unsafe byte* ees(byte** _It)
    {
        return _It[0] ;
    }

    internal static unsafe byte* eet(byte** _Val)
    {
        return _Val[0];
    }

    internal static unsafe void eeu(UrlComponents* _Obj)
    {
        dyw(_Obj);
    }

    /// <summary>
    /// Reinterpret cast to sc.
    /// </summary>
    internal static unsafe sc* eey(sd* s)
    {
        return (sc*)s;
    }

    internal static unsafe sc* niq(sd* s)
    {
        return (sc*)s;
    }

    /// <summary>
    /// Does nothing with either pointer.
    /// </summary>
    internal static unsafe void efb(rt* s, byte* A_0, byte* A_1)
    {
    }

    /// <summary>
    /// Frees exactly _Count bytes, because the element size here is one byte.
    /// </summary>
    internal static unsafe void efd(sc* s, byte* _Ptr, ulong _Count)
    {
        delete(_Ptr, _Count);
    }

    /// <summary>
    /// One-argument overload that returns s unchanged.
    /// </summary>
    internal static unsafe sc* eei(sc* s)
    {
        return s;
    }

    /// <summary>
    /// Runs dyw, then frees 128 bytes only if bit 0 of A_0 is set; returns s either way.
    /// </summary>
    internal static unsafe void* efg(UrlComponents* s, uint A_0)
    {
        dyw((UrlComponents*)s);
        if ((A_0 & 1u) != 0u)
        {
            delete(s, 128uL);
        }

        return s;
    }

    /// <summary>
    /// Same copy and return value as eer, with the offset worked out in nint.
    /// </summary>
    internal static unsafe byte* efk(byte* _First, byte* _Last, byte* _Dest, sc* _Al)
    {
        efq(_First, _Last, _Dest);

        return (byte*) ((nint)_Last - (nint)_First + (nint)_Dest);
    }

    internal static unsafe byte* efl(byte** _It)
    {
        return _It[0];
    }

    internal static unsafe byte* efm(byte* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe byte** efp(byte** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    internal static unsafe void eft(sh* s)
    {
    }

    /// <summary>
    /// Returns long.MaxValue as the maximum size and does not read s.
    /// </summary>
    internal static unsafe ulong ega(rt* s)
    {
        return 9223372036854775807uL;
    }

    internal static unsafe byte* egb(byte* _Arg)
    {
        return _Arg;
    }

    internal static unsafe byte* egf(byte* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies a single byte from s to _Ptr; the first argument is ignored. egl below does the same.
    /// </summary>
    internal static unsafe void egg(sc* __unnamed000, byte* _Ptr, byte* s)
    {
        _Ptr[0] = s[0];
    }

    /// <summary>
    /// Returns ulong.MaxValue as the limit for one-byte elements, since count times one cannot
    /// overflow.
    /// </summary>
    internal static unsafe ulong egh(sc* A_0)
    {
        return ulong.MaxValue;
    }

    internal static unsafe byte* egk(byte* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void egl(sc* __unnamed000, byte* _Ptr, byte* s)
    {
        _Ptr[0] = s[0];
    }

    /// <summary>
    /// Does nothing; the offset is not applied to the pointer.
    /// </summary>
    internal static unsafe void egm(byte** _Val, long* _Off)
    {
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, ay.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    internal static unsafe void egz(IGalretiaUtilsLoggerDelegate* s)
    {
    }

    /// <summary>
    /// Runs eia, then frees 16 bytes only if bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* ehb(sq* s, uint A_0)
    {
        eia((sv*)s);
        if ((A_0 & 1u) != 0u)
        {
            delete(s, 16uL);
        }

        return s;
    }

    /// <summary>
    /// Forwards to eib after reinterpreting the pointer.
    /// </summary>
    internal static unsafe void ehh(st* s)
    {
        eib((su*)s);
    }

    /// <summary>
    /// Reads the first 64-bit slot of s as a GCHandle value and returns the handle's target cast to
    /// the logger delegate interface. A zero slot makes the GCHandle conversion throw
    /// InvalidOperationException, and a target of another type throws InvalidCastException.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI ehi(mw* s)
    {
        var ptr = new IntPtr(((long*)s)[0]);
        var gcHandle = (System.Runtime.InteropServices.GCHandle)ptr;

        return (GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI)gcHandle.Target;
    }

    /// <summary>
    /// Rebuilds the same GCHandle from the first slot and replaces its target with t. The slot
    /// value itself stays the same, so anything that reads the handle later, such as ehi, sees the
    /// new delegate.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe mw* ehj(mw* s, GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI t)
    {
        var ptr = new IntPtr(((long*)s)[0]);
        var gcHandle = (System.Runtime.InteropServices.GCHandle)(ptr);

        gcHandle.Target = t;

        return s;
    }

    /// <summary>
    /// Cleanup only: the eia step from ehb, with no free.
    /// </summary>
    internal static unsafe void ehk(sq* s)
    {
        eia((sv*)s);
    }

    internal static unsafe GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI* ehr(GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI* _Arg)
    {
        return _Arg;
    }

    internal static unsafe GalretiaUtils.CLI.NativeLoggerAdapter* eht(GalretiaUtils.CLI.NativeLoggerAdapter* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Always returns -1.
    /// </summary>
    internal static int eig() {
        return -1;
    }

    /// <summary>
    /// Compares two ints for equality; the result is marshalled as a one-byte boolean.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool eih(int _Left, int _Right)
    {
        return _Left == _Right;
    }

    /// <summary>
    /// Reads the memory at s as a managed object reference, casts it to the logger delegate
    /// interface, and passes it with _Obj to egu. If the reference is of another type, the cast
    /// throws.
    /// </summary>
    internal static unsafe void eij(GalretiaUtils.CLI.NativeLoggerAdapter* _Obj,
        GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI* s)
    {
        egu(_Obj,
            (GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI)(*(object*)s));
    }

    internal static unsafe st* eil(st* _Arg)
    {
        return _Arg;
    }

    internal static unsafe he* ein(he* _Val)
    {
        return _Val;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, bd.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    /// <summary>
    /// Maps each of the three native values to the managed value with the same name. Any other
    /// value, such as an integer cast outside the defined range, throws ArgumentException.
    /// </summary>
    internal static MeldeTo.CLI.GacsGetSettingDocumentTypeCLI eis(MeldeTo.GacsGetSettingDocumentType nativeType)
    {
        switch (nativeType)
        {
            case MeldeTo.GacsGetSettingDocumentType.GacsGetSettingDocumentType_Public:
                return MeldeTo.CLI.GacsGetSettingDocumentTypeCLI.Public;

            case MeldeTo.GacsGetSettingDocumentType.GacsGetSettingDocumentType_Private:
                return MeldeTo.CLI.GacsGetSettingDocumentTypeCLI.Private;

            case MeldeTo.GacsGetSettingDocumentType.GacsGetSettingDocumentType_Any:
                return MeldeTo.CLI.GacsGetSettingDocumentTypeCLI.Any;

            default:
                throw new ArgumentException("Unknown native document type");
        }
    }

    /// <summary>
    /// Forwards to ekt after reinterpreting the pointer; ejl below calls ekt directly.
    /// </summary>
    internal static unsafe void ejc(vd* s)
    {
        ekt((vu*)s);
    }

    /// <summary>
    /// Runs ekp on the object viewed as wf, then frees 16 bytes only if bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* eje(tx* s, uint A_0)
    {
        ekp((wf*)s);
        if ((A_0 & 1u) != 0u)
        {
            delete(s, 16uL);
        }

        return s;
    }

    internal static unsafe void ejg(ty* s)
    {
        eko((we*)s);
    }

    /// <summary>
    /// True when the first slot holds a non-null client pointer.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool eji(tx* s)
    {
        return (IntPtr*)((MeldeTo.IGacsClient**)s)[0] != null;
    }

    /// <summary>
    /// Cleanup only: the ekp step from eje, with no free.
    /// </summary>
    internal static unsafe void ejj(tx* s)
    {
        ekp((wf*)s);
    }

    internal static unsafe void ejl(vu* s)
    {
        ekt(s);
    }

    internal static unsafe void ejn(tw* s)
    {
        ekr((vx*)s);
    }

    internal static unsafe void ejq(tv* s)
    {
        eks((vy*)s);
    }

    /// <summary>
    /// Passes s straight to eky.
    /// </summary>
    internal static unsafe void ejt(tu* s)
    {
        eky(s);
    }

    internal static unsafe void eka(wg* s)
    {
    }

    internal static unsafe tx* ekc(tx* _Arg)
    {
        return _Arg;
    }

    internal static unsafe vd* ekf(vd* _Arg)
    {
        return _Arg;
    }

    internal static unsafe tw* ekg(tw* _Arg)
    {
        return _Arg;
    }

    internal static unsafe tv* eki(tv* _Arg)
    {
        return _Arg;
    }

    internal static unsafe wi* ekk(wi* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Exchange for a plugin pointer: it returns the old first slot after copying *_New_val into
    /// it.
    /// </summary>
    internal static unsafe MeldeTo.GacsPlugin* ekl(MeldeTo.GacsPlugin** _Val, void** _New_val)
    {
        var result = ((MeldeTo.GacsPlugin**)_Val)[0];

        ((void**)_Val)[0] = _New_val[0];

        return result;
    }

    /// <summary>
    /// Reads the client interface pointer from the first slot.
    /// </summary>
    internal static unsafe MeldeTo.IGacsClient* ekq(wf* s)
    {
        return ((MeldeTo.IGacsClient**)s)[0];
    }

    internal static unsafe wi* ekx(tu* s)
    {
        return (wi*)s;
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    internal static unsafe void ekz(wl* s)
    {
    }

    /// <summary>
    /// This and the casts that follow view the same storage at _Obj as different types. No tag is
    /// checked, so the caller must read it as the type that was actually stored there.
    /// </summary>
    internal static unsafe void** elb(wl* _Obj)
    {
        return (void**)_Obj;
    }

    internal static unsafe fn* elc(wl* _Obj)
    {
        return (fn*)_Obj;
    }

    internal static unsafe int* eld(wl* _Obj)
    {
        return (int*)_Obj;
    }

    internal static unsafe double* ele(wl* _Obj)
    {
        return (double*)_Obj;
    }

    internal static unsafe bool* elf(wl* _Obj)
    {
        return (bool*)_Obj;
    }

    internal static unsafe wn* elg(wl* _Obj)
    {
        return (wn*)_Obj;
    }

    internal static unsafe wo* elh(wl* _Obj)
    {
        return (wo*)_Obj;
    }

    internal static unsafe void** elj(wl* _Obj)
    {
        return (void**)_Obj;
    }

    /// <summary>
    /// Takes its argument by value and does nothing; elr, elt, elu and elv below behave the same.
    /// </summary>
    internal static void elk(ui _Ref)
    {
    }

    internal static unsafe fn* ell(wl* _Obj)
    {
        return (fn*)_Obj;
    }

    internal static unsafe int* elm(wl* _Obj)
    {
        return (int*)_Obj;
    }

    internal static unsafe double* eln(wl* _Obj)
    {
        return (double*)_Obj;
    }

    internal static unsafe bool* elo(wl* _Obj)
    {
        return (bool*)_Obj;
    }

    internal static unsafe wn* elp(wl* _Obj)
    {
        return (wn*)_Obj;
    }

    internal static unsafe wo* elq(wl* _Obj)
    {
        return (wo*)_Obj;
    }

    internal static void elr(uh _Ref)
    {
    }

    internal static void elt(uk _Ref)
    {
    }

    internal static void elu(ul _Ref)
    {
    }

    internal static void elv(um _Ref)
    {
    }

    /// <summary>
    /// Returns s and leaves both objects untouched.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe wi* elz(wi* s, wi* A_0)
    {
        return s;
    }

    /// <summary>
    /// Runs enl, then frees 24 bytes only if bit 0 of A_0 is set; returns s either way.
    /// </summary>
    internal static unsafe void* ema(wn* s, uint A_0)
    {
        enl(s);
        if ((A_0 & 1u) != 0u)
        {
            delete(s, 24uL);
        }

        return s;
    }

    internal static unsafe wi* eme(wi* _Arg)
    {
        return _Arg;
    }

    internal static unsafe MeldeTo.GacsPlugin** emf(MeldeTo.GacsPlugin** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Passes the index plus one to eng, so 0 becomes 1; the function and the object swap places in
    /// the argument order.
    /// </summary>
    internal static unsafe void emh(ulong _Idx, wl* _Obj, wq* _Func)
    {
        eng(_Idx + 1, _Func, _Obj);
    }

    /// <summary>
    /// Same as emh for a different function type: it calls enh with _Idx + 1.
    /// </summary>
    internal static unsafe void emi(ulong _Idx, wl* _Obj, cj.__l3.wp* _Func)
    {
        enh(_Idx + 1, _Func, _Obj);
    }

    internal static unsafe wi* emp(wj* s)
    {
        return (wi*)s;
    }

    /// <summary>
    /// Frees _Count * 64 bytes; for example, 2 plugins passes 128.
    /// </summary>
    internal static unsafe void emr(wi* s, MeldeTo.GacsPlugin* _Ptr, ulong _Count)
    {
        delete(_Ptr, _Count * 64);
    }

    /// <summary>
    /// This and the following pairs are reinterpret casts that return the same address under
    /// another type.
    /// </summary>
    internal static unsafe wo* ems(wy* s)
    {
        return (wo*)s;
    }

    internal static unsafe wo* njc(wy* s)
    {
        return (wo*)s;
    }

    internal static unsafe wn* emt(xa* s)
    {
        return (wn*)s;
    }

    internal static unsafe wn* njd(xa* s)
    {
        return (wn*)s;
    }

    internal static unsafe bool* emu(xc* s)
    {
        return (bool*)s;
    }

    internal static unsafe bool* nje(xc* s)
    {
        return (bool*)s;
    }

    internal static unsafe double* emv(xe* s)
    {
        return (double*)s;
    }

    internal static unsafe double* njf(xe* s)
    {
        return (double*)s;
    }

    internal static unsafe int* emw(xg* s)
    {
        return (int*)s;
    }

    internal static unsafe int* njg(xg* s)
    {
        return (int*)s;
    }

    internal static unsafe fn* emx(xi* s)
    {
        return (fn*)s;
    }

    internal static unsafe fn* njh(xi* s)
    {
        return (fn*)s;
    }

    internal static unsafe void** emy(wl* s)
    {
        return (void**)s;
    }

    internal static unsafe void** nji(wl* s)
    {
        return (void**)s;
    }

    internal static unsafe wl* emz(wl* s)
    {
        return s;
    }

    internal static unsafe wl* enc(wg* s)
    {
        return (wl*)s;
    }

    internal static unsafe wl* njj(wg* s)
    {
        return (wl*)s;
    }

    /// <summary>
    /// Cleanup only: the enl step from ema, with no free.
    /// </summary>
    internal static unsafe void end(wn* s)
    {
        enl(s);
    }

    internal static unsafe MeldeTo.GacsPlugin* ene(MeldeTo.GacsPlugin* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe xn* enj(xk* s)
    {
        return (xn*)s;
    }

    internal static unsafe xp* enk(xk* s)
    {
        return (xp*)s;
    }

    /// <summary>
    /// Does nothing with either argument.
    /// </summary>
    internal static unsafe void enp(wq* s, tz _Source)
    {
    }

    /// <summary>
    /// Frees one 104-byte block; _Al is not consulted.
    /// </summary>
    internal static unsafe void eny(xp* _Al, xy* _Ptr)
    {
        delete(_Ptr, 104uL);
    }

    internal static unsafe xn* enz(xn* _Val)
    {
        return _Val;
    }

    internal static unsafe xp* eob(ya* s)
    {
        return (xp*)s;
    }

    /// <summary>
    /// Reinterpret cast to xz.
    /// </summary>
    internal static unsafe xz* eoc(wn* s)
    {
        return (xz*)s;
    }

    /// <summary>
    /// Frees _Count * 40 bytes; for example, 3 values passes 120.
    /// </summary>
    internal static unsafe void eod(xz* s, MeldeTo.GacsJsonValue* _Ptr, ulong _Count)
    {
        delete(_Ptr, _Count * 40);
    }

    /// <summary>
    /// Reads the tag at s, so s must be valid, then stores the pointer held at t into the start of
    /// _Obj.
    /// </summary>
    internal static unsafe void eoe(wl* _Obj, up* s, void** t)
    {
        var unnecessaryVariableRenamedForTranslation = *s;

        *(void**)_Obj = *t;
    }

    /// <summary>
    /// Builds the fn value in _Obj's storage by running ddo with t as the source.
    /// </summary>
    internal static unsafe void eof(wl* _Obj, uq* s, fn* t)
    {
        var comParaStart = _Obj;
        var unnecessaryVariableRenamedForTranslation = *s;

        ddo((fn*)_Obj, t);
    }

    /// <summary>
    /// Copies the int at t into the start of _Obj.
    /// </summary>
    internal static unsafe void eog(wl* _Obj, ur* s, int* t)
    {
        var comParaStart = _Obj;
        var unnecessaryVariableRenamedForTranslation = *s;

        *(int*)_Obj = *t;
    }

    /// <summary>
    /// Copies the double at t into the start of _Obj.
    /// </summary>
    internal static unsafe void eoh(wl* _Obj, us* s, double* t)
    {
        var comParaStart = _Obj;
        var unnecessaryVariableRenamedForTranslation = *s;

        *(double*)_Obj = *t;
    }

    /// <summary>
    /// Passes the tag by value and the bool source to eoz.
    /// </summary>
    internal static unsafe void eoi(wl* _Obj, ut* s, bool* t)
    {
        eoz(_Obj, *s, t);
    }

    /// <summary>
    /// Passes the tag by value and the wo source to epb.
    /// </summary>
    internal static unsafe void eok(wl* _Obj, uv* s, wo* t)
    {
        epb(_Obj, *s, t);
    }

    /// <summary>
    /// Exchange for an xy pointer: it returns the old first slot after copying *_New_val into it.
    /// </summary>
    internal static unsafe xy* eol(xy** _Val, xy** _New_val)
    {
        var result = ((xy**)_Val)[0];

        ((xy**)_Val)[0] = ((xy**)_New_val)[0];

        return result;
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    internal static unsafe void eon(xy** _Obj)
    {
    }

    internal static unsafe MeldeTo.GacsJsonValue* eoo(MeldeTo.GacsJsonValue* _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Calls eot on _Ptr with 0 as the flags argument; the first argument is ignored.
    /// </summary>
    internal static unsafe void eop(xz* __unnamed000, MeldeTo.GacsJsonValue* _Ptr)
    {
        eot(_Ptr, 0u);
    }

    /// <summary>
    /// Frees _Count * 104 bytes, the array form of eny.
    /// </summary>
    internal static unsafe void eoq(xp* _Al, xy* _Ptr, ulong _Count)
    {
        delete(_Ptr, _Count * 104);
    }

    /// <summary>
    /// Reinterpret cast to xz.
    /// </summary>
    internal static unsafe xz* eor(yd* s)
    {
        return (xz*)s;
    }

    /// <summary>
    /// The tag parameter only selects this overload; it copies the pointer at t into s and returns
    /// s.
    /// </summary>
    internal static unsafe wl* eov(wl* s, up __unnamed000, void** t)
    {
        ((void**)s)[0] = ((void**)t)[0];

        return s;
    }

    /// <summary>
    /// Builds the fn value at s with ddo and returns s.
    /// </summary>
    internal static unsafe wl* eow(wl* s, uq __unnamed000, fn* t)
    {
        ddo((fn*)s, t);

        return s;
    }

    /// <summary>
    /// Copies the int at t into s and returns s.
    /// </summary>
    internal static unsafe wl* eox(wl* s, ur __unnamed000, int* t)
    {
        ((int*)s)[0] = t[0];

        return s;
    }

    /// <summary>
    /// Copies the double at t into s and returns s.
    /// </summary>
    internal static unsafe wl* eoy(wl* s, us __unnamed000, double* t)
    {
        ((double*)s)[0] = t[0];

        return s;
    }
}
