/*
 * Static helpers that work on native memory layouts through pointer casts. Most of them either
 * read or write a raw field, or pass a value, handle or vector to a routine that resets, releases,
 * copies or moves it. Assignment helpers follow one order: first drop what _This holds, then copy
 * or move in from the other operand, then return _This. Element accessors add position times a
 * fixed stride to the pointer stored in the first 8 bytes of a vector header, and the
 * placement-construct helpers build objects of those same byte sizes. ApplyDimensionSelection and
 * GetDatabaseCallbacks are the only helpers that work on managed objects.
 */
using System;
using System.Runtime.InteropServices;
using EvviTix.ES;
using EvviTix.ES.Definitions;
using EvviTix.ES.Objects;
using EvviTix.ES.Utils;

internal unsafe partial class Module1
{
  /// <summary>
  /// Placement form of new: size and tag are not read, and the caller's address comes back
  /// unchanged. The object is built at _Where and nothing is allocated. The construct helpers below
  /// pass 16, 56 or 48 as the size.
  /// </summary>
  internal static void* PlacementNew(ulong size, void* _Where, m.__clr_placement_new_t tag)
  {
    var p0 = _Where;
    return p0;
  }

  /// <summary>
  /// Placement delete paired with PlacementNew; its body is empty because placement new allocated
  /// nothing.
  /// </summary>
  internal static void delete(void* pointer, void* _Where, m.__clr_placement_new_t tag)
  {
  }

  /// <summary>
  /// Compares case-insensitively up to the longer of the two lengths. _strnicmp stops at the first
  /// terminator, so "abc" against "ABCD" compares up to 4 and gives a nonzero result, because the
  /// shorter string ends first. Zero means the strings are equal ignoring case.
  /// </summary>
  internal static int CompareStringsIgnoreCase(sbyte* s1, sbyte* s2)
  {
    ulong len;
    if (strlen(s1) > strlen(s2))
    {
      len = strlen(s1);
    }
    else
    {
      len = strlen(s2);
    }

    var result = _strnicmp(s1, s2, len);
    return result;
  }

  internal static double ReadVariantAsDouble(Variant* _Dt)
  {
    var result = igx(_Dt);
    return result;
  }

  internal static std.co* ResetValue(std.co* _This)
  {
    // Resets the value in place and returns the same pointer; nothing new is stored.
    ihh((std.rg*)_This);
    return _This;
  }

  internal static void DestroySharedHandle(std.rh* _This)
  {
    // The first 8 bytes hold the owned pointer, and zero means the handle is empty, so nothing is
    // released. Otherwise iie gets the same storage viewed as a control block, together with that
    // pointer value.
    if (*(long*)_This != 0L)
    {
      iie(AsControlBlock((std.rj*)_This), *(long*)_This);
    }
  }

  internal static void DestroyValue(std.co* _This)
  {
    iif((std.rg*)_This);
  }

  internal static std.co* AssignValue(std.co* _This, std.co* _Right)
  {
    // The old content of _This is dropped first; only then is the right operand's content, taken
    // through ldl, stored into it.
    ihh((std.rg*)_This);
    iiq((std.rg*)_This, (std.rg*)ldl(_Right));
    return _This;
  }

  internal static std.co* CopyAssignValue(std.co* _This, std.co* _Other)
  {
    ihh((std.rg*)_This);
    // Same reset-then-fill order as AssignValue, but the other operand goes to iir as is, without
    // the ldl step.
    iir((std.rg*)_This, _Other);
    return _This;
  }

  internal static void ResetHandle(std.cl* _This)
  {
    iig((std.ri*)_This);
  }

  internal static std.cl* AssignHandle(std.cl* _This, std.cl* _Right)
  {
    ihm((std.ri*)_This);
    iis((std.ri*)_This, (std.ri*)ldm(_Right));
    return _This;
  }

  internal static std.cl* CopyAssignHandle(std.cl* _This, std.cl* _Other)
  {
    ihm((std.ri*)_This);
    iit((std.ri*)_This, _Other);
    return _This;
  }

  internal static std.cl* ResetHandleFromPointer(std.cl* _This, void* unused)
  {
    // The pointer argument is never read; the handle is reset and returned.
    ihm((std.ri*)_This);
    return _This;
  }

  internal static std.cp* AssignGuardedValue(std.cp* _This, std.cp* _Right)
  {
    goy((std.ga*)_This);
    iiu((std.ga*)_This, (std.ga*)ldn(_Right));
    return _This;
  }

  internal static std.cp* GetFirstPointer(std.fi* _This)
  {
    // Returns the first 8 bytes of the object as a pointer; every Get...Begin helper below that
    // dereferences _This reads the same field.
    var result = *(std.cp**)_This;
    return result;
  }

  internal static std.cm* GetVectorBegin(std.fj* _This)
  {
    var result = *(std.cm**)_This;
    return result;
  }

  internal static void SetVectorBegin(std.fj* _This, std.cm* _Val)
  {
    // The value passes through lbm before ihs stores it.
    ihs(_This, lbm(_Val));
  }

