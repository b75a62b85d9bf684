/*
 * Static Module1 helpers that manage native memory and the module's startup and unload. Allocation
 * helpers size blocks, build elements of fixed sizes and copy or move ranges through native
 * routines. Destroy helpers run a cleanup routine and free a fixed-size block only when bit 0 of
 * flags is set. LoadCppModule counts loads in gdm, while OnUnloadEvent and ReleaseAfterFailure
 * undo that count and run kof on the last one. Error text lives in a GCHandle stored in a handle's
 * first 8 bytes, and a reference-counted lock guards the exit-list setup.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using EvviTix.ES.Cache;
using EvviTix.ES.Definitions;
using EvviTix.ES.TM1API;

internal partial class Module1
{
    /// <summary>
    /// Returns _Count * 160, with 115292150460684697 as the largest count whose product fits a
    /// ulong. 115292150460684697 * 160 = 18446744073709551520, while one more gives
    /// 18446744073709551680, which is above 18446744073709551615. Larger counts call kpt first.
    /// </summary>
    internal static ulong ComputeByteCount(ulong _Count)
    {
        if (_Count > 115292150460684697UL)
        {
            kpt();
        }
        return _Count * 160UL;
    }

    internal static unsafe void DestroyBuffer(NativeBuffer* self)
    {
        khz(self);
    }

    [SpecialName]
    internal static unsafe NativeBufferPointer* AssignFrom(NativeBufferPointer* self, NativeBufferPointer* _Other)
    {
        // kcu runs on self before kiw takes _Other. Returning self allows chained assignment.
        kcu((NativeBufferBase*) self);
        kiw((NativeBufferBase*) self, _Other);
        return self;
    }

    internal static unsafe void FreeRawHandle(NativeRawHandle* self)
    {
        // The first 8 bytes hold the handle, and zero means there is nothing to release. The field
        // is not reset afterwards.
        if (*(long*) self != 0L)
        {
            kdk(*(long*) self);
        }
    }

    internal static unsafe void FreeRawStringHandle(NativeRawStringHandle* self)
    {
        if (*(long*) self != 0L)
        {
            kdb(*(long*) self);
        }
    }

    internal static unsafe NativeNodeAllocator* ForwardNodeAllocator(NativeNodeAllocator* self, NativeNodeAllocator* _Al)
    {
        return self;
    }

    internal static unsafe NativeIterator* CastToIteratorBase(NativeIteratorHolder* self)
    {
        return CastToIterator((NativeIteratorBase*) self);
    }

    internal static unsafe NativeIterator* ForwardIterator(NativeIterator* self, NativeIterator* _Al)
    {
        return self;
    }

    internal static unsafe NativeIterator* CastToIterator(NativeIteratorBase* self)
    {
        return (NativeIterator*) self;
    }

    /// <summary>
    /// The byte size comes from ComputeDataTypeAllocationSize for _Count, and the block from hbe is
    /// returned as an int pointer.
    /// </summary>
    internal static unsafe int* AllocateIterators(NativeIterator* self, ulong _Count)
    {
        return (int*) hbe(ComputeDataTypeAllocationSize(_Count));
    }

    internal static unsafe void ConstructStringElement(std.hw* allocator, std.hx* _Ptr, std.hx* source)
    {
        // Builds a 64-byte element in the storage @new yields for _Ptr, with hyg taking its value
        // from lpe(source). ConstructStringElementMove differs only in using mtr and lph.
        hyg((std.hx*) @new(64UL, lom(_Ptr)), lpe(source));
    }

    internal static unsafe void ConstructParameterDefn(NativeNodeAllocator* allocator, ProcessParameterDefn* _Ptr, ProcessParameterDefn* source)
    {
        // Uses 160 bytes, the same factor as in ComputeByteCount. ConstructParameterDefnCopy makes
        // the same kbp call but applies lpi instead of lpf to the source.
        kbp((ProcessParameterDefn*) @new(160UL, loi(_Ptr)), lpf(source));
    }

    internal static unsafe void ConstructColumnDefn(std.xd* allocator, ProcessColumnDefn* _Ptr, ProcessColumnDefn* source)
    {
        // Builds a 144-byte column definition with kbm. ConstructColumnDefnCopy differs only in
        // applying lpj to the source.
        kbm((ProcessColumnDefn*) @new(144UL, lol(_Ptr)), lpg(source));
    }

    internal static unsafe void ConstructStringElementMove(std.hw* allocator, std.hx* _Ptr, std.hx* source)
    {
        mtr((std.hx*) @new(64UL, lom(_Ptr)), lph(source));
    }

    internal static unsafe void ConstructParameterDefnCopy(NativeNodeAllocator* allocator, ProcessParameterDefn* _Ptr, ProcessParameterDefn* source)
    {
        kbp((ProcessParameterDefn*) @new(160UL, loi(_Ptr)), lpi(source));
    }

    internal static unsafe void ConstructColumnDefnCopy(std.xd* allocator, ProcessColumnDefn* _Ptr, ProcessColumnDefn* source)
    {
        kbm((ProcessColumnDefn*) @new(144UL, lol(_Ptr)), lpj(source));
    }

    internal static unsafe std.xf* FillWithValue(std.xf* self, std._One_then_variadic_args_t tag, NativeNodeAllocator* _Val1)
    {
        // The tag only selects this overload. loj runs on the value before kfi is applied to self.
        loj(_Val1);
        kfi((std.xg*) self);
        return self;
    }

    internal static unsafe ProcessParameterDefn* CopyParameterDefns(std.cr* self, ProcessParameterDefn* _First, ProcessParameterDefn* _Last, ProcessParameterDefn* _Dest)
    {
        // Passes _First, _Last and _Dest to khl with the storage ParameterStorageOf takes from
        // self, and returns khl's result unchanged. CopyIntRange follows the same pattern with kja
        // and IntStorageOf.
        ProcessParameterDefn* ptr = khl(_First, _Last, _Dest, ParameterStorageOf(self));
        return ptr;
    }

    internal static unsafe NativeIteratorBase* FillWithIterator(NativeIteratorBase* self, std._One_then_variadic_args_t tag, NativeIterator* _Val1)
    {
        loq(_Val1);
        kgj((std.xm*) self);
        return self;
    }

    internal static unsafe int* CopyIntRange(NativeIteratorHolder* self, int* _First, int* _Last, int* _Dest)
    {
        int* numPtr = kja(_First, _Last, _Dest, IntStorageOf(self));
        return numPtr;
    }

    internal static unsafe void ConstructInt(NativeIterator* allocator, int* _Ptr, int* source)
    {
        *((int*) @new(4UL, lpo(_Ptr))) = *lpn(source);
    }

    /// <summary>
    /// Allocates nothing: size and tag are ignored and _Where comes back unchanged. The
    /// q.__clr_placement_new_t overload behaves the same way.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong size, void* _Where, g.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void DestroyHandle(NativeHandle* self)
    {
        kjs((NativeHandleBase*) self);
    }

    internal static unsafe NativeHandle* AssignHandle(NativeHandle* self, NativeHandle* _Right)
    {
        // kjr runs on self before kjx is given lpw(_Right). ClearHandle runs the kjr step alone.
        kjr((NativeHandleBase*) self);
        kjx((NativeHandleBase*) self, (NativeHandleBase*) lpw(_Right));
        return self;
    }

    internal static unsafe NativeString* InitFromString(NativeString* self, ulong _Off, sbyte* _Ptr)
    {
        // _Ptr is read twice: once by gue to derive the count passed on through hax, and once by
        // kjq.
        NativeString* result = kjq(self, _Off, _Ptr, hax(gue(_Ptr)));
        return result;
    }

    internal static unsafe ServerInformation* GetServerInformation(NativeHandle* self)
    {
        // Returns the pointer kept in the handle's first 8 bytes. A zero value gives null.
        ServerInformation* ptr = GetPointerValue((NativeHandleBase*) self);
        return ptr;
    }

    internal static unsafe NativeHandle* ClearHandle(NativeHandle* self)
    {
        kjr((NativeHandleBase*) self);
        return self;
    }

    internal static unsafe std.cw* ResetNativeWrapper(std.cw* self)
    {
        gpf((std.fp*) self);
        return self;
    }

    internal static unsafe ServerInformation* GetPointerValue(NativeHandleBase* self)
    {
        return (ServerInformation*) *(long*) self;
    }

    internal static unsafe void DeleteServerInformation(ServerInformation* _Obj)
    {
        // Passes flags 0, so kjh runs on the object but its 432-byte block stays allocated.
        DestroyServerInformation(_Obj, 0);
    }

    internal static unsafe void* DestroyServerInformation(ServerInformation* self, uint flags)
    {
        // kjh always runs first, and bit 0 of flags decides the delete. Flags 1 frees 432 bytes,
        // while flags 0 or 2 only run kjh. self is returned even after deletion, so the result
        // must not be dereferenced then.
        kjh(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*) self, 432UL);
        }
        return self;
    }

    internal static unsafe void* PlacementNew(ulong size, void* _Where, q.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void* DestroyDataCache(DataCache* self, uint flags)
    {
        // Same shape with lre and a 440-byte block. DataCacheNet.Release passes 1.
        lre(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*) self, 440UL);
        }
        return self;
    }

    internal static unsafe void PushBackValue(NativeVector* self, NativeElement* _Val)
    {
        klb(self, lfw(_Val));
    }

    internal static unsafe void ResetStorage(NativeStorage* self)
    {
        kli((NativeStorageBase*) self);
    }

    internal static unsafe NativeStorage* AssignStorage(NativeStorage* self, NativeStorage* _Right)
    {
        // guh runs on self before klp is given lqx(_Right). InitializeStorage runs only the guh
        // step.
        guh((NativeStorageBase*) self);
        klp((NativeStorageBase*) self, (NativeStorageBase*) lqx(_Right));
        return self;
    }

    internal static unsafe NativeAllocator* GetAllocator(NativeVector* self)
    {
        NativeAllocator* ptr = CastToAllocatorBase((NativeAllocatorBase*) self);
        return ptr;
    }

    /// <summary>
    /// The empty body does nothing for any arguments.
    /// </summary>
    internal static unsafe void ConstructNothing(NativeVector* self, NativeElement* _Right, NativeElement* _Left)
    {
    }

    internal static unsafe void CopyStorage(NativeStorage* self, NativeStorage* _Other)
    {
        klk((NativeStorageBase*) self, (NativeStorageBase*) _Other);
    }

    internal static unsafe NativeAllocator* CastToAllocatorBase(NativeAllocatorBase* self)
    {
        return (NativeAllocator*) self;
    }

    internal static unsafe NativeVector* GetStorageProxy(NativeStorage* self)
    {
        return GetStorageData((NativeStorageBase*) self);
    }

    internal static unsafe void ConstructValue(NativeAllocator* allocator, NativeElement* _Ptr, NativeElement* source)
    {
        // Builds a 16-byte element, matching the 16 bytes per element in DeallocateElements and
        // the 16-byte delete in DestroyElement.
        AssignCeBuffer((NativeElement*) @new(16UL, lra(_Ptr)), lqv(source));
    }

    internal static unsafe NativeStorage* InitializeStorage(NativeStorage* self)
    {
        guh((NativeStorageBase*) self);
        return self;
    }

    /// <summary>
    /// Grows capacity by half. When old + old/2 would pass the maximum, the maximum is returned.
    /// The test is written as maxSize - old/2, so the sum is never formed when it could exceed the
    /// maximum. A result below the request is replaced by the request. Examples: old 10 with
    /// request 11 gives 15, request 20 gives 20, and old 0 gives the request.
    /// </summary>
    internal static unsafe ulong CalculateGrowth(NativeVector* self, ulong _Newsize)
    {
        ulong oldCapacity = kmf(self);
        ulong maxSize = klz(self);
        if (oldCapacity > maxSize - (oldCapacity / 2UL))
        {
            return maxSize;
        }
        ulong geometric = oldCapacity + (oldCapacity / 2UL);
        if (geometric < _Newsize)
        {
            return _Newsize;
        }
        return geometric;
    }

    internal static unsafe void DestroyRange(NativeVector* self, NativeElement* _First, NativeElement* _Last)
    {
        kmk(_First, _Last, GetAllocator(self));
    }

    internal static unsafe NativeElement* MoveRange(NativeVector* self, NativeElement* _First, NativeElement* _Last, NativeElement* _Dest)
    {
        // Returns kml's result. UninitMoveRange makes the same call and discards the result.
        NativeElement* ptr = kml(_First, _Last, _Dest, GetAllocator(self));
        return ptr;
    }

    internal static unsafe NativeElement* AllocateElements(NativeAllocator* self, ulong _Count)
    {
        // The byte size comes from hby(_Count). DeallocateElements frees 16 bytes per element, so
        // it must be given the count that was allocated.
        return (NativeElement*) hbe(hby(_Count));
    }

    internal static unsafe void DeallocateElements(NativeAllocator* self, NativeElement* _Ptr, ulong _Count)
    {
        hbf((void*) _Ptr, _Count * 16UL);
    }

    internal static unsafe NativeVector* GetStorageData(NativeStorageBase* self)
    {
        // Reads the first 8 bytes as the vector pointer. A zero value gives null.
        return (NativeVector*) *(long*) self;
    }

    internal static unsafe NativeAllocator* CastToAllocator(NativeVector* self)
    {
        return CastToAllocatorRef((NativeAllocatorBase*) self);
    }

    internal static unsafe void UninitMoveRange(NativeVector* self, NativeElement* _First, NativeElement* _Last, NativeElement* _Dest, std.cy tag)
    {
        kml(_First, _Last, _Dest, GetAllocator(self));
    }

    internal static unsafe ulong MaxElementCount(NativeAllocator* self)
    {
        // 0x0FFFFFFFFFFFFFFF is 2^60 - 1. Multiplied by 16 bytes per element it becomes
        // 0xFFFFFFFFFFFFFFF0, which still fits a ulong.
        return 0xfffffffffffffffL;
    }

    internal static unsafe NativeAllocator* CastToAllocatorRef(NativeAllocatorBase* self)
    {
        return (NativeAllocator*) self;
    }

    internal static unsafe void DeleteVector(NativeVector* _Obj)
    {
        // With flags 0, ReleaseVector runs but the 24-byte block is not deleted.
        DestroyVector(_Obj, 0);
    }

    /// <summary>
    /// Bit 0 of flags frees the 24-byte vector object after ReleaseVector. FreeElementBlock
    /// likewise passes 0 to DestroyElement, which then runs only glt.
    /// </summary>
    internal static unsafe void* DestroyVector(NativeVector* self, uint flags)
    {
        ReleaseVector(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*) self, 24UL);
        }
        return self;
    }

    internal static unsafe void ReleaseVector(NativeVector* self)
    {
        kmr(self);
    }

    internal static unsafe void FreeElementBlock(NativeAllocator* allocator, NativeElement* _Ptr)
    {
        DestroyElement(_Ptr, 0);
    }

    internal static unsafe void* DestroyElement(NativeElement* self, uint flags)
    {
        glt(self);
        if ((flags & 1u) != 0u)
        {
            delete((void*) self, 16UL);
        }
        return self;
    }

    internal static unsafe NativeAllocatorBase* ZeroInitAllocator(NativeAllocatorBase* self, std._Zero_then_variadic_args_t tag)
    {
        // PassThroughAllocator returns self and its result is discarded, so only kmx acts on self.
        PassThroughAllocator((NativeAllocator*) self);
        kmx((std.yq*) self);
        return self;
    }

    internal static unsafe NativeAllocator* PassThroughAllocator(NativeAllocator* self)
    {
        return self;
    }

    internal static void ThrowNestedLoadFailure(Exception innerException, Exception nestedException)
    {
        throw new Interop.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowLoadFailure(string errorMessage)
    {
        throw new Interop.ModuleLoadException(errorMessage);
    }

    internal static void ThrowLoadFailure(string errorMessage, Exception innerException)
    {
        throw new Interop.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUnloadHandler(EventHandler handler)
    {
        Interop.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Returns false while the native DllMain reason is 0 or 1, and true for any other value.
        switch (__scrt_native_dllmain_reason)
        {
            case 0:
            case 1:
                return false;
        }
        return true;
    }

    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeStartupComplete()
    {
        // True when knk() holds and gdl is clear, or otherwise when knl() holds, gdr is clear and
        // the startup state is 0. knl() is called only when the first part is false.
        // RunExitCallback clears both gdl and gdr.
        return (knk() && !gdl) || (knl() && !gdr && (int) __scrt_current_native_startup_state == 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetUnloadFlag()
    {
        return gdj;
    }

    internal static void ResetUnloadCount()
    {
        gdn = 0;
    }

    /// <summary>
    /// Setting gde back to 0 lets the next OnUnloadEvent pass its Interlocked.Exchange guard.
    /// </summary>
    internal static void ResetHandlerGuard()
    {
        gde = 0;
    }

    internal static void ClearPendingFlag()
    {
        gdp = false;
    }

    internal static void ResetProgressQ()
    {
        gdq = Interop.Progress.NotStarted;
    }

    internal static void ResetProgressG()
    {
        gdg = Interop.Progress.NotStarted;
    }

    internal static void ResetProgressS()
    {
        gds = Interop.Progress.NotStarted;
    }

    internal static void ResetProgressI()
    {
        gdi = Interop.Progress.NotStarted;
    }

    [SecuritySafeCritical]
    internal static unsafe void FailDefaultAppDomainInit(Interop.LanguageSupport* self)
    {
        // The message is stored before kno runs, so an exception from kno leaves this text in the
        // slot for GetErrorMessage.
        SetErrorMessage((NativeHandle*) self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        kno();
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe void RegisterUnloadEvents(Interop.LanguageSupport* self)
    {
        // The message is set first so that a failure during registration reports this text.
        SetErrorMessage((NativeHandle*) self, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUnloadHandler(new EventHandler(OnUnloadEvent));
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int RunExitCallback(void* cookie)
    {
        // The cookie is ignored. When gdo is set, _cexit runs and the startup state returns to
        // uninitialized before gdo is cleared. The method always returns 0.
        _exit_callback();
        gdl = false;
        if (gdo)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            gdo = false;
        }
        gdr = false;
        return 0;
    }

    [SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod]
    internal static void OnUnloadEvent(object sender, EventArgs args)
    {
        // Runs only when gdn is nonzero and gde was still 0. Exchange sets gde to 1 and returns
        // its old value, so a repeated event skips. The decrement decides kof: with gdm at 1 it
        // reaches 0 and kof runs after the app exit callback, while with gdm at 2 only the
        // callback runs.
        if (gdn != 0 && Interlocked.Exchange(ref gde, 1) == 0)
        {
            bool lastUnload = Interlocked.Decrement(ref gdm) == 0;
            RunAppExitCallback();
            if (lastUnload)
            {
                kof();
            }
        }
    }

    [SecurityCritical, DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void ReleaseAfterFailure(Interop.LanguageSupport* self, Exception innerException)
    {
        try
        {
            // Undoes LoadCppModule's increment of gdm without the gde guard. An exception here is
            // rethrown together with the original load failure.
            bool lastUnload = Interlocked.Decrement(ref gdm) == 0;
            RunAppExitCallback();
            if (lastUnload)
            {
                kof();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedLoadFailure(innerException, nestedException);
        }
    }

    [SecurityCritical]
    internal static unsafe Interop.LanguageSupport* InitializeHandle(Interop.LanguageSupport* self)
    {
        // Allocates a GCHandle into the first 8 bytes. This must happen before SetErrorMessage or
        // GetErrorMessage, which read that slot.
        AllocateGCHandle((NativeHandle*) self);
        return self;
    }

    [SecurityCritical]
    internal static unsafe void FreeHandle(Interop.LanguageSupport* self)
    {
        FreeGCHandle((NativeHandle*) self);
    }

    [SecurityCritical, DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void LoadCppModule(Interop.LanguageSupport* self)
    {
        // flag records whether gdm was incremented, so the catch undoes the count only when the
        // increment happened.
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetErrorMessage((NativeHandle*) self, "The C++ module failed to load.\n");
            // The increment sits in the finally of an empty try inside a constrained region. This
            // keeps the increment and the flag update together, so a thread abort cannot separate
            // them.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref gdm);
                flag = true;
            }
            koc(self);
        }
        catch (Exception innerException)
        {
            if (flag)
            {
                ReleaseAfterFailure(self, innerException);
            }
            // Reports whatever text is in the slot at that moment: the generic message set above,
            // unless a later step replaced it.
            ThrowLoadFailure(GetErrorMessage((NativeHandle*) self), innerException);
        }
    }

    [SecuritySafeCritical]
    internal static unsafe string GetErrorMessage(NativeHandle* self)
    {
        // The first 8 bytes hold a GCHandle value. A zero slot makes the conversion throw
        // InvalidOperationException, so AllocateGCHandle must run first.
        GCHandle handle = (GCHandle) new IntPtr(*(long*) self);
        return (string) handle.Target;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe NativeHandle* SetErrorMessage(NativeHandle* self, string message)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(long*) self);
        handle.Target = message;
        return self;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void FreeGCHandle(NativeHandle* self)
    {
        GCHandle handle = (GCHandle) new IntPtr(*(long*) self);
        // The slot is zeroed after Free so the released handle value is not read again.
        handle.Free();
        *(long*) self = 0L;
    }

    [SecuritySafeCritical, DebuggerStepThrough]
    internal static unsafe NativeHandle* AllocateGCHandle(NativeHandle* self)
    {
        // Allocates a normal handle with no target. SetErrorMessage later sets its Target.
        IntPtr handle = (IntPtr) GCHandle.Alloc(null);
        *(long*) self = (long) handle.ToPointer();
        return self;
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe ValueType GetStoredValue()
    {
        // gef holds a raw handle value, which is returned as a boxed GCHandle. When gef is null
        // the method returns null.
        if (gef != null)
        {
            IntPtr handle = new IntPtr(gef);
            return (ValueType) GCHandle.FromIntPtr(handle);
        }
        return null;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe void SetStoredValue(object value)
    {
        // gef is cleared before kos is given the value.
        gef = null;
        kos(value);
    }

    [SecurityCritical, DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        return kot() != null;
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static void EnsureLockInitialized()
    {
        // Creates the lock object on first use and restarts the count, then counts this caller.
        // The first call leaves geg at 1 and the second at 2.
        if (!IsLockInitialized())
        {
            SetStoredValue(new object());
            geg = 0;
        }
        geg = geg + 1;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static void ReleaseLockCount()
    {
        // Each call pairs with one EnsureLockInitialized, and kou runs when the count reaches 0.
        // An unpaired extra call takes geg below 0, and kou does not run.
        geg = geg - 1;
        if (geg == 0)
        {
            kou();
        }
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static void EnterLock()
    {
        // Uses the object returned by kot. Monitor.Enter throws ArgumentNullException when that
        // object is null, which TryEnterLock avoids by checking IsLockInitialized first.
        Monitor.Enter(kot());
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(kot());
    }

    [DebuggerStepThrough, SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool flag = false;
        if (IsLockInitialized())
        {
            EnterLock();
            flag = true;
        }
        return flag;
    }

    [SecurityCritical, DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool flag = false;
        if (IsLockInitialized())
        {
            ExitLock();
            flag = true;
        }
        return flag;
    }

    [SecurityCritical, DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EnsureAndCheckLock()
    {
        // Always increments geg, then reports whether a lock object now exists.
        EnsureLockInitialized();
        return IsLockInitialized();
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static void ReleaseLock()
    {
        ReleaseLockCount();
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        int num = 0;
        if (EnsureAndCheckLock())
        {
            // 256 bytes hold 32 eight-byte function-pointer slots, which is why gee is 32. The
            // start pointer is encoded before it is stored, and geh starts equal to ged to mark an
            // empty list. Returns 1 after setup and 0 when no lock object exists.
            IntPtr hglobal = Marshal.AllocHGlobal(256);
            ged = (delegate*<void>*) EncodePointer(hglobal.ToPointer());
            geh = ged;
            gee = 32UL;
            num = 1;
        }
        return num;
    }

    [SecurityCritical, DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        // Same setup for the app-domain list, except that 1 is returned even when the lock check
        // fails and nothing is allocated.
        if (EnsureAndCheckLock())
        {
            IntPtr hglobal = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*) EncodePointer(hglobal.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32UL;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(Interop.ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough, SecurityCritical]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        IntPtr functionPointer;
        ModuleHandle module = GetThisModuleHandle();
        // The pointer value is taken as a metadata token, and only its low 32 bits survive the int
        // cast. The token is resolved in this module to the method's native entry point.
        RuntimeMethodHandle handle = module.ResolveMethodHandle((int) (nint) methodToken);
        functionPointer = handle.GetFunctionPointer();
        return (delegate*<void*>) functionPointer.ToPointer();
    }
}

namespace std
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Declared as 16 bytes for the native layout although only one 8-byte field is named. Destroy
    /// hands the struct to kpg.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=16), NativeCppClass]
    internal struct exception_ptr
    {
        private long _pointer;

        [SpecialName]
        public static unsafe void Destroy(exception_ptr* self)
        {
            Module1.kpg(self);
        }
    }
}
