/*
 * Gathers low-level helpers for a native interop layer that works on raw pointers. Most return
 * their argument or reinterpret one pointer type as another at the same address; others read or
 * write the first word of a block, copy a scalar into offset 0, swap or move stored pointers, or
 * run cleanup. Helpers that take a uint flag run a cleanup routine first and then, if bit 0 is
 * set, pass the block and its fixed byte size to the native delete. Size helpers check a count
 * against a limit before multiplying by an element size. Managed channel, sync type and
 * environment enums are translated to native ones, exceptions become GalretiaErrorCLI values, and
 * callbacks and holders are read back out of GCHandles stored as 64-bit words.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// Bound to native code rather than a managed body. It takes the block and its byte size, which
    /// the helpers below pass as fixed constants such as 72 or 16, or as a count times 104.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, ulong p1);

    /// <summary>
    /// Stores the bool into the first byte of s by reading its storage as a raw byte, so the exact
    /// byte value is kept. tag only selects this overload, and the rest of s is left alone. Returns
    /// s so the caller can chain on it.
    /// </summary>
    internal static unsafe std.wl* eoz(
      std.wl* s,
      std.ut tag,
      bool* t)
    {
      *(sbyte*) s = (sbyte) *(byte*) t;
      return s;
    }

    /// <summary>
    /// This and the helpers that follow return their pointer argument unchanged and do no other
    /// work.
    /// </summary>
    internal static unsafe std.wl* epc(std.wl* _Val) => _Val;

    internal static unsafe std.up* epd(std.up* _Arg) => _Arg;

    internal static unsafe std.uq* epe(std.uq* _Arg) => _Arg;

    internal static unsafe std.ur* epf(std.ur* _Arg) => _Arg;

    internal static unsafe std.us* epg(std.us* _Arg) => _Arg;

    internal static unsafe std.ut* eph(std.ut* _Arg) => _Arg;

    internal static unsafe std.uu* epi(std.uu* _Arg) => _Arg;

    internal static unsafe std.uv* epj(std.uv* _Arg) => _Arg;

    internal static unsafe void** epk(void** _Arg) => _Arg;

    internal static unsafe int* epl(int* _Arg) => _Arg;

    internal static unsafe double* epm(double* _Arg) => _Arg;

    internal static unsafe bool* epn(bool* _Arg) => _Arg;

    internal static unsafe std.wn* epo(std.wn* _Arg) => _Arg;

    internal static unsafe std.wo* epp(std.wo* _Arg) => _Arg;

    internal static unsafe std.ye* epq(std.ye* _Val) => _Val;

    /// <summary>
    /// Ignores the allocator argument and forwards only the pointer to ept.
    /// </summary>
    internal static unsafe void epr(std.xp* allocator, std.ye* _Ptr) => Module1.ept(_Ptr);

    /// <summary>
    /// Runs ept on s first, then frees the 72-byte block only when bit 0 of A_0 is set. For
    /// example, A_0 = 1 frees the block, while 0 or 2 leaves the memory to the caller. The cleanup
    /// has to come before delete, because afterwards s no longer points to live storage. The
    /// pointer is returned even when it was freed.
    /// </summary>
    internal static unsafe void* eps(std.ye* s, uint A_0)
    {
      Module1.ept(s);
      if (((int) A_0 & 1) != 0)
        Module1.delete((void*) s, 72UL /*0x48*/);
      return (void*) s;
    }

    /// <summary>
    /// Reinterprets s as std.fn and hands both pointers to ddo, which fills s from t. tag is not
    /// read.
    /// </summary>
    internal static unsafe std.xi* epu(std.xi* s, std.up tag, std.fn* t)
    {
      Module1.ddo((std.fn*) s, t);
      return s;
    }

    /// <summary>
    /// Copies the int at t into the first four bytes of s. The xi, xg, xe and xc overloads below
    /// share this shape: the tag type picks the overload, and the value lands at offset 0 with its
    /// own width (4 bytes for int, 8 for double, 1 for bool).
    /// </summary>
    internal static unsafe std.xi* epv(std.xi* s, std.uq tag, int* t)
    {
      *(int*) s = *t;
      return s;
    }

    internal static unsafe std.xi* epw(std.xi* s, std.ur tag, double* t)
    {
      *(double*) s = *t;
      return s;
    }

    internal static unsafe std.xi* epx(std.xi* s, std.us tag, bool* t)
    {
      *(sbyte*) s = (sbyte) *(byte*) t;
      return s;
    }

    /// <summary>
    /// Has an empty body, so calling it with any pointer, null included, has no effect. The same
    /// holds for the other empty helpers below.
    /// </summary>
    internal static unsafe void eqa(std.xi* s)
    {
    }

    internal static unsafe std.xg* eqb(std.xg* s, std.up tag, int* t)
    {
      *(int*) s = *t;
      return s;
    }

    internal static unsafe std.xg* eqc(std.xg* s, std.uq tag, double* t)
    {
      *(double*) s = *t;
      return s;
    }

    internal static unsafe std.xg* eqd(std.xg* s, std.ur tag, bool* t)
    {
      *(sbyte*) s = (sbyte) *(byte*) t;
      return s;
    }

    internal static unsafe void eqg(std.xg* s)
    {
    }

    internal static unsafe std.xe* eqh(std.xe* s, std.up tag, double* t)
    {
      *(double*) s = *t;
      return s;
    }

    internal static unsafe std.xe* eqi(std.xe* s, std.uq tag, bool* t)
    {
      *(sbyte*) s = (sbyte) *(byte*) t;
      return s;
    }

    internal static unsafe void eql(std.xe* s)
    {
    }

    internal static unsafe std.xc* eqm(std.xc* s, std.up tag, bool* t)
    {
      *(sbyte*) s = (sbyte) *(byte*) t;
      return s;
    }

    internal static unsafe void eqp(std.xc* s)
    {
    }

    internal static unsafe void eqs(std.xa* s)
    {
    }

    internal static unsafe void equ(std.wy* s)
    {
    }

    /// <summary>
    /// Returns s and drops _Al, so the allocator passed in is not stored.
    /// </summary>
    internal static unsafe std.xz* eqz(std.xz* s, std.xz* _Al) => s;

    /// <summary>
    /// Gives the same address back, retyped from wn to xz.
    /// </summary>
    internal static unsafe std.xz* njn(std.wn* s) => (std.xz*) s;

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.xz* erb(std.xz* s, std.xz* A_0) => s;

    internal static unsafe std.xz* erc(std.xz* _Arg) => _Arg;

    internal static unsafe MeldeTo.GacsJsonValue** erd(MeldeTo.GacsJsonValue** _Arg) => _Arg;

    /// <summary>
    /// Dereferences _It once and returns the GacsJsonValue pointer stored there.
    /// </summary>
    internal static unsafe MeldeTo.GacsJsonValue* erf(MeldeTo.GacsJsonValue** _It) => *(MeldeTo.GacsJsonValue**) _It;

    internal static unsafe std.xp* erh(std.xp* s, std.xp* _Al) => s;

    internal static unsafe std.xp* njl(std.xk* s) => (std.xp*) s;

    internal static unsafe std.xz* njo(std.yd* s) => (std.xz*) s;

    /// <summary>
    /// Reads the first 64-bit word of s and passes it to enl only when it is nonzero, so a zero
    /// word skips the call.
    /// </summary>
    internal static unsafe void erj(std.yg* s)
    {
      if (*(long*) s == 0L)
        return;
      Module1.enl(*(long*) s);
    }

    /// <summary>
    /// Compares the requested capacity with the constant returned by esb, calling erz when the
    /// request is larger. If erz returns, control reaches esa with the unchanged capacity.
    /// </summary>
    internal static unsafe void erk(std.wn* s, ulong _Newcapacity)
    {
      if (_Newcapacity > Module1.esb(s))
        Module1.erz();
      Module1.esa(s, _Newcapacity);
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.xp* erl(std.xp* s, std.xp* A_0) => s;

    internal static unsafe MeldeTo.GacsJsonValue** erm(MeldeTo.GacsJsonValue** _Arg) => _Arg;

    internal static unsafe std.xp* ero(std.xp* _Arg) => _Arg;

    internal static unsafe std.xp* njm(std.ya* s) => (std.xp*) s;

    /// <summary>
    /// Returns t and ignores s.
    /// </summary>
    internal static unsafe std.hz* ery(std.xk* s, std.hz* t) => t;

    /// <summary>
    /// Returns the same constant whatever s is. erk uses it as the upper bound for a capacity, and
    /// esl returns the same value for xz.
    /// </summary>
    internal static unsafe ulong esb(std.wn* s) => 461168601842738790UL;

    internal static unsafe MeldeTo.GacsJsonValue* esd(MeldeTo.GacsJsonValue* _Arg) => _Arg;

    /// <summary>
    /// Copies the value at s into _Ptr through eit on the std.uw view of both. The allocator is not
    /// used.
    /// </summary>
    internal static unsafe void ese(std.xz* allocator, MeldeTo.GacsJsonValue* _Ptr, MeldeTo.GacsJsonValue* s)
    {
      MeldeTo.GacsJsonValue* other = _Ptr;
      Module1.eit((std.uw*) _Ptr, (std.uw*) s);
    }

    internal static unsafe std.xn* njk(std.xk* s) => (std.xn*) s;

    internal static unsafe std.hz* esk(std.xk* s) => (std.hz*) s;

    internal static unsafe ulong esl(std.xz* A_0) => 461168601842738790UL;

    [global::System.Runtime.CompilerServices.SpecialName]
    internal static unsafe MeldeTo.GacsJsonValue* esm(
      MeldeTo.GacsJsonValue* s,
      MeldeTo.GacsJsonValue* A_0)
    {
      Module1.eit((std.uw*) s, (std.uw*) A_0);
      return s;
    }

    /// <summary>
    /// Loads the first 64-bit word of s and passes it, together with s viewed as xp and _Val, to
    /// etc. esv below repeats the same steps with its own argument.
    /// </summary>
    internal static unsafe std.xy* esn(std.xk* s, std.ye* _Val)
    {
      long num = *(long*) s;
      return Module1.etc((std.xp*) s, num, _Val);
    }

    /// <summary>
    /// Copies the 8-byte word at s into _Obj. s keeps its value, so both now hold the same pointer.
    /// etf below does the same.
    /// </summary>
    internal static unsafe void eso(std.xy** _Obj, std.xy** s)
    {
      *(long*) _Obj = *(long*) s;
    }

    internal static unsafe std.xn* esp(std.xn* _Val) => _Val;

    internal static unsafe std.hz* esr(std.yi* s) => (std.hz*) s;

    internal static unsafe std.xy* esv(std.xk* s, std.ye* t)
    {
      long num = *(long*) s;
      return Module1.etc((std.xp*) s, num, t);
    }

    internal static unsafe std.xy** esw(std.xy** _Val) => _Val;

    internal static unsafe std.xy** esx(std.xy** _Arg) => _Arg;

    /// <summary>
    /// Counts above the limit reach dfm before anything else. Otherwise the result is the byte size
    /// for _Count elements of 104 bytes; for example, 3 gives 312.
    /// </summary>
    internal static ulong esz(ulong _Count)
    {
      if (_Count > 177372539170284150UL)
        Module1.dfm();
      return _Count * 104UL /*0x68*/;
    }

    /// <summary>
    /// Follows the same pattern with 40-byte elements: 5 gives 200. The limit is the same constant
    /// that esb returns.
    /// </summary>
    internal static ulong eta(ulong _Count)
    {
      if (_Count > 461168601842738790UL)
        Module1.dfm();
      return _Count * 40UL /*0x28*/;
    }

    internal static unsafe std.ye* etb(std.ye* _Arg) => _Arg;

    internal static unsafe void etd(std.xn* s, std.xy* _Ptr)
    {
    }

    internal static unsafe void etf(std.xy** _Obj, std.xy** s)
    {
      *(long*) _Obj = *(long*) s;
    }

    internal static unsafe std.xy** etl(std.xy** _Arg) => _Arg;

    /// <summary>
    /// Swaps in the new pointer and returns the old one. With *_Val = A and *_New_val = B, _Val
    /// ends up holding B and A is returned. The old value is read first so it is not lost.
    /// </summary>
    internal static unsafe std.xy* etm(std.xy** _Val, void** _New_val)
    {
      std.xy* num = *_Val;
      *_Val = (std.xy*) *_New_val;
      return num;
    }

    /// <summary>
    /// Frees _Count elements of 104 bytes, matching the sizes from esz; for example, 2 elements
    /// release 208 bytes. The xp argument is not used.
    /// </summary>
    internal static unsafe void etn(std.xp* s, std.xy* _Ptr, ulong _Count)
    {
      Module1.delete((void*) _Ptr, _Count * 104UL /*0x68*/);
    }

    internal static unsafe void* @new(
      ulong size,
      void* _Where,
      v.__clr_placement_new_t placement)
    {
      return _Where;
    }

    /// <summary>
    /// Reads the interface pointer held in the first eight bytes of s. etw does the same for
    /// std.ze.
    /// </summary>
    internal static unsafe MeldeTo.IGacsDevice* eto(std.zd* s) => *(MeldeTo.IGacsDevice**) s;

    /// <summary>
    /// Forwards to etv with the same address viewed as std.ze.
    /// </summary>
    internal static unsafe void etp(std.zd* s) => Module1.etv((std.ze*) s);

    internal static unsafe std.ma* ets(std.ma* _Arg) => _Arg;

    internal static unsafe MeldeTo.IGacsDevice* etw(std.ze* s) => *(MeldeTo.IGacsDevice**) s;

    internal static unsafe void* @new(
      ulong size,
      void* _Where,
      n.__clr_placement_new_t placement)
    {
      return _Where;
    }

    /// <summary>
    /// Accepts a memory order and does nothing with it.
    /// </summary>
    internal static void ety(std.memory_order _Order)
    {
    }

    internal static unsafe void eug(MeldeTo.IGacsClientHandle* s)
    {
    }

    /// <summary>
    /// Runs cleanup through evt, then frees the 16-byte block when bit 0 of A_0 is set, and returns
    /// s in both cases. eww below does the same with eko.
    /// </summary>
    internal static unsafe void* eui(std.zt* s, uint A_0)
    {
      Module1.evt((std.aaa*) s);
      if (((int) A_0 & 1) != 0)
        Module1.delete((void*) s, 16UL /*0x10*/);
      return (void*) s;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool euk(std.fn* _Left, std.fn* _Right)
    {
      return Module1.evy(_Left, _Right);
    }

    /// <summary>
    /// Reads the zv pointer stored at the start of s.
    /// </summary>
    internal static unsafe std.zv* eul(std.zu* s) => *(std.zv**) s;

    /// <summary>
    /// Reads the client handle pointer from the first word of s. euq is identical.
    /// </summary>
    internal static unsafe MeldeTo.IGacsClientHandle* eup(std.zt* s) => *(MeldeTo.IGacsClientHandle**) s;

    internal static unsafe MeldeTo.IGacsClientHandle* euq(std.zt* s) => *(MeldeTo.IGacsClientHandle**) s;

    internal static unsafe void eur(std.zw* s) => Module1.evv((std.zz*) s);

    internal static unsafe void eus(std.zu* s) => Module1.evw((std.zy*) s);

    /// <summary>
    /// Returns true exactly when the first 64-bit word of s is nonzero; for example, a stored value
    /// of 0x10 gives true and 0 gives false. ffx below repeats this for std.ty.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool eut(std.zt* s) => ((*(long*) s == 0L ? 0 : 1) & 1) != 0;

    /// <summary>
    /// Runs the same evt cleanup as eui, without freeing anything.
    /// </summary>
    internal static unsafe void euu(std.zt* s) => Module1.evt((std.aaa*) s);

    internal static unsafe std.zv* evd(std.zv* _Val) => _Val;

    internal static unsafe MeldeTo.GacsClientHandle* evg(MeldeTo.GacsClientHandle* _Val) => _Val;

    /// <summary>
    /// Exposes the source address as a byte pointer without copying.
    /// </summary>
    internal static unsafe sbyte* evj(std.aaf* _Source) => (sbyte*) _Source;

    internal static unsafe std.zt* evk(std.zt* _Arg) => _Arg;

    internal static unsafe void evr(std.aab* s)
    {
    }

    internal static unsafe MeldeTo.IGacsClientHandle* evu(std.aaa* s) => *(MeldeTo.IGacsClientHandle**) s;

    internal static unsafe std.zv* evx(std.zy* s) => *(std.zv**) s;

    /// <summary>
    /// Turns the byte at s into a bool, with any nonzero byte counting as true, and passes it to
    /// khz along with _Obj.
    /// </summary>
    internal static unsafe void ewb(std.zv* _Obj, bool* s)
    {
      std.zv* zvPtr = Module1.khz(_Obj, *(sbyte*) s != (sbyte) 0);
    }

    internal static unsafe void ewe(std.zv* _Obj)
    {
    }

    internal static unsafe std.zw* ewf(std.zw* _Arg) => _Arg;

    internal static unsafe std.zu* ewh(std.zu* _Arg) => _Arg;

    internal static unsafe void* @new(
      ulong size,
      void* _Where,
      q.__clr_placement_new_t placement)
    {
      return _Where;
    }

    /// <summary>
    /// Placement delete matching the q overload of new. It releases nothing, since that new
    /// allocated nothing.
    /// </summary>
    internal static unsafe void delete(
      void* A_0,
      void* A_1,
      q.__clr_placement_new_t A_2)
    {
    }

    /// <summary>
    /// Forwards to frc with the address viewed as std.vw.
    /// </summary>
    internal static unsafe void ewo(std.yt* s) => Module1.frc((std.vw*) s);

    internal static unsafe void ewp(std.yr* s) => Module1.fqy((std.vv*) s);

    /// <summary>
    /// Maps the managed channel to the native enum case by case: Production becomes 0 and Test
    /// becomes 1. Any other value, including an undefined integer cast to the enum, throws
    /// ArgumentException instead of passing through.
    /// </summary>
    internal static MeldeTo.GacsChannel ewq(MeldeTo.CLI.GacsChannelCLI managedType)
    {
      switch (managedType)
      {
        case MeldeTo.CLI.GacsChannelCLI.Production:
          return (MeldeTo.GacsChannel) 0;
        case MeldeTo.CLI.GacsChannelCLI.Test:
          return (MeldeTo.GacsChannel) 1;
        default:
          throw new ArgumentException("Unknown managed channel type");
      }
    }

    /// <summary>
    /// SyncAll, SyncExpired and SyncRefreshDue map to 0, 1 and 2. Any other value throws
    /// ArgumentOutOfRangeException naming syncType.
    /// </summary>
    internal static MeldeTo.GacsDocumentsSyncType ewr(MeldeTo.CLI.GacsDocumentsSyncTypeCLI syncType)
    {
      switch (syncType)
      {
        case MeldeTo.CLI.GacsDocumentsSyncTypeCLI.SyncAll:
          return (MeldeTo.GacsDocumentsSyncType) 0;
        case MeldeTo.CLI.GacsDocumentsSyncTypeCLI.SyncExpired:
          return (MeldeTo.GacsDocumentsSyncType) 1;
        case MeldeTo.CLI.GacsDocumentsSyncTypeCLI.SyncRefreshDue:
          return (MeldeTo.GacsDocumentsSyncType) 2;
        default:
          throw new ArgumentOutOfRangeException(nameof (syncType));
      }
    }

    /// <summary>
    /// The four managed environments map in order to 0 through 3; for example, USGovProduction
    /// becomes 2. Unknown values throw ArgumentException.
    /// </summary>
    internal static MeldeTo.GacsEnvironment ews(MeldeTo.CLI.GacsEnvironmentCLI managedType)
    {
      switch (managedType)
      {
        case MeldeTo.CLI.GacsEnvironmentCLI.CommercialProduction:
          return (MeldeTo.GacsEnvironment) 0;
        case MeldeTo.CLI.GacsEnvironmentCLI.CommercialStaging:
          return (MeldeTo.GacsEnvironment) 1;
        case MeldeTo.CLI.GacsEnvironmentCLI.USGovProduction:
          return (MeldeTo.GacsEnvironment) 2;
        case MeldeTo.CLI.GacsEnvironmentCLI.USGovStaging:
          return (MeldeTo.GacsEnvironment) 3;
        default:
          throw new ArgumentException("Unknown managed environment type");
      }
    }

    internal static unsafe void ewt(std.ys* s) => Module1.fqu((std.vt*) s);

    internal static unsafe void ewu(std.yq* s) => Module1.fqq((std.vs*) s);

    internal static unsafe void ewv(std.yp* s) => Module1.fqm((std.vr*) s);

    /// <summary>
    /// Runs eko on s, then frees the 16-byte block when bit 0 of A_0 is set.
    /// </summary>
    internal static unsafe void* eww(std.ty* s, uint A_0)
    {
      Module1.eko((std.we*) s);
      if (((int) A_0 & 1) != 0)
        Module1.delete((void*) s, 16UL /*0x10*/);
      return (void*) s;
    }

    /// <summary>
    /// Wraps a managed exception in a GalretiaErrorCLI with source "CLI" and code 8001. The info
    /// dictionary holds one entry whose key is the text Exception and whose value is ex.Message.
    /// Capacity 0 only sets the starting size, and Add grows it. A null ex throws
    /// NullReferenceException when Message is read.
    /// </summary>
    internal static GalretiaUtils.CLI.GalretiaErrorCLI ewy(Exception ex)
    {
      Dictionary<string, string> inInfo = new Dictionary<string, string>(0);
      string message = ex.Message;
      inInfo.Add(nameof (Exception), message);
      return new GalretiaUtils.CLI.GalretiaErrorCLI("CLI", 8001, inInfo);
    }

    /// <summary>
    /// Casts in this group return the same address under another type and read nothing.
    /// </summary>
    internal static unsafe std.acp* exd(std.acq* _Obj) => (std.acp*) _Obj;

    internal static unsafe std.mk* exh(std.acq* _Obj) => (std.mk*) _Obj;

    internal static unsafe std.tt* exs(std.ada* _Obj) => (std.tt*) _Obj;

    internal static unsafe std.mk* exw(std.ada* _Obj) => (std.mk*) _Obj;

    internal static unsafe std.zt* eyh(std.adl* _Obj) => (std.zt*) _Obj;

    internal static unsafe std.mk* eyl(std.adl* _Obj) => (std.mk*) _Obj;

    /// <summary>
    /// Copy-assigns A_0 into s through fpe on the std.adn view, then returns s. fex below does the
    /// same for std.ado.
    /// </summary>
    internal static unsafe std.adk* eyt(std.adk* s, std.adk* A_0)
    {
      Module1.fpe((std.adn*) s, (std.adn*) A_0);
      return s;
    }

    internal static unsafe std.tq* eyw(std.adu* _Obj) => (std.tq*) _Obj;

    internal static unsafe std.mk* eza(std.adu* _Obj) => (std.mk*) _Obj;

    internal static unsafe void ezj(std.aed* s) => Module1.foi((std.agj*) s);

    internal static unsafe void fao(std.aav* s) => Module1.fnb((std.age*) s);

    internal static unsafe MeldeTo.tn* fas(std.aev* _Obj) => (MeldeTo.tn*) _Obj;

    internal static unsafe std.mk* faw(std.aev* _Obj) => (std.mk*) _Obj;

    /// <summary>
    /// Copy-assigns through fob on the std.aex view and returns s. fej below does the same for
    /// std.aee.
    /// </summary>
    internal static unsafe std.aar* fax(std.aar* s, std.aar* A_0)
    {
      Module1.fob((std.aex*) s, (std.aex*) A_0);
      return s;
    }

    /// <summary>
    /// Null form: it sets the stored pointer to 0, and A_0 is ignored.
    /// </summary>
    internal static unsafe std.yl* fbb(std.yl* s, void* A_0)
    {
      *(long*) s = 0L;
      return s;
    }

    /// <summary>
    /// Moves the pointer: it is read out of _Right, _Right is cleared to 0, and the pointer is
    /// stored in s, so only s holds it afterwards. Reading before clearing keeps a self-move
    /// intact. With s == _Right holding P, the steps read P, write 0, then write P back.
    /// </summary>
    internal static unsafe std.yl* fbb(std.yl* s, std.yl* _Right)
    {
      MeldeTo.IGacsGetSettingOptions* settingOptionsPtr = *(MeldeTo.IGacsGetSettingOptions**) _Right;
      *(long*) _Right = 0L;
      *(long*) s = (long) settingOptionsPtr;
      return s;
    }

    internal static unsafe std.zt* fbe(std.acp* _Tuple) => (std.zt*) _Tuple;

    internal static unsafe std.aco* fbh(std.aco* _Arg) => _Arg;

    /// <summary>
    /// Stores the address t itself, not the value it points to, in the first word of s. fbq, fbx,
    /// fcf, fdp, fdw and fjc follow the same pattern.
    /// </summary>
    internal static unsafe std.afb* fbi(std.afb* s, std.aco* t)
    {
      *(long*) s = (long) t;
      return s;
    }

    /// <summary>
    /// Reads the interface pointer stored in the first word of s. The accessors for the client,
    /// store, user and configuration below do the same.
    /// </summary>
    internal static unsafe MeldeTo.IGacsRpcClient* fbk(std.ty* s) => *(MeldeTo.IGacsRpcClient**) s;

    internal static unsafe MeldeTo.IGacsClient* fbl(std.tx* s) => *(MeldeTo.IGacsClient**) s;

    internal static unsafe std.acz* fbp(std.acz* _Arg) => _Arg;

    internal static unsafe std.afd* fbq(std.afd* s, std.acz* t)
    {
      *(long*) s = (long) t;
      return s;
    }

    internal static unsafe MeldeTo.IGacsStore* fbs(std.aax* s) => *(MeldeTo.IGacsStore**) s;

    internal static unsafe std.adk* fbw(std.adk* _Arg) => _Arg;

    internal static unsafe std.aff* fbx(std.aff* s, std.adk* t)
    {
      *(long*) s = (long) t;
      return s;
    }

    internal static unsafe MeldeTo.IGacsUser* fbz(std.aay* s) => *(MeldeTo.IGacsUser**) s;

    /// <summary>
    /// Passes the static cjj to gbl along with s viewed as std.adq, then returns s. The effect
    /// depends on what cjj holds at the time of the call.
    /// </summary>
    internal static unsafe std.adk* fca(std.adk* s)
    {
      std.abt byte0 = Module1.cjj;
      Module1.gbl((std.adq*) s, byte0);
      return s;
    }

    internal static unsafe MeldeTo.IGacsConfiguration* fcb(std.aaw* s) => *(MeldeTo.IGacsConfiguration**) s;

    /// <summary>
    /// Clears the first word of s to 0. A_0 is ignored.
    /// </summary>
    internal static unsafe std.mk* dok(std.mk* s, void* A_0)
    {
      *(long*) s = 0L;
      return s;
    }

    internal static unsafe std.afh* fcf(std.afh* s, std.mk* t)
    {
      *(long*) s = (long) t;
      return s;
    }

    internal static unsafe std.yl* fch(std.yl* _Arg) => _Arg;

    internal static unsafe MeldeTo.to* fck(std.afi* _Obj) => (MeldeTo.to*) _Obj;

    internal static unsafe std.mk* fco(std.afi* _Obj) => (std.mk*) _Obj;

    internal static unsafe MeldeTo.tl* fcr(std.afl* _Obj) => (MeldeTo.tl*) _Obj;

    internal static unsafe std.mk* fcv(std.afl* _Obj) => (std.mk*) _Obj;

    internal static unsafe MeldeTo.tp* fcy(std.afo* _Obj) => (MeldeTo.tp*) _Obj;

    internal static unsafe std.mk* fdc(std.afo* _Obj) => (std.mk*) _Obj;

    internal static unsafe MeldeTo.tl* fdk(std.afl* _Obj) => (MeldeTo.tl*) _Obj;

    internal static unsafe std.mk* fdl(std.afl* _Obj) => (std.mk*) _Obj;

    internal static unsafe std.aat* fdo(std.aat* _Arg) => _Arg;

    internal static unsafe std.afy* fdp(std.afy* s, std.aat* t)
    {
      *(long*) s = (long) t;
      return s;
    }

    internal static unsafe std.aar* fdv(std.aar* _Arg) => _Arg;

    internal static unsafe std.aga* fdw(std.aga* s, std.aar* t)
    {
      *(long*) s = (long) t;
      return s;
    }

    [SecuritySafeCritical]
    internal static unsafe MeldeTo.CLI.GacsAreSettingsOverridableCallbackCLI fdz(msclr.agc* s)
    {
      GCHandle target = (GCHandle) new IntPtr(*(long*) s);
      return (MeldeTo.CLI.GacsAreSettingsOverridableCallbackCLI) target.Target;
    }

    internal static unsafe void fee(std.age* s) => Module1.fnb(s);

    internal static unsafe MeldeTo.tn* fei(std.aev* s) => (MeldeTo.tn*) s;

    internal static unsafe std.aee* fej(std.aee* s, std.aee* _That)
    {
      Module1.fob((std.aex*) s, (std.aex*) _That);
      return s;
    }

    internal static unsafe std.aev* fel(std.aex* s) => (std.aev*) s;

    internal static unsafe void fem(std.agj* s) => Module1.foi(s);

    [SecuritySafeCritical]
    internal static unsafe MeldeTo.CLI.GacsSyncDocumentsCallbackCLI feo(msclr.agl* s)
    {
      GCHandle target = (GCHandle) new IntPtr(*(long*) s);
      return (MeldeTo.CLI.GacsSyncDocumentsCallbackCLI) target.Target;
    }

    internal static unsafe std.tq* fer(std.adu* s) => (std.tq*) s;

    internal static unsafe std.adu* fet(std.adw* s) => (std.adu*) s;

    [SecuritySafeCritical]
    internal static unsafe MeldeTo.CLI.GacsConfigurationCallbackCLI fev(msclr.ago* s)
    {
      GCHandle target = (GCHandle) new IntPtr(*(long*) s);
      return (MeldeTo.CLI.GacsConfigurationCallbackCLI) target.Target;
    }

    internal static unsafe std.zt* few(std.adl* s) => (std.zt*) s;

    internal static unsafe std.ado* fex(std.ado* s, std.ado* _That)
    {
      Module1.fpe((std.adn*) s, (std.adn*) _That);
      return s;
    }

    internal static unsafe std.adl* fez(std.adn* s) => (std.adl*) s;

    [SecuritySafeCritical]
    internal static unsafe MeldeTo.CLI.GacsFetchPublicDocumentCallbackCLI ffd(msclr.agr* s)
    {
      GCHandle target = (GCHandle) new IntPtr(*(long*) s);
      return (MeldeTo.CLI.GacsFetchPublicDocumentCallbackCLI) target.Target;
    }

    internal static unsafe std.tt* ffe(std.ada* s) => (std.tt*) s;

    internal static unsafe std.ada* ffg(std.adc* s) => (std.ada*) s;

    [SecuritySafeCritical]
    internal static unsafe MeldeTo.CLI.GacsFetchDiscoveryDocumentCallbackCLI ffk(msclr.agu* s)
    {
      GCHandle target = (GCHandle) new IntPtr(*(long*) s);
      return (MeldeTo.CLI.GacsFetchDiscoveryDocumentCallbackCLI) target.Target;
    }

    internal static unsafe std.mk* ffl(std.agv* s) => (std.mk*) s;

    internal static unsafe std.acp* ffm(std.acq* s) => (std.acp*) s;

    internal static unsafe std.acq* ffo(std.acs* s) => (std.acq*) s;

    internal static unsafe void ffr(std.aay* s) => Module1.foz((std.ahb*) s);

    internal static unsafe void fft(std.aax* s) => Module1.fpm((std.ahc*) s);

    internal static unsafe void ffv(std.aaw* s) => Module1.fow((std.ahd*) s);

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ffx(std.ty* s) => ((*(long*) s == 0L ? 0 : 1) & 1) != 0;

    [SecuritySafeCritical]
    internal static unsafe MeldeTo.CLI.AdapterHolder ffy(msclr.agy* s)
    {
      GCHandle target = (GCHandle) new IntPtr(*(long*) s);
      return (MeldeTo.CLI.AdapterHolder) target.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe msclr.agy* ffz(msclr.agy* s, MeldeTo.CLI.AdapterHolder t)
    {
      GCHandle gcHandle = (GCHandle) new IntPtr(*(long*) s);
      gcHandle.Target = (object) t;
      return s;
    }

    [SecuritySafeCritical]
    internal static unsafe MeldeTo.CLI.GacsClientAPIMarshaller fga(msclr.agz* s)
    {
      GCHandle target = (GCHandle) new IntPtr(*(long*) s);
      return (MeldeTo.CLI.GacsClientAPIMarshaller) target.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe MeldeTo.CLI.GacsClientAPIMarshaller fgb(msclr.agz* s)
    {
      GCHandle target = (GCHandle) new IntPtr(*(long*) s);
      return (MeldeTo.CLI.GacsClientAPIMarshaller) target.Target;
    }

    [SecuritySafeCritical]
    internal static unsafe GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI fgc(msclr.aha* s)
    {
      GCHandle target = (GCHandle) new IntPtr(*(long*) s);
      return (GalretiaUtils.CLI.IGalretiaUtilsLoggerDelegateCLI) target.Target;
    }

    /// <summary>
    /// Typed forwarders to the five cleanup routines. ewo, ewp, ewt, ewu and ewv above reach the
    /// same routines through a cast.
    /// </summary>
    internal static unsafe void fgd(std.vr* s) => Module1.fqm(s);

    internal static unsafe void fge(std.vs* s) => Module1.fqq(s);

    internal static unsafe void fgf(std.vt* s) => Module1.fqu(s);

    internal static unsafe void fgg(std.vv* s) => Module1.fqy(s);

    internal static unsafe void fgh(std.vw* s) => Module1.frc(s);

    /// <summary>
    /// Forwards to fpv with the address viewed as std.ahe. fgm and fgu below do the same for fqe
    /// and fop.
    /// </summary>
    internal static unsafe void fgj(std.tt* s) => Module1.fpv((std.ahe*) s);

    internal static unsafe void fgm(std.tq* s) => Module1.fqe((std.ahf*) s);

    internal static unsafe void fgu(std.yz* s) => Module1.fop((std.ahg*) s);

    internal static unsafe void fgz(std.afq* s)
    {
    }

    internal static unsafe void fha(std.afn* s)
    {
    }

    internal static unsafe void fhb(std.afk* s)
    {
    }

    internal static unsafe void fhc(std.aex* s)
    {
    }

    internal static unsafe void fhd(std.adw* s)
    {
    }

    internal static unsafe void fhe(std.adn* s)
    {
    }

    internal static unsafe void fhf(std.adc* s)
    {
    }

    internal static unsafe void fhg(std.acs* s)
    {
    }

    internal static unsafe std.afb* fho(std.afb* _Arg) => _Arg;

    /// <summary>
    /// Returns _Tid and ignores _Ut. The matching fhr reads the stored pointer instead.
    /// </summary>
    internal static unsafe MeldeTo.CLI.acn** fhp(MeldeTo.CLI.acn** _Tid, std.afb* _Ut) => _Tid;

    /// <summary>
    /// Returns the tuple address retyped as std.mn.
    /// </summary>
    internal static unsafe std.mn* fhq(std.afa* _Tuple) => (std.mn*) _Tuple;

    /// <summary>
    /// Ignores _Tid and returns the acn pointer stored in the first word of _Ut, retyped as
    /// std.aco. fhx, fid, fij, fip and fiv do the same for their own type pairs.
    /// </summary>
    internal static unsafe std.aco* fhr(std.mn* _Tid, std.afb* _Ut) => (std.aco*) *(MeldeTo.CLI.acn**) _Ut;

    internal static unsafe std.afd* fhu(std.afd* _Arg) => _Arg;

    internal static unsafe MeldeTo.CLI.acy** fhv(MeldeTo.CLI.acy** _Tid, std.afd* _Ut) => _Tid;

    internal static unsafe std.mn* fhw(std.afc* _Tuple) => (std.mn*) _Tuple;

    internal static unsafe std.acz* fhx(std.mn* _Tid, std.afd* _Ut) => (std.acz*) *(MeldeTo.CLI.acy**) _Ut;

    internal static unsafe std.aff* fia(std.aff* _Arg) => _Arg;

    internal static unsafe MeldeTo.CLI.adj** fib(MeldeTo.CLI.adj** _Tid, std.aff* _Ut) => _Tid;

    internal static unsafe std.mn* fic(std.afe* _Tuple) => (std.mn*) _Tuple;

    internal static unsafe std.adk* fid(std.mn* _Tid, std.aff* _Ut) => (std.adk*) *(MeldeTo.CLI.adj**) _Ut;

    internal static unsafe std.afh* fig(std.afh* _Arg) => _Arg;

    internal static unsafe MeldeTo.CLI.aeb** fih(MeldeTo.CLI.aeb** _Tid, std.afh* _Ut) => _Tid;

    internal static unsafe std.mn* fii(std.afg* _Tuple) => (std.mn*) _Tuple;

    internal static unsafe std.mk* fij(std.mn* _Tid, std.afh* _Ut) => (std.mk*) *(MeldeTo.CLI.aeb**) _Ut;

    internal static unsafe std.afy* fim(std.afy* _Arg) => _Arg;

    internal static unsafe MeldeTo.CLI.afw** fin(MeldeTo.CLI.afw** _Tid, std.afy* _Ut) => _Tid;

    internal static unsafe std.mn* fio(std.afx* _Tuple) => (std.mn*) _Tuple;

    internal static unsafe std.aat* fip(std.mn* _Tid, std.afy* _Ut) => (std.aat*) *(MeldeTo.CLI.afw**) _Ut;

    internal static unsafe std.aga* fis(std.aga* _Arg) => _Arg;

    internal static unsafe MeldeTo.CLI.aey** fit(MeldeTo.CLI.aey** _Tid, std.aga* _Ut) => _Tid;

    internal static unsafe std.mn* fiu(std.afz* _Tuple) => (std.mn*) _Tuple;

    internal static unsafe std.aar* fiv(std.mn* _Tid, std.aga* _Ut) => (std.aar*) *(MeldeTo.CLI.aey**) _Ut;

    /// <summary>
    /// Sets the stored pointer to 0. The tag only selects this overload.
    /// </summary>
    internal static unsafe std.wh* fix(std.wh* s, std._Zero_then_variadic_args_t A_0)
    {
      *(long*) s = 0L;
      return s;
    }

    internal static unsafe std.ahh* fiy(std.ahh* _Arg) => _Arg;

    /// <summary>
    /// Stores the IGacsGetSettingOptions pointer read from t into s, while tag and _Val1 only
    /// select the overload. Unlike the move in fbb, t keeps its value.
    /// </summary>
    internal static unsafe std.wh* fiz(
      std.wh* s,
      std._One_then_variadic_args_t tag,
      std.ahh* _Val1,
      MeldeTo.IGacsGetSettingOptions** t)
    {
      *(long*) s = (long) *t;
      return s;
    }

    internal static unsafe MeldeTo.CLI.acn** fjb(MeldeTo.CLI.acn** _Arg) => _Arg;

    /// <summary>
    /// Stores the address _This_arg in the first word of s and returns s.
    /// </summary>
    internal static unsafe std.afb* fjc(std.afb* s, std.aco* _This_arg)
    {
      *(long*) s = (long) _This_arg;
      return s;
    }
}
