/*
 * Unsafe helpers over native-layout data: pointer casts and identity returns, exchanges that write
 * a new 8-byte pointer and hand back the old one, frees and byte-size checks for arrays of 8-,
 * 32-, 40- and 48-byte elements, and thin wrappers over Win32 file, registry and Shell path calls.
 * Many objects are treated as raw memory whose first 8 bytes hold a pointer or handle, so several
 * methods test, copy or read that word directly. Path helpers on qp objects edit a buffer obtained
 * through tog in place and then call tof with -1, always in that order. Exit-time work is set up
 * by handing a function to _atexit_m, while a separate group of methods just calls jzu.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using std;
using ATL;
using GalretiaHLib;
using ObrotroUtility;

#nullable disable
internal partial class Module1
{
  /// <summary>
  /// Reinterprets a as aqm*, passes it to mei and stores the returned pointer in the first 8 bytes
  /// of a itself, overwriting whatever that word held.
  /// </summary>
  internal static unsafe void mbw(apv* a) => *(long*) a = (nint) mei((aqm*) a);

  internal static unsafe aqn* mcb(aro* a) => (aqn*) a;

  internal static unsafe aqf* yhq(apt* a) => (aqf*) a;

  /// <summary>
  /// Same pattern as mbw, with mel and an aqn view: the result becomes the object's own first word.
  /// </summary>
  internal static unsafe void mcd(apt* a) => *(long*) a = (nint) mel((aqn*) a);

  internal static unsafe aqo* mcf(arp* a) => (aqo*) a;

  internal static unsafe void mcj(apo* a) => *(long*) a = (nint) men((aqo*) a);

  internal static unsafe aqq* yhu(of* a) => (aqq*) a;

  internal static unsafe void mcn(aqq* a, ahn* _Ptr, ulong _Count)
  {
    // Frees _Count pointer-sized slots, so the byte size passed is _Count * 8; for example, 5
    // slots give 40 bytes.
    delete((void*) _Ptr, _Count * 8UL);
  }

  internal static unsafe aqq* mco(aqq* a) => a;

  internal static unsafe nh* mcx(apl* _Val) => (nh*) _Val;

  internal static unsafe aqc** mcy(aqc** _Arg) => _Arg;

  internal static unsafe apl* mcz(apl* _Val) => _Val;

  /// <summary>
  /// Copies the 8-byte pointer held at a into _Obj; a itself is left unchanged.
  /// </summary>
  internal static unsafe void mdb(aqc** _Obj, aqc** a) => *(long*) _Obj = *(long*) a;

  internal static unsafe aqc** mdc(aqc** _Arg) => _Arg;

  internal static unsafe nh* mdd(apn* _Val) => (nh*) _Val;

  internal static unsafe aqe** mde(aqe** _Arg) => _Arg;

  internal static unsafe apn* mdf(apn* _Val) => _Val;

  internal static unsafe void mdh(aqe** _Obj, aqe** a) => *(long*) _Obj = *(long*) a;

  internal static unsafe aqe** mdi(aqe** _Arg) => _Arg;

  internal static unsafe aqh** mdj(aqh** _Arg) => _Arg;

  internal static unsafe nh* mdk(nh* _Val) => _Val;

  /// <summary>
  /// Forwards both pointers to tnm; the aqm argument is not used.
  /// </summary>
  internal static unsafe void mdl(aqm* _0, nh* _Ptr, nh* a) => tnm(_Ptr, a);

  internal static unsafe void mdm(aqh** _Obj, aqh** a) => *(long*) _Obj = *(long*) a;

  internal static unsafe aqh** mdn(aqh** _Arg) => _Arg;

  internal static unsafe aqh* mdo(aqh** _Val, aqh** _New_val)
  {
    // Exchange: the old pointer is read before the slot is overwritten, so the caller gets back
    // what was there. With old A and new B, _Val ends up holding B and A is returned.
    aqh* dst = *(aqh**) _Val;
    *(long*) _Val = *(long*) _New_val;
    return dst;
  }

  internal static unsafe void mdq(aqh** _Obj)
  {
  }

  internal static unsafe aqe* mdr(aqe** _Val, aqe** _New_val)
  {
    aqe* dst = *(aqe**) _Val;
    *(long*) _Val = *(long*) _New_val;
    return dst;
  }

  internal static unsafe void mdt(aqe** _Obj)
  {
  }

  /// <summary>
  /// Ignores the aqo argument and hands _Ptr to lul.
  /// </summary>
  internal static unsafe void mdu(aqo* _0, apl* _Ptr) => lul(_Ptr);

  internal static unsafe void mdv(aqc** _Obj)
  {
  }

  internal static unsafe ahn** mdw(ahn** _Arg) => _Arg;

  internal static unsafe void mdy(aqq* _0, ahn* _Ptr, ahn* a)
  {
    *(long*) _Ptr = 0L;
    kvs(_Ptr, a);
  }

  /// <summary>
  /// Dereferences the iterator slot to get the ahn pointer it holds.
  /// </summary>
  internal static unsafe ahn* mea(ahn** _It) => *_It;

  internal static unsafe GalretiaHLib.CCompareHelpers.CStringLessNoCase* meb(
    GalretiaHLib.CCompareHelpers.CStringLessNoCase* _Arg)
  {
    return _Arg;
  }

  /// <summary>
  /// Same exchange as mdo, but the new value comes from an untyped slot; only its 8-byte word is
  /// copied.
  /// </summary>
  internal static unsafe aqh* mec(aqh** _Val, void** _New_val)
  {
    aqh* dst = *(aqh**) _Val;
    *(long*) _Val = *(long*) _New_val;
    return dst;
  }

  internal static unsafe void med(aqm* _0, nh* _Ptr) => tnl(_Ptr);

  internal static unsafe aqe* mee(aqe** _Val, void** _New_val)
  {
    aqe* dst = *(aqe**) _Val;
    *(long*) _Val = *(long*) _New_val;
    return dst;
  }

  internal static unsafe void mef(aqn* _0, apn* _Ptr) => luz(_Ptr);

  internal static unsafe aqc* meg(aqc** _Val, void** _New_val)
  {
    aqc* dst = *(aqc**) _Val;
    *(long*) _Val = *(long*) _New_val;
    return dst;
  }

  internal static unsafe aqf* mej(aqf* _Val) => _Val;

  internal static unsafe aqq* yhv(aqr* a) => (aqq*) a;

  /// <summary>
  /// Frees _Count 40-byte elements; the size passed is _Count * 40, so 3 elements give 120 bytes.
  /// </summary>
  internal static unsafe void mfa(aqm* _Al, aqh* _Ptr, ulong _Count)
  {
    delete((void*) _Ptr, _Count * 40UL);
  }

  internal static unsafe aqi* yho(apv* a) => (aqi*) a;

  internal static unsafe GalretiaHLib.CCompareHelpers.CStringLessNoCase* mfb(
    apv* a)
  {
    return (GalretiaHLib.CCompareHelpers.CStringLessNoCase*) a;
  }

  /// <summary>
  /// Largest element count whose 40-byte total still fits in a ulong: 461168601842738790 * 40 =
  /// 18446744073709551600, just below ulong.MaxValue.
  /// </summary>
  internal static unsafe ulong mfc(apv* a) => 461168601842738790;

  internal static unsafe nh* mfd(nh* _Val) => _Val;

  /// <summary>
  /// Frees _Count 48-byte elements; for 2 elements the size passed is 96 bytes.
  /// </summary>
  internal static unsafe void mfh(aqn* _Al, aqe* _Ptr, ulong _Count)
  {
    delete((void*) _Ptr, _Count * 48UL);
  }

  internal static unsafe GalretiaHLib.CCompareHelpers.CStringLessNoCase* mfi(
    apt* a)
  {
    return (GalretiaHLib.CCompareHelpers.CStringLessNoCase*) a;
  }

  /// <summary>
  /// Largest count of 48-byte elements: 384307168202282325 * 48 = 18446744073709551600, which fits
  /// in a ulong. The same bound is returned by mfq, mgy and mhe.
  /// </summary>
  internal static unsafe ulong mfj(apt* a) => 384307168202282325;

  internal static unsafe void mfo(aqo* _Al, aqc* _Ptr, ulong _Count)
  {
    delete((void*) _Ptr, _Count * 48UL);
  }

  internal static unsafe GalretiaHLib.CCompareHelpers.CStringLessNoCase* mfp(
    apo* a)
  {
    return (GalretiaHLib.CCompareHelpers.CStringLessNoCase*) a;
  }

  internal static unsafe ulong mfq(apo* a) => 384307168202282325;

  internal static unsafe void mfs(of* a, ahn* A_0, ahn* A_1)
  {
  }

  internal static unsafe void* mfx(apl* a, uint A_0)
  {
    // Runs lul on the object before any free, so the cleanup works on memory that is still
    // allocated.
    lul(a);
    // The 16-byte block is released only when bit 0 of A_0 is set; with A_0 = 0 the object is
    // cleaned up but its storage is left alone. The pointer is returned either way.
    if (((int) A_0 & 1) != 0)
      delete((void*) a, 16UL);
    return (void*) a;
  }

  internal static unsafe void* mfy(apn* a, uint A_0)
  {
    // Same as mfx but with luz: cleanup always runs, and the 16-byte free happens only when bit 0
    // of A_0 is set.
    luz(a);
    if (((int) A_0 & 1) != 0)
      delete((void*) a, 16UL);
    return (void*) a;
  }

  internal static unsafe aqc** mfz(aqc** _Val) => _Val;

  internal static unsafe aqe** mga(aqe** _Val) => _Val;

  internal static unsafe aqh** mgb(aqh** _Val) => _Val;

  internal static unsafe void mgc(aqq* _0, ahn* _Ptr, ahn* a)
  {
    *(long*) _Ptr = 0L;
    kvs(_Ptr, a);
  }

  internal static unsafe ahn* mgd(ahn* _Arg) => _Arg;

  internal static unsafe void mgf(aqh** _Obj, aqh** a) => *(long*) _Obj = *(long*) a;

  internal static unsafe void mgg(aqe** _Obj, aqe** a) => *(long*) _Obj = *(long*) a;

  internal static unsafe void mgh(aqc** _Obj, aqc** a) => *(long*) _Obj = *(long*) a;

  internal static unsafe aqi* mgi(aqi* _Val) => _Val;

  internal static unsafe GalretiaHLib.CCompareHelpers.CStringLessNoCase* mgp(
    arc* a)
  {
    return (GalretiaHLib.CCompareHelpers.CStringLessNoCase*) a;
  }

  /// <summary>
  /// Same 40-byte bound as mfc, reached through an aqm instead of an apv.
  /// </summary>
  internal static unsafe ulong mgr(aqm* A_0) => 461168601842738790;

  internal static unsafe void mgt(aqm* a, aqh* _Ptr, ulong _Count)
  {
    delete((void*) _Ptr, _Count * 40UL);
  }

  internal static unsafe aqm* mgu(aqm* a) => a;

  internal static unsafe aqm* yhp(apv* a) => (aqm*) a;

  internal static unsafe GalretiaHLib.CCompareHelpers.CStringLessNoCase* mgw(
    ard* a)
  {
    return (GalretiaHLib.CCompareHelpers.CStringLessNoCase*) a;
  }

  internal static unsafe ulong mgy(aqn* A_0) => 384307168202282325;

  internal static unsafe void mha(aqn* a, aqe* _Ptr, ulong _Count)
  {
    delete((void*) _Ptr, _Count * 48UL);
  }

  internal static unsafe aqn* mhb(aqn* a) => a;

  internal static unsafe aqn* yhr(apt* a) => (aqn*) a;

  internal static unsafe GalretiaHLib.CCompareHelpers.CStringLessNoCase* mhc(
    are* a)
  {
    return (GalretiaHLib.CCompareHelpers.CStringLessNoCase*) a;
  }

  internal static unsafe ulong mhe(aqo* A_0) => 384307168202282325;

  internal static unsafe void mhg(aqo* a, aqc* _Ptr, ulong _Count)
  {
    delete((void*) _Ptr, _Count * 48UL);
  }

  internal static unsafe aqo* mhh(aqo* a) => a;

  internal static unsafe aqo* yht(apo* a) => (aqo*) a;

  internal static unsafe ahn* mhi(ahn* _Arg) => _Arg;

  internal static unsafe void mhj(aqq* _0, ahn* _Ptr, ahn* a)
  {
    *(long*) _Ptr = 0L;
    kvs(_Ptr, a);
  }

  internal static unsafe aqh** mhk(aqh** _Arg) => _Arg;

  internal static unsafe aqe** mhl(aqe** _Arg) => _Arg;

  internal static unsafe aqc** mhm(aqc** _Arg) => _Arg;

  internal static ulong mhn(ulong _Count)
  {
    // Counts whose byte size would overflow go to kan before the multiply. 461168601842738791 * 40
    // would exceed ulong.MaxValue, while the largest allowed count gives 18446744073709551600.
    if (_Count > 461168601842738790)
      kan();
    return _Count * 40UL;
  }

  internal static ulong mho(ulong _Count)
  {
    // Same guard for 48-byte elements: 10 elements return 480, and any count above
    // 384307168202282325 calls kan first.
    if (_Count > 384307168202282325)
      kan();
    return _Count * 48UL;
  }

  internal static unsafe aqm* yhw(arn* a) => (aqm*) a;

  internal static unsafe aqn* yhx(aro* a) => (aqn*) a;

  internal static unsafe aqo* yhy(arp* a) => (aqo*) a;

  /// <summary>
  /// Placement form: the size is ignored and the supplied address is returned, so nothing is
  /// allocated here and the object lives wherever _Where points.
  /// </summary>
  internal static unsafe void* @new(
    ulong _0, void* _Where, k.__clr_placement_new_t kind)
  {
    return _Where;
  }

  /// <summary>
  /// The matching placement delete does nothing, because the placement new allocated nothing.
  /// </summary>
  internal static unsafe void delete(void* _0, void* _1, k.__clr_placement_new_t kind)
  {
  }

  /// <summary>
  /// Hands mja to _atexit_m, so mja runs at exit rather than now.
  /// </summary>
  internal static unsafe void miz() => _atexit_m(&mja);

  /// <summary>
  /// Calls jzu. The same one-line body appears in mmj, mpw, mtf, mza, nci, nfy, nlc, nqe, ntr and
  /// nxd.
  /// </summary>
  internal static unsafe void mjb() => jzu();

  internal static unsafe void* @new(
    ulong _0, void* _Where, m.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe void delete(void* _0, void* _1, m.__clr_placement_new_t kind)
  {
  }

  internal static unsafe void mmh() => _atexit_m(&mmi);

  internal static unsafe void mmj() => jzu();

  internal static unsafe aqq* mof(aqq* _Arg) => _Arg;

  /// <summary>
  /// Exchange for ahn pointers: the new value is written and the old one is returned.
  /// </summary>
  internal static unsafe ahn* mog(ahn** _Val, void** _New_val)
  {
    ahn* dst = *(ahn**) _Val;
    *(long*) _Val = *(long*) _New_val;
    return dst;
  }

  /// <summary>
  /// Overload of mco that ignores its second argument and returns the first.
  /// </summary>
  [SpecialName]
  internal static unsafe aqq* mco(aqq* a, aqq* _0) => a;

  internal static unsafe aqq* moi(aqq* _Arg) => _Arg;

  internal static unsafe ahn** moj(ahn** _Arg) => _Arg;

  internal static unsafe void* @new(
    ulong _0, void* _Where, q.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe void mpu() => _atexit_m(&mpv);

  internal static unsafe void mpw() => jzu();

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool mrs(ahn* a, int @null)
  {
    int num;
    // True when the first 8 bytes of a are zero, meaning the held pointer is null; @null is not
    // read.
    if (*(long*) a == 0L)
    {
      int flag = 1;
      num = flag;
    }
    else
      num = 0;
    int num1 = num;
    return num1 != 0;
  }

  internal static unsafe void* @new(
    ulong _0, void* _Where, av.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe int DeleteFile(char* lpFileName)
  {
    // A nonzero return means the Win32 delete succeeded.
    return DeleteFileW(lpFileName);
  }

  internal static unsafe void mtd() => _atexit_m(&mte);

  internal static unsafe void mtf() => jzu();

  internal static unsafe char* mth(char* pszDest, char* pszDir, char* pszFile)
  {
    // PathCombineW expects pszDest to hold at least MAX_PATH (260) characters and returns null on
    // failure.
    return PathCombineW(pszDest, pszDir, pszFile);
  }

  internal static unsafe void mti(qp* a) => tnl((nh*) a);

  /// <summary>
  /// Returns 1 only when every bit of checkOptions is also set in inputOptions. For example, 0x6
  /// with 0x4 gives 1, 0x6 with 0xC gives 0, and a checkOptions of 0 always gives 1.
  /// </summary>
  internal static int mtl(int inputOptions, int checkOptions)
  {
    int num;
    if ((inputOptions & checkOptions) == checkOptions)
    {
      int flag = 1;
      num = flag;
    }
    else
      num = 0;
    return num;
  }

  internal static unsafe fj* mvx(aye* a) => *(fj**) a;

  internal static unsafe void mvy(aye* a) => mwk(a);

  internal static unsafe ayf* mwa(ayf* a) => a;

  internal static unsafe void mwb(qp* a, char* pszDir, char* pszFile)
  {
    // Combines into the buffer from tog, which is asked for 260 characters to meet PathCombineW's
    // MAX_PATH requirement; tof(-1) follows the write.
    PathCombineW(tog((uo*) a, 260), pszDir, pszFile);
    tof((uo*) a, -1);
  }

  internal static unsafe char* mwc(qp* a) => tnp((uo*) a);

  internal static unsafe qp* kfp(qp* a)
  {
    // Runs tnm on the same object viewed as nh and returns it for chaining.
    tnm((nh*) a);
    return a;
  }

  internal static unsafe fj* mwe(fj* _Ptr) => _Ptr;

  internal static unsafe fj* mwj(axp* a) => *(fj**) a;

  [SpecialName]
  internal static unsafe ayf* mwa(ayf* a, ayf* _0) => a;

  internal static unsafe ayf* mwl(ayf* _Arg) => _Arg;

  internal static unsafe fj** mwn(fj** _Arg) => _Arg;

  internal static unsafe fj* mwp(fj** _It) => *(fj**) _It;

  internal static unsafe void mws(ayi* a)
  {
    // Skips mwk when the held pointer is null, so an empty holder is a no-op.
    if (*(long*) a == 0L)
      return;
    mwk(*(fj**) a);
  }

  internal static unsafe ayf* mwt(aye* a) => (ayf*) a;

  internal static unsafe void mwu(aye* a, ulong _Newcapacity)
  {
    // Capacities above 576460752303423487 go to mxe before mxf. That bound times 32 is
    // 18446744073709551584, the largest 32-byte total that fits in a ulong; mxg and mxl return the
    // same bound.
    if (_Newcapacity > 576460752303423487L)
      mxe();
    mxf(a, _Newcapacity);
  }

  internal static unsafe void mwv(ayf* a, fj* _Ptr, ulong _Count)
  {
    // Frees _Count 32-byte elements; 4 elements give 128 bytes.
    delete((void*) _Ptr, _Count * 32UL);
  }

  internal static unsafe fj** mww(fj** _Arg) => _Arg;

  internal static unsafe fj* mwy(fj* _Ptr) => _Ptr;

  internal static unsafe ayf* mxd(ayg* a) => (ayf*) a;

  internal static unsafe ulong mxg(aye* a) => 576460752303423487;

  internal static unsafe fj* mxi(fj* _Arg) => _Arg;

  /// <summary>
  /// Forwards to ket; the ayf argument is not used.
  /// </summary>
  internal static unsafe void mxj(ayf* _0, fj* _Ptr, fj* a) => ket(_Ptr, a);

  internal static unsafe ulong mxl(ayf* A_0) => 576460752303423487;

  internal static unsafe ayf* yib(aye* a) => (ayf*) a;

  internal static unsafe ayf* yic(ayg* a) => (ayf*) a;

  internal static ulong mxn(ulong _Count)
  {
    // Uses the same 32-byte bound as mwu, but calls kan instead; 3 elements return 96.
    if (_Count > 576460752303423487L)
      kan();
    return _Count * 32UL;
  }

  internal static unsafe void* @new(
    ulong _0, void* _Where, az.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe void myy() => _atexit_m(&myz);

  internal static unsafe void mza() => jzu();

  internal static unsafe void* @new(
    ulong _0, void* _Where, au.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe void delete(void* _0, void* _1, au.__clr_placement_new_t kind)
  {
  }

  internal static unsafe void ncg() => _atexit_m(&nch);

  internal static unsafe void nci() => jzu();

  internal static unsafe IAtlStringMgr* nek() => AfxGetStringManager();

  internal static unsafe void* @new(
    ulong _0, void* _Where, bj.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe int CreateDirectory(
    char* lpPathName,
    _SECURITY_ATTRIBUTES* lpSecurityAttributes)
  {
    return CreateDirectoryW(lpPathName, lpSecurityAttributes);
  }

  internal static ulong _MallocaComputeSize(ulong _Size)
  {
    // Adds 16 bytes to the request. Unsigned overflow is caught because the wrapped sum is then no
    // larger than _Size, and 0 is returned. For example, _Size = ulong.MaxValue - 5 wraps to 10
    // and gives 0, while _Size = 100 gives 116.
    ulong num1 = _Size + 16UL;
    ulong num2;
    if (num1 <= _Size)
      num2 = 0UL;
    else
      num2 = num1;
    return num2;
  }

  internal static unsafe void nfw() => _atexit_m(&nfx);

  internal static unsafe void nfy() => jzu();

  internal static unsafe int nga(char* pszPath, char* pszMore)
  {
    return PathAppendW(pszPath, pszMore);
  }

  internal static unsafe int ngb(char* pszPath)
  {
    return PathFileExistsW(pszPath);
  }

  internal static unsafe int ngc(char* pszPath)
  {
    return PathIsDirectoryW(pszPath);
  }

  internal static unsafe void ngd(char* pszPath)
  {
    PathRemoveExtensionW(pszPath);
  }

  internal static unsafe char* nge(char* pszPath)
  {
    return PathSkipRootW(pszPath);
  }

  internal static unsafe void ngf(char* pszPath)
  {
    PathStripPathW(pszPath);
  }

  internal static unsafe int ngg(char* pszPath)
  {
    return PathStripToRootW(pszPath);
  }

  internal static unsafe int ngh(char* pszDest, ulong cchDest, ulong cchMax)
  {
    int num = 0;
    // A zero or over-limit destination size yields a negative failure code, and any size from 1 to
    // cchMax yields 0. pszDest itself is never examined.
    if (cchDest == 0UL || cchDest > cchMax)
      num = -2147024809;
    return num;
  }

  internal static unsafe int ngj(char* inString)
  {
    // Counts characters up to the terminator with no practical cap on the scan, then narrows the
    // result to int.
    return (int) wcsnlen(inString, ulong.MaxValue);
  }

  internal static unsafe int ngk(char* destination, int destinationSize, char* source)
  {
    int num;
    // StringCchCopyW returns a nonnegative HRESULT only on success, so 1 means the whole copy fit.
    // A truncated or failed copy gives 0.
    if (StringCchCopyW(destination, (ulong) destinationSize, source) >= 0)
    {
      int flag = 1;
      num = flag;
    }
    else
      num = 0;
    return num;
  }

  internal static unsafe int ngp(char* path)
  {
    uint FileAttributesW = GetFileAttributesW(path);
    // uint.MaxValue is GetFileAttributesW's failure value, and bit 16 is the directory attribute.
    // So 1 means the path exists and is not a directory, while missing paths and directories both
    // give 0.
    if (FileAttributesW != uint.MaxValue && ((int) FileAttributesW & 16) == 0)
      return 1;
    return 0;
  }

  internal static LogEntryType.Value niz(uint style)
  {
    // Keeps bits 4 to 7 only, so other bits in style are ignored. For example, 0x31 masks to 0x30
    // and maps to ltWarning, 0x10 maps to ltError, and 0x20, 0x40 or any other value gives ltNone.
    uint num = style & 240U /*0xF0*/;
    switch (num)
    {
      case 16 /*0x10*/:
        return LogEntryType.Value.ltError;
      case 32 /*0x20*/:
        return GalretiaHLib.LogEntryType.Value.ltNone;
      case 48 /*0x30*/:
        return LogEntryType.Value.ltWarning;
      case 64 /*0x40*/:
        return GalretiaHLib.LogEntryType.Value.ltNone;
      default:
        return LogEntryType.Value.ltNone;
    }
  }

  internal static unsafe int njg(qp* a)
  {
    // Strips the buffer in place, passing toe's value as the requested size, then calls tof(-1).
    // The PathStripToRootW result is returned.
    int num = PathStripToRootW(tog((uo*) a, toe((uo*) a)));
    tof((uo*) a, -1);
    return num;
  }

  internal static unsafe void njh(qp* a)
  {
    PathStripPathW(tog((uo*) a, toe((uo*) a)));
    tof((uo*) a, -1);
  }

  internal static unsafe int nji(qp* a)
  {
    char* pszPath = tnp((uo*) a);
    // The pointer difference is in bytes, so shifting by one turns it into a char count. For
    // "C:\dir", PathSkipRootW points past "C:\", 6 bytes on, which gives 3.
    return (int) ((nint) PathSkipRootW(pszPath) - (nint) pszPath >> 1);
  }

  internal static unsafe void njj(qp* a)
  {
    PathRemoveExtensionW(tog((uo*) a, toe((uo*) a)));
    tof((uo*) a, -1);
  }

  internal static unsafe int njk(qp* a) => PathIsDirectoryW(tnp((uo*) a));

  internal static unsafe int njl(qp* a) => PathFileExistsW(tnp((uo*) a));

  internal static unsafe int njm(qp* a, char* pszMore)
  {
    // PathAppendW needs a MAX_PATH buffer, hence the 260 passed to tog. Its result, nonzero on
    // success, is returned after tof(-1).
    int num = PathAppendW(tog((uo*) a, 260), pszMore);
    tof((uo*) a, -1);
    return num;
  }

  internal static unsafe qp* kfp(qp* a, char* pszPath)
  {
    tnm((nh*) a, pszPath);
    return a;
  }

  internal static unsafe void* @new(
    ulong _0, void* _Where, al.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe void nkx() => _atexit_m(&nky);

  internal static unsafe HKEY__* nkz(CRegKey* a) => *(HKEY__**) a;

  internal static unsafe void nlc() => jzu();

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool nnd(
    fj* iconPath,
    int iconIndex,
    [MarshalAs(UnmanagedType.U1)] bool iconFileExists,
    fj* effectiveTarget,
    fj* oldPrefix,
    fj* newPrefix,
    fj* outIconPath,
    int* outIconIndex)
  {
    // First tries nmz's prefix rewrite of the icon path; on success the original icon index is
    // kept.
    if (nmz(iconPath, oldPrefix, newPrefix, false, outIconPath))
    {
      *outIconIndex = iconIndex;
      return true;
    }
    // Otherwise it falls back only when the icon file is missing and nnc accepts the paths. An
    // existing icon file or a failed nnc check returns false without writing either output here.
    if (iconFileExists || !nnc(iconPath, effectiveTarget, newPrefix))
      return false;
    // The fallback points the icon at effectiveTarget and resets the index to 0.
    kzo(outIconPath, effectiveTarget);
    *outIconIndex = 0;
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool nnn(bgd* a)
  {
    int num;
    if (*(long*) a == 0L)
    {
      int flag = 1;
      num = flag;
    }
    else
      num = 0;
    int num1 = num;
    return num1 != 0;
  }

  internal static unsafe bge* nno(bgd* a) => *(bge**) a;

  internal static unsafe bgg* nns(bgf* a) => *(bgg**) a;

  internal static unsafe IShellLinkW* nnt(bgf* a) => *(IShellLinkW**) a;

  internal static unsafe bga* nnv(bga* a)
  {
    *(long*) a = 0L;
    return a;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool nnw(aii* a, aii* _Right)
  {
    int num1;
    // Compares the two held pointers and returns the negation, so true means they differ.
    if (*(ushort**) a == *(ushort**) _Right)
    {
      int flag = 1;
      num1 = flag;
    }
    else
      num1 = 0;
    int num2;
    if (num1 == 0)
    {
      int flag = 1;
      num2 = flag;
    }
    else
      num2 = 0;
    return num2 != 0;
  }

  internal static unsafe char* nny(ahy* a) => *(char**) a;

  internal static unsafe fj* kzx(fj* a, fj* _Right)
  {
    kzo(a, _Right);
    return a;
  }

  internal static unsafe char* noc(qw* a) => *(char**) a;

  internal static unsafe nh* noe(qn* a) => *(nh**) a;

  internal static unsafe char* nog(char* _Ptr) => _Ptr;

  internal static unsafe nh* noh(nh* _Ptr) => _Ptr;

  internal static unsafe bgc* noi(bgc* a)
  {
    *(long*) a = 0L;
    return a;
  }

  internal static unsafe bgf* noj(bgf* a)
  {
    *(long*) a = 0L;
    return a;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool nok(aii* a, aii* _Right)
  {
    int num;
    // True when the first words of both iterators are equal.
    if (*(long*) a == *(long*) _Right)
    {
      int flag = 1;
      num = flag;
    }
    else
      num = 0;
    int num1 = num;
    return num1 != 0;
  }

  internal static unsafe aii* nol(aii* a)
  {
    *(long*) a += 2L;
    return a;
  }

  internal static unsafe char* nom(aii* a) => *(char**) a;

  internal static unsafe char* non(
    char* _First1,
    char* _Last1,
    char* _First2,
    ulong _Count2)
  {
    // Looks for the _Count2-character sequence at _First2 within [_First1, _Last1) using the
    // library routine __std_search_2.
    return (char*) __std_search_2((void*) _First1, (void*) _Last1, (void*) _First2, _Count2);
  }

  internal static unsafe bgd* noo(bgd* a)
  {
    *(long*) a = 0L;
    return a;
  }

  internal static unsafe void nop(aii* a, aii* _Right)
  {
  }

  internal static unsafe void* @new(
    ulong _0, void* _Where, ad.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe void delete(void* _0, void* _1, ad.__clr_placement_new_t kind)
  {
  }

  internal static unsafe void nqb() => _atexit_m(&nqc);

  internal static unsafe int nqd(CRegKey* a, char* lpszValue)
  {
    // Reads the HKEY from the CRegKey's first word and deletes the named value under it; the Win32
    // status code is returned unchanged.
    return RegDeleteValueW(*(HKEY__**) a, lpszValue);
  }

  internal static unsafe void nqe() => jzu();

  internal static unsafe DTInstallHelper* nsa(DTInstallHelper* a)
  {
    // Runs tns on the helper viewed as RegUtil and returns it.
    tns((ObrotroUtility.RegUtil*) a);
    return a;
  }

  internal static unsafe void* @new(
    ulong _0, void* _Where, ae.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe void delete(void* _0, void* _1, ae.__clr_placement_new_t kind)
  {
  }

  internal static unsafe void ntp() => _atexit_m(&ntq);

  internal static unsafe void ntr() => jzu();

  internal static unsafe void* @new(
    ulong _0, void* _Where, bb.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe void delete(void* _0, void* _1, bb.__clr_placement_new_t kind)
  {
  }

  internal static unsafe int CopyFile(
    char* lpExistingFileName,
    char* lpNewFileName,
    int bFailIfExists)
  {
    return CopyFileW(lpExistingFileName, lpNewFileName, bFailIfExists);
  }

  internal static unsafe void nxa() => _atexit_m(&nxb);

  internal static unsafe void nxd() => jzu();

  internal static unsafe int nxf(char* pszPath) => PathRemoveFileSpecW(pszPath);

  internal static unsafe int nxh(CVersion* a, CVersion* version)
  {
    int num;
    // lgm's result is read as a three-way comparison: a result of 0 makes nxh return 1, and nxi
    // returns 1 only for a positive result.
    if (lgm(a, version) == 0)
    {
      int flag = 1;
      num = flag;
    }
    else
      num = 0;
    return num;
  }

  internal static unsafe int nxi(CVersion* a, CVersion* version)
  {
    int num;
    if (lgm(a, version) > 0)
    {
      int flag = 1;
      num = flag;
    }
    else
      num = 0;
    return num;
  }

  /// <summary>
  /// Forwards to the other nxj overload with a null IAtlStringMgr.
  /// </summary>
  internal static unsafe int nxj(nh* moduleRootPath) => nxj((IAtlStringMgr*) null, moduleRootPath);

  internal static unsafe int nxl(
    char* sourceFileSpec,
    char* destinationPath,
    int options,
    _SECURITY_ATTRIBUTES* securityAttributes)
  {
    return nxm(sourceFileSpec, destinationPath, options, securityAttributes);
  }

  internal static unsafe void nzi(DTInstallHelper* a) => tnt((ObrotroUtility.RegUtil*) a);

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool oav(fi* _Left, sbyte* _Right)
  {
    return obi(_Left, _Right);
  }

  internal static unsafe int oaw(
    d.yc* _String,
    [MarshalAs(UnmanagedType.U2)] char _Value)
  {
    // Fills the buffer with _Value through _wcsset_s, telling it the buffer holds 9 characters.
    return _wcsset_s((char*) _String, 9UL, _Value);
  }

  internal static unsafe char* oay(ahy* _It) => *(char**) _It;

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool oaz(fi* _Left, sbyte* _Right)
  {
    int num;
    // Negation of obi, so oaz is true exactly when oav is false for the same arguments.
    if (!obi(_Left, _Right))
    {
      int flag = 1;
      num = flag;
    }
    else
      num = 0;
    int num1 = num;
    return num1 != 0;
  }

  internal static unsafe fj* kzo(fj* a, char* _Ptr) => kzx(a, _Ptr);

  internal static unsafe int obb(qp* a)
  {
    // Removes the last path part in place, then calls tof(-1); PathRemoveFileSpecW's result is
    // returned.
    int num = PathRemoveFileSpecW(tog((uo*) a, toe((uo*) a)));
    tof((uo*) a, -1);
    return num;
  }

  internal static unsafe char** obe(char** _Arg) => _Arg;

  internal static unsafe fi* obg(fi* _Val) => _Val;

  internal static unsafe void obh(hm* _Left, hm* _Right)
  {
  }

  internal static unsafe fi* jut(fi* a, sbyte* _Ptr, ulong _Count)
  {
    return jvi(a, _Ptr, _Count);
  }

  internal static unsafe hm* obm(hm* _Arg) => _Arg;

  internal static unsafe void obp(bks* a)
  {
    // Calls jup on the held pointer only when it is non-null.
    if (*(long*) a == 0L)
      return;
    jup(*(sbyte**) a);
  }

  internal static unsafe void* @new(
    ulong _0, void* _Where, ac.__clr_placement_new_t kind)
  {
    return _Where;
  }

  internal static unsafe void delete(void* _0, void* _1, ac.__clr_placement_new_t kind)
  {
  }
}