  internal static AttributeDefn* GetAttributeDefnAt(std.fk* _This, ulong _Pos)
  {
    AttributeDefn* result;
    var _T = (std.kj*)_This;
    // Element address is the stored base pointer plus _Pos times 56; for example, _Pos 3 gives
    // base + 168. No range check is made, so _Pos must be below the element count. The stride
    // matches the 56 bytes placed by ConstructAttributeDefnAt.
    result = (AttributeDefn*)(*(long*)_T + (long)(_Pos * 56ul));
    return result;
  }

  internal static void PushAttributeDefn(std.fk* _This, AttributeDefn* _Val)
  {
    ihw(_This, _Val);
  }

  internal static MemberDefn* GetMemberDefnAt(std.fl* _This, ulong _Pos)
  {
    MemberDefn* result;
    var _T = (std.kk*)_This;
    // Stride is 48 bytes, matching ConstructMemberDefnAt; for example, _Pos 2 gives base + 96.
    // _Pos must be in range, because nothing here checks it.
    result = (MemberDefn*)(*(long*)_T + (long)(_Pos * 48ul));
    return result;
  }

  internal static void PushMemberDefn(std.fl* _This, MemberDefn* _Val)
  {
    iib(_This, _Val);
  }

  internal static std.rf* AsControlBlock(std.rj* _This)
  {
    // Reinterprets the same address with no offset, so the control block view starts where the
    // handle starts.
    var result = (std.rf*)_This;
    return result;
  }

  /// <summary>
  /// Empty body: the range is not read and _This is unchanged. The attribute and member variants
  /// right below behave the same way.
  /// </summary>
  internal static void InsertValueRangeNoOp(std.fj* _This, std.cm* first, std.cm* last)
  {
  }

  internal static void InsertAttributeDefnsNoOp(std.fk* _This, AttributeDefn* first, AttributeDefn* last)
  {
  }

  internal static void InsertMemberDefnsNoOp(std.fl* _This, MemberDefn* first, MemberDefn* last)
  {
  }

  internal static SubsetDefn* GetSubsetDefn(std.cl* _This)
  {
    // Reads the SubsetDefn pointer stored at the start of the handle.
    var result = GetSubsetDefnFromBlock((std.ri*)_This);
    return result;
  }

  internal static Subset* GetSubsetObject(std.co* _This)
  {
    var result = GetSubsetFromBlock((std.rg*)_This);
    return result;
  }

  internal static bool IsHandleNull(std.cl* _Left, void* unused)
  {
    // Null test on the stored pointer only; the second argument is not read. IsHandleNotNull gives
    // the opposite answer.
    var result = GetSubsetDefnFromBlock((std.ri*)_Left) == null;
    return result;
  }

  internal static bool IsHandleNotNull(std.cl* _Left, void* unused)
  {
    var result = GetSubsetDefnFromBlock((std.ri*)_Left) != null;
    return result;
  }

  internal static std.ig* InitZeroArgsA(std.ig* _This, std._Zero_then_variadic_args_t tag)
  {
    // ReturnSameAlloc only returns its argument, so het on the same address is the one call with
    // an effect. The tag argument just selects this overload.
    ReturnSameAlloc((std.hi*)_This);
    het((std.kh*)_This);
    return _This;
  }

  internal static void ConstructValueAt(std.hj* allocator, std.cm* _Ptr, std.cm* _Args)
  {
    // Places a 16-byte value in the slot that kws gives for _Ptr, then AssignDerivedValue fills it
    // from ldo(_Args). The allocator argument is never used.
    AssignDerivedValue((std.cm*)PlacementNew(16ul, kws(_Ptr), default(m.__clr_placement_new_t)), ldo(_Args));
  }

  internal static std.ih* InitZeroArgsB(std.ih* _This, std._Zero_then_variadic_args_t tag)
  {
    ReturnSameAllocB((std.hj*)_This);
    heu((std.ki*)_This);
    return _This;
  }

  internal static void ConstructAttributeDefnAt(std.hk* allocator, AttributeDefn* _Ptr, AttributeDefn* _Args)
  {
    // Places a 56-byte AttributeDefn, the same size as the stride in GetAttributeDefnAt, and gjk
    // fills it from ldp(_Args).
    gjk((AttributeDefn*)PlacementNew(56ul, kwt(_Ptr), default(m.__clr_placement_new_t)), ldp(_Args));
  }

  internal static std.ii* InitZeroArgsC(std.ii* _This, std._Zero_then_variadic_args_t tag)
  {
    ReturnSameAllocC((std.hk*)_This);
    hex((std.kj*)_This);
    return _This;
  }

  internal static void ConstructMemberDefnAt(std.hl* allocator, MemberDefn* _Ptr, MemberDefn* _Args)
  {
    // Places a 48-byte MemberDefn, the same size as the stride in GetMemberDefnAt, and hli fills
    // it from ldq(_Args).
    hli((MemberDefn*)PlacementNew(48ul, kwu(_Ptr), default(m.__clr_placement_new_t)), ldq(_Args));
  }

  internal static std.ij* InitZeroArgsD(std.ij* _This, std._Zero_then_variadic_args_t tag)
  {
    ReturnSameAllocD((std.hl*)_This);
    hey((std.kk*)_This);
    return _This;
  }

