/*
 * Binds the native functions of tm1api.dll and a few kernel32.dll loader functions as static
 * extern methods of TM1APINetManager, and declares the instance fields for the configuration, an
 * OData switch and the native handles the class keeps. Each binding is a bare P/Invoke signature
 * with no managed body, so a call goes straight to native code. A native failure shows up only
 * through the returned handle or value, never as a managed exception raised here. The runtime
 * loads tm1api.dll lazily on the first call to any of its imports, so SetDllDirectory or
 * LoadLibrary has to run before that call to influence which copy of the library is used. Handles
 * travel as IntPtr or as raw void* pointers, and the void* forms need an unsafe context at every
 * call site.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using ESObjects;

using EvviTix.ES;

namespace TM1APINet
{
	public partial class TM1APINetManager
	{
		/// <summary>
		/// Reference field that stays null until a member of the class assigns it; code that reads
		/// it first gets a NullReferenceException.
		/// </summary>
		private ESConfig _config;
		/// <summary>
		/// The explicit false matches the default for a bool field; the initializer runs before any
		/// constructor body, so a constructor can still override it.
		/// </summary>
		private Boolean _use_OData = false;

		/// <summary>
		/// Like the other IntPtr handle fields, this holds IntPtr.Zero until assigned. Passing an
		/// unassigned handle to the imports below hands the native library a null pointer.
		/// </summary>
		private IntPtr hConnectUser;
		/// <summary>
		/// Stored as IntPtr, while _dllTM1ValPoolCreate and _dllTM1ValPoolDestroy use void*. Moving
		/// between the two forms needs an explicit conversion such as (void*)ptr or new IntPtr(ptr)
		/// inside an unsafe block.
		/// </summary>
		private IntPtr hConnectPool;
		/// <summary>
		/// Imports such as _dllTM1BlobCreate, _dllTM1ChoreCreateEmpty and
		/// _dllTM1ServerSandboxCreate take a server handle alongside the pool handle, and this
		/// field has the matching IntPtr type.
		/// </summary>
		private IntPtr hServer;
		 
		/// <summary>
		/// Null until assigned, like _config; nothing in these declarations ties its value to the
		/// _use_OData flag.
		/// </summary>
		private TM1ODataNet _oDataNet;

	#region "DLL Imports"
		// C DLL imports below here.

		// tm1api.dll
        [DllImport("tm1api.dll", EntryPoint = "TM1APIInitialize")]
        private static extern void _dllTM1APIInitialize();

        /// <summary>
        /// Neither this import nor the initialize import above takes a handle, so neither can
        /// target one connection. Whatever they affect is not tied to the instance fields of this
        /// class.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1APIFinalize")]
        private static extern void _dllTM1APIFinalize();

        // System
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemOpen")]
        private static extern IntPtr _dllTM1SystemOpen();

        /// <summary>
        /// Declared unsafe with a void* parameter, so the project must allow unsafe code, and an
        /// IntPtr field such as hConnectUser must be cast, e.g. (void*)hConnectUser. The open
        /// import above returns the same kind of handle as IntPtr, so the two sides use different
        /// managed types.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemClose")]
        private static extern unsafe void _dllTM1SystemClose(void* hUser);

        // Configuration
        [DllImport("tm1api.dll", EntryPoint = "TM1ConnectionUseIntegratedSecurity")]
        private static extern IntPtr _dllTM1ConnectionUseIntegratedSecurity();


        /// <summary>
        /// CharSet.Auto makes the runtime bind the wide-character GetModuleHandleW on current
        /// Windows. It returns IntPtr.Zero when the named module is not loaded in this process. The
        /// handle it returns does not raise the module's load count, so it must not be passed to
        /// FreeLibrary.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle", CharSet = CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// SetLastError lets a caller read the Win32 error through Marshal.GetLastWin32Error after
        /// a zero return. The result is the count of characters copied, without the terminator. The
        /// StringBuilder needs a capacity of at least nSize; a longer path is cut off and the call
        /// returns nSize, e.g. nSize 260 with a 300-character path returns 260. Passing IntPtr.Zero
        /// as hModule yields the path of the process executable.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
        public static extern uint GetModuleFileName([In]IntPtr hModule,
            [Out]StringBuilder lpFilename, [In][MarshalAs(UnmanagedType.U4)]int nSize);

        /// <summary>
        /// With the default ANSI CharSet this resolves to LoadLibraryA. A successful call raises
        /// the module's load count and returns its handle, and IntPtr.Zero signals failure.
        /// SetLastError is not set, so Marshal.GetLastWin32Error cannot reliably report why it
        /// failed.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Releases one load-count reference taken by LoadLibrary, and the module unloads only when
        /// the count reaches zero. Each successful LoadLibrary therefore needs exactly one matching
        /// FreeLibrary, and the bool result is false when the release fails.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Adds a directory to the search path used by later LoadLibrary calls, including the
        /// runtime's own load of tm1api.dll on the first import call. It does not affect a module
        /// that is already loaded, so it has to run before any tm1api.dll import is invoked.
        /// Passing null restores the default search order.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "SetDllDirectory", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetDllDirectory(string lpPathName);


		//  AttributeRoutines
		[DllImport("tm1api.dll", EntryPoint = "TM1ObjectAttributeValueSet")]
        private static extern IntPtr _dllTM1ObjectAttributeValueSet(IntPtr hPool, IntPtr hObject, IntPtr hAttribute, IntPtr hValue);

        /// <summary>
        /// Every argument is an opaque IntPtr, so the compiler cannot catch a name handle passed
        /// where the type handle belongs. The order must follow this signature exactly: pool,
        /// object, attribute-before, name, type.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectAttributeInsert")]
        private static extern IntPtr _dllTM1ObjectAttributeInsert(IntPtr hPool, IntPtr hObject, IntPtr hAttributeBefore, IntPtr hName, IntPtr hType);

        /// <summary>
        /// Returns an IntPtr like the value-set and insert imports beside it. None of the three
        /// turns a native failure into a managed exception, so the caller has to inspect the
        /// returned handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectAttributeDelete")]
        private static extern IntPtr _dllTM1ObjectAttributeDelete(IntPtr hPool, IntPtr hObject, IntPtr hAttribute);


		// BlobRoutines
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobOpen")]
        public static extern IntPtr TM1BlobOpen(IntPtr hPool, IntPtr hBlob);

        /// <summary>
        /// byte[] is a blittable array, so the marshaler pins it and native writes land directly in
        /// the managed buffer. Nothing here checks x or n against buf.Length, so keeping them
        /// within the array rests entirely with the caller.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobGet")]
        public static extern Int32 TM1BlobGet(IntPtr hPool, IntPtr hBlob, Int32 x, Int32 n, byte[] buf);

        /// <summary>
        /// Shares its entry point with the String overload below, and C# picks between the two by
        /// the static type of the last argument. Here the bytes reach native code untranslated.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobPut")]
        public static extern Int32 TM1BlobPut(IntPtr hPool, IntPtr hBlob, Int32 x, Int32 n, byte[] buf);

        /// <summary>
        /// The String goes through the default ANSI CharSet into a temporary null-terminated buffer
        /// that is released after the call, and characters the system code page cannot hold are
        /// altered on the way. n is passed exactly as given; nothing derives it from the string or
        /// from its converted length.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobPut")]
        public static extern Int32 TM1BlobPut(IntPtr hPool, IntPtr hBlob, Int32 x, Int32 n, String buf);

        /// <summary>
        /// Returns int rather than IntPtr, unlike most imports here, and takes the same pool and
        /// blob handles as the open, get and put imports.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobClose")]
        public static extern int TM1BlobClose(IntPtr hPool, IntPtr hBlob);

        /// <summary>
        /// Public even though the _dll prefix marks private imports elsewhere, so code outside the
        /// class can call it. The name is an IntPtr handle rather than a .NET string, unlike
        /// TM1BlobCreateFromFile below.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobCreate")]
        public static extern IntPtr _dllTM1BlobCreate(IntPtr hPool, IntPtr hServer, IntPtr hName);

        /// <summary>
        /// sPath is marshaled as an ANSI string under the default CharSet, so a path with
        /// characters outside the system code page cannot reach the native side unchanged.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobCreateFromFile")]
        public static extern IntPtr TM1BlobCreateFromFile(IntPtr hPool, IntPtr hServer, String sPath);

        /// <summary>
        /// Takes no argument at all, so no pool, server or object handle held by this class reaches
        /// it; only its IntPtr result comes back.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerBlobs")]
        public static extern IntPtr TM1ServerBlobs();

        /// <summary>
        /// Public like TM1ServerBlobs, while the similar zero-argument chore, cube and dimension
        /// imports below are private.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BlobSize")]
        public static extern IntPtr TM1BlobSize();

		// ChoreRoutines
		[DllImport("tm1api.dll", EntryPoint = "TM1ChoreExecute")]
        private static extern IntPtr _dllTM1ChoreExecute(IntPtr hPool, IntPtr hChore);

        /// <summary>
        /// Takes the chore name as a handle together with pool and server, and returns only an
        /// IntPtr; nothing reports a failure other than that value.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreCreateEmpty")]
        private static extern IntPtr _dllTM1ChoreCreateEmpty(IntPtr hPool, IntPtr hServer, IntPtr hChoreName);

        /// <summary>
        /// TM1ChoreStartTime through TM1ChoreActive are private and take no arguments, so only
        /// members of this class can call them and none depends on a handle field.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreStartTime")]
        private static extern IntPtr TM1ChoreStartTime();

        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreFrequency")]
        private static extern IntPtr TM1ChoreFrequency();

        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreSteps")]
        private static extern IntPtr TM1ChoreSteps();

        [DllImport("tm1api.dll", EntryPoint = "TM1ChoreActive")]
        private static extern IntPtr TM1ChoreActive();

		// CubeRoutines
		[DllImport("tm1api.dll", EntryPoint = "TM1CubeCellValueGet")]
        private static extern IntPtr _dllTM1CubeCellValueGet(IntPtr hPool, IntPtr hCube, IntPtr hArrayOfElements);

        /// <summary>
        /// The cell is addressed by an array handle of elements, and the new value is also a
        /// handle. Numeric and text values therefore pass through the same IntPtr parameter and the
        /// compiler cannot tell them apart.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellValueSet")]
        private static extern IntPtr _dllTM1CubeCellValueSet(IntPtr hPool, IntPtr hCube, IntPtr hArrayOfElements, IntPtr hValue);

        /// <summary>
        /// Unlike the single-cell get and set above, this spread import takes a server handle
        /// instead of a cube handle, and its spread control string arrives as a handle named
        /// sSpreadData.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellSpread")]
        private static extern IntPtr _dllTM1CubeCellSpread(IntPtr hPool, IntPtr hServer, IntPtr vArrayOfCells, IntPtr vCellReference, IntPtr sSpreadData);

        /// <summary>
        /// Takes a pool, a server handle and two array-like handles for cells and range; all four
        /// are IntPtr, so swapping hCells and hCellRange still compiles.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellSpreadStatusGet")]
        private static extern IntPtr _dllTM1CubeCellSpreadStatusGet(IntPtr hPool, IntPtr hServer, IntPtr hCells, IntPtr hCellRange);

        /// <summary>
        /// The view-based spread takes a view handle where the other spread imports take a server
        /// handle, and a control handle named sControl in last position.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellSpreadViewArray")]
        private static extern IntPtr _dllTM1CubeCellSpreadViewArray(IntPtr hPool, IntPtr hView, IntPtr aCellRange, IntPtr aCellRef, IntPtr sControl);

        //CubeIOFunctions
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCreate")]
        private static extern IntPtr _dllTM1CubeCreate(IntPtr hPool, IntPtr hServer, IntPtr hArrayOfDimensions);

        /// <summary>
        /// Cells and values travel as two separate array handles rather than as one array of pairs,
        /// which is why the call takes four arguments.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellsValueSet")]
        private static extern IntPtr _dllTM1CubeCellsValueSet(IntPtr hPool, IntPtr hCube, IntPtr hArrayOfCells, IntPtr hArrayOfValues);

		//CubeAttributeFunctions
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeViews")]
        private static extern IntPtr TM1CubeViews();

        /// <summary>
        /// TM1CubeViews and TM1CubeDimensions are private zero-argument imports declared in the
        /// same way as the chore ones above.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeDimensions")]
        private static extern IntPtr TM1CubeDimensions();

        // DimensionRoutines
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionElements")]
        private static extern IntPtr TM1DimensionElements();

        /// <summary>
        /// Like TM1DimensionElements above it, this import is private, takes nothing and returns an
        /// IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionSubsets")]
        private static extern IntPtr TM1DimensionSubsets();

        /// <summary>
        /// Another zero-argument import in the dimension group with the same private IntPtr shape
        /// as its neighbours.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionNofLevels")]
        private static extern IntPtr TM1DimensionNofLevels();

        /// <summary>
        /// Takes an old and a new dimension handle in that order, using the hWorkPool parameter
        /// name shared with the create and check imports below. Reversing the two handles still
        /// compiles.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionUpdate")]
        private static extern IntPtr _dllTM1DimensionUpdate(IntPtr hWorkPool, IntPtr hOldDim, IntPtr hNewDim);

        /// <summary>
        /// Takes only a work pool and a server handle; the created dimension comes back solely as
        /// the IntPtr result.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionCreateEmpty")]
        private static extern IntPtr _dllTM1DimensionCreateEmpty(IntPtr hWorkPool, IntPtr hServer);

        /// <summary>
        /// Takes the dimension handle to examine and returns an IntPtr, so any check outcome has to
        /// be read from that returned handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionCheck")]
        private static extern IntPtr _dllTM1DimensionCheck(IntPtr hWorkPool, IntPtr hDim);

        // ElementRoutines
        [DllImport("tm1api.dll", EntryPoint = "TM1ElementComponents")]
        private static extern IntPtr TM1ElementComponents();

        /// <summary>
        /// TM1ElementComponents through TM1ElementIndex are private imports with no parameters,
        /// each returning an IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ElementParents")]
        private static extern IntPtr TM1ElementParents();

        [DllImport("tm1api.dll", EntryPoint = "TM1ElementType")]
        private static extern IntPtr TM1ElementType();

        [DllImport("tm1api.dll", EntryPoint = "TM1ElementLevel")]
        private static extern IntPtr TM1ElementLevel();

        [DllImport("tm1api.dll", EntryPoint = "TM1ElementIndex")]
        private static extern IntPtr TM1ElementIndex();

        /// <summary>
        /// Takes five IntPtr handles in a fixed order: pool, dimension, element, name and type.
        /// None is marshaled or validated on the managed side.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionElementInsert")]
        private static extern IntPtr _dllTM1DimensionElementInsert(IntPtr hPool, IntPtr hDimension, IntPtr hElement, IntPtr hName, IntPtr hType);

        /// <summary>
        /// Declared void, unlike its IntPtr-returning neighbours, so this import hands nothing back
        /// to managed code and a failure cannot be seen from a return value.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionElementDelete")]
        private static extern void _dllTM1DimensionElementDelete(IntPtr hPool, IntPtr hElement);

        /// <summary>
        /// The weight is passed as a handle rather than as a double, so a numeric weight has to
        /// exist as a native value before the call.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionElementComponentAdd")]
        private static extern IntPtr _dllTM1DimensionElementComponentAdd(IntPtr hPool, IntPtr hElement, IntPtr hComponent, IntPtr hWeight);

        /// <summary>
        /// Reads the weight linking a consolidated element to an element, taking the consolidated
        /// one first. The result is an IntPtr handle rather than a number.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1DimensionElementComponentWeightGet")]
        private static extern IntPtr _dllTM1DimensionElementComponentWeightGet(IntPtr hPool, IntPtr hConsolidatedElement, IntPtr hElement);

		// ErrorRoutines
        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorObjectIsRegistered")]
        private static extern UInt64 TM1ErrorObjectIsRegistered();

        /// <summary>
        /// The error-code imports return UInt64, the same type as _dllTM1ValErrorCode, so a code
        /// read from a value can be compared with any of their results without a cast.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeKeyInvalid")]
        private static extern UInt64 TM1ErrorCubeKeyInvalid();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeNumberOfKeysInvalid")]
        private static extern UInt64 TM1ErrorCubeNumberOfKeysInvalid();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellValueTypeMismatch")]
        private static extern UInt64 TM1ErrorCubeCellValueTypeMismatch();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorObjectSecurityNoReadRights")]
        private static extern UInt64 TM1ErrorObjectSecurityNoReadRights();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorObjectSecurityNoWriteRights")]
        private static extern UInt64 TM1ErrorObjectSecurityNoWriteRights();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorObjectSecurityNoAdminRights")]
        private static extern UInt64 TM1ErrorObjectSecurityNoAdminRights();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorDataSpreadFailed")]
        private static extern UInt64 TM1ErrorDataSpreadFailed();

        /// <summary>
        /// Like every import in this CubeCellWriteStatus group, this makes a native call each time
        /// it is invoked, so a caller comparing against many codes in a loop repeats those calls
        /// unless it stores the results.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusCubeNoWriteAccess")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusCubeNoWriteAccess();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusCubeReserved")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusCubeReserved();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusCubeLocked")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusCubeLocked();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusRuleApplies")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusRuleApplies();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusElementIsConsolidated")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusElementIsConsolidated();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusElementNoWriteAccess")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusElementNoWriteAccess();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusElementReserved")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusElementReserved();

        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorCubeCellWriteStatusElementLocked")]
        private static extern UInt64 TM1ErrorCubeCellWriteStatusElementLocked();

		// FolderRoutines
        [DllImport("tm1api.dll", EntryPoint = "TM1EntryPublishUrl")]
        private static extern IntPtr _dllTM1EntryPublishUrl();

        /// <summary>
        /// Takes five handles, including separate value and URL handles for the new entry. All five
        /// are IntPtr, so the parameter order is the only thing that tells them apart.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1FolderEntryAdd")]
        private static extern IntPtr _dllTM1FolderEntryAdd(IntPtr hPool, IntPtr hParent, IntPtr hEntryName, IntPtr hValue, IntPtr hURL);

        /// <summary>
        /// TM1ServerFolder and TM1FolderEntries take no parameters and are private, like most of
        /// the selectors in this class.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerFolder")]
        private static extern IntPtr TM1ServerFolder();

        [DllImport("tm1api.dll", EntryPoint = "TM1FolderEntries")]
        private static extern IntPtr TM1FolderEntries();

        /// <summary>
        /// Public, unlike the other folder selectors around it, so callers outside the class can
        /// reach it.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1EntryReference")]
        public static extern IntPtr TM1EntryReference();

		// ObjectAttributeRoutines
		[DllImport("tm1api.dll", EntryPoint = "TM1ObjectListCountGet")]
        private static extern IntPtr _dllTM1ObjectListCountGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList);

        /// <summary>
        /// The name is an IntPtr handle, not a .NET string, so no text conversion happens here;
        /// whatever pointer is passed goes to native code unchanged.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectListHandleByNameGet")]
        private static extern IntPtr _dllTM1ObjectListHandleByNameGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList, IntPtr hName);

        /// <summary>
        /// The index is passed as an IntPtr like every other argument, not as an int, so it reaches
        /// native code exactly as the caller built it.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectListHandleByIndexGet")]
        private static extern IntPtr _dllTM1ObjectListHandleByIndexGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList, IntPtr hIndex);

        /// <summary>
        /// Same parameter list as the public-list lookup by name above; only the entry point
        /// differs, so swapping one for the other compiles silently.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivateListHandleByNameGet")]
        private static extern IntPtr _dllTM1ObjectPrivateListHandleByNameGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList, IntPtr hName);

        /// <summary>
        /// Private-list counterpart of the by-index lookup, with an identical signature, so the
        /// compiler cannot catch which one is called.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivateListHandleByIndexGet")]
        private static extern IntPtr _dllTM1ObjectPrivateListHandleByIndexGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList, IntPtr hIndex);

        /// <summary>
        /// Reads a property from the object given by hTM1Object; the property selector is an IntPtr
        /// and the result comes back as another IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPropertyGet")]
        private static extern IntPtr _dllTM1ObjectPropertyGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList);

        /// <summary>
        /// Takes the property and the new value as separate handles after the pool and object, with
        /// the same shape as the ODBO setter below.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPropertySet")]
        private static extern IntPtr _dllTM1ObjectPropertySet(IntPtr hPool, IntPtr hTM1Object, IntPtr hProperty, IntPtr hValue);

        /// <summary>
        /// Identical signature to _dllTM1ObjectPropertySet above, bound to a different entry point.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ODBOPropertySet")]
        private static extern IntPtr _dllTM1ODBOPropertySet(IntPtr hPool, IntPtr hTM1Object, IntPtr hProperty, IntPtr hValue);

        /// <summary>
        /// Attribute read counterpart of _dllTM1ObjectAttributeValueSet; the value comes back as a
        /// handle instead of being passed in.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectAttributeValueGet")]
        private static extern IntPtr _dllTM1ObjectAttributeValueGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hTM1Attribute);

		// ObjectIOFunctions
		[DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivateRegister")]
        private static extern IntPtr _dllTM1ObjectPrivateRegister(IntPtr hPool, IntPtr hParent, IntPtr hObject, IntPtr hName);

        /// <summary>
        /// _dllTM1ObjectPrivateDelete and _dllTM1ObjectDelete have the same two-handle signature,
        /// so the compiler cannot catch a call to the wrong one.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivateDelete")]
        private static extern IntPtr _dllTM1ObjectPrivateDelete(IntPtr hPool, IntPtr hObject);

        /// <summary>
        /// Takes parent, object and name handles; the public and private register imports share
        /// this shape exactly.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectRegister")]
        private static extern IntPtr _dllTM1ObjectRegister(IntPtr hPool, IntPtr hParent, IntPtr hObject, IntPtr hName);

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectDelete")]
        private static extern IntPtr _dllTM1ObjectDelete(IntPtr hPool, IntPtr hObject);

        /// <summary>
        /// Same two-handle signature as the delete imports above it, bound to a separate native
        /// entry point.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectDestroy")]
        private static extern IntPtr _dllTM1ObjectDestroy(IntPtr hPool, IntPtr hObject);

        /// <summary>
        /// Returns the duplicate as a new IntPtr handle, distinct from the handle passed in.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectDuplicate")]
        private static extern IntPtr _dllTM1ObjectDuplicate(IntPtr hPool, IntPtr hObject);

		// ObjetAttributesFunctions
		[DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivateListCountGet")]
        private static extern IntPtr _dllTM1ObjectPrivateListCountGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hPropertyList);

        /// <summary>
        /// Takes a user handle as its third argument, while the pool comes first as in the other
        /// object imports.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectSecurityRightGet")]
        private static extern IntPtr _dllTM1ObjectSecurityRightGet(IntPtr hPool, IntPtr hTM1Object, IntPtr hUser);

        /// <summary>
        /// The bool return uses the default Win32 BOOL marshalling: a 4-byte native integer is read
        /// and any nonzero value becomes true. Unlike most imports here, the first argument is
        /// named hUser rather than hPool.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValObjectCanRead")]
        private static extern bool _dllTM1ValObjectCanRead(IntPtr hUser, IntPtr hTM1Object);

        /// <summary>
        /// TM1ObjectName through TM1ObjectRegistration are zero-argument IntPtr imports; only
        /// _dllTM1ObjectType and _dllTM1ObjectPrivate in this run carry the _dll prefix.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectName")]
        private static extern IntPtr TM1ObjectName();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectAttributes")]
        private static extern IntPtr TM1ObjectAttributes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectParent")]
        private static extern IntPtr TM1ObjectParent();

        /// <summary>
        /// Takes no arguments, unlike _dllTM1ValType, which takes a user handle and a value handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectType")]
        private static extern IntPtr _dllTM1ObjectType();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectSecurityStatus")]
        private static extern IntPtr TM1ObjectSecurityStatus();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectSecurityClientRight")]
        private static extern IntPtr TM1ObjectSecurityClientRight();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectRegistration")]
        private static extern IntPtr TM1ObjectRegistration();

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectPrivate")]
        private static extern IntPtr _dllTM1ObjectPrivate();

        // PoolRoutines
        [DllImport("tm1api.dll", EntryPoint = "TM1ValPoolCreate")]
        private static extern unsafe void* _dllTM1ValPoolCreate(void* hUser);

        /// <summary>
        /// Both pool create and pool destroy use void*, so the pointer from one can go straight
        /// into the other. Passing it to _dllTM1ValPoolGet, which takes IntPtr, needs new
        /// IntPtr(ptr).
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValPoolDestroy")]
        private static extern unsafe void _dllTM1ValPoolDestroy(void* hUser);

        /// <summary>
        /// uiIndex is uint, so a negative int index wraps under an unchecked cast, e.g. -1 becomes
        /// 4294967295.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValPoolGet")]
        private static extern IntPtr _dllTM1ValPoolGet(IntPtr hPool, uint uiIndex);

        /// <summary>
        /// Returns int, while the index taken by _dllTM1ValPoolGet is uint, so a loop comparing the
        /// two needs a cast on one side.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValPoolCount")]
        private static extern int _dllTM1ValPoolCount(IntPtr hPool);

		// ProcessIOFunctions
		[DllImport("tm1api.dll", EntryPoint = "TM1ProcessExecute")]
        private static extern IntPtr _dllTM1ProcessExecute(IntPtr hPool, IntPtr hProcess, IntPtr hParamList);

        /// <summary>
        /// Same parameter list as _dllTM1ProcessExecute; only the entry point differs, so
        /// exchanging the two calls compiles silently.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessExecuteEx")]
        private static extern IntPtr _dllTM1ProcessExecuteEx(IntPtr hPool, IntPtr hProcess, IntPtr hParamList);

        /// <summary>
        /// Takes pool, server and name handles and returns the new process only as an IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessCreateEmpty")]
        private static extern IntPtr _dllTM1ProcessCreateEmpty(IntPtr hPool, IntPtr hServer, IntPtr hProcessName);

        /// <summary>
        /// TM1ProcessCheck and TM1ProcessUpdate take handles yet lack the _dll prefix, so the
        /// prefix cannot be relied on to separate argument-taking imports from zero-argument ones.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessCheck")]
        private static extern IntPtr TM1ProcessCheck(IntPtr hPool, IntPtr hProcess);

        /// <summary>
        /// Takes the old process handle before the new one, the same order as the dimension and
        /// subset update imports.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessUpdate")]
        private static extern IntPtr TM1ProcessUpdate(IntPtr hPool, IntPtr hOldProcess, IntPtr hNewProcess);

        /// <summary>
        /// Two handles in, one IntPtr out, with no string marshalling involved.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessLogOpen")]
        private static extern IntPtr _dllTM1ProcessLogOpen(IntPtr hPool, IntPtr hProcess);

        /// <summary>
        /// TM1ProcessComplete through TM1ProcessChoresUsing are private zero-argument imports
        /// returning IntPtr, so none of them receives a process or pool handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessComplete")]
        private static extern IntPtr TM1ProcessComplete();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessParametersDefaultValues")]
        private static extern IntPtr TM1ProcessParametersDefaultValues();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessParametersPromptStrings")]
        private static extern IntPtr TM1ProcessParametersPromptStrings();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceType")]
        private static extern IntPtr TM1ProcessDataSourceType();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessPrologProcedure")]
        private static extern IntPtr TM1ProcessPrologProcedure();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessEpilogProcedure")]
        private static extern IntPtr TM1ProcessEpilogProcedure();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessMetaDataProcedure")]
        private static extern IntPtr TM1ProcessMetaDataProcedure();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataProcedure")]
        private static extern IntPtr TM1ProcessDataProcedure();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceASCIIDelimiter")]
        private static extern IntPtr TM1ProcessDataSourceASCIIDelimiter();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceASCIIQuoteCharacter")]
        private static extern IntPtr TM1ProcessDataSourceASCIIQuoteCharacter();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceASCIIDecimalSeparator")]
        private static extern IntPtr TM1ProcessDataSourceASCIIDecimalSeparator();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceASCIIThousandSeparator")]
        private static extern IntPtr TM1ProcessDataSourceASCIIThousandSeparator();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceNameForClient")]
        private static extern IntPtr TM1ProcessDataSourceNameForClient();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceNameForServer")]
        private static extern IntPtr TM1ProcessDataSourceNameForServer();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessParametersNames")]
        private static extern IntPtr TM1ProcessParametersNames();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessParametersTypes")]
        private static extern IntPtr TM1ProcessParametersTypes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesNames")]
        private static extern IntPtr TM1ProcessVariablesNames();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesTypes")]
        private static extern IntPtr TM1ProcessVariablesTypes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesPositions")]
        private static extern IntPtr TM1ProcessVariablesPositions();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesStartingBytes")]
        private static extern IntPtr TM1ProcessVariablesStartingBytes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesEndingBytes")]
        private static extern IntPtr TM1ProcessVariablesEndingBytes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessVariablesUIData")]
        private static extern IntPtr TM1ProcessVariablesUIData();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessUIData")]
        private static extern IntPtr TM1ProcessUIData();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceASCIIHeaderRecords")]
        private static extern IntPtr TM1ProcessDataSourceASCIIHeaderRecords();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceUserName")]
        private static extern IntPtr TM1ProcessDataSourceUserName();

        /// <summary>
        /// Same zero-argument shape as the other data source selectors; calling it passes nothing
        /// from this class to native code.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourcePassword")]
        private static extern IntPtr TM1ProcessDataSourcePassword();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceQuery")]
        private static extern IntPtr TM1ProcessDataSourceQuery();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessODBCInterfaceUsesUnicode")]
        private static extern IntPtr TM1ProcessODBCInterfaceUsesUnicode();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessExecuteSQLQuery")]
        private static extern IntPtr TM1ProcessExecuteSQLQuery();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceCubeView")]
        private static extern IntPtr TM1ProcessDataSourceCubeView();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceDimensionSubset")]
        private static extern IntPtr TM1ProcessDataSourceDimensionSubset();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceODBOProvider")]
        private static extern IntPtr TM1ProcessDataSourceODBOProvider();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceODBOLocation")]
        private static extern IntPtr TM1ProcessDataSourceODBOLocation();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceODBOCatalog")]
        private static extern IntPtr TM1ProcessDataSourceODBOCatalog();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceODBOSAPClientID")]
        private static extern IntPtr TM1ProcessDataSourceODBOSAPClientID();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessDataSourceODBOSAPClientLanguage")]
        private static extern IntPtr TM1ProcessDataSourceODBOSAPClientLanguage();

        /// <summary>
        /// TM1CubeIsVirtual and TM1ODBOCubeName sit among the process selectors, so their place in
        /// this group does not follow the object named in the entry point.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeIsVirtual")]
        private static extern IntPtr TM1CubeIsVirtual();

        [DllImport("tm1api.dll", EntryPoint = "TM1ODBOCubeName")]
        private static extern IntPtr TM1ODBOCubeName();

        [DllImport("tm1api.dll", EntryPoint = "TM1ProcessChoresUsing")]
        private static extern IntPtr TM1ProcessChoresUsing();

		// RuleIOFunctions
		[DllImport("tm1api.dll", EntryPoint = "TM1RuleAttach")]
        private static extern IntPtr _dllTM1RuleAttach(IntPtr hPool, IntPtr hRule);

        /// <summary>
        /// Rule attach, check and detach all take only a pool and a rule handle and return an
        /// IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1RuleCheck")]
        private static extern IntPtr _dllTM1RuleCheck(IntPtr hPool, IntPtr hRule);

        /// <summary>
        /// Takes a cube handle and a type handle; the rule type is one more IntPtr handle rather
        /// than an enum.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1RuleCreateEmpty")]
        private static extern IntPtr _dllTM1RuleCreateEmpty(IntPtr hPool, IntPtr hCube, IntPtr hType);

        [DllImport("tm1api.dll", EntryPoint = "TM1RuleDetach")]
        private static extern IntPtr _dllTM1RuleDetach(IntPtr hPool, IntPtr hRule);

        /// <summary>
        /// The position is an IntPtr handle, not an int, like the position arguments in the subset
        /// imports.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1RuleLineGet")]
        private static extern IntPtr _dllTM1RuleLineGet(IntPtr hPool, IntPtr hRule, IntPtr hPosition);

        /// <summary>
        /// Takes the position before the line, so the argument order is pool, rule, position, line.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1RuleLineInsert")]
        private static extern IntPtr _dllTM1RuleLineInsert(IntPtr hPool, IntPtr hRule, IntPtr hPosition, IntPtr hLine);

		// RuleRelatedAttributes
		[DllImport("tm1api.dll", EntryPoint = "TM1CubeRule")]
        private static extern IntPtr TM1CubeRule();

        /// <summary>
        /// TM1CubeRule through TM1RuleErrorString take no arguments and return IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1RuleNofLines")]
        private static extern IntPtr TM1RuleNofLines();

        [DllImport("tm1api.dll", EntryPoint = "TM1RuleErrorLine")]
        private static extern IntPtr TM1RuleErrorLine();

        [DllImport("tm1api.dll", EntryPoint = "TM1RuleErrorString")]
        private static extern IntPtr TM1RuleErrorString();

		// SandboxRoutines
		//Set the active sandbox
		[DllImport("tm1api.dll", EntryPoint = "TM1ServerActiveSandboxSet")]
        protected static extern IntPtr _dllTM1ServerActiveSandboxSet(IntPtr hPool, IntPtr hServer, IntPtr hSandbox);

        /// <summary>
        /// The sandbox imports are protected, so a class deriving from TM1APINetManager can call
        /// them, while _dllTM1ServerSandboxes stays private.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerSandboxCreate")]
        protected static extern IntPtr _dllTM1ServerSandboxCreate(IntPtr hPool, IntPtr hServer, IntPtr hSandboxName);

        /// <summary>
        /// Takes a based-on handle in place of a server handle, so the clone source and the new
        /// name are its only inputs besides the pool.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerSandboxClone")]
        protected static extern IntPtr _dllTM1ServerSandboxClone(IntPtr hPool, IntPtr hBasedOn, IntPtr hSandboxName);

        /// <summary>
        /// Takes a from-sandbox, an into-sandbox and a merge option handle; swapping the first two
        /// still compiles because all are IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerSandboxMerge")]
        protected static extern IntPtr _dllTM1ServerSandboxMerge(IntPtr hPool, IntPtr hFromSandbox, IntPtr hIntoSandbox, IntPtr hMergeOption);

        /// <summary>
        /// Private, unlike the protected sandbox imports around it, so derived classes cannot call
        /// it directly.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerSandboxes")]
        private static extern IntPtr _dllTM1ServerSandboxes(IntPtr hPool, IntPtr hServer);

		/// <summary>
		/// Protected like the sandbox set import; the active sandbox comes back as an IntPtr
		/// handle.
		/// </summary>
		[DllImport("tm1api.dll", EntryPoint = "TM1ServerActiveSandboxGet")]
        protected static extern IntPtr _dllTM1ServerActiveSandboxGet(IntPtr hPool, IntPtr hServer);

        //Discard all of the changes in the sandbox
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerSandboxDiscardAllChanges")]
        protected static extern IntPtr _dllTM1ServerSandboxDiscardAllChanges(IntPtr hPool, IntPtr hSandbox);

        /// <summary>
        /// Private zero-argument import placed with the sandbox group.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1BaseModel")]
        private static extern IntPtr TM1BaseModel();

		// 
		// SystemAPI
		//  

        [DllImport("tm1api.dll", EntryPoint = "TM1SystemGetServerConfig")]
        public static extern IntPtr TM1SystemGetServerConfig(IntPtr hPool, IntPtr hServerName);

        /// <summary>
        /// URLString is a C# string marshaled as ANSI under the default CharSet, while the server
        /// arrives as a handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerURLHandleGet")]
        public static extern IntPtr TM1SystemServerURLHandleGet(IntPtr hPool, IntPtr hServer, string URLString);

        /// <summary>
        /// Takes only a pool and an ANSI-marshaled URL string.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemURLHandleGet")]
        public static extern IntPtr TM1SystemURLHandleGet(IntPtr hPool, string sURL);


        /// <summary>
        /// Takes an object handle in place of a URL string, and returns an IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemHandleURLGet")]
        public static extern IntPtr TM1SystemHandleURLGet(IntPtr hPool, IntPtr hObjectHandle);

		// System functions


        // Routines setting up the server.



        [DllImport("tm1api.dll", EntryPoint = "TM1SystemAdminHostSetUTF8", CharSet = CharSet.Auto)]
        private static extern void _dllTM1SystemAdminHostSetUTF8(IntPtr hUser, [MarshalAs(UnmanagedType.LPStr)] string szAdminHost);

        /// <summary>
        /// MarshalAs LPStr fixes szAdminHost as a null-terminated string in the system ANSI code
        /// page, overriding CharSet.Auto for this parameter. CharSet.Auto then only affects how the
        /// runtime probes for the entry-point name.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemAdminHostSet", CharSet = CharSet.Auto)]
        private static extern void _dllTM1SystemAdminHostSet(IntPtr hUser, [MarshalAs(UnmanagedType.LPStr)] string szAdminHost);

        /// <summary>
        /// szAdminHost is marshaled as LPStr, and the result comes back as an IntPtr. With no
        /// CharSet set, name probing uses the ANSI default.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerHandle")]
        private static extern IntPtr _dllTM1SystemServerHandle(IntPtr hUser, [MarshalAs(UnmanagedType.LPStr)] string szAdminHost);

        /// <summary>
        /// Declared void, so nothing about the outcome returns to managed code.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerReload")]
        private static extern void _dllTM1SystemServerReload(IntPtr hUser);

        /// <summary>
        /// Returns a plain int and takes no handle, so it does not depend on any field of this
        /// class.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemVersionGet")]
        private static extern int _dllTM1SystemVersionGet();

        /// <summary>
        /// Returns an int count for the given user handle; comparing it with uint indices elsewhere
        /// needs a cast.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerNof")]
        private static extern int _dllTM1SystemServerNof(IntPtr hUser);

        /// <summary>
        /// Server name, user name and password are all IntPtr handles, so the runtime marshals none
        /// of them. Each must already exist as a native value, and the returned IntPtr is the only
        /// sign of the outcome.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerConnect")]
        private static extern IntPtr _dllTM1SystemServerConnect(IntPtr hPool, IntPtr hServerName, IntPtr hUserName, IntPtr hPassword);

        /// <summary>
        /// Takes seven handles in a fixed order: pool, server, master server name, user name,
        /// password, namespace and the integrated-security handle. All share the IntPtr type, so a
        /// swapped pair compiles and only misbehaves at run time.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ConnectionCreateEx")]
        private static extern IntPtr _dllTM1ConnectionCreateEx(IntPtr hPool, IntPtr hServer, IntPtr hMasterServerName, IntPtr hUsername, IntPtr hPassword, IntPtr hNamespace, IntPtr hUseIntegratedSecurity);

        /// <summary>
        /// Takes a pool and a connection handle and returns an IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ConnectionCheck")]
        private static extern IntPtr _dllTM1ConnectionCheck(IntPtr hPool, IntPtr hConnection);

        /// <summary>
        /// Takes only the pool and a server name handle, with no user name or password arguments.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerConnectIntegratedLogin")]
        private static extern IntPtr _dllTM1SystemServerConnectIntegratedLogin(IntPtr hPool, IntPtr hServerName);

        /// <summary>
        /// Takes the pool and the server handle, the same pair kept in hConnectPool and hServer.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerDisconnect")]
        private static extern IntPtr _dllTM1SystemServerDisconnect(IntPtr hPool, IntPtr hServer);

        /// <summary>
        /// szAdminSSLCertAuthority is marshaled as an ANSI LPStr, and the call returns nothing.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemSetAdminSSLCertAuthority")]
        private static extern void _dllTM1SystemSetAdminSSLCertAuthority(IntPtr hUser, [MarshalAs(UnmanagedType.LPStr)] string szAdminSSLCertAuthority);

        /// <summary>
        /// Same marshalling as the certificate authority setter above: an ANSI LPStr and a void
        /// return.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemSetAdminSSLCertID")]
        private static extern void _dllTM1SystemSetAdminSSLCertID(IntPtr hUser, [MarshalAs(UnmanagedType.LPStr)] string szAdminSSLCertID);

        /// <summary>
        /// The third argument is a single array handle rather than separate name and password
        /// handles.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerConnectWithCAMNamespace")]
        private static extern IntPtr _dllTM1SystemServerConnectWithCAMNamespace(IntPtr hPool, IntPtr hServerName, IntPtr hCAMArgAry);

        /// <summary>
        /// Same signature as the namespace variant; only the entry point differs, so the two can be
        /// confused without a compile error.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SystemServerConnectWithCAMPassport")]
        private static extern IntPtr _dllTM1SystemServerConnectWithCAMPassport(IntPtr hPool, IntPtr hServerName, IntPtr hCAMArgAry);

        // ClientRoutines
        [DllImport("tm1api.dll", EntryPoint = "TM1ClientGroupIsAssigned")]
        private static extern IntPtr _dllTM1ClientGroupIsAssigned(IntPtr hPool, IntPtr hClient, IntPtr hGroup);

        /// <summary>
        /// TM1ServerClientName through TM1ServerLogDirectory take no arguments and return IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ServerClientName")]
        private static extern IntPtr TM1ServerClientName();

        [DllImport("tm1api.dll", EntryPoint = "TM1ClientGroups")]
        private static extern IntPtr TM1ClientGroups();


        [DllImport("tm1api.dll", EntryPoint = "TM1ServerClients")]
        private static extern IntPtr TM1ServerClients();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerGroups")]
        private static extern IntPtr TM1ServerGroups();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerCubes")]
        private static extern IntPtr TM1ServerCubes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerDimensions")]
        private static extern IntPtr TM1ServerDimensions();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerProcesses")]
        private static extern IntPtr TM1ServerProcesses();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerChores")]
        private static extern IntPtr TM1ServerChores();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerConnections")]
        private static extern IntPtr TM1ServerConnections();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerDirectories")]
        private static extern IntPtr TM1ServerDirectories();

        [DllImport("tm1api.dll", EntryPoint = "TM1ServerLogDirectory")]
        private static extern IntPtr TM1ServerLogDirectory();

        // Errors
        [DllImport("tm1api.dll", EntryPoint = "TM1ErrorSystemServerClientAlreadyConnected")]
        private static extern UInt64 TM1ErrorSystemServerClientAlreadyConnected();

        /// <summary>
        /// Placed after the error import but returns IntPtr, not UInt64, so it cannot be compared
        /// with the error codes the way those can.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ConnectionUsername")]
        private static extern IntPtr TM1ConnectionUsername();



        // SubsetRoutines
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetElementListByNamesGet")]
        private static extern IntPtr _dllTM1SubsetElementListByNamesGet(IntPtr hWorkPool, IntPtr hSubset, IntPtr hElemNames);

        /// <summary>
        /// Takes a dimension handle, unlike the expression-based subset imports below, which take a
        /// server handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetCreateEmpty")]
        private static extern IntPtr _dllTM1SubsetCreateEmpty(IntPtr hPool, IntPtr hDim);

        /// <summary>
        /// The position is passed as a handle, following the element, so the order is pool, subset,
        /// element, position.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetInsertElement")]
        private static extern IntPtr _dllTM1SubsetInsertElement(IntPtr hPool, IntPtr hSubset, IntPtr hElement, IntPtr hPosition);

        /// <summary>
        /// Takes a server handle and an MDX handle; the expression text is a native handle, not a
        /// .NET string.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetCreateByExpression")]
        private static extern IntPtr _dllTM1SubsetCreateByExpression(IntPtr hPool, IntPtr hServer, IntPtr hMDX);

        /// <summary>
        /// Same signature as _dllTM1SubsetCreateByExpression, bound to a different entry point.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetCompileExpression")]
        private static extern IntPtr _dllTM1SubsetCompileExpression(IntPtr hPool, IntPtr hServer, IntPtr hMDX);

        /// <summary>
        /// The middle parameter is named exists but, like the others, is an opaque IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetTestCompileExpression_NR")]
        private static extern IntPtr _dllTM1SubsetTestCompileExpression_NR(IntPtr hPool, IntPtr exists, IntPtr hMDX);

        /// <summary>
        /// Shares its three-handle signature with the two expression imports above.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectByQuery")]
        private static extern IntPtr _dllTM1SubsetSelectByQuery(IntPtr hPool, IntPtr hServer, IntPtr hMDX);

        /// <summary>
        /// Returns a plain int and takes a user handle rather than a pool, like the value readers
        /// such as _dllTM1ValIndexGet.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetElementDisplayLevel")]
        private static extern int _dllTM1SubsetElementDisplayLevel(IntPtr hUser, IntPtr hElement);

        /// <summary>
        /// Takes a position handle after the subset and returns an IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetElementDisplay")]
        private static extern IntPtr _dllTM1SubsetElementDisplay(IntPtr hPool, IntPtr hSubset, IntPtr hPosition);

        /// <summary>
        /// Public, and iDimensionIndexInQuery is a plain int, the only numeric subset argument not
        /// passed as a handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectQuery")]
        public static extern IntPtr TM1SubsetSelectQuery(IntPtr hPool, IntPtr hSubset, IntPtr hDimension, IntPtr hQuery, int iDimensionIndexInQuery);

        /// <summary>
        /// Check and update take the same pool-first pattern, with update taking the old subset
        /// before the new one.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetCheck")]
        private static extern IntPtr _dllTM1SubsetCheck(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetUpdate")]
        private static extern IntPtr _dllTM1SubsetUpdate(IntPtr hPool, IntPtr hOldSubset, IntPtr hNewSubset);

        /// <summary>
        /// _dllTM1SubsetAll through _dllTM1SubsetSortByHierarchy take a pool and a subset handle,
        /// and the level and pattern variants add two more handles.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetAll")]
        private static extern IntPtr _dllTM1SubsetAll(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectByLevel")]
        private static extern IntPtr _dllTM1SubsetSelectByLevel(IntPtr hPool, IntPtr hSubset, IntPtr hLevel, IntPtr hSelection);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectionInsertChildren")]
        private static extern IntPtr _dllTM1SubsetSelectionInsertChildren(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectNone")]
        private static extern IntPtr _dllTM1SubsetSelectNone(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectionDelete")]
        private static extern IntPtr _dllTM1SubsetSelectionDelete(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectionKeep")]
        private static extern IntPtr _dllTM1SubsetSelectionKeep(IntPtr hPool, IntPtr hSubset);

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSortByHierarchy")]
        private static extern IntPtr _dllTM1SubsetSortByHierarchy(IntPtr hPool, IntPtr hSubset);

        /// <summary>
        /// The pattern and the selection are both handles in that order, mirroring the level and
        /// selection pair of _dllTM1SubsetSelectByLevel.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetSelectByPattern")]
        private static extern IntPtr _dllTM1SubsetSelectByPattern(IntPtr hPool, IntPtr hSubset, IntPtr hPattern, IntPtr hSelection);

        /// <summary>
        /// TM1SubsetElements, TM1SubsetExpression and TM1SubsetAlias take no arguments.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetElements")]
        private static extern IntPtr TM1SubsetElements();

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetExpression")]
        private static extern IntPtr TM1SubsetExpression();

        [DllImport("tm1api.dll", EntryPoint = "TM1SubsetAlias")]
        private static extern IntPtr TM1SubsetAlias();

        // ValueRoutines

        /* Get the type of a TM1Val */
        [DllImport("tm1api.dll", EntryPoint = "TM1ValType")]
        private static extern unsafe void* _dllTM1ValType(void* hUser, void* hTM1Val);

        /// <summary>
        /// Binds the same native entry point, TM1ValType, as _dllTM1ValType above under a second
        /// managed name. The signatures are identical, so calls through either reach the same
        /// native function.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValType")]
        private static extern unsafe void* _dllTM1ValObjectType(void* hUser, void* hTM1Val);

        /// <summary>
        /// All three parameters and the result are void*, so a caller working with IntPtr fields
        /// must convert each one inside an unsafe block.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValObjectGet")]
        private static extern unsafe void* _dllTM1ValObjectGet(void* hUser, void* hTM1Val, void* hDestObj);

        /* Get or set bool type TM1Vals */
        [DllImport("tm1api.dll", EntryPoint = "TM1ValBool")]
        private static extern IntPtr _dllTM1ValBool(IntPtr hPool, ushort InitBool);

        /// <summary>
        /// Takes void* where the matching creator _dllTM1ValBool takes IntPtr, so a handle from one
        /// needs conversion before it reaches the other.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValBoolGet")]
        private static extern unsafe void* _dllTM1ValBoolGet(void* hUser, void* hTM1Val);

        /* Get or set int type TM1Vals */
        [DllImport("tm1api.dll", EntryPoint = "TM1ValIndex")]
        private static extern unsafe void* _dllTM1ValIndex(void* hUser, int iIndex);

        /// <summary>
        /// Returns uint while _dllTM1ValIndex takes int, so a round-tripped value comes back as
        /// uint. An unchecked cast back to int maps values above Int32.MaxValue to negatives, e.g.
        /// 4294967295 becomes -1.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValIndexGet")]
        private static extern unsafe uint _dllTM1ValIndexGet(void* hUser, void* hTM1Val);

        /* Get or set double real type TM1Vals */
        [DllImport("tm1api.dll", EntryPoint = "TM1ValReal")]
        private static extern IntPtr _dllTM1ValReal(IntPtr hPool, double dValue);

        /// <summary>
        /// Returns a double directly, so no handle is involved in reading the value.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValRealGet")]
        private static extern double _dllTM1ValRealGet(IntPtr hUser, IntPtr hValue);


        /* Get or set String type TM1Vals */
        [DllImport("tm1api.dll", EntryPoint = "TM1ValString", CharSet = CharSet.Auto)]
        private static extern unsafe void* _dllTM1ValString(void* hPool, String szString, UInt32 uiMaxSize);

        /// <summary>
        /// With CharSet.Unicode on the declaration, szString is passed as a UTF-16 buffer.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValStringW", CharSet = CharSet.Unicode)]
        private static extern unsafe void* _dllTM1ValStringW(void* hPool, String szString, uint uiMaxSize);

        /// <summary>
        /// Shares the Unicode marshalling of TM1ValStringW. The buffer handed to native code is
        /// valid only for the duration of the call, so native code must not keep the pointer
        /// afterwards.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValStringEncryptW", CharSet = CharSet.Unicode)]
        private static extern unsafe void* _dllTM1ValStringEncryptW(void* hPool, String szString, uint uiMaxSize);

        /// <summary>
        /// CharSet.Ansi changes no data here because no parameter or return is a string. The UInt64
        /// result matches the type of the error-code imports above.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValErrorCode", CharSet = CharSet.Ansi)]
        private static extern unsafe UInt64 _dllTM1ValErrorCode(void* hUser, void* hTM1Val);

        /// <summary>
        /// Because the return is IntPtr rather than string, the marshaler neither copies nor frees
        /// the native text. A caller turns it into a string with a Marshal.PtrToString call.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValErrorString", CharSet = CharSet.Ansi)]
        private static extern unsafe IntPtr _dllTM1ValErrorString(void* hPool, void* hTMemp1Val);

        /// <summary>
        /// CharSet.Auto does not convert the returned IntPtr and the marshaler does not free the
        /// memory it points to. The caller picks the decoding, for example Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValStringGet", CharSet = CharSet.Auto)]
        private static extern unsafe IntPtr _dllTM1ValStringGet(void* hPool, void* hTM1Val);

        /// <summary>
        /// Declared CharSet.Ansi yet returns an IntPtr, so the attribute has no effect on the
        /// returned text; only the decoding chosen at the call site decides how the characters are
        /// read.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValStringGetW", CharSet = CharSet.Ansi)]
        private static extern unsafe IntPtr _dllTM1ValStringGetW(void* hPool, void* hTM1Val);

        /* Get or set an array type TM1Val */
        /* Array TM1Vals are a special type TM1Val that can hold */
        /* multiple TM1Vals in an indexed array.  All elements  */
        /* in the array need to be untyped TM1Vals. */
        [DllImport("tm1api.dll", EntryPoint = "TM1ValArray")]
        private static extern IntPtr _dllTM1ValArray(IntPtr hPool, IntPtr[] hValArray, UInt64 iMaxSize);

        /// <summary>
        /// uiIndex is UInt32 while _dllTM1ValArraySize and _dllTM1ValArrayMaxSize return int, so a
        /// loop bound taken from them needs a cast before indexing.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValArrayGet")]
        private static extern IntPtr _dllTM1ValArrayGet(IntPtr hUser, IntPtr hArray, UInt32 uiIndex);

        /// <summary>
        /// The value comes before the index, so the order is user, array, value, index.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValArraySet")]
        private static extern IntPtr _dllTM1ValArraySet(IntPtr hUser, IntPtr hArray, IntPtr hValue, UInt32 uiIndex);

        /// <summary>
        /// Returns a plain int rather than a handle, like _dllTM1ValArraySize below.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValArrayMaxSize")]
        private static extern int _dllTM1ValArrayMaxSize(IntPtr hUser, IntPtr hArray);

        /// <summary>
        /// Also returns a plain int, read with a user handle and the array handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValArraySize")]
        private static extern int _dllTM1ValArraySize(IntPtr hUser, IntPtr hArray);

        /* Get statuses related to the TM1Vals */
        [DllImport("tm1api.dll", EntryPoint = "TM1ValIsUpdatable")]
        private static extern int _dllTM1ValIsUpdatable(IntPtr hUser, IntPtr hValue);

        /// <summary>
        /// Returns int rather than bool, so no BOOL conversion happens and the raw native integer
        /// reaches the caller, as with _dllTM1ValIsUpdatable.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValIsChanged")]
        private static extern int _dllTM1ValIsChanged(IntPtr hUser, IntPtr hValue);

		// Auxiliaries
        [DllImport("tm1api.dll", EntryPoint = "TM1ArrayNull")]
        private static extern IntPtr TM1ArrayNull();

        /// <summary>
        /// Private zero-argument import returning IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1AttributeType")]
        private static extern IntPtr TM1AttributeType();

        // CubeRoutines.
        [DllImport("tm1api.dll", EntryPoint = "TM1CubeCellValueUndefined")]
        private static extern IntPtr _dllTM1CubeCellValueUndefined();



        // ObjectRoutines
        /* Global variables */

        [DllImport("tm1api.dll", EntryPoint = "TM1ObjectNull")]
        private static extern IntPtr TM1ObjectNull();

        /// <summary>
        /// Every TM1Type import from here through _dllTM1TypeView takes no arguments and returns an
        /// IntPtr, so none receives a pool or server handle.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1TypeAttribute")]
        private static extern IntPtr _dllTM1TypeAttribute();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeAttributeAlias")]
        private static extern IntPtr _dllTM1TypeAttributeAlias();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeAttributeNumeric")]
        private static extern IntPtr _dllTM1TypeAttributeNumeric();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeAttributeString")]
        private static extern IntPtr _dllTM1TypeAttributeString();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeBlob")]
        private static extern IntPtr _dllTM1TypeBlob();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeChore")]
        private static extern IntPtr _dllTM1TypeChore();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeClient")]
        private static extern IntPtr _dllTM1TypeClient();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeConnection")]
        private static extern IntPtr _dllTM1TypeConnection();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeCube")]
        private static extern IntPtr _dllTM1TypeCube();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeDimension")]
        private static extern IntPtr _dllTM1TypeDimension();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeElement")]
        private static extern IntPtr _dllTM1TypeElement();

        /// <summary>
        /// The three element-type imports share the zero-argument IntPtr shape of the other type
        /// imports.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1TypeElementConsolidated")]
        private static extern IntPtr _dllTM1TypeElementConsolidated();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeElementSimple")]
        private static extern IntPtr _dllTM1TypeElementSimple();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeElementString")]
        private static extern IntPtr _dllTM1TypeElementString();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeGroup")]
        private static extern IntPtr _dllTM1TypeGroup();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeODBO")]
        private static extern IntPtr _dllTM1TypeODBO();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeODBORowset")]
        private static extern IntPtr _dllTM1TypeODBORowset();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypePerspective")]
        private static extern IntPtr _dllTM1TypePerspective();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeProcess")]
        private static extern IntPtr _dllTM1TypeProcess();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeQuery")]
        private static extern IntPtr _dllTM1TypeQuery();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeReplication")]
        private static extern IntPtr _dllTM1TypeReplication();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeRule")]
        private static extern IntPtr _dllTM1TypeRule();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeRuleCalculation")]
        private static extern IntPtr _dllTM1TypeRuleCalculation();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeRuleDrill")]
        private static extern IntPtr _dllTM1TypeRuleDrill();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSQLNotSupported")]
        private static extern IntPtr _dllTM1TypeSQLNotSupported();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSQLNumericColumn")]
        private static extern IntPtr _dllTM1TypeSQLNumericColumn();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSQLStringColumn")]
        private static extern IntPtr _dllTM1TypeSQLStringColumn();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSQLTable")]
        private static extern IntPtr _dllTM1TypeSQLTable();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeServer")]
        private static extern IntPtr _dllTM1TypeServer();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSubset")]
        private static extern IntPtr _dllTM1TypeSubset();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeSystem")]
        private static extern IntPtr _dllTM1TypeSystem();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeText")]
        private static extern IntPtr _dllTM1TypeText();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeVariableNumeric")]
        private static extern IntPtr _dllTM1TypeVariableNumeric();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeVariableString")]
        private static extern IntPtr _dllTM1TypeVariableString();

        [DllImport("tm1api.dll", EntryPoint = "TM1TypeView")]
        private static extern IntPtr _dllTM1TypeView();

        /// <summary>
        /// The TM1EntryType imports repeat the zero-argument IntPtr shape of the TM1Type imports
        /// above.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1EntryType")]
        private static extern IntPtr _dllTM1EntryType();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeBlob")]
        private static extern IntPtr _dllTM1EntryTypeBlob();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeChore")]
        private static extern IntPtr _dllTM1EntryTypeChore();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeCube")]
        private static extern IntPtr _dllTM1EntryTypeCube();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeDimension")]
        private static extern IntPtr _dllTM1EntryTypeDimension();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeExternal")]
        private static extern IntPtr _dllTM1EntryTypeExternal();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeFolder")]
        private static extern IntPtr _dllTM1EntryTypeFolder();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeFolderReference")]
        private static extern IntPtr _dllTM1EntryTypeFolderReference();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeProcess")]
        private static extern IntPtr _dllTM1EntryTypeProcess();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeSubset")]
        private static extern IntPtr _dllTM1EntryTypeSubset();

        [DllImport("tm1api.dll", EntryPoint = "TM1EntryTypeView")]
        private static extern IntPtr _dllTM1EntryTypeView();

        /// <summary>
        /// The TM1ValType imports return uint while _dllTM1ValType returns void*, so comparing a
        /// value's type with one of these results needs an explicit conversion of the pointer
        /// first.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeArray")]
        private static extern uint TM1ValTypeArray();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeBool")]
        private static extern uint TM1ValTypeBool();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeError")]
        private static extern uint TM1ValTypeError();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeIndex")]
        private static extern uint TM1ValTypeIndex();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeObject")]
        private static extern uint TM1ValTypeObject();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeReal")]
        private static extern uint TM1ValTypeReal();

        [DllImport("tm1api.dll", EntryPoint = "TM1ValTypeString")]
        private static extern uint TM1ValTypeString();

        // ViewRoutines
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewCreate")]
        private static extern IntPtr _dllTM1ViewCreate(IntPtr hPool, IntPtr hCube, IntPtr hTitleSubsetArray, IntPtr hColumnSubsetArray, IntPtr hRowSubsetArray);

        /// <summary>
        /// Takes a server handle and an MDX handle, unlike _dllTM1ViewCreate, which takes a cube
        /// and three subset array handles.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewCreateByExpression")]
        private static extern IntPtr _dllTM1ViewCreateByExpression(IntPtr hPool, IntPtr hServer, IntPtr hMDX);

        /// <summary>
        /// The index is an IntPtr handle, like the column and row arguments of the value getters
        /// below.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayAxisIndexGet")]
        private static extern IntPtr _dllTM1ViewArrayAxisIndexGet(IntPtr hPool, IntPtr hView, IntPtr hIndex);

        /// <summary>
        /// Axis, column and row counts all come back as IntPtr rather than as int.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayAxesNof")]
        private static extern IntPtr _dllTM1ViewArrayAxesNof(IntPtr hPool, IntPtr hView);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayColumnsNof")]
        private static extern IntPtr _dllTM1ViewArrayColumnsNof(IntPtr hPool, IntPtr hView);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayRowsNof")]
        private static extern IntPtr _dllTM1ViewArrayRowsNof(IntPtr hPool, IntPtr hView);

        /// <summary>
        /// Construct and destroy take the same pool and view pair, so the view handle passed to one
        /// can be passed to the other unchanged.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayConstruct")]
        private static extern IntPtr _dllTM1ViewArrayConstruct(IntPtr hPool, IntPtr hView);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayDestroy")]
        private static extern IntPtr _dllTM1ViewArrayDestroy(IntPtr hPool, IntPtr hView);

        /// <summary>
        /// The column comes before the row in the argument order, both here and in the formatted
        /// variant below.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayValueGet")]
        private static extern IntPtr _dllTM1ViewArrayValueGet(IntPtr hPool, IntPtr hView, IntPtr hColumn, IntPtr hRow);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayFormattedValueGet")]
        private static extern IntPtr _dllTM1ViewArrayFormattedValueGet(IntPtr hPool, IntPtr hView, IntPtr hColumn, IntPtr hRow);

        /// <summary>
        /// Returns UInt32 where the other view-array counts return IntPtr.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayMaxSize")]
        private static extern UInt32 _dllTM1ViewArrayMaxSize(IntPtr hPool, IntPtr hView);

        /// <summary>
        /// Takes the axis as a handle; the tuple getter below adds a tuple handle after it.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayAxisTupleNof")]
        private static extern IntPtr _dllTM1ViewArrayAxisTupleNof(IntPtr hPool, IntPtr hView, IntPtr hAxis);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayAxisTupleGet")]
        private static extern IntPtr _dllTM1ViewArrayAxisTupleGet(IntPtr hPool, IntPtr hView, IntPtr hAxis, IntPtr hTuple);

        /// <summary>
        /// Takes the same pool and view pair as the extract creator below.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewExtractGetNext")]
        private static extern IntPtr _dllTM1ViewExtractGetNext(IntPtr hPool, IntPtr hView);

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewExtractCreate")]
        private static extern IntPtr _dllTM1ViewExtractCreate(IntPtr hPool, IntPtr hView);

        /// <summary>
        /// Takes the rowset type and a restrictions array as handles after the parent.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1OLEDBRowsetGet")]
        private static extern IntPtr _dllTM1OLEDBRowsetGet(IntPtr hPool, IntPtr hParent, IntPtr hRowsetType, IntPtr hRestrictionsArray);

        /// <summary>
        /// The start row, end row and column array are all handles, so no integer conversion
        /// happens on the managed side.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1OLEDBRowsetGetData")]
        private static extern IntPtr _dllTM1OLEDBRowsetGetData(IntPtr hPool, IntPtr hRowset, IntPtr hStartRow, IntPtr hEndRow, IntPtr hColsArray);

        /// <summary>
        /// The MD and non-MD axis info imports share a two-handle signature and differ only in
        /// entry point.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1OLEDBMDDatasetGetAxisInfo")]
        private static extern IntPtr _dllTM1OLEDBMDDatasetGetAxisInfo(IntPtr hPool, IntPtr hRowset);

        [DllImport("tm1api.dll", EntryPoint = "TM1OLEDBDatasetGetAxisInfo")]
        private static extern IntPtr _dllTM1OLEDBDatasetGetAxisInfo(IntPtr hPool, IntPtr hRowset);

        /* Selectors returning handles to data on TM1 server */
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewRowSubsets")]
        private static extern IntPtr TM1ViewRowSubsets();

        /// <summary>
        /// TM1ViewColumnSubsets, TM1ViewTitleSubsets, TM1ViewTitleElements and
        /// TM1ViewSuppressZeroes take no arguments, like TM1ViewRowSubsets.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewColumnSubsets")]
        private static extern IntPtr TM1ViewColumnSubsets();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewTitleSubsets")]
        private static extern IntPtr TM1ViewTitleSubsets();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewTitleElements")]
        private static extern IntPtr TM1ViewTitleElements();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewSuppressZeroes")]
        private static extern IntPtr TM1ViewSuppressZeroes();


        // Selectors returning temporary structures of TM1 data.
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewArrayTitleElements")]
        private static extern IntPtr TM1ViewArrayTitleElements();

        /// <summary>
        /// The row and column axis and zero-suppression selectors are private zero-argument IntPtr
        /// imports.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewRowAxis")]
        private static extern IntPtr TM1ViewRowAxis();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewColumnAxis")]
        private static extern IntPtr TM1ViewColumnAxis();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewRowSuppressZeroes")]
        private static extern IntPtr TM1ViewRowSuppressZeroes();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewColumnSuppressZeroes")]
        private static extern IntPtr TM1ViewColumnSuppressZeroes();


        // Selectors for ViewExtract on TM1 server.
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewExtractSkipZeroes")]
        private static extern IntPtr TM1ViewExtractSkipZeroes();

        /// <summary>
        /// The extract skip selectors take no arguments and return IntPtr, like
        /// TM1ViewExtractSkipZeroes.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1ViewExtractSkipRuleValues")]
        private static extern IntPtr TM1ViewExtractSkipRuleValues();

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewExtractSkipConsolidatedValues")]
        private static extern IntPtr TM1ViewExtractSkipConsolidatedValues();

        // C DLL imports above here.

        [DllImport("tm1api.dll", EntryPoint = "TM1ViewFormat")]
        private static extern IntPtr TM1ViewFormat();

        /// <summary>
        /// Private zero-argument import returning IntPtr, placed after TM1ViewFormat.
        /// </summary>
        [DllImport("tm1api.dll", EntryPoint = "TM1RowsetMembers")]
        private static extern IntPtr TM1RowsetMembers();
        #endregion
	}
}
