internal partial class Module1
{
	/// <summary>
	/// Reports true exactly when ivc returns null for self; any non-null result means the value is
	/// set. The ternary only turns the comparison into the byte-sized bool that the U1 marshal
	/// attribute expects.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static unsafe bool IsUnset(std.ex* self)
	{
		bool result = (ivc(self) == null) ? true : false;
		return result;
	}
	/// <summary>
	/// Reinterprets both elements as std.ez and lets ixl copy _Other into self. No null check is
	/// made here, so both pointers must already refer to live elements.
	/// </summary>
	internal static unsafe void AssignFrom(std.NativeElement* self, std.NativeElement* _Other)
	{
		ixl((std.ez*)self, (std.ez*)_Other);
	}
	/// <summary>
	/// Goes through AsHandle, which only reinterprets the pointer, so the result has the same
	/// address as self. The std.ia view must therefore sit at the start of the std.fa layout.
	/// </summary>
	internal static unsafe std.ia* ToBaseHandle(std.fa* self)
	{
		std.ia* result = AsHandle((std.iu*)self);
		return result;
	}
	/// <summary>
	/// Used by DestroyTriggers and RelocateTriggers to get the std.ia argument they pass on.
	/// Through AsHandleCopy it resolves to the same address as ToBaseHandle.
	/// </summary>
	internal static unsafe std.ia* ToBaseHandleCopy(std.fa* self)
	{
		std.ia* result = AsHandleCopy((std.iu*)self);
		return result;
	}
	/// <summary>
	/// The body is empty, so calling it has no effect on self or on the first..last range.
	/// </summary>
	internal static unsafe void ReserveTriggers(std.fa* self, EvviTix.ES.Definitions.ViewTriggerDefn* first, EvviTix.ES.Definitions.ViewTriggerDefn* last)
	{
	}
	/// <summary>
	/// Returns self unchanged and ignores _Al, so the caller always gets back the handle it passed
	/// in.
	/// </summary>
	internal static unsafe std.ia* ReturnFirstHandle(std.ia* self, std.ia* _Al)
	{
		std.ia* result = self;
		return result;
	}
	/// <summary>
	/// Same address-preserving cast as ToBaseHandle, applied to the mapping container through
	/// AsMappingBase.
	/// </summary>
	internal static unsafe std.ib* ToMappingBase(std.fb* self)
	{
		std.ib* result = AsMappingBase((std.iv*)self);
		return result;
	}
	internal static unsafe std.ib* ToMappingBaseCopy(std.fb* self)
	{
		std.ib* result = AsMappingBaseCopy((std.iv*)self);
		return result;
	}
	/// <summary>
	/// The body is empty, so neither the container nor the mapping range is touched.
	/// </summary>
	internal static unsafe void ReserveMappings(std.fb* self, EvviTix.ES.Definitions.ViewMappingDefn* first, EvviTix.ES.Definitions.ViewMappingDefn* last)
	{
	}
	/// <summary>
	/// Returns self and ignores _Al.
	/// </summary>
	internal static unsafe std.ib* ReturnFirstMapping(std.ib* self, std.ib* _Al)
	{
		std.ib* result = self;
		return result;
	}
	/// <summary>
	/// Reinterprets the column container as its std.ic view through AsColumnBase, without moving
	/// the address.
	/// </summary>
	internal static unsafe std.ic* ToColumnBase(std.fc* self)
	{
		std.ic* result = AsColumnBase((std.iw*)self);
		return result;
	}
	internal static unsafe std.ic* ToColumnBaseCopy(std.fc* self)
	{
		std.ic* result = AsColumnBaseCopy((std.iw*)self);
		return result;
	}
	internal static unsafe void ReserveColumns(std.fc* self, EvviTix.ES.Definitions.ViewColumnDefn* first, EvviTix.ES.Definitions.ViewColumnDefn* last)
	{
	}
	/// <summary>
	/// Returns self and ignores _Al.
	/// </summary>
	internal static unsafe std.ic* ReturnFirstColumn(std.ic* self, std.ic* _Al)
	{
		std.ic* result = self;
		return result;
	}
	/// <summary>
	/// Reinterprets the row container as its std.id view through AsRowBase, without moving the
	/// address.
	/// </summary>
	internal static unsafe std.id* ToRowBase(std.fd* self)
	{
		std.id* result = AsRowBase((std.ix*)self);
		return result;
	}
	internal static unsafe std.id* ToRowBaseCopy(std.fd* self)
	{
		std.id* result = AsRowBaseCopy((std.ix*)self);
		return result;
	}
	internal static unsafe void ReserveRows(std.fd* self, EvviTix.ES.Definitions.ViewRowDefn* first, EvviTix.ES.Definitions.ViewRowDefn* last)
	{
	}
	/// <summary>
	/// Returns self and ignores _Al.
	/// </summary>
	internal static unsafe std.id* ReturnFirstRow(std.id* self, std.id* _Al)
	{
		std.id* result = self;
		return result;
	}
	/// <summary>
	/// Reinterprets the title container as its std.ie view through AsTitleBase, without moving the
	/// address.
	/// </summary>
	internal static unsafe std.ie* ToTitleBase(std.fe* self)
	{
		std.ie* result = AsTitleBase((std.iy*)self);
		return result;
	}
	internal static unsafe std.ie* ToTitleBaseCopy(std.fe* self)
	{
		std.ie* result = AsTitleBaseCopy((std.iy*)self);
		return result;
	}
	internal static unsafe void ReserveTitles(std.fe* self, EvviTix.ES.Definitions.ViewTitleDefn* first, EvviTix.ES.Definitions.ViewTitleDefn* last)
	{
	}
	/// <summary>
	/// Returns self and ignores _Al.
	/// </summary>
	internal static unsafe std.ie* ReturnFirstTitle(std.ie* self, std.ie* _Al)
	{
		std.ie* result = self;
		return result;
	}
	/// <summary>
	/// Copies the deque header from _Other into self by viewing both as std.dr and handing them to
	/// iyg.
	/// </summary>
	internal static unsafe void AssignDequeHeader(std.dq* self, std.dq* _Other)
	{
		iyg((std.dr*)self, (std.dr*)_Other);
	}
	/// <summary>
	/// Gives DestroyExprs the std.ti view it passes to ReserveExprRange. The cast keeps the address
	/// of self.
	/// </summary>
	internal static unsafe std.ti* ToExprBase(std.dp* self)
	{
		std.ti* result = AsExprBase((std.ts*)self);
		return result;
	}
	internal static unsafe void ReserveExprs(std.dp* self, hsql.Expr** first, hsql.Expr** last)
	{
	}
	/// <summary>
	/// Views both rows as std.ss and lets iyk copy _Other into self.
	/// </summary>
	internal static unsafe void AssignStructuredRow(std.se* self, std.se* _Other)
	{
		iyk((std.ss*)self, (std.ss*)_Other);
	}
	/// <summary>
	/// Same-address cast that gives the segment container's std.tj view.
	/// </summary>
	internal static unsafe std.tj* ToSegmentBase(std.sf* self)
	{
		std.tj* result = AsSegmentCast((std.tt*)self);
		return result;
	}
	internal static unsafe void ReserveSegments(std.sf* self, std.se* first, std.se* last)
	{
	}
	internal static unsafe std.tk* ToSpanBase(std.sg* self)
	{
		std.tk* result = AsSpanCast((std.tu*)self);
		return result;
	}
	internal static unsafe void ReserveSpans(std.sg* self, std.ru* first, std.ru* last)
	{
	}
	internal static unsafe std.tl* ToSliceBase(std.sh* self)
	{
		std.tl* result = AsSliceCast((std.tv*)self);
		return result;
	}
	internal static unsafe void ReserveSlices(std.sh* self, std.rw* first, std.rw* last)
	{
	}
	/// <summary>
	/// Views both links as std.dn and lets iyo copy _Other into self.
	/// </summary>
	internal static unsafe void AssignChainLink(std.cm* self, std.cm* _Other)
	{
		iyo((std.dn*)self, (std.dn*)_Other);
	}
	/// <summary>
	/// Runs gtd on the string first and then hands back target untouched. Callers can chain on the
	/// returned pointer, but its value never depends on the string.
	/// </summary>
	internal static unsafe std.fw* FinalizeBoundRef(std.NativeString* self, std.fw* target)
	{
		gtd(self);
		std.fw* result = target;
		return result;
	}
	/// <summary>
	/// Plain pointer reinterpretation that keeps the address. DeallocateEntries then receives this
	/// std.sz view.
	/// </summary>
	internal static unsafe std.sz* AsSizeBase(std.tm* self)
	{
		std.sz* result = (std.sz*)self;
		return result;
	}
	/// <summary>
	/// Passes the first.._Last range to jdg together with GetSzBegin(self), so the range is handled
	/// against the storage that self describes.
	/// </summary>
	internal static unsafe void DestroyElementRange(std.ry* self, std.rs* _First, std.rs* _Last)
	{
		jdg(_First, _Last, GetSzBegin(self));
	}
	internal static unsafe void DeallocateEntries(std.sz* self, std.rs* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 40);
	}
	/// <summary>
	/// The As* casts below only change the pointer type and never the address. Each target view
	/// must therefore start at offset zero of the source object.
	/// </summary>
	internal static unsafe std.tb* AsTableBase(std.tn* self)
	{
		std.tb* result = (std.tb*)self;
		return result;
	}
	internal static unsafe std.te* AsCursorBase(std.to* self)
	{
		std.te* result = (std.te*)self;
		return result;
	}
	internal static unsafe std.tf* AsPlanBase(std.tp* self)
	{
		std.tf* result = (std.tf*)self;
		return result;
	}
	internal static unsafe std.tg* AsQueryBase(std.tq* self)
	{
		std.tg* result = (std.tg*)self;
		return result;
	}
	internal static unsafe std.th* AsBatchBase(std.tr* self)
	{
		std.th* result = (std.th*)self;
		return result;
	}
	internal static unsafe std.ia* AsHandle(std.iu* self)
	{
		std.ia* result = (std.ia*)self;
		return result;
	}
	internal static unsafe std.ia* AsHandleCopy(std.iu* self)
	{
		std.ia* result = (std.ia*)self;
		return result;
	}
	/// <summary>
	/// Hands the trigger range and the container's std.ia view to jdh. The allocator view is taken
	/// fresh from self on each call.
	/// </summary>
	internal static unsafe void DestroyTriggers(std.fa* self, EvviTix.ES.Definitions.ViewTriggerDefn* _First, EvviTix.ES.Definitions.ViewTriggerDefn* _Last)
	{
		jdh(_First, _Last, ToBaseHandleCopy(self));
	}
	/// <summary>
	/// Sizes the block with hce(_Count) and casts what hbe returns to trigger definitions.
	/// DeallocateTriggers later frees _Count * 56 bytes for it, matching the 56 used by
	/// ConstructTriggerAt.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewTriggerDefn* AllocateTriggers(std.ia* self, ulong _Count)
	{
		EvviTix.ES.Definitions.ViewTriggerDefn* result = (EvviTix.ES.Definitions.ViewTriggerDefn*)hbe(hce(_Count));
		return result;
	}
	/// <summary>
	/// The byte count must come from the same _Count that was allocated. For example, 4 triggers
	/// free 224 bytes.
	/// </summary>
	internal static unsafe void DeallocateTriggers(std.ia* self, EvviTix.ES.Definitions.ViewTriggerDefn* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 56);
	}
	internal static unsafe std.ib* AsMappingBase(std.iv* self)
	{
		std.ib* result = (std.ib*)self;
		return result;
	}
	internal static unsafe std.ib* AsMappingBaseCopy(std.iv* self)
	{
		std.ib* result = (std.ib*)self;
		return result;
	}
	/// <summary>
	/// Hands the mapping range and the container's std.ib view to jdi.
	/// </summary>
	internal static unsafe void DestroyMappings(std.fb* self, EvviTix.ES.Definitions.ViewMappingDefn* _First, EvviTix.ES.Definitions.ViewMappingDefn* _Last)
	{
		jdi(_First, _Last, ToMappingBaseCopy(self));
	}
	/// <summary>
	/// MappingBytesFor checks _Count before multiplying by 272, so the size given to hbe is
	/// computed from a checked count.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewMappingDefn* AllocateMappings(std.ib* self, ulong _Count)
	{
		EvviTix.ES.Definitions.ViewMappingDefn* result = (EvviTix.ES.Definitions.ViewMappingDefn*)hbe(MappingBytesFor(_Count));
		return result;
	}
	/// <summary>
	/// 272 bytes per mapping, matching MappingBytesFor and ConstructMappingAt. For example, 2
	/// mappings free 544 bytes.
	/// </summary>
	internal static unsafe void DeallocateMappings(std.ib* self, EvviTix.ES.Definitions.ViewMappingDefn* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 272);
	}
	internal static unsafe std.ic* AsColumnBase(std.iw* self)
	{
		std.ic* result = (std.ic*)self;
		return result;
	}
	internal static unsafe std.ic* AsColumnBaseCopy(std.iw* self)
	{
		std.ic* result = (std.ic*)self;
		return result;
	}
	/// <summary>
	/// Hands the column-definition range and the std.ic view to jdk.
	/// </summary>
	internal static unsafe void DestroyColumns(std.fc* self, EvviTix.ES.Definitions.ViewColumnDefn* _First, EvviTix.ES.Definitions.ViewColumnDefn* _Last)
	{
		jdk(_First, _Last, ToColumnBaseCopy(self));
	}
	/// <summary>
	/// ColumnBytesFor applies its count limit before hbe is called.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewColumnDefn* AllocateColumns(std.ic* self, ulong _Count)
	{
		EvviTix.ES.Definitions.ViewColumnDefn* result = (EvviTix.ES.Definitions.ViewColumnDefn*)hbe(ColumnBytesFor(_Count));
		return result;
	}
	/// <summary>
	/// 376 bytes per column definition, matching ColumnBytesFor and ConstructColumnDefnAt.
	/// </summary>
	internal static unsafe void DeallocateColumns(std.ic* self, EvviTix.ES.Definitions.ViewColumnDefn* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 376);
	}
	internal static unsafe std.id* AsRowBase(std.ix* self)
	{
		std.id* result = (std.id*)self;
		return result;
	}
	internal static unsafe std.id* AsRowBaseCopy(std.ix* self)
	{
		std.id* result = (std.id*)self;
		return result;
	}
	/// <summary>
	/// Hands the row-definition range and the std.id view to jdm.
	/// </summary>
	internal static unsafe void DestroyRows(std.fd* self, EvviTix.ES.Definitions.ViewRowDefn* _First, EvviTix.ES.Definitions.ViewRowDefn* _Last)
	{
		jdm(_First, _Last, ToRowBaseCopy(self));
	}
	/// <summary>
	/// RowBytesFor applies its count limit before hbe is called.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewRowDefn* AllocateRows(std.id* self, ulong _Count)
	{
		EvviTix.ES.Definitions.ViewRowDefn* result = (EvviTix.ES.Definitions.ViewRowDefn*)hbe(RowBytesFor(_Count));
		return result;
	}
	/// <summary>
	/// 384 bytes per row definition, matching RowBytesFor and ConstructRowDefnAt.
	/// </summary>
	internal static unsafe void DeallocateRows(std.id* self, EvviTix.ES.Definitions.ViewRowDefn* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 384);
	}
	internal static unsafe std.ie* AsTitleBase(std.iy* self)
	{
		std.ie* result = (std.ie*)self;
		return result;
	}
	internal static unsafe std.ie* AsTitleBaseCopy(std.iy* self)
	{
		std.ie* result = (std.ie*)self;
		return result;
	}
	/// <summary>
	/// Hands the title-definition range and the std.ie view to jdo.
	/// </summary>
	internal static unsafe void DestroyTitles(std.fe* self, EvviTix.ES.Definitions.ViewTitleDefn* _First, EvviTix.ES.Definitions.ViewTitleDefn* _Last)
	{
		jdo(_First, _Last, ToTitleBaseCopy(self));
	}
	/// <summary>
	/// TitleBytesFor applies its count limit before hbe is called.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewTitleDefn* AllocateTitles(std.ie* self, ulong _Count)
	{
		EvviTix.ES.Definitions.ViewTitleDefn* result = (EvviTix.ES.Definitions.ViewTitleDefn*)hbe(TitleBytesFor(_Count));
		return result;
	}
	/// <summary>
	/// 368 bytes per title definition, matching TitleBytesFor and ConstructTitleDefnAt.
	/// </summary>
	internal static unsafe void DeallocateTitles(std.ie* self, EvviTix.ES.Definitions.ViewTitleDefn* _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 368);
	}
	internal static unsafe std.ti* AsExprBase(std.ts* self)
	{
		std.ti* result = (std.ti*)self;
		return result;
	}
	/// <summary>
	/// Routes the range to ReserveExprRange, whose body is empty, so no per-element step runs on
	/// the stored pointers here.
	/// </summary>
	internal static unsafe void DestroyExprs(std.dp* self, hsql.Expr** _First, hsql.Expr** _Last)
	{
		ReserveExprRange(_First, _Last, ToExprBase(self));
	}
	/// <summary>
	/// Each slot holds one 8-byte pointer, so the block size is _Count * 8. For example, 5 slots
	/// free 40 bytes.
	/// </summary>
	internal static unsafe void DeallocateExprs(std.ti* self, hsql.Expr** _Ptr, ulong _Count)
	{
		hbf((void*)_Ptr, _Count * 8);
	}
	internal static unsafe std.tj* AsSegmentCast(std.tt* self)
	{
		std.tj* result = (std.tj*)self;
		return result;
	}
	internal static unsafe std.tk* AsSpanCast(std.tu* self)
	{
		std.tk* result = (std.tk*)self;
		return result;
	}
	internal static unsafe std.tl* AsSliceCast(std.tv* self)
	{
		std.tl* result = (std.tl*)self;
		return result;
	}
	/// <summary>
	/// Reads the stored pointer through ReadStoredPointer after viewing self as std.ta.
	/// ResetJsonAllocator works on the same std.ta view.
	/// </summary>
	internal static unsafe rapidjson.ScanContext* AsJsonAllocator(std.rz* self)
	{
		rapidjson.ScanContext* result = ReadStoredPointer((std.ta*)self);
		return result;
	}
	/// <summary>
	/// Exact negation of IsBxMatch, so it is true whenever IsBxMatch reports false for the pair.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static unsafe bool IsDifferentText(sbyte* _Left, std.NativeString* _Right)
	{
		bool result = (!IsBxMatch(_Left, _Right)) ? true : false;
		return result;
	}
	/// <summary>
	/// Reads the listener pointer held by the std.ev view. ClearEventListener acts on that same
	/// view.
	/// </summary>
	internal static unsafe EvviTix.ES.Objects.ViewEventListener* AsViewEventListener(std.eu* self)
	{
		EvviTix.ES.Objects.ViewEventListener* result = ReadViewEventListenerPointer((std.ev*)self);
		return result;
	}
	internal static unsafe EvviTix.ES.Objects.ViewWriter* AsViewWriter(std.du* self)
	{
		EvviTix.ES.Objects.ViewWriter* result = hej((std.er*)self);
		return result;
	}
	/// <summary>
	/// nullValue is never read; the answer depends only on whether the stored cache pointer is
	/// null. HasNoViewCache always returns the opposite value for the same _Left.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static unsafe bool HasViewCache(std.la* _Left, void* nullValue)
	{
		bool result = (ReadViewCachePointer((std.lb*)_Left) != null) ? true : false;
		return result;
	}
	/// <summary>
	/// Returns the stored cache pointer as is, which may be null. HasViewCache can be checked
	/// first.
	/// </summary>
	internal static unsafe EvviTix.ES.Cache.ViewCache* GetViewCache(std.la* self)
	{
		EvviTix.ES.Cache.ViewCache* result = ReadViewCachePointer((std.lb*)self);
		return result;
	}
	/// <summary>
	/// Ignores nullValue and returns true only when ReadViewCachePointer yields null.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static unsafe bool HasNoViewCache(std.la* _Left, void* nullValue)
	{
		bool result = (ReadViewCachePointer((std.lb*)_Left) == null) ? true : false;
		return result;
	}
	/// <summary>
	/// The title dimension is read through LoadTitleDimension, which returns the first
	/// pointer-sized field of the holder.
	/// </summary>
	internal static unsafe EvviTix.ES.Objects.ViewTitleDimension* AsTitleDimension(std.ck* self)
	{
		EvviTix.ES.Objects.ViewTitleDimension* result = LoadTitleDimension((std.sn*)self);
		return result;
	}
	internal static unsafe EvviTix.ES.Objects.ViewStructuredRow* AsStructuredRow(std.se* self)
	{
		EvviTix.ES.Objects.ViewStructuredRow* result = ReadViewStructuredRowPointer((std.ss*)self);
		return result;
	}
	/// <summary>
	/// Goes through LoadViewColumn, which reads the pointer stored at the start of the holder.
	/// </summary>
	internal static unsafe EvviTix.ES.Objects.ViewColumn* AsViewColumn(std.rv* self)
	{
		EvviTix.ES.Objects.ViewColumn* result = LoadViewColumn((std.sl*)self);
		return result;
	}
	/// <summary>
	/// Goes through LoadColumnData, which reads the first pointer-sized field.
	/// </summary>
	internal static unsafe EvviTix.ES.Objects.ViewColumnData* AsColumnData(std.ru* self)
	{
		EvviTix.ES.Objects.ViewColumnData* result = LoadColumnData((std.sk*)self);
		return result;
	}
	internal static unsafe EvviTix.ES.Objects.ViewRowTemplate* AsRowTemplate(std.sa* self)
	{
		EvviTix.ES.Objects.ViewRowTemplate* result = ReadViewRowTemplatePointer((std.tc*)self);
		return result;
	}
	/// <summary>
	/// Goes through LoadRowData, which reads the first pointer-sized field.
	/// </summary>
	internal static unsafe EvviTix.ES.Objects.ViewRowData* AsRowData(std.rw* self)
	{
		EvviTix.ES.Objects.ViewRowData* result = LoadRowData((std.sm*)self);
		return result;
	}
	internal static unsafe EvviTix.ES.Objects.ViewRowSet* AsRowSet(std.sb* self)
	{
		EvviTix.ES.Objects.ViewRowSet* result = ReadViewRowSetPointer((std.td*)self);
		return result;
	}
	/// <summary>
	/// gha runs on self before jql writes _Other into it. Both calls see self as std.dn, and self
	/// is returned so assignments can be chained.
	/// </summary>
	internal static unsafe std.cm* ReplaceWithRowData(std.cm* self, std.rw* _Other)
	{
		gha((std.dn*)self);
		jql((std.dn*)self, _Other);
		return self;
	}
	/// <summary>
	/// Goes through LoadColumnMember, which reads the pointer stored at the start of the holder.
	/// </summary>
	internal static unsafe EvviTix.ES.Objects.ViewColumnMember* AsColumnMember(std.rt* self)
	{
		EvviTix.ES.Objects.ViewColumnMember* result = LoadColumnMember((std.sj*)self);
		return result;
	}
	/// <summary>
	/// ihm runs on self before jqm writes the config in. The two link variants below keep the same
	/// order with their own writer.
	/// </summary>
	internal static unsafe std.cl* ReplaceWithConfig(std.cl* self, std.cf* _Other)
	{
		ihm((std.ri*)self);
		jqm((std.ri*)self, _Other);
		return self;
	}
	internal static unsafe std.cl* ReplaceWithRowDefnLink(std.cl* self, std.cg* _Other)
	{
		ihm((std.ri*)self);
		jqn((std.ri*)self, _Other);
		return self;
	}
	/// <summary>
	/// Reads the row definition pointer stored at the start of the holder.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewRowDefn* AsRowDefn(std.cg* self)
	{
		EvviTix.ES.Definitions.ViewRowDefn* result = LoadRowDefn((std.sq*)self);
		return result;
	}
	internal static unsafe std.cl* ReplaceWithColumnDefnLink(std.cl* self, std.ch* _Other)
	{
		ihm((std.ri*)self);
		jqo((std.ri*)self, _Other);
		return self;
	}
	/// <summary>
	/// Reads the column definition pointer stored at the start of the holder.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewColumnDefn* AsColumnDefn(std.ch* self)
	{
		EvviTix.ES.Definitions.ViewColumnDefn* result = LoadColumnDefn((std.sp*)self);
		return result;
	}
	/// <summary>
	/// Reads the mapping definition pointer stored at the start of the holder.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewMappingDefn* AsMappingDefn(std.ci* self)
	{
		EvviTix.ES.Definitions.ViewMappingDefn* result = LoadMappingDefn((std.so*)self);
		return result;
	}
	internal static unsafe void ConstructEntryAt(std.sz* allocator, std.rs* _Ptr, std.rs* source)
	{
		jdy((std.rs*)@new(40, (sbyte*)lio(_Ptr)), (std.rs*)(sbyte*)lfe(source));
	}
	/// <summary>
	/// The tag only selects this overload. The PassThroughSzPointer result is discarded, jgb
	/// initializes self, and self is returned for chaining.
	/// </summary>
	internal static unsafe std.tm* ZeroInitBuffer(std.tm* self, std._Zero_then_variadic_args_t tag)
	{
		PassThroughSzPointer((std.sz*)self);
		jgb((std.ux*)self);
		return self;
	}
	internal static unsafe void CopyDataTypeAt(std.tb* allocator, EvviTix.ES.DataType* _Ptr, EvviTix.ES.DataType* source)
	{
		*(int*)@new(4, (sbyte*)lip(_Ptr)) = *(int*)lfh(source);
	}
	/// <summary>
	/// Each of these element constructors uses a 16-byte slot. A different move-assign routine then
	/// fills the slot from source.
	/// </summary>
	internal static unsafe void ConstructColumnAt(std.te* allocator, std.rv* _Ptr, std.rv* source)
	{
		MoveAssignSl((std.rv*)@new(16, (sbyte*)liq(_Ptr)), (std.rv*)(sbyte*)lfk(source));
	}
	internal static unsafe void ConstructRecordAt(std.tf* allocator, std.eo* _Ptr, std.eo* source)
	{
		MoveAssignJv((std.eo*)@new(16, (sbyte*)lir(_Ptr)), (std.eo*)(sbyte*)lfm(source));
	}
	internal static unsafe void ConstructItemAt(std.tg* allocator, std.eq* _Ptr, std.eq* source)
	{
		MoveAssignJu((std.eq*)@new(16, (sbyte*)lis(_Ptr)), (std.eq*)(sbyte*)lfo(source));
	}
	internal static unsafe void ConstructTitleDimAt(std.th* allocator, std.ck* _Ptr, std.ck* source)
	{
		MoveAssignSn((std.ck*)@new(16, (sbyte*)lit(_Ptr)), (std.ck*)(sbyte*)lfq(source));
	}
	/// <summary>
	/// ColumnInfo takes a 144-byte slot and is filled from source by gje.
	/// </summary>
	internal static unsafe void ConstructColumnInfoAt(std.he* allocator, EvviTix.ES.ColumnInfo* _Ptr, EvviTix.ES.ColumnInfo* source)
	{
		gje((EvviTix.ES.ColumnInfo*)@new(144, (sbyte*)kwq(_Ptr)), (EvviTix.ES.ColumnInfo*)(sbyte*)lft(source));
	}
	/// <summary>
	/// Like ZeroInitBuffer: the PassThroughHePointer result is dropped, heh initializes the holder,
	/// and self is returned.
	/// </summary>
	internal static unsafe std.IteratorBlock24* ZeroInitHolder(std.IteratorBlock24* self, std._Zero_then_variadic_args_t tag)
	{
		PassThroughHePointer((std.he*)self);
		heh((std.kb*)self);
		return self;
	}
	/// <summary>
	/// 56 bytes per trigger, the same size DeallocateTriggers uses.
	/// </summary>
	internal static unsafe void ConstructTriggerAt(std.ia* allocator, EvviTix.ES.Definitions.ViewTriggerDefn* _Ptr, EvviTix.ES.Definitions.ViewTriggerDefn* source)
	{
		imh((EvviTix.ES.Definitions.ViewTriggerDefn*)@new(56, (sbyte*)liu(_Ptr)), (EvviTix.ES.Definitions.ViewTriggerDefn*)(sbyte*)lfx(source));
	}
	/// <summary>
	/// liv is called on _Val1 with its result discarded, then jiu initializes self. ZeroInitHandle
	/// ends with the same jiu call.
	/// </summary>
	internal static unsafe std.iu* InitHandleFromValue(std.iu* self, std._One_then_variadic_args_t tag, std.ia* _Val1)
	{
		liv(_Val1);
		jiu((std.kc*)self);
		return self;
	}
	/// <summary>
	/// Moves the first.._Last triggers to _Dest through jqp, using the container's std.ia view. It
	/// returns whatever position jqp reports.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewTriggerDefn* RelocateTriggers(std.fa* self, EvviTix.ES.Definitions.ViewTriggerDefn* _First, EvviTix.ES.Definitions.ViewTriggerDefn* _Last, EvviTix.ES.Definitions.ViewTriggerDefn* _Dest)
	{
		EvviTix.ES.Definitions.ViewTriggerDefn* result = jqp(_First, _Last, _Dest, ToBaseHandleCopy(self));
		return result;
	}
	internal static unsafe std.iu* ZeroInitHandle(std.iu* self, std._Zero_then_variadic_args_t tag)
	{
		PassThroughIaPointer((std.ia*)self);
		jiu((std.kc*)self);
		return self;
	}
	/// <summary>
	/// 272-byte slot, in step with MappingBytesFor and DeallocateMappings.
	/// </summary>
	internal static unsafe void ConstructMappingAt(std.ib* allocator, EvviTix.ES.Definitions.ViewMappingDefn* _Ptr, EvviTix.ES.Definitions.ViewMappingDefn* source)
	{
		ime((EvviTix.ES.Definitions.ViewMappingDefn*)@new(272, (sbyte*)lix(_Ptr)), (EvviTix.ES.Definitions.ViewMappingDefn*)(sbyte*)lga(source));
	}
	/// <summary>
	/// liy is called on _Val1 with its result discarded; jjc then initializes self, as in
	/// ZeroInitMappingHandle.
	/// </summary>
	internal static unsafe std.iv* InitMappingHandleFromValue(std.iv* self, std._One_then_variadic_args_t tag, std.ib* _Val1)
	{
		liy(_Val1);
		jjc((std.kd*)self);
		return self;
	}
	/// <summary>
	/// Same flow as RelocateTriggers, via jqq and the std.ib view.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewMappingDefn* RelocateMappings(std.fb* self, EvviTix.ES.Definitions.ViewMappingDefn* _First, EvviTix.ES.Definitions.ViewMappingDefn* _Last, EvviTix.ES.Definitions.ViewMappingDefn* _Dest)
	{
		EvviTix.ES.Definitions.ViewMappingDefn* result = jqq(_First, _Last, _Dest, ToMappingBaseCopy(self));
		return result;
	}
	internal static unsafe std.iv* ZeroInitMappingHandle(std.iv* self, std._Zero_then_variadic_args_t tag)
	{
		PassThroughIbPointer((std.ib*)self);
		jjc((std.kd*)self);
		return self;
	}
	/// <summary>
	/// 376-byte slot, in step with ColumnBytesFor and DeallocateColumns.
	/// </summary>
	internal static unsafe void ConstructColumnDefnAt(std.ic* allocator, EvviTix.ES.Definitions.ViewColumnDefn* _Ptr, EvviTix.ES.Definitions.ViewColumnDefn* source)
	{
		gjm((EvviTix.ES.Definitions.ViewColumnDefn*)@new(376, (sbyte*)lja(_Ptr)), (EvviTix.ES.Definitions.ViewColumnDefn*)(sbyte*)lgd(source));
	}
	internal static unsafe std.iw* InitColumnHandleFromValue(std.iw* self, std._One_then_variadic_args_t tag, std.ic* _Val1)
	{
		ljb(_Val1);
		jjk((std.ke*)self);
		return self;
	}
	/// <summary>
	/// Same flow as RelocateTriggers, via jqr and the std.ic view.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewColumnDefn* RelocateColumns(std.fc* self, EvviTix.ES.Definitions.ViewColumnDefn* _First, EvviTix.ES.Definitions.ViewColumnDefn* _Last, EvviTix.ES.Definitions.ViewColumnDefn* _Dest)
	{
		EvviTix.ES.Definitions.ViewColumnDefn* result = jqr(_First, _Last, _Dest, ToColumnBaseCopy(self));
		return result;
	}
	internal static unsafe std.iw* ZeroInitColumnHandle(std.iw* self, std._Zero_then_variadic_args_t tag)
	{
		PassThroughIcPointer((std.ic*)self);
		jjk((std.ke*)self);
		return self;
	}
	/// <summary>
	/// 384-byte slot, in step with RowBytesFor and DeallocateRows.
	/// </summary>
	internal static unsafe void ConstructRowDefnAt(std.id* allocator, EvviTix.ES.Definitions.ViewRowDefn* _Ptr, EvviTix.ES.Definitions.ViewRowDefn* source)
	{
		gjj((EvviTix.ES.Definitions.ViewRowDefn*)@new(384, (sbyte*)ljd(_Ptr)), (EvviTix.ES.Definitions.ViewRowDefn*)(sbyte*)lgg(source));
	}
	internal static unsafe std.ix* InitRowHandleFromValue(std.ix* self, std._One_then_variadic_args_t tag, std.id* _Val1)
	{
		lje(_Val1);
		jjs((std.kf*)self);
		return self;
	}
	/// <summary>
	/// Same flow as RelocateTriggers, via jqs and the std.id view.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewRowDefn* RelocateRows(std.fd* self, EvviTix.ES.Definitions.ViewRowDefn* _First, EvviTix.ES.Definitions.ViewRowDefn* _Last, EvviTix.ES.Definitions.ViewRowDefn* _Dest)
	{
		EvviTix.ES.Definitions.ViewRowDefn* result = jqs(_First, _Last, _Dest, ToRowBaseCopy(self));
		return result;
	}
	internal static unsafe std.ix* ZeroInitRowHandle(std.ix* self, std._Zero_then_variadic_args_t tag)
	{
		PassThroughIdPointer((std.id*)self);
		jjs((std.kf*)self);
		return self;
	}
	/// <summary>
	/// 368-byte slot, in step with TitleBytesFor and DeallocateTitles.
	/// </summary>
	internal static unsafe void ConstructTitleDefnAt(std.ie* allocator, EvviTix.ES.Definitions.ViewTitleDefn* _Ptr, EvviTix.ES.Definitions.ViewTitleDefn* source)
	{
		imc((EvviTix.ES.Definitions.ViewTitleDefn*)@new(368, (sbyte*)ljg(_Ptr)), (EvviTix.ES.Definitions.ViewTitleDefn*)(sbyte*)lgj(source));
	}
	internal static unsafe std.iy* InitTitleHandleFromValue(std.iy* self, std._One_then_variadic_args_t tag, std.ie* _Val1)
	{
		ljh(_Val1);
		jka((std.kg*)self);
		return self;
	}
	/// <summary>
	/// Same flow as RelocateTriggers, via jqt and the std.ie view.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewTitleDefn* RelocateTitles(std.fe* self, EvviTix.ES.Definitions.ViewTitleDefn* _First, EvviTix.ES.Definitions.ViewTitleDefn* _Last, EvviTix.ES.Definitions.ViewTitleDefn* _Dest)
	{
		EvviTix.ES.Definitions.ViewTitleDefn* result = jqt(_First, _Last, _Dest, ToTitleBaseCopy(self));
		return result;
	}
	internal static unsafe std.iy* ZeroInitTitleHandle(std.iy* self, std._Zero_then_variadic_args_t tag)
	{
		PassThroughIePointer((std.ie*)self);
		jka((std.kg*)self);
		return self;
	}
	/// <summary>
	/// Copies the 8-byte pointer value from source into the new slot. The Expr it points to is
	/// shared, not duplicated.
	/// </summary>
	internal static unsafe void ConstructExprAt(std.ti* allocator, hsql.Expr** _Ptr, hsql.Expr** source)
	{
		*(long*)@new(8, (sbyte*)ljj(_Ptr)) = *(long*)lgl(source);
	}
	internal static unsafe std.ts* ZeroInitExprHandle(std.ts* self, std._Zero_then_variadic_args_t tag)
	{
		PassThroughTiPointer((std.ti*)self);
		jkj((std.my*)self);
		return self;
	}
	internal static unsafe void ConstructStructuredRowAt(std.tj* allocator, std.se* _Ptr, std.se* source)
	{
		MoveAssignSe((std.se*)@new(16, (sbyte*)ljk(_Ptr)), (std.se*)(sbyte*)lgn(source));
	}
	internal static unsafe void ConstructColumnDataAt(std.tk* allocator, std.ru* _Ptr, std.ru* source)
	{
		MoveAssignSk((std.ru*)@new(16, (sbyte*)ljl(_Ptr)), (std.ru*)(sbyte*)lgp(source));
	}
	internal static unsafe void ConstructRowDataAt(std.tl* allocator, std.rw* _Ptr, std.rw* source)
	{
		MoveAssignSm((std.rw*)@new(16, (sbyte*)ljm(_Ptr)), (std.rw*)(sbyte*)lgr(source));
	}
	internal static unsafe void ConstructChainAt(std.hj* allocator, std.cm* _Ptr, std.cm* source)
	{
		gmu((std.cm*)@new(16, (sbyte*)kws(_Ptr)), (std.cm*)(sbyte*)lgt(source));
	}
	/// <summary>
	/// The body is empty, so neither argument changes.
	/// </summary>
	internal static unsafe void ExchangeColumnInfos(std.he* _Left, std.he* _Right)
	{
	}
	/// <summary>
	/// 67818912035696880 * 272 = 18446744073709551360, which still fits in a ulong, while one more
	/// element would pass 2^64. Any larger count makes the code call kpt before the multiplication.
	/// </summary>
	internal static ulong MappingBytesFor(ulong _Count)
	{
		ulong result = 0;
		if (_Count > 67818912035696880)
			kpt();
		result = _Count * 272;
		return result;
	}
	/// <summary>
	/// Same guard for 376-byte elements: 49060489557738169 * 376 stays below 2^64, so larger counts
	/// reach kpt first.
	/// </summary>
	internal static ulong ColumnBytesFor(ulong _Count)
	{
		ulong result = 0;
		if (_Count > 49060489557738169)
			kpt();
		result = _Count * 376;
		return result;
	}
	/// <summary>
	/// Same guard for 384-byte elements, with the limit set at the largest count whose product
	/// still fits in a ulong.
	/// </summary>
	internal static ulong RowBytesFor(ulong _Count)
	{
		ulong result = 0;
		if (_Count > 48038396025285290)
			kpt();
		result = _Count * 384;
		return result;
	}
	/// <summary>
	/// Same guard for 368-byte elements, with 50127021939428129 as the largest count accepted
	/// without calling kpt.
	/// </summary>
	internal static ulong TitleBytesFor(ulong _Count)
	{
		ulong result = 0;
		if (_Count > 50127021939428129)
			kpt();
		result = _Count * 368;
		return result;
	}
	/// <summary>
	/// The body is empty, so the range and the allocator view are left as they are.
	/// </summary>
	internal static unsafe void ReserveExprRange(hsql.Expr** _First, hsql.Expr** _Last, std.ti* _Al)
	{
	}
	/// <summary>
	/// Runs jds on the same std.ta view that AsJsonAllocator reads from, then returns self.
	/// </summary>
	internal static unsafe std.rz* ResetJsonAllocator(std.rz* self)
	{
		jds((std.ta*)self);
		return self;
	}
	internal static unsafe std.eu* ClearEventListener(std.eu* self)
	{
		glm((std.ev*)self);
		return self;
	}
	internal static unsafe std.CellBlock16* AssignStateFrom(std.CellBlock16* self, std.CellBlock16* other)
	{
		mvw((std.tz*)self, (std.tz*)other);
		return self;
	}
	/// <summary>
	/// Clears the state through the std.ex view, the same view IsUnset inspects.
	/// </summary>
	internal static unsafe void DisposeExState(std.jg* self)
	{
		ClearExState((std.ex*)self);
	}
	internal static unsafe std.es* ClearEsState(std.es* self)
	{
		gll((std.et*)self);
		return self;
	}
	internal static unsafe std.bz* ClearBzState(std.bz* self)
	{
		gpc((std.gd*)self);
		return self;
	}
	/// <summary>
	/// Each of these helpers runs one teardown routine on a reinterpreted view of self and returns
	/// self. DestroyTitleDim, for example, uses itb on std.sn.
	/// </summary>
	internal static unsafe std.ck* DestroyTitleDim(std.ck* self)
	{
		itb((std.sn*)self);
		return self;
	}
	internal static unsafe std.sa* DestroyRowTemplate(std.sa* self)
	{
		iww((std.tc*)self);
		return self;
	}
	internal static unsafe std.se* DestroyStructuredRow(std.se* self)
	{
		iti((std.ss*)self);
		return self;
	}
	internal static unsafe std.rw* DestroyRowData(std.rw* self)
	{
		ita((std.sm*)self);
		return self;
	}
	internal static unsafe std.eo* DestroyRecord(std.eo* self)
	{
		ith((std.jv*)self);
		return self;
	}
	internal static unsafe std.rv* DestroyViewColumn(std.rv* self)
	{
		isz((std.sl*)self);
		return self;
	}
	internal static unsafe std.ru* DestroyColumnData(std.ru* self)
	{
		isy((std.sk*)self);
		return self;
	}
	internal static unsafe std.sb* DestroyRowSet(std.sb* self)
	{
		iwx((std.td*)self);
		return self;
	}
	internal static unsafe std.eq* DestroyItem(std.eq* self)
	{
		itg((std.ju*)self);
		return self;
	}
	internal static unsafe std.cf* DestroyConfig(std.cf* self)
	{
		itf((std.sr*)self);
		return self;
	}
	internal static unsafe std.cg* DestroyRowDefnRef(std.cg* self)
	{
		ite((std.sq*)self);
		return self;
	}
	internal static unsafe std.ch* DestroyColumnDefnRef(std.ch* self)
	{
		itd((std.sp*)self);
		return self;
	}
	internal static unsafe std.ci* DestroyMappingDefnRef(std.ci* self)
	{
		itc((std.so*)self);
		return self;
	}
	/// <summary>
	/// The Load* readers treat self as a pointer to a pointer and return the value stored in its
	/// first field, which may be null.
	/// </summary>
	internal static unsafe EvviTix.ES.Objects.ViewColumnMember* LoadColumnMember(std.sj* self)
	{
		EvviTix.ES.Objects.ViewColumnMember* result = *(EvviTix.ES.Objects.ViewColumnMember**)self;
		return result;
	}
	/// <summary>
	/// isy, the same step DestroyColumnData runs, clears self first. jrj then takes the value that
	/// ljq derives from _Right.
	/// </summary>
	internal static unsafe std.ru* ReplaceColumnData(std.ru* self, std.ru* _Right)
	{
		isy((std.sk*)self);
		jrj((std.sk*)self, (std.sk*)(sbyte*)ljq(_Right));
		return self;
	}
	internal static unsafe EvviTix.ES.Objects.ViewColumnData* LoadColumnData(std.sk* self)
	{
		EvviTix.ES.Objects.ViewColumnData* result = *(EvviTix.ES.Objects.ViewColumnData**)self;
		return result;
	}
	/// <summary>
	/// Clears self with isz, as DestroyViewColumn does, before jrk takes the value derived from
	/// _Right.
	/// </summary>
	internal static unsafe std.rv* ReplaceViewColumn(std.rv* self, std.rv* _Right)
	{
		isz((std.sl*)self);
		jrk((std.sl*)self, (std.sl*)(sbyte*)ljr(_Right));
		return self;
	}
	internal static unsafe EvviTix.ES.Objects.ViewColumn* LoadViewColumn(std.sl* self)
	{
		EvviTix.ES.Objects.ViewColumn* result = *(EvviTix.ES.Objects.ViewColumn**)self;
		return result;
	}
	/// <summary>
	/// Clears self with ita, as DestroyRowData does, before jrl takes the value derived from
	/// _Right.
	/// </summary>
	internal static unsafe std.rw* ReplaceRowData(std.rw* self, std.rw* _Right)
	{
		ita((std.sm*)self);
		jrl((std.sm*)self, (std.sm*)(sbyte*)ljs(_Right));
		return self;
	}
	internal static unsafe EvviTix.ES.Objects.ViewRowData* LoadRowData(std.sm* self)
	{
		EvviTix.ES.Objects.ViewRowData* result = *(EvviTix.ES.Objects.ViewRowData**)self;
		return result;
	}
	internal static unsafe EvviTix.ES.Objects.ViewTitleDimension* LoadTitleDimension(std.sn* self)
	{
		EvviTix.ES.Objects.ViewTitleDimension* result = *(EvviTix.ES.Objects.ViewTitleDimension**)self;
		return result;
	}
	internal static unsafe EvviTix.ES.Definitions.ViewMappingDefn* LoadMappingDefn(std.so* self)
	{
		EvviTix.ES.Definitions.ViewMappingDefn* result = *(EvviTix.ES.Definitions.ViewMappingDefn**)self;
		return result;
	}
	internal static unsafe EvviTix.ES.Definitions.ViewColumnDefn* LoadColumnDefn(std.sp* self)
	{
		EvviTix.ES.Definitions.ViewColumnDefn* result = *(EvviTix.ES.Definitions.ViewColumnDefn**)self;
		return result;
	}
	internal static unsafe EvviTix.ES.Definitions.ViewRowDefn* LoadRowDefn(std.sq* self)
	{
		EvviTix.ES.Definitions.ViewRowDefn* result = *(EvviTix.ES.Definitions.ViewRowDefn**)self;
		return result;
	}
	/// <summary>
	/// Reads the first pointer-sized field of self as the view definition pointer.
	/// </summary>
	internal static unsafe EvviTix.ES.Definitions.ViewDefn* LoadViewDefn(std.rx* self)
	{
		EvviTix.ES.Definitions.ViewDefn* result = *(EvviTix.ES.Definitions.ViewDefn**)self;
		return result;
	}
}