  internal static std.cl* ResetHandleOnly(std.cl* _This)
  {
    // Same reset as ResetHandleFromPointer, without the ignored argument.
    ihm((std.ri*)_This);
    return _This;
  }

  internal static void MoveValueFrom(std.co* _This, std.co* _Other)
  {
    // Unlike the Assign helpers, _This is not reset first; both operands go straight to iki.
    iki((std.rg*)_This, (std.rg*)_Other);
  }

  internal static Subset* GetSubsetFromBlock(std.rg* _This)
  {
    // Reads the Subset pointer from the first 8 bytes of the block.
    var result = *(Subset**)_This;
    return result;
  }

  internal static SubsetDefn* GetSubsetDefnFromBlock(std.ri* _This)
  {
    var result = *(SubsetDefn**)_This;
    return result;
  }

  internal static std.hi* ReturnSameAlloc(std.hi* _This)
  {
    return _This;
  }

  internal static ulong ComputeVectorGrowth(std.fj* _This, ulong _Newsize)
  {
    ulong result;
    ulong _Size = ikk(_This);
    ulong _Max_size = ijr(_This);
    // Written as _Size > _Max_size - _Size / 2 so that _Size + _Size / 2 is never computed when it
    // would pass the maximum, and so it can't overflow. In that case the capacity is _Max_size.
    if (_Size > _Max_size - _Size / 2)
    {
      result = _Max_size;
    }
    else
    {
      // Otherwise the size grows by half, unless the requested size is larger. Size 10 with
      // _Newsize 11 gives 15; with _Newsize 20 it gives 20. Size 0 gives 0 here, so _Newsize wins.
      ulong _Geometric = _Size + _Size / 2;
      if (_Geometric < _Newsize)
      {
        result = _Newsize;
      }
      else
      {
        result = _Geometric;
      }
    }

    return result;
  }

  internal static std.cm* CopyValueRange(std.fj* _This, std.cm* _First, std.cm* _Last, std.cm* _Dest)
  {
    // Forwards the range and destination with mse(_This) as the fourth argument, and returns what
    // ikv returns.
    var result = ikv(_First, _Last, _Dest, mse(_This));
    return result;
  }

  internal static std.hj* ReturnSameAllocB(std.hj* _This)
  {
    return _This;
  }

  /// <summary>
  /// Same capacity rule as ComputeVectorGrowth, using the size from ikn and the maximum from ijy.
  /// </summary>
  internal static ulong ComputeAttributeGrowth(std.fk* _This, ulong _Newsize)
  {
    ulong result;
    ulong _Size = ikn(_This);
    ulong _Max_size = ijy(_This);
    if (_Size > _Max_size - _Size / 2)
    {
      result = _Max_size;
    }
    else
    {
      ulong _Geometric = _Size + _Size / 2;
      if (_Geometric < _Newsize)
      {
        result = _Newsize;
      }
      else
      {
        result = _Geometric;
      }
    }

    return result;
  }

  internal static AttributeDefn* CopyAttributeDefnRange(std.fk* _This, AttributeDefn* _First, AttributeDefn* _Last, AttributeDefn* _Dest)
  {
    AttributeDefn* result = ikw(_First, _Last, _Dest, msf(_This));
    return result;
  }

  internal static std.hk* ReturnSameAllocC(std.hk* _This)
  {
    return _This;
  }

  /// <summary>
  /// Same capacity rule again, using the size from ikq and the maximum from ikf.
  /// </summary>
  internal static ulong ComputeMemberGrowth(std.fl* _This, ulong _Newsize)
  {
    ulong result;
    ulong _Size = ikq(_This);
    ulong _Max_size = ikf(_This);
    if (_Size > _Max_size - _Size / 2)
    {
      result = _Max_size;
    }
    else
    {
      ulong _Geometric = _Size + _Size / 2;
      if (_Geometric < _Newsize)
      {
        result = _Newsize;
      }
      else
      {
        result = _Geometric;
      }
    }

    return result;
  }

  internal static MemberDefn* CopyMemberDefnRange(std.fl* _This, MemberDefn* _First, MemberDefn* _Last, MemberDefn* _Dest)
  {
    MemberDefn* result = ikx(_First, _Last, _Dest, msg(_This));
    return result;
  }

  internal static std.hl* ReturnSameAllocD(std.hl* _This)
  {
    return _This;
  }

  internal static void CopyValueRangeTagged(std.fj* _This, std.cm* _First, std.cm* _Last, std.cm* _Dest, std.cy tag)
  {
    // Performs the same ikv call as CopyValueRange but discards its result; the tag is not read.
    ikv(_First, _Last, _Dest, mse(_This));
  }

  internal static ulong MaxValueCountA(std.hj* allocator)
  {
    // A fixed limit; the allocator argument is not read. The other two MaxValueCount helpers also
    // return constants.
    ulong result = 1152921504606846975ul;
    return result;
  }

