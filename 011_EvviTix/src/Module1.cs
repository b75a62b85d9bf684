internal unsafe partial class Module1
{
	internal static std.om* InitializeFromValue(std.om* self, std._One_then_variadic_args_t tag, std.ok* _Val1)
	{
		kzh(_Val1);
		hto((std.oh*)self);
		return self;
	}

	internal static std.om* InitializeEmpty(std.om* self, std._Zero_then_variadic_args_t tag)
	{
		PassThroughAllocator((std.ok*)self);
		hto((std.oh*)self);
		return self;
	}

	internal static std.oz* AssignFromSource(std.oz* self, NativeString* source)
	{
		AssignStringView(self, ksp(source));
		return self;
	}

	internal static void ReleaseHandle(std.og** _Obj)
	{
	}

	/// <summary>
	/// Passes flags 0 to DestroyAndFreeBlock. As a result hti tears the block down, but its 56
	/// bytes are not deleted here. The allocator argument is unused.
	/// </summary>
	internal static void FreeBlock(std.ok* allocator, std.oc* _Ptr)
	{
		DestroyAndFreeBlock(_Ptr, 0u);
	}

	/// <summary>
	/// Runs kzx on the allocator argument. It then copies the 8-byte value at the address kzy
	/// returns for _Val2 into the first 8 bytes of self.
	/// </summary>
	internal static std.oj* CopyChoreDefnRef(std.oj* self, std._One_then_variadic_args_t tag, std.nv* _Val1, EvviTix.ES.Definitions.ChoreDefn** _Val2)
	{
		kzx(_Val1);
		*(long*)self = *(long*)kzy(_Val2);
		return self;
	}

	/// <summary>
	/// Converts an element count into a byte count at 104 bytes each. 177372539170284150 is the
	/// largest count whose product with 104 still fits in a ulong (it gives 18446744073709551600),
	/// so any larger count calls kpt first. Example: 3 items give 312 bytes. AllocateSubsetItems
	/// also uses this for its 104-byte items.
	/// </summary>
	internal static ulong ChoreItemsByteCount(ulong _Count)
	{
		if (_Count > 177372539170284150ul)
		{
			kpt();
		}
		return _Count * 104ul;
	}

	/// <summary>
	/// Same scheme at 88 bytes per record: 209622091746699450 times 88 is 18446744073709551600, the
	/// largest product that fits, so larger counts call kpt first. DeallocateRecords frees with the
	/// same 88-byte stride, so the two must stay in step. Example: 5 records give 440 bytes.
	/// </summary>
	internal static ulong RecordByteCount(ulong _Count)
	{
		if (_Count > 209622091746699450ul)
		{
			kpt();
		}
		return _Count * 88ul;
	}

	/// <summary>
	/// Bit 0 of flags decides whether the 56-byte block itself is deleted after hti runs on it, and
	/// the pointer is returned either way. Example: flags 1 runs hti and deletes; flags 0, as
	/// FreeBlock passes, only runs hti. Other bits are ignored.
	/// </summary>
	internal static void* DestroyAndFreeBlock(std.oc* self, uint flags)
	{
		hti(self);
		if ((flags & 1u) != 0u)
		{
			@delete((void*)self, 56ul);
		}
		return (void*)self;
	}

	internal static std.oh* GetHeadNode(std.nx* self)
	{
		return laa((std.oh*)self);
	}

	/// <summary>
	/// Frees _Count records at 88 bytes each through hbf. The count must equal the one used when
	/// the block was sized; for example, 4 records release 352 bytes.
	/// </summary>
	internal static void DeallocateRecords(std.ok* _Al, std.og* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 88ul);
	}

	internal static std.ok* PassThroughAllocator(std.ok* self)
	{
		return self;
	}

	internal static NativeString* CastToSource(std.oc* _Val)
	{
		return (NativeString*)_Val;
	}

	/// <summary>
	/// Goes through AssignExactArgs with a fresh std._Exact_args_t tag. Along the AssignFromSource
	/// chain, ksp is applied again at each step before the pointer is finally stored.
	/// </summary>
	internal static std.oz* AssignStringView(std.oz* self, NativeString* _This_arg)
	{
		AssignExactArgs(self, new std._Exact_args_t(), ksp(_This_arg));
		return self;
	}

	/// <summary>
	/// Hands the range bounded by _First and _Last, the destination and hpl(self) to htg, and
	/// returns whatever htg produces.
	/// </summary>
	internal static EvviTix.ES.Definitions.ChoreProcessParameterDefn* MoveParameterDefns(std.ob* self, EvviTix.ES.Definitions.ChoreProcessParameterDefn* _First, EvviTix.ES.Definitions.ChoreProcessParameterDefn* _Last, EvviTix.ES.Definitions.ChoreProcessParameterDefn* _Dest)
	{
		return htg(_First, _Last, _Dest, hpl(self));
	}

	/// <summary>
	/// Ignores _Al and returns self, so the allocator already held by the caller is the one used.
	/// </summary>
	internal static std.ok* SelectAllocator(std.ok* self, std.ok* _Al)
	{
		return self;
	}

	/// <summary>
	/// Order matters here. hlq runs on self first, and then StoreStringHandle overwrites self's
	/// first 8 bytes with the pointer from ksp. LoadStringHandle reads that same slot back.
	/// </summary>
	internal static std.oz* AssignExactArgs(std.oz* self, std._Exact_args_t tag, NativeString* _This_arg)
	{
		hlq((std.dk*)self, new std._Exact_args_t());
		StoreStringHandle((std.pc*)self, ksp(_This_arg));
		return self;
	}

	internal static void AppendParameterDefn(std.oi* allocator, EvviTix.ES.Definitions.ChoreProcessParameterDefn* _Ptr, EvviTix.ES.Definitions.ChoreProcessParameterDefn* _Val1)
	{
		hog((EvviTix.ES.Definitions.ChoreProcessParameterDefn*)@new(104ul, kzb(_Ptr)), lad(_Val1));
	}

	internal static void AppendParameterDefnCopy(std.oi* allocator, EvviTix.ES.Definitions.ChoreProcessParameterDefn* _Ptr, EvviTix.ES.Definitions.ChoreProcessParameterDefn* _Val1)
	{
		hog((EvviTix.ES.Definitions.ChoreProcessParameterDefn*)@new(104ul, kzb(_Ptr)), lae(_Val1));
	}

	/// <summary>
	/// Stores the pointer as a 64-bit integer in the first 8 bytes of self, so self needs at least
	/// 8 writable bytes. LoadStringHandle is the matching read.
	/// </summary>
	internal static std.pc* StoreStringHandle(std.pc* self, NativeString* _Arg)
	{
		*(long*)self = (long)ksp(_Arg);
		return self;
	}

	/// <summary>
	/// Reads the first 8 bytes of _Tuple back as a NativeString pointer; a zero value yields a null
	/// pointer.
	/// </summary>
	internal static NativeString* LoadStringHandle(std.oz* _Tuple)
	{
		return (NativeString*)(*(long*)_Tuple);
	}

	/// <summary>
	/// The copy tag and choice are not used, so the node is always built through
	/// CreateNodeFromValue.
	/// </summary>
	internal static std.og* BuildCopyOfNode(std.nx* self, std.oc* _Val, std.nx._Copy_tag copyTag, std.cx choice)
	{
		return CreateNodeFromValue(self, _Val);
	}

	internal static void ReleaseNode(std.oh* self, std.og* _Ptr)
	{
	}

	/// <summary>
	/// Passes hpw(self), the 8-byte value read at hpv(self) and laf(_Src) to hut, and returns hut's
	/// result.
	/// </summary>
	internal static std.og* CreateNodeFromValue(std.nx* self, std.oc* _Src)
	{
		return hut(hpw(self), *(long*)hpv(self), laf(_Src));
	}

	internal static void ConstructCopyAt(std.ok* allocator, std.oc* _Ptr, std.oc* _Val1)
	{
		huv((std.oc*)@new(56ul, lab(_Ptr)), laf(_Val1));
	}

	/// <summary>
	/// Treats the first 8 bytes of self as a pointer-sized value and calls hpn with it only when it
	/// is non-zero, so a zero slot is skipped with no effect.
	/// </summary>
	internal static void ReleaseIfAllocated(std.pd* self)
	{
		if (*(long*)self != 0L)
		{
			hpn(*(long*)self);
		}
	}

	/// <summary>
	/// Ignores _Al and returns self, like the other Select helpers in this class.
	/// </summary>
	internal static std.oi* SelectPointerAllocator(std.oi* self, std.oi* _Al)
	{
		return self;
	}

	internal static std.ol* AssignFromPointer(std.ol* self, std._One_then_variadic_args_t tag, std.oi* _Val1)
	{
		lag(_Val1);
		hrj((std.ow*)self);
		return self;
	}

	/// <summary>
	/// Returns _Where unchanged, ignoring _Size and the tag, so the caller must already have
	/// storage at _Where. The overload taking the o tag behaves the same.
	/// </summary>
	internal static void* PlacementNew(ulong _Size, void* _Where, j.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// hvv is called with trim_chars and ulong.MaxValue. One past its result becomes the start
	/// position handed to gon, with ulong.MaxValue as the count. If hvv returns ulong.MaxValue, the
	/// addition wraps to 0 in an unchecked context, so gon starts at position 0. The same s is
	/// returned.
	/// </summary>
	internal static NativeString* TrimTrailingChars(NativeString* s, sbyte* trim_chars)
	{
		gon(s, hvv(s, trim_chars, ulong.MaxValue) + 1ul, ulong.MaxValue);
		return s;
	}

	internal static void ClearNodeStorage(std.pi* self)
	{
		got((NativeString*)self);
	}

	/// <summary>
	/// Acts only when self's first 8 bytes are non-zero. In that case it passes self, viewed as a
	/// header pointer, together with that stored value to hvy.
	/// </summary>
	internal static void FreeIfAllocated(std.pj* self)
	{
		if (*(long*)self != 0L)
		{
			hvy(CastToHeaderPointer((std.pn*)self), *(long*)self);
		}
	}

	internal static void ResetContainer(std.cn* self)
	{
		hvz((std.pm*)self);
	}

	/// <summary>
	/// hvw runs on self before hwm takes the source from lam(_Right), and self is returned for
	/// chaining. AssignContainer below keeps the same order but hands _Other straight to hwn.
	/// </summary>
	internal static std.cn* MoveAssignContainer(std.cn* self, std.cn* _Right)
	{
		hvw((std.pm*)self);
		hwm((std.pm*)self, (std.pm*)lam(_Right));
		return self;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static std.cn* AssignContainer(std.cn* self, std.cn* _Other)
	{
		hvw((std.pm*)self);
		hwn((std.pm*)self, _Other);
		return self;
	}

	/// <summary>
	/// Element access with no bounds check. The first 8 bytes of the list hold the base address,
	/// and each ListItem is 72 bytes, so _Pos 3 yields base + 216. A position past the end still
	/// produces an address.
	/// </summary>
	internal static EvviTix.ES.ListItem* GetListItemAt(std.pk* self, ulong _Pos)
	{
		std.pu* storage = (std.pu*)self;
		return (EvviTix.ES.ListItem*)(*(long*)storage + (long)(_Pos * 72ul));
	}

	internal static void ClearListItems(std.pk* self)
	{
		hwa(self);
	}

	/// <summary>
	/// Nodes use a 40-byte stride, so _Pos 2 yields base + 80. DeallocateNodes and
	/// DestroyNodeAndFree use the same 40 bytes.
	/// </summary>
	internal static std.pi* GetNodeAt(std.pl* self, ulong _Pos)
	{
		std.pv* storage = (std.pv*)self;
		return (std.pi*)(*(long*)storage + (long)(_Pos * 40ul));
	}

	internal static void ClearNodes(std.pl* self)
	{
		hwb(self);
	}

	internal static void AssignDictionaryValue(std.dl* self, NativeString* _Val)
	{
		hvt(self, _Val);
	}

	/// <summary>
	/// Reinterprets the pointer only and moves no bytes. The other Cast helpers in this class
	/// likewise return their input under another type.
	/// </summary>
	internal static std.ph* CastToHeaderPointer(std.pn* self)
	{
		return (std.ph*)self;
	}

	internal static std.po* GetListItemAllocator(std.pk* self)
	{
		return CastToListAllocator((std.pq*)self);
	}

	/// <summary>
	/// Erases the items between _First and _Last through hwt, passing the list's allocator view,
	/// which is obtained by casting self.
	/// </summary>
	internal static void EraseListItemRange(std.pk* self, EvviTix.ES.ListItem* _First, EvviTix.ES.ListItem* _Last)
	{
		hwt(_First, _Last, GetListItemAllocator(self));
	}

	/// <summary>
	/// Frees at 72 bytes per item, the stride GetListItemAt uses; 10 items release 720 bytes.
	/// </summary>
	internal static void DeallocateListItems(std.po* self, EvviTix.ES.ListItem* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 72ul);
	}

	internal static std.pp* GetNodeAllocator(std.pl* self)
	{
		return CastToNodeAllocator((std.pr*)self);
	}

	internal static void EraseNodeRange(std.pl* self, std.pi* _First, std.pi* _Last)
	{
		hwu(_First, _Last, GetNodeAllocator(self));
	}

	internal static void DeallocateNodes(std.pp* self, std.pi* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 40ul);
	}

	internal static std.po* CastToListAllocator(std.pq* self)
	{
		return (std.po*)self;
	}

	internal static std.pp* CastToNodeAllocator(std.pr* self)
	{
		return (std.pp*)self;
	}

	internal static EvviTix.ES.Definitions.CubeDefn* GetCubeDefn(std.cn* self)
	{
		return GetCubeDefnFromWrapper((std.pm*)self);
	}

	internal static void AppendString(std.hp* allocator, NativeString* _Ptr, NativeString* _Val1)
	{
		gou((NativeString*)@new(32ul, kur(_Ptr)), lan(_Val1));
	}

	/// <summary>
	/// Runs kus on the allocator. It then reads the 8-byte value at laq of each of the three string
	/// arguments and passes them, in order, to hfb on self.
	/// </summary>
	internal static std.ik* InitializeThreeStrings(std.ik* self, std._One_then_variadic_args_t tag, std.hp* _Val1, NativeString** _Val2, NativeString** _Val3, NativeString** _Val4)
	{
		kus(_Val1);
		hfb((std.km*)self, *(long*)laq(_Val2), *(long*)laq(_Val3), *(long*)laq(_Val4));
		return self;
	}

	/// <summary>
	/// Reads the first 8 bytes of self as a CubeDefn pointer. GetCubeDefnFromWrapper does the same
	/// for std.pm, and GetCubeDefn reaches it through a cast.
	/// </summary>
	internal static EvviTix.ES.Definitions.CubeDefn* GetCubeDefnPointer(std.pj* self)
	{
		return (EvviTix.ES.Definitions.CubeDefn*)(*(long*)self);
	}

	internal static std.ph* GetHeaderPointer(std.pj* self)
	{
		return CastToHeaderPointer((std.pn*)self);
	}

	internal static EvviTix.ES.Definitions.CubeDefn* GetCubeDefnFromWrapper(std.pm* self)
	{
		return (EvviTix.ES.Definitions.CubeDefn*)(*(long*)self);
	}

	internal static void ReleaseRefCount(std.ps* self)
	{
		gfa((std._Ref_count_base*)self);
	}

	internal static std.ph* CastToHeaderBase(std.pn* self)
	{
		return (std.ph*)self;
	}

	internal static void DestroyListItem(std.po* allocator, EvviTix.ES.ListItem* _Ptr)
	{
		DestroyListItemAndFree(_Ptr, 0u);
	}

	internal static void DestroyNode(std.pp* allocator, std.pi* _Ptr)
	{
		DestroyNodeAndFree(_Ptr, 0u);
	}

	/// <summary>
	/// After law runs on _Val1, copies the 8-byte value read at lax(_Val2) into the first 8 bytes
	/// of self.
	/// </summary>
	internal static std.pn* InitializeCubeHeader(std.pn* self, std._One_then_variadic_args_t tag, std.ph* _Val1, EvviTix.ES.Definitions.CubeDefn** _Val2)
	{
		law(_Val1);
		*(long*)self = *(long*)lax(_Val2);
		return self;
	}

	/// <summary>
	/// Follows the same flag rule as DestroyAndFreeBlock: hxo always runs, and the item's 72 bytes
	/// are deleted only when bit 0 is set. DestroyListItem passes 0, so only hxo runs.
	/// </summary>
	internal static void* DestroyListItemAndFree(EvviTix.ES.ListItem* self, uint flags)
	{
		hxo(self);
		if ((flags & 1u) != 0u)
		{
			@delete((void*)self, 72ul);
		}
		return (void*)self;
	}

	/// <summary>
	/// ClearNodeStorage runs first, and then bit 0 of flags decides whether the 40-byte node is
	/// deleted.
	/// </summary>
	internal static void* DestroyNodeAndFree(std.pi* self, uint flags)
	{
		ClearNodeStorage(self);
		if ((flags & 1u) != 0u)
		{
			@delete((void*)self, 40ul);
		}
		return (void*)self;
	}

	internal static void* PlacementNew(ulong _Size, void* _Where, o.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal static std.cm* ResetDerived(std.cm* self)
	{
		gha((std.dn*)self);
		return self;
	}

	internal static void ClearMemberList(std.pw* self)
	{
		hzp((std.qc*)self);
	}

	/// <summary>
	/// hzk runs on self before ibp takes the source from lbh(_Right). This is the same
	/// clear-then-transfer order used by the other assign methods here.
	/// </summary>
	internal static std.pw* AssignMemberList(std.pw* self, std.pw* _Right)
	{
		hzk((std.qc*)self);
		ibp((std.qc*)self, (std.qc*)lbh(_Right));
		return self;
	}

	internal static void AppendMember(std.px* self, EvviTix.ES.Objects.Member* _Val)
	{
		hyl(self, lbi(_Val));
	}

	internal static void ClearMemberStorage(std.px* self)
	{
		hzs(self);
	}

	/// <summary>
	/// DimensionListItem uses a 96-byte stride, so _Pos 2 yields base + 192. There is no bounds
	/// check.
	/// </summary>
	internal static EvviTix.ES.DimensionListItem* GetDimensionItemAt(std.py* self, ulong _Pos)
	{
		std.rd* storage = (std.rd*)self;
		return (EvviTix.ES.DimensionListItem*)(*(long*)storage + (long)(_Pos * 96ul));
	}

	internal static void ClearDimensionItems(std.py* self)
	{
		hzt(self);
	}

	internal static std.hx* GetPropertyItemAt(std.em* self, ulong _Pos)
	{
		std.jz* storage = (std.jz*)self;
		return (std.hx*)(*(long*)storage + (long)(_Pos * 64ul));
	}

	internal static void ClearPropertyItems(std.em* self)
	{
		hzw(self);
	}

	internal static void ClearSmallItems(std.fh* self)
	{
		hzx((std.hh*)self);
	}

	internal static std.cm* AssignDerivedValue(std.cm* self, std.cm* _Right)
	{
		gha((std.dn*)self);
		ibu((std.dn*)self, (std.dn*)lbm(_Right));
		return self;
	}

	/// <summary>
	/// Hierarchy items are 144 bytes wide, so _Pos 1 yields base + 144, matching the 144 used when
	/// freeing them.
	/// </summary>
	internal static EvviTix.ES.HierarchyListItem* GetHierarchyItemAt(std.pz* self, ulong _Pos)
	{
		std.qu* storage = (std.qu*)self;
		return (EvviTix.ES.HierarchyListItem*)(*(long*)storage + (long)(_Pos * 144ul));
	}

	internal static void ClearHierarchyItems(std.pz* self)
	{
		hzz(self);
	}

	/// <summary>
	/// Uses a 64-byte stride, the same width as property items; _Pos 4 gives base + 256.
	/// </summary>
	internal static EvviTix.ES.AttributeListItem* GetAttributeItemAt(std.qa* self, ulong _Pos)
	{
		std.qv* storage = (std.qv*)self;
		return (EvviTix.ES.AttributeListItem*)(*(long*)storage + (long)(_Pos * 64ul));
	}

	internal static void ClearAttributeItems(std.qa* self)
	{
		iad(self);
	}

	/// <summary>
	/// Uses a 104-byte stride, the width ChoreItemsByteCount uses; _Pos 2 gives base + 208.
	/// </summary>
	internal static EvviTix.ES.SubsetListItem* GetSubsetItemAt(std.qb* self, ulong _Pos)
	{
		std.qw* storage = (std.qw*)self;
		return (EvviTix.ES.SubsetListItem*)(*(long*)storage + (long)(_Pos * 104ul));
	}

	internal static void ClearSubsetItems(std.qb* self)
	{
		iah(self);
	}

	/// <summary>
	/// Passes the stored pointer to iah only when it is non-zero; iah is the same call
	/// ClearSubsetItems makes. The attribute and hierarchy versions below follow this pattern with
	/// iad and hzz.
	/// </summary>
	internal static void FreeSubsetIfAllocated(std.qe* self)
	{
		if (*(long*)self != 0L)
		{
			iah((std.qb*)(*(long*)self));
		}
	}

	internal static void FreeAttributeIfAllocated(std.qf* self)
	{
		if (*(long*)self != 0L)
		{
			iad((std.qa*)(*(long*)self));
		}
	}

	internal static void FreeHierarchyIfAllocated(std.qg* self)
	{
		if (*(long*)self != 0L)
		{
			hzz((std.pz*)(*(long*)self));
		}
	}

	internal static std.qh* GetMemberAllocator(std.px* self)
	{
		return CastToMemberAllocator((std.ql*)self);
	}

	internal static void NoOpMemberRange(std.px* self, EvviTix.ES.Objects.Member* first, EvviTix.ES.Objects.Member* last)
	{
	}

	internal static std.qi* GetHierarchyAllocator(std.pz* self)
	{
		return CastToHierarchyBase((std.qn*)self);
	}

	internal static std.qi* SelectHierarchyAllocator(std.qi* self, std.qi* _Al)
	{
		return self;
	}

	internal static std.qj* GetAttributeAllocator(std.qa* self)
	{
		return CastToAttributeBase((CursorBlock24*)self);
	}

	internal static std.qj* SelectAttributeAllocator(std.qj* self, std.qj* _Al)
	{
		return self;
	}

	internal static std.qk* GetSubsetAllocator(std.qb* self)
	{
		return CastToSubsetBase((std.qp*)self);
	}

	internal static std.qk* SelectSubsetAllocator(std.qk* self, std.qk* _Al)
	{
		return self;
	}

	internal static std.qh* CastToMemberAllocator(std.ql* self)
	{
		return (std.qh*)self;
	}

	internal static void EraseMemberRange(std.px* self, EvviTix.ES.Objects.Member* _First, EvviTix.ES.Objects.Member* _Last)
	{
		icc(_First, _Last, GetMemberAllocator(self));
	}

	/// <summary>
	/// Members are 304 bytes each, matching ComputeMemberByteCount; 2 members release 608 bytes.
	/// </summary>
	internal static void DeallocateMembers(std.qh* self, EvviTix.ES.Objects.Member* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 304ul);
	}

	internal static std.qm* GetDimensionAllocator(std.py* self)
	{
		return CastToDimensionBase((std.qq*)self);
	}

	internal static void EraseDimensionRange(std.py* self, EvviTix.ES.DimensionListItem* _First, EvviTix.ES.DimensionListItem* _Last)
	{
		icd(_First, _Last, GetDimensionAllocator(self));
	}

	internal static void DeallocateDimensionItems(std.qm* self, EvviTix.ES.DimensionListItem* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 96ul);
	}

	internal static std.lc* ReturnSameReference(std.lc* self)
	{
		return self;
	}

	internal static std.hw* GetPropertyAllocator(std.em* self)
	{
		return CastToPropertyBase((std.it*)self);
	}

	internal static void ErasePropertyRange(std.em* self, std.hx* _First, std.hx* _Last)
	{
		icf(_First, _Last, GetPropertyAllocator(self));
	}

	internal static void DeallocatePropertyItems(std.hw* self, std.hx* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 64ul);
	}

	internal static std.qi* CastToHierarchyBase(std.qn* self)
	{
		return (std.qi*)self;
	}

	internal static std.qi* GetHierarchyBase(std.pz* self)
	{
		return GetHierarchyPointer((std.qn*)self);
	}

	internal static void EraseHierarchyRange(std.pz* self, EvviTix.ES.HierarchyListItem* _First, EvviTix.ES.HierarchyListItem* _Last)
	{
		ich(_First, _Last, GetHierarchyBase(self));
	}

	/// <summary>
	/// Allocates through hbe with a byte count from hca. DeallocateHierarchyItems frees at 144
	/// bytes per item, so the count given to both must agree.
	/// </summary>
	internal static EvviTix.ES.HierarchyListItem* AllocateHierarchyItems(std.qi* self, ulong _Count)
	{
		return (EvviTix.ES.HierarchyListItem*)hbe(hca(_Count));
	}

	internal static void DeallocateHierarchyItems(std.qi* self, EvviTix.ES.HierarchyListItem* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 144ul);
	}

	internal static std.qj* CastToAttributeBase(CursorBlock24* self)
	{
		return (std.qj*)self;
	}

	internal static std.qj* GetAttributeBase(std.qa* self)
	{
		return GetAttributeCastBase((CursorBlock24*)self);
	}

	internal static void EraseAttributeRange(std.qa* self, EvviTix.ES.AttributeListItem* _First, EvviTix.ES.AttributeListItem* _Last)
	{
		ici(_First, _Last, GetAttributeBase(self));
	}

	/// <summary>
	/// Sized by hlw here and released by DeallocateAttributeItems at 64 bytes each.
	/// </summary>
	internal static EvviTix.ES.AttributeListItem* AllocateAttributeItems(std.qj* self, ulong _Count)
	{
		return (EvviTix.ES.AttributeListItem*)hbe(hlw(_Count));
	}

	internal static void DeallocateAttributeItems(std.qj* self, EvviTix.ES.AttributeListItem* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 64ul);
	}

	internal static std.qk* CastToSubsetBase(std.qp* self)
	{
		return (std.qk*)self;
	}

	internal static std.qk* GetSubsetBase(std.qb* self)
	{
		return GetSubsetCastBase((std.qp*)self);
	}

	internal static void EraseSubsetRange(std.qb* self, EvviTix.ES.SubsetListItem* _First, EvviTix.ES.SubsetListItem* _Last)
	{
		icj(_First, _Last, GetSubsetBase(self));
	}

	/// <summary>
	/// Reuses the 104-byte count check from ChoreItemsByteCount, since subset items are also 104
	/// bytes. A count above its limit reaches kpt before hbe.
	/// </summary>
	internal static EvviTix.ES.SubsetListItem* AllocateSubsetItems(std.qk* self, ulong _Count)
	{
		return (EvviTix.ES.SubsetListItem*)hbe(ChoreItemsByteCount(_Count));
	}

	internal static void DeallocateSubsetItems(std.qk* self, EvviTix.ES.SubsetListItem* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 104ul);
	}

	/// <summary>
	/// Builds _Result from two views of self: the char pointer from msk, passed through
	/// ReturnSameCharPointer unchanged, and the value from ktp. The filled _Result is returned.
	/// </summary>
	internal static std.dc* BuildStringFromCString(NativeString* self, std.dc* _Result)
	{
		InitializeStringFromPointer(_Result, ReturnSameCharPointer(msk((std.gj*)self)), (std._Container_base0*)ktp((std.gj*)self));
		return _Result;
	}

	internal static std.dc* InitializeStringFromPointer(std.dc* self, sbyte* text, std._Container_base0* container)
	{
		gtc((std.br*)self, text, container);
		return self;
	}

	internal static std.qm* CastToDimensionBase(std.qq* self)
	{
		return (std.qm*)self;
	}

	internal static float* GetFloatPointer(std.gg* self)
	{
		return CastToFloatPointer((std.jl*)self);
	}

	internal static std.hw* CastToPropertyBase(std.it* self)
	{
		return (std.hw*)self;
	}

	internal static std.qi* GetHierarchyPointer(std.qn* self)
	{
		return (std.qi*)self;
	}

	internal static std.qj* GetAttributeCastBase(CursorBlock24* self)
	{
		return (std.qj*)self;
	}

	internal static std.qk* GetSubsetCastBase(std.qp* self)
	{
		return (std.qk*)self;
	}

	internal static float* CastToFloatPointer(std.jl* self)
	{
		return (float*)self;
	}

	internal static void ConstructMemberAt(std.qh* allocator, EvviTix.ES.Objects.Member* _Ptr, EvviTix.ES.Objects.Member* _Val1)
	{
		ghd((EvviTix.ES.Objects.Member*)@new(304ul, lbv(_Ptr)), lbj(_Val1));
	}

	/// <summary>
	/// ReturnSameMemberAllocator only returns its argument, so ics is the one call that acts on
	/// self.
	/// </summary>
	internal static std.ql* InitializeMemberAllocator(std.ql* self, std._Zero_then_variadic_args_t tag)
	{
		ReturnSameMemberAllocator((std.qh*)self);
		ics((std.qt*)self);
		return self;
	}

	internal static std.lh* BuildValueFromSource(std.gb* self, std.lh* _Result, std.qd* _Val)
	{
		idr((std.gg*)self, _Result, lbw(_Val));
		return _Result;
	}

	internal static std.qn* InitializeHierarchyFromValue(std.qn* self, std._One_then_variadic_args_t tag, std.qi* _Val1)
	{
		lbx(_Val1);
		idb((std.qu*)self);
		return self;
	}

	/// <summary>
	/// Passes the range, the destination and the hierarchy allocator view of self to ids, and
	/// returns its result. The attribute and subset versions below have the same shape, using idt
	/// and idu.
	/// </summary>
	internal static EvviTix.ES.HierarchyListItem* MoveHierarchyRange(std.pz* self, EvviTix.ES.HierarchyListItem* _First, EvviTix.ES.HierarchyListItem* _Last, EvviTix.ES.HierarchyListItem* _Dest)
	{
		return ids(_First, _Last, _Dest, GetHierarchyBase(self));
	}

	internal static CursorBlock24* InitializeAttributeFromValue(CursorBlock24* self, std._One_then_variadic_args_t tag, std.qj* _Val1)
	{
		lbz(_Val1);
		idc((std.qv*)self);
		return self;
	}

	internal static EvviTix.ES.AttributeListItem* MoveAttributeRange(std.qa* self, EvviTix.ES.AttributeListItem* _First, EvviTix.ES.AttributeListItem* _Last, EvviTix.ES.AttributeListItem* _Dest)
	{
		return idt(_First, _Last, _Dest, GetAttributeBase(self));
	}

	internal static std.qp* InitializeSubsetFromValue(std.qp* self, std._One_then_variadic_args_t tag, std.qk* _Val1)
	{
		lcb(_Val1);
		idd((std.qw*)self);
		return self;
	}

	internal static EvviTix.ES.SubsetListItem* MoveSubsetRange(std.qb* self, EvviTix.ES.SubsetListItem* _First, EvviTix.ES.SubsetListItem* _Last, EvviTix.ES.SubsetListItem* _Dest)
	{
		return idu(_First, _Last, _Dest, GetSubsetBase(self));
	}

	/// <summary>
	/// Takes the tag from kux(_Val1) and copies the float at lch(_Val2) into the first 4 bytes of
	/// self through AssignFloatFromPointer.
	/// </summary>
	internal static std.kl* InitializeFloatValue(std.kl* self, std._Zero_then_variadic_args_t tag, std._Zero_then_variadic_args_t* _Val1, float* _Val2)
	{
		AssignFloatFromPointer((std.ld*)self, *kux(_Val1), lch(_Val2));
		return self;
	}

	internal static sbyte* ReturnSameCharPointer(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal static std.fh* ClearSmallStorage(std.fh* self)
	{
		icm((std.hh*)self);
		return self;
	}

	internal static std.pw* ResetMemberList(std.pw* self)
	{
		hzk((std.qc*)self);
		return self;
	}

	/// <summary>
	/// Grows by half unless that would pass maxSize. With capacity 10 and a large max, geometric is
	/// 15: a request for 20 returns 20, and a request for 12 returns 15. The first test keeps
	/// oldCapacity + oldCapacity/2 from being computed when it would exceed maxSize. For example,
	/// with max 100 and capacity 70, 70 &gt; 65, so 100 is returned and _Newsize is not consulted.
	/// </summary>
	internal static ulong ComputeGrowthCapacity(std.px* self, ulong _Newsize)
	{
		ulong oldCapacity = idi(self);
		ulong maxSize = icy(self);
		if (oldCapacity > maxSize - oldCapacity / 2ul)
		{
			return maxSize;
		}
		ulong geometric = oldCapacity + oldCapacity / 2ul;
		if (geometric < _Newsize)
		{
			return _Newsize;
		}
		return geometric;
	}

	internal static EvviTix.ES.Objects.Member* MoveMemberRange(std.px* self, EvviTix.ES.Objects.Member* _First, EvviTix.ES.Objects.Member* _Last, EvviTix.ES.Objects.Member* _Dest)
	{
		return ied(_First, _Last, _Dest, GetMemberAllocator(self));
	}

	/// <summary>
	/// Gets its byte size from ComputeMemberByteCount, which calls kpt for counts above the same
	/// limit that GetMaxMemberCount reports.
	/// </summary>
	internal static EvviTix.ES.Objects.Member* AllocateMemberItems(std.qh* self, ulong _Count)
	{
		return (EvviTix.ES.Objects.Member*)hbe(ComputeMemberByteCount(_Count));
	}

	internal static std.qh* ReturnSameMemberAllocator(std.qh* self)
	{
		return self;
	}

	/// <summary>
	/// icm runs on self before ief takes the source from lcm(_Right), the same order
	/// AssignMemberList uses.
	/// </summary>
	internal static std.fh* AssignSmallStorage(std.fh* self, std.fh* _Right)
	{
		icm((std.hh*)self);
		ief((std.hh*)self, (std.hh*)lcm(_Right));
		return self;
	}

	internal static std.qh* GetMemberBase(std.px* self)
	{
		return CastToMemberBase((std.ql*)self);
	}

	/// <summary>
	/// The choice argument is ignored, and the copy goes to ieg with the member allocator view of
	/// self. MoveMemberRangeWithAllocator calls the same ieg, while MoveMemberRange uses ied.
	/// </summary>
	internal static void CopyMemberRange(std.px* self, EvviTix.ES.Objects.Member* _First, EvviTix.ES.Objects.Member* _Last, EvviTix.ES.Objects.Member* _Dest, std.cx choice)
	{
		ieg(_First, _Last, _Dest, GetMemberAllocator(self));
	}

	/// <summary>
	/// Must stay equal to the limit in ComputeMemberByteCount. 60680079189834051 times 304 is
	/// 18446744073709551504, the largest multiple of 304 that fits in a ulong.
	/// </summary>
	internal static ulong GetMaxMemberCount(std.qh* allocator)
	{
		return 60680079189834051ul;
	}

	internal static std.qh* CastToMemberBase(std.ql* self)
	{
		return (std.qh*)self;
	}

	/// <summary>
	/// Copies one float into the first 4 bytes of self; the tag is unused.
	/// </summary>
	internal static std.ld* AssignFloatFromPointer(std.ld* self, std._Zero_then_variadic_args_t tag, float* _Val1)
	{
		*(float*)self = *lch(_Val1);
		return self;
	}

	internal static void DestroyDimensionItem(std.qm* allocator, EvviTix.ES.DimensionListItem* _Ptr)
	{
		DestroyDimensionItemAndFree(_Ptr, 0u);
	}

	/// <summary>
	/// ReturnSameIp ignores its source argument and returns self, so the only effects here are
	/// kxc(_Val1) and hmj on self.
	/// </summary>
	internal static std.io* InitializeIoFromValue(std.io* self, std._One_then_variadic_args_t tag, std.lc* _Val1)
	{
		ReturnSameIp((std.ip*)self, kxc(_Val1));
		hmj((std.lk*)self);
		return self;
	}

	internal static void DestroyPropertyItem(std.hw* allocator, std.hx* _Ptr)
	{
		DestroyPropertyItemAndFree(_Ptr, 0u);
	}

	internal static void DestroyHierarchyItem(std.qi* allocator, EvviTix.ES.HierarchyListItem* _Ptr)
	{
		DestroyHierarchyItemAndFree(_Ptr, 0u);
	}

	internal static void DestroyAttributeItem(std.qj* allocator, EvviTix.ES.AttributeListItem* _Ptr)
	{
		DestroyAttributeItemAndFree(_Ptr, 0u);
	}

	internal static void DestroySubsetItem(std.qk* allocator, EvviTix.ES.SubsetListItem* _Ptr)
	{
		DestroySubsetItemAndFree(_Ptr, 0u);
	}

	internal static void DestroyMemberStorage(std.px* _Obj)
	{
		DestroyMemberStorageAndFree(_Obj, 0u);
	}

	/// <summary>
	/// Any count over 60680079189834051 calls kpt first. Below that, the byte count is the count
	/// times 304; 3 members give 912 bytes.
	/// </summary>
	internal static ulong ComputeMemberByteCount(ulong _Count)
	{
		if (_Count > 60680079189834051ul)
		{
			kpt();
		}
		return _Count * 304ul;
	}

	internal static void* DestroyDimensionItemAndFree(EvviTix.ES.DimensionListItem* self, uint flags)
	{
		hxz(self);
		if ((flags & 1u) != 0u)
		{
			@delete((void*)self, 96ul);
		}
		return (void*)self;
	}

	/// <summary>
	/// hyh always runs on the 64-byte property item, and the item is deleted only when bit 0 of
	/// flags is set. DestroyPropertyItem passes 0.
	/// </summary>
	internal static void* DestroyPropertyItemAndFree(std.hx* self, uint flags)
	{
		hyh(self);
		if ((flags & 1u) != 0u)
		{
			@delete((void*)self, 64ul);
		}
		return (void*)self;
	}

	internal static void* DestroyHierarchyItemAndFree(EvviTix.ES.HierarchyListItem* self, uint flags)
	{
		hyb(self);
		if ((flags & 1u) != 0u)
		{
			@delete((void*)self, 144ul);
		}
		return (void*)self;
	}

	internal static void* DestroyAttributeItemAndFree(EvviTix.ES.AttributeListItem* self, uint flags)
	{
		hyf(self);
		if ((flags & 1u) != 0u)
		{
			@delete((void*)self, 64ul);
		}
		return (void*)self;
	}

	/// <summary>
	/// hyd always runs on the 104-byte subset item, and bit 0 of flags alone selects deletion.
	/// DestroySubsetItem passes 0.
	/// </summary>
	internal static void* DestroySubsetItemAndFree(EvviTix.ES.SubsetListItem* self, uint flags)
	{
		hyd(self);
		if ((flags & 1u) != 0u)
		{
			@delete((void*)self, 104ul);
		}
		return (void*)self;
	}

	/// <summary>
	/// ClearMemberStorage runs on the 24-byte container first, and then bit 0 of flags decides
	/// whether those 24 bytes are deleted. DestroyMemberStorage passes 0.
	/// </summary>
	internal static void* DestroyMemberStorageAndFree(std.px* self, uint flags)
	{
		ClearMemberStorage(self);
		if ((flags & 1u) != 0u)
		{
			@delete((void*)self, 24ul);
		}
		return (void*)self;
	}

	internal static NativeString* CastToStringSource(std.qd* _Val)
	{
		return (NativeString*)_Val;
	}

	internal static std.ip* ReturnSameIp(std.ip* self, std.lc* source)
	{
		return self;
	}

	/// <summary>
	/// Treats a non-zero stored pointer as member storage and passes it to hzs, the same call
	/// ClearMemberStorage makes. A zero slot does nothing.
	/// </summary>
	internal static void ReleaseIfAllocatedRb(std.rb* self)
	{
		if (*(long*)self != 0L)
		{
			hzs((std.px*)(*(long*)self));
		}
	}

	internal static std.qh* SelectMemberAllocator(std.qh* self, std.qh* _Al)
	{
		return self;
	}

	internal static void InitializeJnFromSource(std.ir* allocator, std.jn* _Ptr, std.qd* _Val1)
	{
		lcu((std.jn*)@new(48ul, kxk(_Ptr)), lbw(_Val1));
	}

	internal static void ConstructHierarchyItemCopy(std.qi* allocator, EvviTix.ES.HierarchyListItem* _Ptr, EvviTix.ES.HierarchyListItem* _Val1)
	{
		hya((EvviTix.ES.HierarchyListItem*)@new(144ul, lcv(_Ptr)), lcq(_Val1));
	}

	internal static void ConstructAttributeItemCopy(std.qj* allocator, EvviTix.ES.AttributeListItem* _Ptr, EvviTix.ES.AttributeListItem* _Val1)
	{
		hye((EvviTix.ES.AttributeListItem*)@new(64ul, lcw(_Ptr)), lcr(_Val1));
	}

	internal static void ConstructSubsetItemCopy(std.qk* allocator, EvviTix.ES.SubsetListItem* _Ptr, EvviTix.ES.SubsetListItem* _Val1)
	{
		hyc((EvviTix.ES.SubsetListItem*)@new(104ul, lcx(_Ptr)), lcs(_Val1));
	}

	internal static void ConstructMemberCopy(std.qh* allocator, EvviTix.ES.Objects.Member* _Ptr, EvviTix.ES.Objects.Member* _Val1)
	{
		ghd((EvviTix.ES.Objects.Member*)@new(304ul, lbv(_Ptr)), lct(_Val1));
	}

	/// <summary>
	/// Unlike InitializeMemberAllocator, runs lcy on the source allocator before ics acts on self.
	/// </summary>
	internal static std.ql* InitializeMemberAllocatorFromValue(std.ql* self, std._One_then_variadic_args_t tag, std.qh* _Val1)
	{
		lcy(_Val1);
		ics((std.qt*)self);
		return self;
	}

	/// <summary>
	/// Makes the same ieg call as CopyMemberRange, without the choice argument, and returns ieg's
	/// result.
	/// </summary>
	internal static EvviTix.ES.Objects.Member* MoveMemberRangeWithAllocator(std.px* self, EvviTix.ES.Objects.Member* _First, EvviTix.ES.Objects.Member* _Last, EvviTix.ES.Objects.Member* _Dest)
	{
		return ieg(_First, _Last, _Dest, GetMemberAllocator(self));
	}
}
