/*
 * Supplies the low-level storage helpers behind several dynamic arrays: records, data types,
 * column info, view definitions, expression pointers and 16-byte blocks. A few list, pointer and
 * teardown routines sit alongside them. For each element kind the pieces follow one pattern. A
 * ComputeGrowthFor method picks a new capacity, an Allocate method gets raw memory from hbe, a
 * Copy or UninitializedCopy method moves a range through the kind's allocator view, and Destroy
 * and Deallocate methods release elements and hand hbf the byte count. Convert and PassThrough
 * methods reinterpret one pointer type as another so these calls can share the same storage, and
 * Delete methods free memory only when the lowest flag bit is set.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
   /// <summary>
   /// Views self as a std.sy pointer and lets AsRpHandle produce the result, so whatever conversion
   /// happens is decided there rather than in this method.
   /// </summary>
   internal unsafe static std.rp* ConvertToRpPointer(std.rx* self)
   {
      std.rp* result = AsRpHandle((std.sy*)self);
      return result;
   }

   /// <summary>
   /// Picks the capacity for a records array that must hold _Newsize elements. Normally this is
   /// oldCapacity grown by half, raised to _Newsize when the request is larger, and capped at
   /// maxSize when growing by half would pass the limit. Example: oldCapacity 10 gives geometric
   /// 15, so a request for 12 returns 15 and a request for 20 returns 20.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForRecords(std.ry* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jms(self);
      // Integer division rounds down, so oldCapacity 0 gives geometric 0 and oldCapacity 1 gives
      // geometric 1. For such small arrays _Newsize alone decides the result.
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jgh(self);
      // Tests oldCapacity against maxSize minus half of oldCapacity instead of testing the sum, so
      // the decision does not depend on a sum that could wrap. When the test is true, geometric is
      // discarded and maxSize is returned even if _Newsize is smaller.
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         // The comparison is strict. When geometric equals _Newsize the else branch returns
         // geometric, which is the same number.
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Copies the elements from _First up to _Last into _Dest through jrn, passing the allocator
   /// view that GetSzBegin derives from self. Whatever pointer jrn returns goes back to the caller,
   /// unlike UninitializedCopyRecords, which drops it.
   /// </summary>
   internal unsafe static std.rs* CopyRecordRange(std.ry* self, std.rs* _First, std.rs* _Last, std.rs* _Dest)
   {
      std.rs* ptr = jrn(_First, _Last, _Dest, GetSzBegin(self));
      return ptr;
   }

   /// <summary>
   /// The byte count comes from ComputeRecordAllocationSize, which calls kpt for counts over its
   /// limit and otherwise uses 40 bytes per record. Asking for 3 records requests 120 bytes from
   /// hbe. self is not read.
   /// </summary>
   internal unsafe static std.rs* AllocateRecords(std.sz* self, ulong _Count)
   {
      std.rs* result = (std.rs*)hbe(ComputeRecordAllocationSize(_Count));
      return result;
   }

   /// <summary>
   /// Returns its argument unchanged, so the std.sz pointer serves as its own allocator view.
   /// </summary>
   internal unsafe static std.sz* PassThroughSzPointer(std.sz* self)
   {
      return self;
   }

   /// <summary>
   /// Runs jds on self before jrp writes the value that ljv derives from _Right, so the order of
   /// the two steps is fixed. Returning self lets assignments chain.
   /// </summary>
   internal unsafe static std.rz* AssignRzContents(std.rz* self, std.rz* _Right)
   {
      jds((std.ta*)self);
      jrp((std.ta*)self, (std.ta*)ljv(_Right));
      return self;
   }

   /// <summary>
   /// Reads the first pointer-sized field of self as a rapidjson.ScanContext pointer. self must
   /// point at storage whose leading field holds that pointer, or the result is meaningless.
   /// </summary>
   internal unsafe static rapidjson.ScanContext* ReadStoredPointer(std.ta* self)
   {
      rapidjson.ScanContext* result = *(rapidjson.ScanContext**)self;
      return result;
   }

   /// <summary>
   /// Same two-step order as AssignRzContents: itg on self first, then jrq with what ljw derives
   /// from _Right. Returns self for chaining.
   /// </summary>
   internal unsafe static std.eq* AssignEqContents(std.eq* self, std.eq* _Right)
   {
      itg((std.ju*)self);
      jrq((std.ju*)self, (std.ju*)ljw(_Right));
      return self;
   }

   /// <summary>
   /// Runs ith on self, then jrr with the value ljx derives from _Right, and returns self. Swapping
   /// the two calls would change what self ends up holding.
   /// </summary>
   internal unsafe static std.eo* AssignEoContents(std.eo* self, std.eo* _Right)
   {
      ith((std.jv*)self);
      jrr((std.jv*)self, (std.jv*)ljx(_Right));
      return self;
   }

   /// <summary>
   /// Same growth rule as ComputeGrowthForRecords, using jmv for oldCapacity and jgt for maxSize.
   /// Example: oldCapacity 4 gives geometric 6, so a request for 5 returns 6 and a request for 9
   /// returns 9.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForDataType(std.ei* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jmv(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jgt(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Hands the range and the allocator view from GetTbBegin to ReleaseDataTypeRange. That method's
   /// body is empty, so no per-element work is done for DataType elements.
   /// </summary>
   internal unsafe static void DestroyDataTypeRange(std.ei* self, EvviTix.ES.DataType* _First, EvviTix.ES.DataType* _Last)
   {
      ReleaseDataTypeRange(_First, _Last, GetTbBegin(self));
   }

   /// <summary>
   /// Copies the DataType range into _Dest through jrt, using the allocator view from GetTbBegin,
   /// and returns jrt's result.
   /// </summary>
   internal unsafe static EvviTix.ES.DataType* CopyDataTypeRange(std.ei* self, EvviTix.ES.DataType* _First, EvviTix.ES.DataType* _Last, EvviTix.ES.DataType* _Dest)
   {
      EvviTix.ES.DataType* ptr = jrt(_First, _Last, _Dest, GetTbBegin(self));
      return ptr;
   }

   /// <summary>
   /// Each DataType takes 4 bytes according to ComputeDataTypeAllocationSize, so 3 elements request
   /// 12 bytes. Counts above that method's limit reach kpt before any multiplication.
   /// </summary>
   internal unsafe static EvviTix.ES.DataType* AllocateDataTypes(std.tb* self, ulong _Count)
   {
      EvviTix.ES.DataType* result = (EvviTix.ES.DataType*)hbe(ComputeDataTypeAllocationSize(_Count));
      return result;
   }

   /// <summary>
   /// Frees _Count * 4 bytes, the same size AllocateDataTypes requested for that count. _Count must
   /// therefore be the count used when the block was allocated; for example, 5 elements free 20
   /// bytes.
   /// </summary>
   internal unsafe static void DeallocateDataTypes(std.tb* self, EvviTix.ES.DataType* _Ptr, ulong _Count)
   {
      hbf((void*)_Ptr, _Count * 4ul);
   }

   /// <summary>
   /// Runs iww on self, then jrv with the value ljz derives from _Right, and returns self so calls
   /// can chain.
   /// </summary>
   internal unsafe static std.sa* AssignSaContents(std.sa* self, std.sa* _Right)
   {
      iww((std.tc*)self);
      jrv((std.tc*)self, (std.tc*)ljz(_Right));
      return self;
   }

   /// <summary>
   /// Reads self's leading pointer field as a ViewRowTemplate pointer. No ownership changes and
   /// nothing is copied beyond the pointer value.
   /// </summary>
   internal unsafe static EvviTix.ES.Objects.ViewRowTemplate* ReadViewRowTemplatePointer(std.tc* self)
   {
      EvviTix.ES.Objects.ViewRowTemplate* result = *(EvviTix.ES.Objects.ViewRowTemplate**)self;
      return result;
   }

   /// <summary>
   /// Same leading-field read as ReadViewRowTemplatePointer, typed as a ViewRowSet pointer.
   /// </summary>
   internal unsafe static EvviTix.ES.Objects.ViewRowSet* ReadViewRowSetPointer(std.td* self)
   {
      EvviTix.ES.Objects.ViewRowSet* result = *(EvviTix.ES.Objects.ViewRowSet**)self;
      return result;
   }

   /// <summary>
   /// Same capacity rule, with jmy giving oldCapacity and jhf giving maxSize. Example: oldCapacity
   /// 2 gives geometric 3, so a request for 3 returns 3 and a request for 7 returns 7.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForBlock16A(std.sc* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jmy(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jhf(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Destroys the range through jrw with the allocator view from GetTeBegin. The matching copy
   /// below uses the same view.
   /// </summary>
   internal unsafe static void DestroyBlock16ARange(std.sc* self, std.rv* _First, std.rv* _Last)
   {
      jrw(_First, _Last, GetTeBegin(self));
   }

   /// <summary>
   /// Copies through jrx with GetTeBegin's allocator view and returns jrx's result.
   /// </summary>
   internal unsafe static std.rv* CopyBlock16ARange(std.sc* self, std.rv* _First, std.rv* _Last, std.rv* _Dest)
   {
      std.rv* ptr = jrx(_First, _Last, _Dest, GetTeBegin(self));
      return ptr;
   }

   /// <summary>
   /// The byte count comes from hby rather than an inline multiply. DeallocateBlock16A later frees
   /// _Count * 16 bytes for the same block.
   /// </summary>
   internal unsafe static std.rv* AllocateBlock16A(std.te* self, ulong _Count)
   {
      std.rv* result = (std.rv*)hbe(hby(_Count));
      return result;
   }

   /// <summary>
   /// Frees 16 bytes per element, so _Count 5 passes 80 to hbf.
   /// </summary>
   internal unsafe static void DeallocateBlock16A(std.te* self, std.rv* _Ptr, ulong _Count)
   {
      hbf((void*)_Ptr, _Count * 16ul);
   }

   /// <summary>
   /// Same capacity rule, with jnb and jho. Example: oldCapacity 6 gives geometric 9, so a request
   /// for 10 returns 10.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForBlock16B(std.en* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jnb(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jho(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Destroys the range through jry with the allocator view from GetTfBegin.
   /// </summary>
   internal unsafe static void DestroyBlock16BRange(std.en* self, std.eo* _First, std.eo* _Last)
   {
      jry(_First, _Last, GetTfBegin(self));
   }

   /// <summary>
   /// Copies through jrz with GetTfBegin's view. The same helper backs UninitializedCopyBlock16B.
   /// </summary>
   internal unsafe static std.eo* CopyBlock16BRange(std.en* self, std.eo* _First, std.eo* _Last, std.eo* _Dest)
   {
      std.eo* ptr = jrz(_First, _Last, _Dest, GetTfBegin(self));
      return ptr;
   }

   /// <summary>
   /// Sized by hby like the other 16-byte blocks. The matching DeallocateBlock16B frees _Count * 16
   /// bytes.
   /// </summary>
   internal unsafe static std.eo* AllocateBlock16B(std.tf* self, ulong _Count)
   {
      std.eo* result = (std.eo*)hbe(hby(_Count));
      return result;
   }

   /// <summary>
   /// _Count 3 hands 48 bytes to hbf.
   /// </summary>
   internal unsafe static void DeallocateBlock16B(std.tf* self, std.eo* _Ptr, ulong _Count)
   {
      hbf((void*)_Ptr, _Count * 16ul);
   }

   /// <summary>
   /// Same capacity rule, with jne and jhx. Example: oldCapacity 8 gives geometric 12, so a request
   /// for 9 returns 12.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForBlock16C(std.ep* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jne(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jhx(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Destroys the range through jsa with the allocator view from GetTgBegin.
   /// </summary>
   internal unsafe static void DestroyBlock16CRange(std.ep* self, std.eq* _First, std.eq* _Last)
   {
      jsa(_First, _Last, GetTgBegin(self));
   }

   /// <summary>
   /// Copies through jsb with GetTgBegin's view and returns jsb's result.
   /// </summary>
   internal unsafe static std.eq* CopyBlock16CRange(std.ep* self, std.eq* _First, std.eq* _Last, std.eq* _Dest)
   {
      std.eq* ptr = jsb(_First, _Last, _Dest, GetTgBegin(self));
      return ptr;
   }

   /// <summary>
   /// Sized by hby; freeing later passes _Count * 16 to hbf.
   /// </summary>
   internal unsafe static std.eq* AllocateBlock16C(std.tg* self, ulong _Count)
   {
      std.eq* result = (std.eq*)hbe(hby(_Count));
      return result;
   }

   /// <summary>
   /// _Count 2 hands 32 bytes to hbf.
   /// </summary>
   internal unsafe static void DeallocateBlock16C(std.tg* self, std.eq* _Ptr, ulong _Count)
   {
      hbf((void*)_Ptr, _Count * 16ul);
   }

   /// <summary>
   /// Same capacity rule, with jnh and jig. Example: oldCapacity 20 gives geometric 30, so a
   /// request for 25 returns 30 and a request for 31 returns 31.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForBlock16D(std.sd* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jnh(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jig(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Destroys the range through jsc with the allocator view from GetThBegin.
   /// </summary>
   internal unsafe static void DestroyBlock16DRange(std.sd* self, std.ck* _First, std.ck* _Last)
   {
      jsc(_First, _Last, GetThBegin(self));
   }

   /// <summary>
   /// Copies through jsd with GetThBegin's view.
   /// </summary>
   internal unsafe static std.ck* CopyBlock16DRange(std.sd* self, std.ck* _First, std.ck* _Last, std.ck* _Dest)
   {
      std.ck* ptr = jsd(_First, _Last, _Dest, GetThBegin(self));
      return ptr;
   }

   /// <summary>
   /// Sized by hby; DeallocateBlock16D frees 16 bytes per element.
   /// </summary>
   internal unsafe static std.ck* AllocateBlock16D(std.th* self, ulong _Count)
   {
      std.ck* result = (std.ck*)hbe(hby(_Count));
      return result;
   }

   /// <summary>
   /// _Count 4 hands 64 bytes to hbf.
   /// </summary>
   internal unsafe static void DeallocateBlock16D(std.th* self, std.ck* _Ptr, ulong _Count)
   {
      hbf((void*)_Ptr, _Count * 16ul);
   }

   /// <summary>
   /// Same capacity rule, with jnk and jio. Example: oldCapacity 1 gives geometric 1, so a request
   /// for 2 returns 2.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForColumnInfo(std.dv* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jnk(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jio(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Copies the ColumnInfo range through jse, passing the allocator view that msc derives from
   /// self, and returns jse's result.
   /// </summary>
   internal unsafe static EvviTix.ES.ColumnInfo* CopyColumnInfoRange(std.dv* self, EvviTix.ES.ColumnInfo* _First, EvviTix.ES.ColumnInfo* _Last, EvviTix.ES.ColumnInfo* _Dest)
   {
      EvviTix.ES.ColumnInfo* ptr = jse(_First, _Last, _Dest, msc(self));
      return ptr;
   }

   internal unsafe static std.he* PassThroughHePointer(std.he* self)
   {
      return self;
   }

   /// <summary>
   /// Runs gll on self, then jsf with the value lke derives from _Right, and returns self.
   /// </summary>
   internal unsafe static std.es* AssignEsContents(std.es* self, std.es* _Right)
   {
      gll((std.et*)self);
      jsf((std.et*)self, (std.et*)lke(_Right));
      return self;
   }

   /// <summary>
   /// Reads self's leading pointer field as a ViewEventListener pointer.
   /// </summary>
   internal unsafe static EvviTix.ES.Objects.ViewEventListener* ReadViewEventListenerPointer(std.ev* self)
   {
      EvviTix.ES.Objects.ViewEventListener* result = *(EvviTix.ES.Objects.ViewEventListener**)self;
      return result;
   }

   /// <summary>
   /// Passes both objects, viewed as std.ex, to jnm. Nothing is returned, so unlike the Assign
   /// methods this call cannot be chained.
   /// </summary>
   internal unsafe static void AssignJgState(std.jg* self, std.jg* _Right)
   {
      jnm((std.ex*)self, (std.ex*)_Right);
   }

   internal unsafe static void ClearExState(std.ex* self)
   {
      jnn(self);
   }

   /// <summary>
   /// Reads self's leading pointer field as a ViewCache pointer.
   /// </summary>
   internal unsafe static EvviTix.ES.Cache.ViewCache* ReadViewCachePointer(std.lb* self)
   {
      EvviTix.ES.Cache.ViewCache* result = *(EvviTix.ES.Cache.ViewCache**)self;
      return result;
   }

   /// <summary>
   /// Same capacity rule, with jnp and jja. Example: oldCapacity 100 gives geometric 150, so a
   /// request for 120 returns 150.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForViewTriggerDefn(std.fa* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jnp(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jja(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Copies through jsg, passing the allocator view that ToBaseHandleCopy derives from self.
   /// </summary>
   internal unsafe static EvviTix.ES.Definitions.ViewTriggerDefn* CopyViewTriggerDefnRange(std.fa* self, EvviTix.ES.Definitions.ViewTriggerDefn* _First, EvviTix.ES.Definitions.ViewTriggerDefn* _Last, EvviTix.ES.Definitions.ViewTriggerDefn* _Dest)
   {
      EvviTix.ES.Definitions.ViewTriggerDefn* ptr = jsg(_First, _Last, _Dest, ToBaseHandleCopy(self));
      return ptr;
   }

   internal unsafe static std.ia* PassThroughIaPointer(std.ia* self)
   {
      return self;
   }

   /// <summary>
   /// Same capacity rule, with jns and jji. Example: oldCapacity 3 gives geometric 4, so a request
   /// for 4 returns 4.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForViewMappingDefn(std.fb* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jns(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jji(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Copies through jsh with the allocator view from ToMappingBaseCopy.
   /// </summary>
   internal unsafe static EvviTix.ES.Definitions.ViewMappingDefn* CopyViewMappingDefnRange(std.fb* self, EvviTix.ES.Definitions.ViewMappingDefn* _First, EvviTix.ES.Definitions.ViewMappingDefn* _Last, EvviTix.ES.Definitions.ViewMappingDefn* _Dest)
   {
      EvviTix.ES.Definitions.ViewMappingDefn* ptr = jsh(_First, _Last, _Dest, ToMappingBaseCopy(self));
      return ptr;
   }

   internal unsafe static std.ib* PassThroughIbPointer(std.ib* self)
   {
      return self;
   }

   /// <summary>
   /// Same capacity rule, with jnv and jjq. Example: oldCapacity 12 gives geometric 18, so a
   /// request for 30 returns 30.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForViewColumnDefn(std.fc* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jnv(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jjq(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Copies through jsi with the allocator view from ToColumnBaseCopy.
   /// </summary>
   internal unsafe static EvviTix.ES.Definitions.ViewColumnDefn* CopyViewColumnDefnRange(std.fc* self, EvviTix.ES.Definitions.ViewColumnDefn* _First, EvviTix.ES.Definitions.ViewColumnDefn* _Last, EvviTix.ES.Definitions.ViewColumnDefn* _Dest)
   {
      EvviTix.ES.Definitions.ViewColumnDefn* ptr = jsi(_First, _Last, _Dest, ToColumnBaseCopy(self));
      return ptr;
   }

   internal unsafe static std.ic* PassThroughIcPointer(std.ic* self)
   {
      return self;
   }

   /// <summary>
   /// Same capacity rule, with jny and jjy. Example: oldCapacity 5 gives geometric 7, so a request
   /// for 6 returns 7.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForViewRowDefn(std.fd* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jny(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jjy(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Copies through jsj with the allocator view from ToRowBaseCopy.
   /// </summary>
   internal unsafe static EvviTix.ES.Definitions.ViewRowDefn* CopyViewRowDefnRange(std.fd* self, EvviTix.ES.Definitions.ViewRowDefn* _First, EvviTix.ES.Definitions.ViewRowDefn* _Last, EvviTix.ES.Definitions.ViewRowDefn* _Dest)
   {
      EvviTix.ES.Definitions.ViewRowDefn* ptr = jsj(_First, _Last, _Dest, ToRowBaseCopy(self));
      return ptr;
   }

   internal unsafe static std.id* PassThroughIdPointer(std.id* self)
   {
      return self;
   }

   /// <summary>
   /// Same capacity rule, with job and jkg. Example: oldCapacity 0 gives geometric 0, so any
   /// positive request is returned as is.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForViewTitleDefn(std.fe* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = job(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jkg(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Copies through jsk with the allocator view from ToTitleBaseCopy.
   /// </summary>
   internal unsafe static EvviTix.ES.Definitions.ViewTitleDefn* CopyViewTitleDefnRange(std.fe* self, EvviTix.ES.Definitions.ViewTitleDefn* _First, EvviTix.ES.Definitions.ViewTitleDefn* _Last, EvviTix.ES.Definitions.ViewTitleDefn* _Dest)
   {
      EvviTix.ES.Definitions.ViewTitleDefn* ptr = jsk(_First, _Last, _Dest, ToTitleBaseCopy(self));
      return ptr;
   }

   internal unsafe static std.ie* PassThroughIePointer(std.ie* self)
   {
      return self;
   }

   /// <summary>
   /// Runs ims on self, then jsl with the value lkf derives from _Right, and returns self.
   /// </summary>
   internal unsafe static std.dq* AssignDqContents(std.dq* self, std.dq* _Right)
   {
      ims((std.dr*)self);
      jsl((std.dr*)self, (std.dr*)lkf(_Right));
      return self;
   }

   /// <summary>
   /// Same capacity rule, with joe and jkp. Example: oldCapacity 16 gives geometric 24, so a
   /// request for 17 returns 24.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForExpression(std.dp* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = joe(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jkp(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// The elements are hsql.Expr pointers. The range copy through jsm moves pointer values only,
   /// using the allocator view from ToExprBase.
   /// </summary>
   internal unsafe static hsql.Expr** CopyExpressionRange(std.dp* self, hsql.Expr** _First, hsql.Expr** _Last, hsql.Expr** _Dest)
   {
      hsql.Expr** ptr = jsm(_First, _Last, _Dest, ToExprBase(self));
      return ptr;
   }

   /// <summary>
   /// The byte count for the pointer array comes from hbr, a different size helper from the hby
   /// used for the 16-byte blocks.
   /// </summary>
   internal unsafe static hsql.Expr** AllocateExpressions(std.ti* self, ulong _Count)
   {
      hsql.Expr** result = (hsql.Expr**)hbe(hbr(_Count));
      return result;
   }

   internal unsafe static std.ti* PassThroughTiPointer(std.ti* self)
   {
      return self;
   }

   /// <summary>
   /// Runs iti on self, then jsn with the value lkh derives from _Right, and returns self.
   /// </summary>
   internal unsafe static std.se* AssignSeContents(std.se* self, std.se* _Right)
   {
      iti((std.ss*)self);
      jsn((std.ss*)self, (std.ss*)lkh(_Right));
      return self;
   }

   /// <summary>
   /// Reads self's leading pointer field as a ViewStructuredRow pointer.
   /// </summary>
   internal unsafe static EvviTix.ES.Objects.ViewStructuredRow* ReadViewStructuredRowPointer(std.ss* self)
   {
      EvviTix.ES.Objects.ViewStructuredRow* result = *(EvviTix.ES.Objects.ViewStructuredRow**)self;
      return result;
   }

   /// <summary>
   /// Same capacity rule, with joh and jla. Example: oldCapacity 7 gives geometric 10, so a request
   /// for 11 returns 11.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForBlock16E(std.sf* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = joh(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jla(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Destroys the range through jso with the allocator view from ToSegmentBase.
   /// </summary>
   internal unsafe static void DestroyBlock16ERange(std.sf* self, std.se* _First, std.se* _Last)
   {
      jso(_First, _Last, ToSegmentBase(self));
   }

   /// <summary>
   /// Copies through jsp with the same ToSegmentBase view used for destruction.
   /// </summary>
   internal unsafe static std.se* CopyBlock16ERange(std.sf* self, std.se* _First, std.se* _Last, std.se* _Dest)
   {
      std.se* ptr = jsp(_First, _Last, _Dest, ToSegmentBase(self));
      return ptr;
   }

   /// <summary>
   /// Sized by hby; DeallocateBlock16E frees 16 bytes per element.
   /// </summary>
   internal unsafe static std.se* AllocateBlock16E(std.tj* self, ulong _Count)
   {
      std.se* result = (std.se*)hbe(hby(_Count));
      return result;
   }

   /// <summary>
   /// _Count 6 hands 96 bytes to hbf.
   /// </summary>
   internal unsafe static void DeallocateBlock16E(std.tj* self, std.se* _Ptr, ulong _Count)
   {
      hbf((void*)_Ptr, _Count * 16ul);
   }

   /// <summary>
   /// Same capacity rule, with jok and jlj. Example: oldCapacity 10 gives geometric 15, so a
   /// request for 15 returns 15.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForBlock16F(std.sg* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jok(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jlj(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Destroys the range through jsq with the allocator view from ToSpanBase.
   /// </summary>
   internal unsafe static void DestroyBlock16FRange(std.sg* self, std.ru* _First, std.ru* _Last)
   {
      jsq(_First, _Last, ToSpanBase(self));
   }

   /// <summary>
   /// Copies through jsr with the ToSpanBase view.
   /// </summary>
   internal unsafe static std.ru* CopyBlock16FRange(std.sg* self, std.ru* _First, std.ru* _Last, std.ru* _Dest)
   {
      std.ru* ptr = jsr(_First, _Last, _Dest, ToSpanBase(self));
      return ptr;
   }

   /// <summary>
   /// Sized by hby; DeallocateBlock16F frees 16 bytes per element.
   /// </summary>
   internal unsafe static std.ru* AllocateBlock16F(std.tk* self, ulong _Count)
   {
      std.ru* result = (std.ru*)hbe(hby(_Count));
      return result;
   }

   /// <summary>
   /// _Count 1 hands 16 bytes to hbf.
   /// </summary>
   internal unsafe static void DeallocateBlock16F(std.tk* self, std.ru* _Ptr, ulong _Count)
   {
      hbf((void*)_Ptr, _Count * 16ul);
   }

   /// <summary>
   /// Same capacity rule, with jon and jls. Example: oldCapacity 40 gives geometric 60, so a
   /// request for 61 returns 61.
   /// </summary>
   internal unsafe static ulong ComputeGrowthForBlock16G(std.sh* self, ulong _Newsize)
   {
      ulong result;
      ulong oldCapacity = jon(self);
      ulong geometric = oldCapacity + oldCapacity / 2ul;
      ulong maxSize = jls(self);
      bool overflow = oldCapacity > maxSize - oldCapacity / 2ul;
      if (overflow)
      {
         result = maxSize;
      }
      else
      {
         if (geometric < _Newsize)
         {
            result = _Newsize;
         }
         else
         {
            result = geometric;
         }
      }
      return result;
   }

   /// <summary>
   /// Destroys the range through jss with the allocator view from ToSliceBase.
   /// </summary>
   internal unsafe static void DestroyBlock16GRange(std.sh* self, std.rw* _First, std.rw* _Last)
   {
      jss(_First, _Last, ToSliceBase(self));
   }

   /// <summary>
   /// Copies through jst with the ToSliceBase view.
   /// </summary>
   internal unsafe static std.rw* CopyBlock16GRange(std.sh* self, std.rw* _First, std.rw* _Last, std.rw* _Dest)
   {
      std.rw* ptr = jst(_First, _Last, _Dest, ToSliceBase(self));
      return ptr;
   }

   /// <summary>
   /// Sized by hby; DeallocateBlock16G frees 16 bytes per element.
   /// </summary>
   internal unsafe static std.rw* AllocateBlock16G(std.tl* self, ulong _Count)
   {
      std.rw* result = (std.rw*)hbe(hby(_Count));
      return result;
   }

   /// <summary>
   /// _Count 10 hands 160 bytes to hbf.
   /// </summary>
   internal unsafe static void DeallocateBlock16G(std.tl* self, std.rw* _Ptr, ulong _Count)
   {
      hbf((void*)_Ptr, _Count * 16ul);
   }

   /// <summary>
   /// Views self as std._Ref_count_base and passes it to gfa.
   /// </summary>
   internal unsafe static void ReleaseRefCountBase(std.uq* self)
   {
      gfa((std._Ref_count_base*)self);
   }

   /// <summary>
   /// A plain cast with no address adjustment, so the std.rp view starts at the same byte as the
   /// std.sy object.
   /// </summary>
   internal unsafe static std.rp* ConvertSyToRp(std.sy* self)
   {
      std.rp* result = (std.rp*)self;
      return result;
   }

   /// <summary>
   /// Reaches the allocator view in two steps: a cast to std.tm, then ConvertTmToSz, which is
   /// itself a plain cast.
   /// </summary>
   internal unsafe static std.sz* ConvertRyToSz(std.ry* self)
   {
      std.sz* result = ConvertTmToSz((std.tm*)self);
      return result;
   }

   /// <summary>
   /// The std.cy tag only selects this overload and is never read. jrn's returned pointer is
   /// discarded, unlike in CopyRecordRange.
   /// </summary>
   internal unsafe static void UninitializedCopyRecords(std.ry* self, std.rs* _First, std.rs* _Last, std.rs* _Dest, std.cy tag)
   {
      jrn(_First, _Last, _Dest, GetSzBegin(self));
   }

   /// <summary>
   /// Same constant as ComputeRecordAllocationSize uses. 461168601842738790 * 40 =
   /// 18446744073709551600, which fits in a ulong, so no accepted count can wrap the record byte
   /// count.
   /// </summary>
   internal unsafe static ulong GetMaxRecordCount(std.sz* allocator)
   {
      ulong maxCount = 461168601842738790ul;
      return maxCount;
   }

   /// <summary>
   /// Casts to std.tn, then ConvertTnToTb casts again; neither step moves the address.
   /// </summary>
   internal unsafe static std.tb* ConvertDataTypeToTb(std.ei* self)
   {
      std.tb* result = ConvertTnToTb((std.tn*)self);
      return result;
   }

   /// <summary>
   /// Tag unused; runs the same jrt copy as CopyDataTypeRange and drops its result.
   /// </summary>
   internal unsafe static void UninitializedCopyDataTypes(std.ei* self, EvviTix.ES.DataType* _First, EvviTix.ES.DataType* _Last, EvviTix.ES.DataType* _Dest, std.cy tag)
   {
      jrt(_First, _Last, _Dest, GetTbBegin(self));
   }

   /// <summary>
   /// Same constant as ComputeDataTypeAllocationSize. 4611686018427387903 * 4 =
   /// 18446744073709551612, just under 2^64, so the 4-byte multiply cannot wrap for accepted
   /// counts.
   /// </summary>
   internal unsafe static ulong GetMaxDataTypeCount(std.tb* allocator)
   {
      ulong maxCount = 4611686018427387903ul;
      return maxCount;
   }

   /// <summary>
   /// Casts through std.to and ConvertToToTe to reach the allocator view.
   /// </summary>
   internal unsafe static std.te* ConvertBlock16APointer(std.sc* self)
   {
      std.te* result = ConvertToToTe((std.to*)self);
      return result;
   }

   /// <summary>
   /// Tag unused; the same jrx copy as CopyBlock16ARange with its result dropped.
   /// </summary>
   internal unsafe static void UninitializedCopyBlock16A(std.sc* self, std.rv* _First, std.rv* _Last, std.rv* _Dest, std.cy tag)
   {
      jrx(_First, _Last, _Dest, GetTeBegin(self));
   }

   /// <summary>
   /// 1152921504606846975 * 16 = 18446744073709551600, so the _Count * 16 passed to hbf stays in
   /// range for any count up to this limit.
   /// </summary>
   internal unsafe static ulong GetMaxBlock16ACount(std.te* allocator)
   {
      ulong maxCount = 1152921504606846975ul;
      return maxCount;
   }

   /// <summary>
   /// Casts through std.tp and ConvertTpToTf.
   /// </summary>
   internal unsafe static std.tf* ConvertBlock16BPointer(std.en* self)
   {
      std.tf* result = ConvertTpToTf((std.tp*)self);
      return result;
   }

   /// <summary>
   /// Tag unused; jrz result dropped.
   /// </summary>
   internal unsafe static void UninitializedCopyBlock16B(std.en* self, std.eo* _First, std.eo* _Last, std.eo* _Dest, std.cy tag)
   {
      jrz(_First, _Last, _Dest, GetTfBegin(self));
   }

   /// <summary>
   /// Same limit as GetMaxBlock16ACount, matching the 16-byte element size.
   /// </summary>
   internal unsafe static ulong GetMaxBlock16BCount(std.tf* allocator)
   {
      ulong maxCount = 1152921504606846975ul;
      return maxCount;
   }

   /// <summary>
   /// Casts through std.tq and ConvertTqToTg.
   /// </summary>
   internal unsafe static std.tg* ConvertBlock16CPointer(std.ep* self)
   {
      std.tg* result = ConvertTqToTg((std.tq*)self);
      return result;
   }

   /// <summary>
   /// Tag unused; jsb result dropped.
   /// </summary>
   internal unsafe static void UninitializedCopyBlock16C(std.ep* self, std.eq* _First, std.eq* _Last, std.eq* _Dest, std.cy tag)
   {
      jsb(_First, _Last, _Dest, GetTgBegin(self));
   }

   /// <summary>
   /// Same 16-byte limit as the other Block16 kinds.
   /// </summary>
   internal unsafe static ulong GetMaxBlock16CCount(std.tg* allocator)
   {
      ulong maxCount = 1152921504606846975ul;
      return maxCount;
   }

   /// <summary>
   /// Casts through std.tr and ConvertTrToTh.
   /// </summary>
   internal unsafe static std.th* ConvertBlock16DPointer(std.sd* self)
   {
      std.th* result = ConvertTrToTh((std.tr*)self);
      return result;
   }

   /// <summary>
   /// Tag unused; jsd result dropped.
   /// </summary>
   internal unsafe static void UninitializedCopyBlock16D(std.sd* self, std.ck* _First, std.ck* _Last, std.ck* _Dest, std.cy tag)
   {
      jsd(_First, _Last, _Dest, GetThBegin(self));
   }

   /// <summary>
   /// Same 16-byte limit as the other Block16 kinds.
   /// </summary>
   internal unsafe static ulong GetMaxBlock16DCount(std.th* allocator)
   {
      ulong maxCount = 1152921504606846975ul;
      return maxCount;
   }

   /// <summary>
   /// Tag unused; the same jse copy with msc's view as CopyColumnInfoRange, with the result
   /// dropped.
   /// </summary>
   internal unsafe static void UninitializedCopyColumnInfos(std.dv* self, EvviTix.ES.ColumnInfo* _First, EvviTix.ES.ColumnInfo* _Last, EvviTix.ES.ColumnInfo* _Dest, std.cy tag)
   {
      jse(_First, _Last, _Dest, msc(self));
   }

   /// <summary>
   /// Returns a fixed limit; the allocator argument is not read.
   /// </summary>
   internal unsafe static ulong GetMaxHeCount(std.he* allocator)
   {
      ulong maxCount = 128102389400760775ul;
      return maxCount;
   }

   /// <summary>
   /// Uses jqp, not the jsg that CopyViewTriggerDefnRange calls, although both receive the view
   /// from ToBaseHandleCopy. The std.cx tag selects this path.
   /// </summary>
   internal unsafe static void UninitializedCopyViewTriggerDefns(std.fa* self, EvviTix.ES.Definitions.ViewTriggerDefn* _First, EvviTix.ES.Definitions.ViewTriggerDefn* _Last, EvviTix.ES.Definitions.ViewTriggerDefn* _Dest, std.cx tag)
   {
      jqp(_First, _Last, _Dest, ToBaseHandleCopy(self));
   }

   /// <summary>
   /// Fixed limit; the allocator argument is not read.
   /// </summary>
   internal unsafe static ulong GetMaxIaCount(std.ia* allocator)
   {
      ulong maxCount = 329406144173384850ul;
      return maxCount;
   }

   /// <summary>
   /// Uses jqq rather than the jsh of CopyViewMappingDefnRange, with the same ToMappingBaseCopy
   /// view.
   /// </summary>
   internal unsafe static void UninitializedCopyViewMappingDefns(std.fb* self, EvviTix.ES.Definitions.ViewMappingDefn* _First, EvviTix.ES.Definitions.ViewMappingDefn* _Last, EvviTix.ES.Definitions.ViewMappingDefn* _Dest, std.cx tag)
   {
      jqq(_First, _Last, _Dest, ToMappingBaseCopy(self));
   }

   /// <summary>
   /// Fixed limit; the allocator argument is not read.
   /// </summary>
   internal unsafe static ulong GetMaxIbCount(std.ib* allocator)
   {
      ulong maxCount = 67818912035696880ul;
      return maxCount;
   }

   /// <summary>
   /// Uses jqr rather than the jsi of CopyViewColumnDefnRange, with the same ToColumnBaseCopy view.
   /// </summary>
   internal unsafe static void UninitializedCopyViewColumnDefns(std.fc* self, EvviTix.ES.Definitions.ViewColumnDefn* _First, EvviTix.ES.Definitions.ViewColumnDefn* _Last, EvviTix.ES.Definitions.ViewColumnDefn* _Dest, std.cx tag)
   {
      jqr(_First, _Last, _Dest, ToColumnBaseCopy(self));
   }

   /// <summary>
   /// Fixed limit; the allocator argument is not read.
   /// </summary>
   internal unsafe static ulong GetMaxIcCount(std.ic* allocator)
   {
      ulong maxCount = 49060489557738169ul;
      return maxCount;
   }

   /// <summary>
   /// Uses jqs rather than the jsj of CopyViewRowDefnRange, with the same ToRowBaseCopy view.
   /// </summary>
   internal unsafe static void UninitializedCopyViewRowDefns(std.fd* self, EvviTix.ES.Definitions.ViewRowDefn* _First, EvviTix.ES.Definitions.ViewRowDefn* _Last, EvviTix.ES.Definitions.ViewRowDefn* _Dest, std.cx tag)
   {
      jqs(_First, _Last, _Dest, ToRowBaseCopy(self));
   }

   /// <summary>
   /// Fixed limit; the allocator argument is not read.
   /// </summary>
   internal unsafe static ulong GetMaxIdCount(std.id* allocator)
   {
      ulong maxCount = 48038396025285290ul;
      return maxCount;
   }

   /// <summary>
   /// Uses jqt rather than the jsk of CopyViewTitleDefnRange, with the same ToTitleBaseCopy view.
   /// </summary>
   internal unsafe static void UninitializedCopyViewTitleDefns(std.fe* self, EvviTix.ES.Definitions.ViewTitleDefn* _First, EvviTix.ES.Definitions.ViewTitleDefn* _Last, EvviTix.ES.Definitions.ViewTitleDefn* _Dest, std.cx tag)
   {
      jqt(_First, _Last, _Dest, ToTitleBaseCopy(self));
   }

   /// <summary>
   /// Fixed limit; the allocator argument is not read.
   /// </summary>
   internal unsafe static ulong GetMaxIeCount(std.ie* allocator)
   {
      ulong maxCount = 50127021939428129ul;
      return maxCount;
   }

   /// <summary>
   /// Casts through std.ts and ConvertTsToTi to reach the expression allocator view.
   /// </summary>
   internal unsafe static std.ti* ConvertExpressionPointer(std.dp* self)
   {
      std.ti* result = ConvertTsToTi((std.ts*)self);
      return result;
   }

   /// <summary>
   /// Tag unused; the same jsm copy as CopyExpressionRange with its result dropped.
   /// </summary>
   internal unsafe static void UninitializedCopyExpressions(std.dp* self, hsql.Expr** _First, hsql.Expr** _Last, hsql.Expr** _Dest, std.cy tag)
   {
      jsm(_First, _Last, _Dest, ToExprBase(self));
   }

   /// <summary>
   /// Fixed limit for the expression pointer array; the allocator argument is not read.
   /// </summary>
   internal unsafe static ulong GetMaxExpressionCount(std.ti* allocator)
   {
      ulong maxCount = 2305843009213693951ul;
      return maxCount;
   }

   /// <summary>
   /// Casts through std.tt and ConvertTtToTj.
   /// </summary>
   internal unsafe static std.tj* ConvertBlock16EPointer(std.sf* self)
   {
      std.tj* result = ConvertTtToTj((std.tt*)self);
      return result;
   }

   /// <summary>
   /// Tag unused; jsp result dropped.
   /// </summary>
   internal unsafe static void UninitializedCopyBlock16E(std.sf* self, std.se* _First, std.se* _Last, std.se* _Dest, std.cy tag)
   {
      jsp(_First, _Last, _Dest, ToSegmentBase(self));
   }

   /// <summary>
   /// Same 16-byte limit as the other Block16 kinds.
   /// </summary>
   internal unsafe static ulong GetMaxBlock16ECount(std.tj* allocator)
   {
      ulong maxCount = 1152921504606846975ul;
      return maxCount;
   }

   /// <summary>
   /// Casts through std.tu and ConvertTuToTk.
   /// </summary>
   internal unsafe static std.tk* ConvertBlock16FPointer(std.sg* self)
   {
      std.tk* result = ConvertTuToTk((std.tu*)self);
      return result;
   }

   /// <summary>
   /// Tag unused; jsr result dropped.
   /// </summary>
   internal unsafe static void UninitializedCopyBlock16F(std.sg* self, std.ru* _First, std.ru* _Last, std.ru* _Dest, std.cy tag)
   {
      jsr(_First, _Last, _Dest, ToSpanBase(self));
   }

   /// <summary>
   /// Same 16-byte limit as the other Block16 kinds.
   /// </summary>
   internal unsafe static ulong GetMaxBlock16FCount(std.tk* allocator)
   {
      ulong maxCount = 1152921504606846975ul;
      return maxCount;
   }

   /// <summary>
   /// Casts through std.tv and ConvertTvToTl.
   /// </summary>
   internal unsafe static std.tl* ConvertBlock16GPointer(std.sh* self)
   {
      std.tl* result = ConvertTvToTl((std.tv*)self);
      return result;
   }

   /// <summary>
   /// Tag unused; jst result dropped.
   /// </summary>
   internal unsafe static void UninitializedCopyBlock16G(std.sh* self, std.rw* _First, std.rw* _Last, std.rw* _Dest, std.cy tag)
   {
      jst(_First, _Last, _Dest, ToSliceBase(self));
   }

   /// <summary>
   /// Same 16-byte limit as the other Block16 kinds.
   /// </summary>
   internal unsafe static ulong GetMaxBlock16GCount(std.tl* allocator)
   {
      ulong maxCount = 1152921504606846975ul;
      return maxCount;
   }

   /// <summary>
   /// This group and the later ConvertTs, Tt, Tu and Tv methods are bare casts that keep the
   /// address. They only give each allocator call the parameter type it expects.
   /// </summary>
   internal unsafe static std.sz* ConvertTmToSz(std.tm* self)
   {
      std.sz* result = (std.sz*)self;
      return result;
   }

   internal unsafe static std.tb* ConvertTnToTb(std.tn* self)
   {
      std.tb* result = (std.tb*)self;
      return result;
   }

   internal unsafe static std.te* ConvertToToTe(std.to* self)
   {
      std.te* result = (std.te*)self;
      return result;
   }

   internal unsafe static std.tf* ConvertTpToTf(std.tp* self)
   {
      std.tf* result = (std.tf*)self;
      return result;
   }

   internal unsafe static std.tg* ConvertTqToTg(std.tq* self)
   {
      std.tg* result = (std.tg*)self;
      return result;
   }

   internal unsafe static std.th* ConvertTrToTh(std.tr* self)
   {
      std.th* result = (std.th*)self;
      return result;
   }

   /// <summary>
   /// The U1 attribute marshals the result as a single byte.
   /// </summary>
   [return: MarshalAs(UnmanagedType.U1)]
   internal unsafe static bool IsSentinelNode(std.ex* self)
   {
      // True only when ivc returns the very address that was passed in; any other address yields
      // false.
      bool result = ivc(self) == self;
      return result;
   }

   /// <summary>
   /// Calls jop with zero and returns the same pointer so callers can chain on it.
   /// </summary>
   internal unsafe static std.ex* ResetListHead(std.ex* self)
   {
      jop(self, 0L);
      return self;
   }

   internal unsafe static std.ti* ConvertTsToTi(std.ts* self)
   {
      std.ti* result = (std.ti*)self;
      return result;
   }

   internal unsafe static std.tj* ConvertTtToTj(std.tt* self)
   {
      std.tj* result = (std.tj*)self;
      return result;
   }

   internal unsafe static std.tk* ConvertTuToTk(std.tu* self)
   {
      std.tk* result = (std.tk*)self;
      return result;
   }

   internal unsafe static std.tl* ConvertTvToTl(std.tv* self)
   {
      std.tl* result = (std.tl*)self;
      return result;
   }

   [return: MarshalAs(UnmanagedType.U1)]
   internal unsafe static bool IsBxMatch(sbyte* _Left, std.NativeString* _Right)
   {
      // The arguments reach hfl in swapped order, _Right first and _Left second. Callers must not
      // assume hfl's parameters follow this method's order.
      bool result = hfl(_Right, _Left);
      return result;
   }

   internal unsafe static void ReleaseRecords(std.sz* _Al, std.rs* _Ptr)
   {
      // _Al is ignored. Flags 0 makes ReleaseRecordsStorage run ReleaseBxHandle without freeing
      // the 40-byte block, so that memory stays with its owner.
      ReleaseRecordsStorage(_Ptr, 0u);
   }

   internal unsafe static std.sy* ConstructPointerFromViewDefn(std.sy* self, std._One_then_variadic_args_t tag, std.rp* _Val1, EvviTix.ES.Definitions.ViewDefn** _Vals)
   {
      // The tag only picks this overload. lln receives _Val1 before anything is written to self.
      lln(_Val1);
      *(long*)self = *(long*)llo(_Vals);
      return self;
   }

   internal unsafe static void DestroyViewEventListener(EvviTix.ES.Objects.ViewEventListener* _Obj)
   {
      // Flags 0 runs only the listener teardown; its 64 bytes are not freed here.
      DeleteViewEventListener(_Obj, 0u);
   }

   internal unsafe static void DestroyDataTypeStorage(std.ei* _Obj)
   {
      // Flags 0 runs DestroyDataTypeStorageCore without freeing the 24-byte object.
      DeleteDataTypeStorage(_Obj, 0u);
   }

   internal unsafe static void DestroyJsonValue(rapidjson.ScanContext* _Obj)
   {
      // Flags 0 runs gjd only; the 64 bytes stay allocated.
      DeleteJsonValue(_Obj, 0u);
   }

   /// <summary>
   /// Byte size for a record block, at 40 bytes per record. Counts above the limit call kpt first.
   /// Example: _Count 3 gives 120, and the limit keeps the product inside a ulong.
   /// </summary>
   internal static ulong ComputeRecordAllocationSize(ulong _Count)
   {
      ulong result;
      ulong maxCount = 461168601842738790ul;
      bool tooLarge = _Count > maxCount;
      if (tooLarge)
      {
         kpt();
      }
      result = _Count * 40ul;
      return result;
   }

   /// <summary>
   /// The body is empty, so ranges passed from DestroyDataTypeRange need no per-element release.
   /// </summary>
   internal unsafe static void ReleaseDataTypeRange(EvviTix.ES.DataType* _First, EvviTix.ES.DataType* _Last, std.tb* _Al)
   {
   }

   /// <summary>
   /// 4 bytes per DataType. Example: _Count 10 gives 40. Counts above the limit call kpt before the
   /// multiply.
   /// </summary>
   internal static ulong ComputeDataTypeAllocationSize(ulong _Count)
   {
      ulong result;
      ulong maxCount = 4611686018427387903ul;
      bool tooLarge = _Count > maxCount;
      if (tooLarge)
      {
         kpt();
      }
      result = _Count * 4ul;
      return result;
   }

   /// <summary>
   /// Passes the row, viewed as its ObjectBase part, to ggg.
   /// </summary>
   internal unsafe static void DestroyViewRow(EvviTix.ES.Objects.ViewRow* _P)
   {
      ggg((EvviTix.ES.Objects.ObjectBase*)_P);
   }

   /// <summary>
   /// Views the adapter as std.vr and hands it to CastToEw.
   /// </summary>
   internal unsafe static void DestroyViewAdapter(std.va* _Temporary)
   {
      CastToEw((std.vr*)_Temporary);
   }

   /// <summary>
   /// Runs ReleaseBxHandle first. Only when the lowest flag bit is set is the 40-byte block
   /// returned with delete. The pointer comes back either way, but with that bit set it no longer
   /// points at live memory.
   /// </summary>
   internal unsafe static void* ReleaseRecordsStorage(std.rs* self, uint flags)
   {
      ReleaseBxHandle(self);
      if ((flags & 1u) != 0u)
      {
         delete(self, 40ul);
      }
      void* result = (void*)self;
      return result;
   }

   /// <summary>
   /// Runs the core teardown, then frees 64 bytes only if the lowest flag bit is set. Flags 1
   /// destroys and frees; flags 0 only destroys.
   /// </summary>
   internal unsafe static void* DeleteViewEventListener(EvviTix.ES.Objects.ViewEventListener* self, uint flags)
   {
      DestroyViewEventListenerCore(self);
      if ((flags & 1u) != 0u)
      {
         delete(self, 64ul);
      }
      void* result = (void*)self;
      return result;
   }

   /// <summary>
   /// Same flag rule with a 24-byte object: the teardown always runs, and the delete happens only
   /// for odd flags.
   /// </summary>
   internal unsafe static void* DeleteDataTypeStorage(std.ei* self, uint flags)
   {
      DestroyDataTypeStorageCore(self);
      if ((flags & 1u) != 0u)
      {
         delete(self, 24ul);
      }
      void* result = (void*)self;
      return result;
   }

   /// <summary>
   /// gjd always runs first; the 64-byte delete happens only when the lowest flag bit is set.
   /// </summary>
   internal unsafe static void* DeleteJsonValue(rapidjson.ScanContext* self, uint flags)
   {
      gjd(self);
      if ((flags & 1u) != 0u)
      {
         delete(self, 64ul);
      }
      void* result = (void*)self;
      return result;
   }

   internal unsafe static void DestroyViewEventListenerCore(EvviTix.ES.Objects.ViewEventListener* self)
   {
      // Treats the listener as std.jg for DisposeExState, so its leading bytes must be laid out as
      // a std.jg.
      DisposeExState((std.jg*)self);
   }

   /// <summary>
   /// Teardown step used by DeleteDataTypeStorage; it forwards to jvu and frees no memory itself.
   /// </summary>
   internal unsafe static void DestroyDataTypeStorageCore(std.ei* self)
   {
      jvu(self);
   }

   /// <summary>
   /// Forwards to jvv; no memory is released here.
   /// </summary>
   internal unsafe static void DestroyViewQueueStorage(std.vq* self)
   {
      jvv(self);
   }

   /// <summary>
   /// Forwards to jvw; Block16A element memory is freed only through DeallocateBlock16A.
   /// </summary>
   internal unsafe static void DestroyBlock16AStorage(std.sc* self)
   {
      jvw(self);
   }

   /// <summary>
   /// Forwards to jvx; DeallocateBlock16B is the separate path for freeing memory.
   /// </summary>
   internal unsafe static void DestroyBlock16BStorage(std.en* self)
   {
      jvx(self);
   }

   /// <summary>
   /// Forwards to jvy; DeallocateBlock16C is the separate path for freeing memory.
   /// </summary>
   internal unsafe static void DestroyBlock16CStorage(std.ep* self)
   {
      jvy(self);
   }

   /// <summary>
   /// Forwards to jvz; DeallocateBlock16D is the separate path for freeing memory.
   /// </summary>
   internal unsafe static void DestroyBlock16DStorage(std.sd* self)
   {
      jvz(self);
   }
}