  internal static void CopyAttributeDefnRangeTagged(std.fk* _This, AttributeDefn* _First, AttributeDefn* _Last, AttributeDefn* _Dest, std.cx tag)
  {
    // Uses hhg, whereas CopyAttributeDefnRange uses ikw; both pass msf(_This) last.
    hhg(_First, _Last, _Dest, msf(_This));
  }

  internal static ulong MaxValueCountB(std.hk* allocator)
  {
    ulong result = 329406144173384850ul;
    return result;
  }

  internal static void CopyMemberDefnRangeTagged(std.fl* _This, MemberDefn* _First, MemberDefn* _Last, MemberDefn* _Dest, std.cx tag)
  {
    hhh(_First, _Last, _Dest, msg(_This));
  }

  internal static ulong MaxValueCountC(std.hl* allocator)
  {
    ulong result = 384307168202282325ul;
    return result;
  }

  internal static Subset* GetSubsetObjectFromHandle(std.rh* _This)
  {
    // Reads the Subset pointer from the first 8 bytes, the same field that DestroySharedHandle
    // tests for zero.
    var result = *(Subset**)_This;
    return result;
  }

  internal static std.rf* GetControlBlockFromHandle(std.rh* _This)
  {
    var result = AsControlBlock((std.rj*)_This);
    return result;
  }

  internal static void ReleaseRefCount(std.rl* _This)
  {
    gfa((std._Ref_count_base*)_This);
  }

  internal static std.rf* AsControlBlockB(std.rj* _This)
  {
    var result = (std.rf*)_This;
    return result;
  }

  internal static std.rj* InitOneArgHandle(std.rj* _This, std._One_then_variadic_args_t tag, std.rf* _Val1, Subset** _Val2)
  {
    // Only lee sees the control block; _Val1 is not stored here. The first 8 bytes of _This then
    // get the 8 bytes found at the address lef returns for _Val2.
    lee(_Val1);
    *(long*)_This = *(long*)lef(_Val2);
    return _This;
  }

  internal static void ConstructAttributeDefnCopy(std.hk* allocator, AttributeDefn* _Ptr, AttributeDefn* _Args)
  {
    // Same placement as ConstructAttributeDefnAt, except the source goes through lec instead of
    // ldp.
    gjk((AttributeDefn*)PlacementNew(56ul, kwt(_Ptr), default(m.__clr_placement_new_t)), lec(_Args));
  }

  internal static void ConstructMemberDefnCopy(std.hl* allocator, MemberDefn* _Ptr, MemberDefn* _Args)
  {
    // Same placement as ConstructMemberDefnAt, except the source goes through led instead of ldq.
    hli((MemberDefn*)PlacementNew(48ul, kwu(_Ptr), default(m.__clr_placement_new_t)), led(_Args));
  }

  internal static void* PlacementNew(ulong size, void* _Where, h.__clr_placement_new_t tag)
  {
    // Same behavior as the other PlacementNew overload; only the tag type differs.
    var p0 = _Where;
    return p0;
  }

  internal static void ApplyDimensionSelection(ESObjects.ESDimensionDefn defn, ESObjects.MemberSelectionMethod method, string value)
  {
    // The cast throws InvalidCastException when defn is not that dimension type. Every branch sets
    // Library to null and gives Members a new empty list, so earlier members are always discarded.
    var dimension = (ESObjects.TM1DimensionDefn)defn;
    if (method == ESObjects.MemberSelectionMethod.MDX)
    {
      // In MDX mode the text becomes the MDX expression, and Subset is cleared to an empty string.
      dimension.Subset = "";
      dimension.Library = null;
      dimension.Members = new ESObjects.ESDimensionMemberList();
      dimension.MDX = value;
    }
    else if (method == ESObjects.MemberSelectionMethod.Subset)
    {
      // In Subset mode the text is taken as the subset name, and MDX is cleared.
      dimension.Subset = value;
      dimension.Library = null;
      dimension.Members = new ESObjects.ESDimensionMemberList();
      dimension.MDX = "";
    }
    else
    {
      // Any other method value treats the text as a list of members separated by semicolons.
      dimension.Subset = "";
      dimension.Library = null;
      dimension.MDX = "";
      dimension.Members = new ESObjects.ESDimensionMemberList();
      // Example: "'North'; South;;'North'" splits into "'North'", " South", "" and "'North'". The
      // empty part is skipped, and the rest yield North, South, North. The second North is not
      // added, leaving North and South in first-seen order.
      string[] parts = value.Split(';');
      for (int i = 0; i < parts.Length; i++)
      {
        string member = parts[i];
        if (!string.IsNullOrEmpty(member))
        {
          // Whitespace is trimmed before quotes, so " 'A' " becomes A, while "' A '" keeps the
          // spaces inside the quotes.
          member = member.Trim().Trim('\'');
          if (!dimension.Members.Contains(member))
          {
            dimension.Members.Add(member);
          }
        }
      }
    }
  }

  internal static std.NativeString* TrimInPlace(std.NativeString* s, sbyte* trim_chars)
  {
    // Erases, starting at position 0, the count of characters that isw computes from trim_chars. s
    // itself changes and is returned.
    gon(s, 0ul, isw(s, trim_chars, 0ul));
    return s;
  }

  internal static std.NativeString* TrimCopy(std.NativeString* s, sbyte* trim_chars)
  {
    // Trailing characters are trimmed first and leading ones second, both on s itself. The pointer
    // returned is s, not a copy.
    var result = TrimInPlace(TrimTrailingChars(s, trim_chars), trim_chars);
    return result;
  }

  internal static void ReleaseViewRowData(ViewRowData* l)
  {
    // The row data is handed to ghf viewed as a ViewRowMember.
    ghf((ViewRowMember*)l);
  }

  internal static std.dq* ResetStringPair(std.dq* _This)
  {
    ims((std.dr*)_This);
    return _This;
  }

  internal static std.NativeElement* ResetCeBuffer(std.NativeElement* _This)
  {
    glv((std.ez*)_This);
    return _This;
  }

  internal static void ReleaseBxHandle(std.rs* _This)
  {
    got((std.NativeString*)_This);
  }

  internal static std.cj* ResetCjBuffer(std.cj* _This)
  {
    glp((std.ew*)_This);
    return _This;
  }

  internal static void ReleaseSjHandle(std.rt* _This)
  {
    ito((std.sj*)_This);
  }

  internal static std.rt* MoveAssignSj(std.rt* _This, std.rt* _Other)
  {
    // _This's contents are released first, then jak moves from _Other. The MoveAssign helpers for
    // Sk, Sl, Sm, Sn, Ju, Jv, Dq, Se and Tc follow the same two steps.
    isx((std.sj*)_This);
    jak((std.sj*)_This, _Other);
    return _This;
  }

  internal static void ReleaseSkHandle(std.ru* _This)
  {
    itp((std.sk*)_This);
  }

  internal static std.ru* MoveAssignSk(std.ru* _This, std.ru* _Other)
  {
    isy((std.sk*)_This);
    jal((std.sk*)_This, _Other);
    return _This;
  }

  internal static void ReleaseSlHandle(std.rv* _This)
  {
    itq((std.sl*)_This);
  }

  internal static std.rv* MoveAssignSl(std.rv* _This, std.rv* _Other)
  {
    isz((std.sl*)_This);
    jam((std.sl*)_This, _Other);
    return _This;
  }

  internal static void ReleaseSmHandle(std.rw* _This)
  {
    itr((std.sm*)_This);
  }

  internal static std.rw* MoveAssignSm(std.rw* _This, std.rw* _Other)
  {
    ita((std.sm*)_This);
    jan((std.sm*)_This, _Other);
    return _This;
  }

  internal static void ReleaseSnHandle(std.ck* _This)
  {
    its((std.sn*)_This);
  }

  internal static std.ck* AssignSn(std.ck* _This, std.ck* _Right)
  {
    itb((std.sn*)_This);
    // Unlike MoveAssignSn, the right operand first passes through lez before jao takes it.
    jao((std.sn*)_This, (std.sn*)lez(_Right));
    return _This;
  }

  internal static std.ck* MoveAssignSn(std.ck* _This, std.ck* _Other)
  {
    itb((std.sn*)_This);
    jap((std.sn*)_This, _Other);
    return _This;
  }

  internal static void ReleaseSoHandle(std.ci* _This)
  {
    itt((std.so*)_This);
  }

  internal static std.ci* AssignSo(std.ci* _This, std.ci* _Right)
  {
    itc((std.so*)_This);
    jaq((std.so*)_This, (std.so*)lfa(_Right));
    return _This;
  }

  internal static void ReleaseSpHandle(std.ch* _This)
  {
    itu((std.sp*)_This);
  }

  internal static std.ch* AssignSp(std.ch* _This, std.ch* _Right)
  {
    itd((std.sp*)_This);
    jar((std.sp*)_This, (std.sp*)lfb(_Right));
    return _This;
  }

  internal static void ReleaseSqHandle(std.cg* _This)
  {
    itv((std.sq*)_This);
  }

  internal static std.cg* AssignSq(std.cg* _This, std.cg* _Right)
  {
    ite((std.sq*)_This);
    jas((std.sq*)_This, (std.sq*)lfc(_Right));
    return _This;
  }

  internal static void ReleaseSrHandle(std.cf* _This)
  {
    itw((std.sr*)_This);
  }

  internal static std.cf* AssignSr(std.cf* _This, std.cf* _Right)
  {
    itf((std.sr*)_This);
    jat((std.sr*)_This, (std.sr*)lfd(_Right));
    return _This;
  }

  internal static void ReleaseSxHandle(std.rx* _This)
  {
    // Same zero test as DestroySharedHandle: an empty handle releases nothing, and otherwise ity
    // gets the reinterpreted handle plus the pointer value.
    if (*(long*)_This != 0L)
    {
      ity(AsRpHandle((std.sy*)_This), *(long*)_This);
    }
  }

  internal static void PushSyValue(std.ry* _This, std.rs* _Val)
  {
    ioc(_This, _Val);
  }

  internal static void ClearSyValues(std.ry* _This)
  {
    iub(_This);
  }

  internal static void ReleaseTaHandle(std.rz* _This)
  {
    iuc((std.ta*)_This);
  }

  [System.Security.SecuritySafeCritical]
  internal static DatabaseCallbacks GetDatabaseCallbacks(PublicHandle* _This)
  {
    // The first 8 bytes hold a GCHandle value. FromIntPtr throws InvalidOperationException when
    // that value is zero, and the cast throws InvalidCastException if the target is not a
    // DatabaseCallbacks. The handle must still be allocated, and it is not freed here.
    var ptr = new IntPtr(*(long*)_This);
    var handle = GCHandle.FromIntPtr(ptr);
    var result = (DatabaseCallbacks)handle.Target;
    return result;
  }

  internal static void ReleaseJuHandle(std.eq* _This)
  {
    iud((std.ju*)_This);
  }

  internal static std.eq* MoveAssignJu(std.eq* _This, std.eq* _Other)
  {
    itg((std.ju*)_This);
    jax((std.ju*)_This, _Other);
    return _This;
  }

  internal static void ReleaseJvHandle(std.eo* _This)
  {
    iue((std.jv*)_This);
  }

  internal static std.eo* MoveAssignJv(std.eo* _This, std.eo* _Other)
  {
    ith((std.jv*)_This);
    jay((std.jv*)_This, _Other);
    return _This;
  }

  internal static void PushDataType(std.ei* _This, DataType* _Val)
  {
    // The value passes through lfg before ion appends it.
    ion(_This, lfg(_Val));
  }

  internal static void ReleaseTcHandle(std.sa* _This)
  {
    iuj((std.tc*)_This);
  }

  internal static void ReleaseTdHandle(std.sb* _This)
  {
    ium((std.td*)_This);
  }

  internal static std.rv* GetRvAt(std.sc* _This, ulong _Pos)
  {
    std.rv* result;
    var _T = (std.wb*)_This;
    // Stride is 16 bytes; for example, _Pos 4 gives base + 64. _Pos must be below the element
    // count.
    result = (std.rv*)(*(long*)_T + (long)(_Pos * 16ul));
    return result;
  }

  internal static std.rv* GetRvBegin(std.sc* _This)
  {
    var result = *(std.rv**)_This;
    return result;
  }

  internal static void SetRvBegin(std.sc* _This, std.rv* _Val)
  {
    iox(_This, _Val);
  }

  internal static std.eo* GetEoBegin(std.en* _This)
  {
    var result = *(std.eo**)_This;
    return result;
  }

  internal static void SetEoBegin(std.en* _This, std.eo* _Val)
  {
    ipd(_This, _Val);
  }

  internal static std.eq* GetEqBegin(std.ep* _This)
  {
    var result = *(std.eq**)_This;
    return result;
  }

  internal static void SetEqBegin(std.ep* _This, std.eq* _Val)
  {
    ipj(_This, _Val);
  }

  internal static std.ck* GetCkBegin(std.sd* _This)
  {
    var result = *(std.ck**)_This;
    return result;
  }

  internal static void SetCkBegin(std.sd* _This, std.ck* _Val)
  {
    ipo(_This, _Val);
  }

  internal static void PushColumnInfo(std.dv* _This, ColumnInfo* _Val)
  {
    ips(_This, _Val);
  }

  internal static std.du* ResetDuBuffer(std.du* _This, void* unused)
  {
    // The pointer argument is never read; the buffer is reset and returned.
    glk((std.er*)_This);
    return _This;
  }

  internal static void ReleaseEsHandle(std.es* _This)
  {
    iux((std.et*)_This);
  }

  internal static std.es* ResetEsBuffer(std.es* _This, void* unused)
  {
    gll((std.et*)_This);
    return _This;
  }

  internal static void ReleaseEuHandle(std.eu* _This)
  {
    iuz((std.ev*)_This);
  }

  internal static std.eu* ResetEuBuffer(std.eu* _This, void* unused)
  {
    glm((std.ev*)_This);
    return _This;
  }

  internal static std.cj* AssignCjBuffer(std.cj* _This, std.cj* _Right)
  {
    glp((std.ew*)_This);
    jbm((std.ew*)_This, (std.ew*)lfv(_Right));
    return _This;
  }

  internal static std.cj* ResetCjBufferFromPointer(std.cj* _This, void* unused)
  {
    glp((std.ew*)_This);
    return _This;
  }

  internal static std.bz* ResetBzBuffer(std.bz* _This, void* unused)
  {
    gpc((std.gd*)_This);
    return _This;
  }

  internal static void ReleaseLaHandle(std.la* _This)
  {
    ive((std.lb*)_This);
  }

  internal static std.NativeElement* AssignCeBuffer(std.NativeElement* _This, std.NativeElement* _Right)
  {
    glv((std.ez*)_This);
    jbn((std.ez*)_This, (std.ez*)lfw(_Right));
    return _This;
  }

  internal static std.NativeElement* ResetCeBufferFromPointer(std.NativeElement* _This, void* unused)
  {
    glv((std.ez*)_This);
    return _This;
  }

  internal static ViewTriggerDefn* GetViewTriggerDefnAt(std.fa* _This, ulong _Pos)
  {
    ViewTriggerDefn* result;
    var _T = (std.kc*)_This;
    // View triggers are 56 bytes apart; for example, _Pos 1 gives base + 56.
    result = (ViewTriggerDefn*)(*(long*)_T + (long)(_Pos * 56ul));
    return result;
  }

  internal static void PushViewTriggerDefn(std.fa* _This, ViewTriggerDefn* _Val)
  {
    iqg(_This, _Val);
  }

  internal static void ClearViewTriggers(std.fa* _This)
  {
    ivi(_This);
  }

  internal static ViewMappingDefn* GetViewMappingDefnAt(std.fb* _This, ulong _Pos)
  {
    ViewMappingDefn* result;
    var _T = (std.kd*)_This;
    // View mappings are 272 bytes apart; for example, _Pos 2 gives base + 544.
    result = (ViewMappingDefn*)(*(long*)_T + (long)(_Pos * 272ul));
    return result;
  }

  internal static void PushViewMappingDefn(std.fb* _This, ViewMappingDefn* _Val)
  {
    iqn(_This, lfz(_Val));
  }

  internal static void ClearViewMappings(std.fb* _This)
  {
    ivn(_This);
  }

  internal static void PushViewColumnDefn(std.fc* _This, ViewColumnDefn* _Val)
  {
    iqs(_This, lgc(_Val));
  }

  internal static void ClearViewColumns(std.fc* _This)
  {
    ivs(_This);
  }

  internal static void PushViewRowDefn(std.fd* _This, ViewRowDefn* _Val)
  {
    iqx(_This, lgf(_Val));
  }

  internal static void ClearViewRows(std.fd* _This)
  {
    ivx(_This);
  }

  internal static ViewTitleDefn* GetViewTitleDefnAt(std.fe* _This, ulong _Pos)
  {
    ViewTitleDefn* result;
    var _T = (std.kg*)_This;
    // View titles are 368 bytes apart; for example, _Pos 1 gives base + 368.
    result = (ViewTitleDefn*)(*(long*)_T + (long)(_Pos * 368ul));
    return result;
  }

  internal static void PushViewTitleDefn(std.fe* _This, ViewTitleDefn* _Val)
  {
    ire(_This, lgi(_Val));
  }

  internal static void ReleaseViewTitles(std.fe* _This)
  {
    // Uses the same iwc routine that ReleaseStHandle applies to the list it points to.
    iwc(_This);
  }

  internal static void ReleaseDqHandle(std.dq* _This)
  {
    iwg((std.dr*)_This);
  }

  internal static std.dq* MoveAssignDq(std.dq* _This, std.dq* _Other)
  {
    ims((std.dr*)_This);
    jcn((std.dr*)_This, _Other);
    return _This;
  }

  internal static hsql.Expr** GetExprAt(std.dp* _This, ulong _Pos)
  {
    hsql.Expr** result;
    var _T = (std.my*)_This;
    // Each element is one Expr pointer, 8 bytes wide; for example, _Pos 5 gives base + 40.
    result = (hsql.Expr**)(*(long*)_T + (long)(_Pos * 8ul));
    return result;
  }

  internal static hsql.Expr** GetExprBegin(std.dp* _This)
  {
    var result = *(hsql.Expr***)_This;
    return result;
  }

  internal static void SetExprBegin(std.dp* _This, hsql.Expr** _Val)
  {
    irs(_This, _Val);
  }

  internal static void ClearExprs(std.dp* _This)
  {
    iwl(_This);
  }

  internal static void ReleaseSeHandle(std.se* _This)
  {
    iwn((std.ss*)_This);
  }

  internal static std.se* MoveAssignSe(std.se* _This, std.se* _Other)
  {
    iti((std.ss*)_This);
    jcr((std.ss*)_This, _Other);
    return _This;
  }

  internal static std.se* GetSeBegin(std.sf* _This)
  {
    var result = *(std.se**)_This;
    return result;
  }

  internal static void SetSeBegin(std.sf* _This, std.se* _Val)
  {
    isc(_This, _Val);
  }

  internal static std.ru* GetRuBegin(std.sg* _This)
  {
    var result = *(std.ru**)_This;
    return result;
  }

  internal static void SetRuBegin(std.sg* _This, std.ru* _Val)
  {
    ish(_This, _Val);
  }

  internal static std.rw* GetRwBegin(std.sh* _This)
  {
    var result = *(std.rw**)_This;
    return result;
  }

  internal static void SetRwBegin(std.sh* _This, std.rw* _Val)
  {
    ism(_This, _Val);
  }

  internal static std.rt* GetRtAt(std.si* _This, ulong _Pos)
  {
    std.rt* result;
    var _T = (std.wh*)_This;
    result = (std.rt*)(*(long*)_T + (long)(_Pos * 16ul));
    return result;
  }

  internal static std.rt* GetRtBegin(std.si* _This)
  {
    var result = *(std.rt**)_This;
    return result;
  }

  /// <summary>
  /// Forwards the value to iss unchanged.
  /// </summary>
  internal static void AssignVectorValue(std.fj* _This, std.cm* _Val)
  {
    iss(_This, _Val);
  }

  internal static std.NativeString* ConcatStrings(std.NativeString* _This, std.NativeString* _Right)
  {
    // Returns whatever goo returns for the two strings.
    var result = goo(_This, _Right);
    return result;
  }

  internal static void ReleaseStHandle(std.st* _This)
  {
    // A nonzero first field is a pointer to a view-title list, released by the same iwc call as
    // ReleaseViewTitles. The next four handlers do the same for rows (ivx), columns (ivs),
    // mappings (ivn) and triggers (ivi).
    if (*(long*)_This != 0L)
    {
      iwc(*(std.fe**)_This);
    }
  }

  internal static void ReleaseSuHandle(std.su* _This)
  {
    if (*(long*)_This != 0L)
    {
      ivx(*(std.fd**)_This);
    }
  }

  internal static void ReleaseSvHandle(std.sv* _This)
  {
    if (*(long*)_This != 0L)
    {
      ivs(*(std.fc**)_This);
    }
  }

  internal static void ReleaseSwHandle(std.sw* _This)
  {
    if (*(long*)_This != 0L)
    {
      ivn(*(std.fb**)_This);
    }
  }

  internal static void ReleaseSxBlock(std.sx* _This)
  {
    if (*(long*)_This != 0L)
    {
      ivi(*(std.fa**)_This);
    }
  }

  internal static std.rp* AsRpHandle(std.sy* _This)
  {
    // Pure reinterpretation of the same address, with no offset.
    var result = (std.rp*)_This;
    return result;
  }

  internal static std.sz* GetSzBegin(std.ry* _This)
  {
    var result = AsSizeBase((std.tm*)_This);
    return result;
  }

  /// <summary>
  /// Empty body: the range is not read, and _This is left unchanged.
  /// </summary>
  internal static void InsertSyNoOp(std.ry* _This, std.rs* first, std.rs* last)
  {
  }

  internal static std.tb* GetTbBegin(std.ei* _This)
  {
    var result = AsTableBase((std.tn*)_This);
    return result;
  }

  internal static void InsertDataTypeNoOp(std.ei* _This, DataType* first, DataType* last)
  {
  }

  internal static void CopyAssignTc(std.sa* _This, std.sa* _Other)
  {
    // _This is not released before ixc runs, unlike in MoveAssignTc.
    ixc((std.tc*)_This, (std.tc*)_Other);
  }

  internal static std.sa* MoveAssignTc(std.sa* _This, std.sa* _Other)
  {
    iww((std.tc*)_This);
    jdb((std.tc*)_This, _Other);
    return _This;
  }

  internal static void CopyAssignTd(std.sb* _This, std.sb* _Other)
  {
    ixd((std.td*)_This, (std.td*)_Other);
  }

  internal static std.sb* AssignTd(std.sb* _This, std.sb* _Right)
  {
    iwx((std.td*)_This);
    // Resets _This, then copies in from the right operand after it passes through lfj.
    jdc((std.td*)_This, (std.td*)lfj(_Right));
    return _This;
  }

  internal static std.te* GetTeBegin(std.sc* _This)
  {
    var result = AsCursorBase((std.to*)_This);
    return result;
  }

  internal static void InsertRvNoOp(std.sc* _This, std.rv* first, std.rv* last)
  {
  }

  internal static std.tf* GetTfBegin(std.en* _This)
  {
    var result = AsPlanBase((std.tp*)_This);
    return result;
  }

  internal static void InsertEoNoOp(std.en* _This, std.eo* first, std.eo* last)
  {
  }

  internal static std.tg* GetTgBegin(std.ep* _This)
  {
    var result = AsQueryBase((std.tq*)_This);
    return result;
  }

  internal static void InsertEqNoOp(std.ep* _This, std.eq* first, std.eq* last)
  {
  }

  internal static std.th* GetThBegin(std.sd* _This)
  {
    var result = AsBatchBase((std.tr*)_This);
    return result;
  }

  internal static void InsertCkNoOp(std.sd* _This, std.ck* first, std.ck* last)
  {
  }

  internal static void InsertColumnInfoNoOp(std.dv* _This, ColumnInfo* first, ColumnInfo* last)
  {
  }

  internal static void CopyAssignEu(std.eu* _This, std.eu* _Other)
  {
    // Copies with no prior reset, unlike AssignEu, which calls glm first.
    ixi((std.ev*)_This, (std.ev*)_Other);
  }

  internal static std.eu* AssignEu(std.eu* _This, std.eu* _Right)
  {
    glm((std.ev*)_This);
    // Resets _This with glm, then jdf takes the right operand after lfu.
    jdf((std.ev*)_This, (std.ev*)lfu(_Right));
    return _This;
  }

  internal static void CopyAssignCj(std.cj* _This, std.cj* _Other)
  {
    // No prior reset; ixj gets both operands as they are.
    ixj((std.ew*)_This, (std.ew*)_Other);
  }

  internal static void CopyAssignBz(std.bz* _This, std.bz* _Other)
  {
    // No prior reset; ixk gets both operands as they are.
    ixk((std.gd*)_This, (std.gd*)_Other);
  }
}
