/*
 * Wraps native TM1 API calls for value arrays, type and entry-type codes, OLE DB rowsets, view
 * arrays and view extracts, returning raw handles or integers to the rest of the manager class.
 * TM1ViewCreateByViewObject builds a server view from an ESView. It looks up the cube and
 * dimensions, fills title, row and column subsets with element handles, and packs them into value
 * arrays through TM1ViewCreate and TM1ValArray. It then sets zero suppression and registers the
 * view, all within one work pool that is destroyed at the end. TM1CubeDefnGet derives a default
 * ESViewDefn from the cube's dimension order, and the TM1View overloads send a request either to a
 * named view or to a definition.
 */
using ESObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Linq;
using System.Timers;
using RenneNia;
using Microsoft.Win32;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        /// <summary>
        /// Builds a native value array from handles. The size is the number of non-zero entries in
        /// aValues, and the three-argument overload then copies that many entries from the start of
        /// aValues. A null aValues returns IntPtr.Zero without any native call. Example: {h1, h2,
        /// Zero} counts 2 and passes {h1, h2}.
        /// </summary>
        private IntPtr TM1ValArray(IntPtr hPool, IntPtr[] aValues)
        {
            IntPtr hArray;
            UInt64 MaxSize;

            hArray = IntPtr.Zero;
            MaxSize = 0;
            try
            {
                if (aValues != null)
                {
                    for (var i = 0; i < aValues.Length; ++i)
                    {
                        if (aValues[i] != IntPtr.Zero)
                            ++MaxSize;
                    }

                    hArray = TM1ValArray(hPool, aValues, MaxSize);
                }
            }
            catch (Exception e)
            {
                // The failure is rethrown with the operation named and the caught message appended
                // in brackets; every wrapper below that has a try block repeats this pattern.
                throw new Exception("Unable to create a value array.   [" + e.Message + "]", e.InnerException);
            }

            return hArray;
        }

        /// <summary>
        /// Copies the first MaxSize entries of aValues into a new array of exactly that length and
        /// hands it, with its size, to the native constructor. MaxSize must not exceed
        /// aValues.Length. Otherwise the copy loop reads past the end, and the
        /// IndexOutOfRangeException is rethrown with the array message.
        /// </summary>
        private IntPtr TM1ValArray(IntPtr hPool, IntPtr[] aValues, UInt64 MaxSize)
        {
            IntPtr hArray;
            IntPtr[] aValues2;
            hArray = IntPtr.Zero;
            aValues2 = new IntPtr[MaxSize];
            try
            {
                if (aValues != null)
                {
                    for (var i = 0; i < (int)MaxSize; ++i)
                    {
                        aValues2[i] = aValues[i];
                    }

                    hArray = _dllTM1ValArray(hPool, aValues2, MaxSize);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a value array.   [" + e.Message + "]", e.InnerException);
            }

            return hArray;
        }

        /// <summary>
        /// Turns each ArrayList item into a TM1 string value in hPool and builds a native array of
        /// sList.Count entries from those handles. Each item is cast to string, so a non-string
        /// item raises InvalidCastException inside the try, which is rethrown with the array
        /// message.
        /// </summary>
        private IntPtr TM1ValArray(IntPtr hPool, ArrayList sList)
        {
            IntPtr hArray;
            IntPtr[] hValues;
            hArray = IntPtr.Zero;
            hValues = new IntPtr[sList.Count];

            try
            {
                if (sList != null)
                {
                    var i = 0;
                    foreach (var item in sList)
                    {
                        // Handles are stored in list order, so position i of the native array
                        // matches position i of sList.
                        hValues[i++] = this.TM1ValString(hPool, (string)item);
                    }

                    hArray = _dllTM1ValArray(hPool, hValues, (UInt64)sList.Count);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create a value array.   [" + e.Message + "]", e.InnerException);
            }

            return hArray;
        }

        /// <summary>
        /// Reads the entry at iIndex of a native array, passing hConnectUser as the first argument.
        /// A zero hArray returns IntPtr.Zero without a native call. The int index is cast to uint,
        /// so -1 arrives as 4294967295.
        /// </summary>
        private IntPtr TM1ValArrayGet(IntPtr hArray, int iIndex)
        {
            IntPtr hValue;

            hValue = IntPtr.Zero;

            try
            {
                if (hArray != IntPtr.Zero)
                    hValue = _dllTM1ValArrayGet(hConnectUser, hArray, (uint)iIndex);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a value from an array.   [" + e.Message + "]", e.InnerException);
            }

            return hValue;
        }

        /// <summary>
        /// Same as the int overload, but the index is already unsigned, so no cast takes place.
        /// </summary>
        private IntPtr TM1ValArrayGet(IntPtr hArray, uint uIndex)
        {
            IntPtr hValue;

            hValue = IntPtr.Zero;

            try
            {
                if (hArray != IntPtr.Zero)
                    hValue = _dllTM1ValArrayGet(hConnectUser, hArray, uIndex);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a value from an array.   [" + e.Message + "]", e.InnerException);
            }

            return hValue;
        }

        /// <summary>
        /// Stores hValue at iIndex of a native array and returns the handle the native call gives
        /// back. A zero hArray skips the call and returns IntPtr.Zero. The index is cast to uint as
        /// in TM1ValArrayGet.
        /// </summary>
        private IntPtr TM1ValArraySet(IntPtr hArray, IntPtr hValue, int iIndex)
        {
            IntPtr hResult;

            hResult = IntPtr.Zero;

            try
            {
                if (hArray != IntPtr.Zero)
                    hResult = _dllTM1ValArraySet(hConnectUser, hArray, hValue, (uint)iIndex);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a value from an array.   [" + e.Message + "]", e.InnerException);
            }

            return hResult;
        }

        /// <summary>
        /// Returns whatever the native max-size call reports for the array, or 0 for a zero handle
        /// without calling native code.
        /// </summary>
        private int TM1ValArrayMaxSize(IntPtr hArray)
        {
            int iSize;
            iSize = 0;

            try
            {
                if (hArray != IntPtr.Zero)
                    iSize = _dllTM1ValArrayMaxSize(hConnectUser, hArray);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the max size of an array.   [" + e.Message + "]", e.InnerException);
            }

            return iSize;
        }

        /// <summary>
        /// Returns the native size result, or 0 for a zero handle, so a missing array and an empty
        /// one give callers the same answer.
        /// </summary>
        private int TM1ValArraySize(IntPtr hArray)
        {
            int iSize;

            iSize = 0;

            try
            {
                if (hArray != IntPtr.Zero)
                    iSize = _dllTM1ValArraySize(hConnectUser, hArray);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the size of an array.   [" + e.Message + "]", e.InnerException);
            }

            return iSize;
        }

        /// <summary>
        /// A zero hValue skips the native call and reads as false; otherwise any non-zero native
        /// result becomes true.
        /// </summary>
        private Boolean TM1ValIsUpdatable(IntPtr hValue)
        {
            UInt16 iResult;

            iResult = 0;

            try
            {
                if (hValue != IntPtr.Zero)
                    iResult = (UInt16)_dllTM1ValIsUpdatable(hConnectUser, hValue);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to determine if value is updatable.   [" + e.Message + "]", e.InnerException);
            }

            // The native result is narrowed to UInt16 before the test, so only its low 16 bits
            // decide the answer.
            if (iResult == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Same mapping as TM1ValIsUpdatable but through the changed-flag call; a zero handle reads
        /// as unchanged.
        /// </summary>
        private Boolean TM1ValIsChanged(IntPtr hValue)
        {
            UInt16 iResult;

            iResult = 0;

            try
            {
                if (hValue != IntPtr.Zero)
                    iResult = (UInt16)_dllTM1ValIsChanged(hConnectUser, hValue);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to determine if value is changed.   [" + e.Message + "]", e.InnerException);
            }

            if (iResult == 0)
                return false;
            else
                return true;
        }


        /// <summary>
        /// Each accessor from here to TM1EntryTypeView fetches a constant handle from the API and
        /// converts it to Int32 with TM1ValIndexGet. The code is read again on every call rather
        /// than cached, and none of these accessors catch exceptions, so failures reach the caller
        /// as raised.
        /// </summary>
        private Int32 TM1CubeCellValueUndefined()
        {
            return TM1ValIndexGet(_dllTM1CubeCellValueUndefined());
        }

        /// <summary>
        /// Object type codes from here through TM1TypeView follow the same one-call pattern and can
        /// be compared with integers obtained through TM1ValIndexGet.
        /// </summary>
        private Int32 TM1TypeAttribute()
        {
            return TM1ValIndexGet(_dllTM1TypeAttribute());
        }

        private Int32 TM1TypeAttributeAlias()
        {
            return TM1ValIndexGet(_dllTM1TypeAttributeAlias());
        }

        private Int32 TM1TypeAttributeNumeric()
        {
            return TM1ValIndexGet(_dllTM1TypeAttributeNumeric());
        }

        private Int32 TM1TypeAttributeString()
        {
            return TM1ValIndexGet(_dllTM1TypeAttributeString());
        }

        private Int32 TM1TypeBlob()
        {
            return TM1ValIndexGet(_dllTM1TypeBlob());
        }

        private Int32 TM1TypeChore()
        {
            return TM1ValIndexGet(_dllTM1TypeChore());
        }

        private Int32 TM1TypeClient()
        {
            return TM1ValIndexGet(_dllTM1TypeClient());
        }

        private Int32 TM1TypeConnection()
        {
            return TM1ValIndexGet(_dllTM1TypeConnection());
        }

        private Int32 TM1TypeCube()
        {
            return TM1ValIndexGet(_dllTM1TypeCube());
        }

        private Int32 TM1TypeDimension()
        {
            return TM1ValIndexGet(_dllTM1TypeDimension());
        }

        private Int32 TM1TypeElement()
        {
            return TM1ValIndexGet(_dllTM1TypeElement());
        }

        private Int32 TM1TypeElementConsolidated()
        {
            return TM1ValIndexGet(_dllTM1TypeElementConsolidated());
        }

        private Int32 TM1TypeElementSimple()
        {
            return TM1ValIndexGet(_dllTM1TypeElementSimple());
        }

        private Int32 TM1TypeElementString()
        {
            return TM1ValIndexGet(_dllTM1TypeElementString());
        }

        private Int32 TM1TypeGroup()
        {
            return TM1ValIndexGet(_dllTM1TypeGroup());
        }

        private Int32 TM1TypeODBO()
        {
            return TM1ValIndexGet(_dllTM1TypeODBO());
        }

        private Int32 TM1TypeODBORowset()
        {
            return TM1ValIndexGet(_dllTM1TypeODBORowset());
        }

        private Int32 TM1TypePerspective()
        {
            return TM1ValIndexGet(_dllTM1TypePerspective());
        }

        private Int32 TM1TypeProcess()
        {
            return TM1ValIndexGet(_dllTM1TypeProcess());
        }

        private Int32 TM1TypeQuery()
        {
            return TM1ValIndexGet(_dllTM1TypeQuery());
        }

        private Int32 TM1TypeReplication()
        {
            return TM1ValIndexGet(_dllTM1TypeReplication());
        }

        private Int32 TM1TypeRule()
        {
            return TM1ValIndexGet(_dllTM1TypeRule());
        }

        private Int32 TM1TypeRuleCalculation()
        {
            return TM1ValIndexGet(_dllTM1TypeRuleCalculation());
        }

        private Int32 TM1TypeRuleDrill()
        {
            return TM1ValIndexGet(_dllTM1TypeRuleDrill());
        }

        private Int32 TM1TypeSQLNotSupported()
        {
            return TM1ValIndexGet(_dllTM1TypeSQLNotSupported());
        }

        private Int32 TM1TypeSQLNumericColumn()
        {
            return TM1ValIndexGet(_dllTM1TypeSQLNumericColumn());
        }

        private Int32 TM1TypeSQLStringColumn()
        {
            return TM1ValIndexGet(_dllTM1TypeSQLStringColumn());
        }

        private Int32 TM1TypeSQLTable()
        {
            return TM1ValIndexGet(_dllTM1TypeSQLTable());
        }

        private Int32 TM1TypeServer()
        {
            return TM1ValIndexGet(_dllTM1TypeServer());
        }

        private Int32 TM1TypeSubset()
        {
            return TM1ValIndexGet(_dllTM1TypeSubset());
        }

        private Int32 TM1TypeSystem()
        {
            return TM1ValIndexGet(_dllTM1TypeSystem());
        }

        private Int32 TM1TypeText()
        {
            return TM1ValIndexGet(_dllTM1TypeText());
        }

        private Int32 TM1TypeVariableNumeric()
        {
            return TM1ValIndexGet(_dllTM1TypeVariableNumeric());
        }

        private Int32 TM1TypeVariableString()
        {
            return TM1ValIndexGet(_dllTM1TypeVariableString());
        }

        private Int32 TM1TypeView()
        {
            return TM1ValIndexGet(_dllTM1TypeView());
        }

        /// <summary>
        /// Entry type codes are the values that TM1EntryType returns, so a caller compares its
        /// result against these, for example TM1EntryTypeCube().
        /// </summary>
        private Int32 TM1EntryTypeBlob()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeBlob());
        }

        private Int32 TM1EntryTypeChore()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeChore());
        }

        private Int32 TM1EntryTypeCube()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeCube());
        }

        private Int32 TM1EntryTypeDimension()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeDimension());
        }

        private Int32 TM1EntryTypeExternal()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeExternal());
        }

        private Int32 TM1EntryTypeFolder()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeFolder());
        }

        private Int32 TM1EntryTypeFolderReference()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeFolderReference());
        }

        private Int32 TM1EntryTypeProcess()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeProcess());
        }

        private Int32 TM1EntryTypeSubset()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeSubset());
        }

        private Int32 TM1EntryTypeView()
        {
            return TM1ValIndexGet(_dllTM1EntryTypeView());
        }

        /// <summary>
        /// Fetches the entry-type property descriptor, reads that property of hEntry in hPool
        /// through TM1ObjectPropertyGet, and converts the value with TM1ValIndexGet. A failure in
        /// any of the three steps is rethrown with the entry-type message.
        /// </summary>
        private Int32 TM1EntryType(IntPtr hPool, IntPtr hEntry)
        {
            Int32 iEntryType;
            IntPtr hEntryType;
            IntPtr hEntryTypeProp;

            iEntryType = 0;

            try
            {
                hEntryTypeProp = _dllTM1EntryType();
                hEntryType = TM1ObjectPropertyGet(hPool, hEntry, hEntryTypeProp);
                iEntryType = TM1ValIndexGet(hEntryType);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the entry type.    [" + e.Message + "]", e.InnerException);
            }

            return iEntryType;
        }

        /// <summary>
        /// Start row, end row and the column array are passed as value handles, not ints, so
        /// callers build them in a pool before calling. The returned handle is not tested with
        /// TM1IsError here.
        /// </summary>
        private IntPtr TM1OLEDBRowsetGetData(IntPtr hPool, IntPtr hRowset, IntPtr hStartRow, IntPtr hEndRow, IntPtr hColsArray)
        {
            IntPtr hRowsetData;
            hRowsetData = IntPtr.Zero;
            try
            {
                hRowsetData = _dllTM1OLEDBRowsetGetData(hPool, hRowset, hStartRow, hEndRow, hColsArray);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the rowset data.    [" + e.Message + "]", e.InnerException);
            }
            return hRowsetData;
        }

        /// <summary>
        /// Passes the parent, rowset type and restrictions array handles straight to the native
        /// call and returns its handle without an error-value test.
        /// </summary>
        private IntPtr TM1OLEDBRowsetGet(IntPtr hPool, IntPtr hParent, IntPtr hRowsetType, IntPtr hRestrictionsArray)
        {
            IntPtr hRowset;
            hRowset = IntPtr.Zero;
            try
            {
                hRowset = _dllTM1OLEDBRowsetGet(hPool, hParent, hRowsetType, hRestrictionsArray);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the rowset.    [" + e.Message + "]", e.InnerException);
            }
            return hRowset;
        }

        /// <summary>
        /// Wraps MDXExpression with the single-argument TM1ValString overload and creates the view
        /// against hServer. The result is not tested with TM1IsError, so callers must check for an
        /// error value.
        /// </summary>
        private IntPtr TM1ViewCreateByMDX(IntPtr hPool, String MDXExpression)
        {
            IntPtr hView;
            hView = IntPtr.Zero;
            try
            {
                hView = _dllTM1ViewCreateByExpression(hPool, hServer, TM1ValString(MDXExpression));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get create the MDX view.    [" + e.Message + "]", e.InnerException);
            }
            return hView;
        }



        /// <summary>
        /// Calls the native view-array construct for hView in hPool. The TM1ViewArray readers below
        /// take the same pool and view handle, and TM1ViewArrayDestroy is the matching call.
        /// </summary>
        private IntPtr TM1ViewArrayConstruct(IntPtr hPool, IntPtr hView)
        {
            IntPtr hResult;
            hResult = IntPtr.Zero;

            try
            {
                hResult = _dllTM1ViewArrayConstruct(hPool, hView);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to construct the view.    [" + e.Message + "]", e.InnerException);
            }
            return hResult;
        }

        private IntPtr TM1ViewArrayDestroy(IntPtr hPool, IntPtr hView)
        {
            IntPtr hResult;
            hResult = IntPtr.Zero;
            try
            {
                hResult = _dllTM1ViewArrayDestroy(hPool, hView);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to destroy the view.    [" + e.Message + "]", e.InnerException);
            }
            return hResult;
        }

        /// <summary>
        /// iIndex is passed as an index value built in hPool by TM1ValIndex rather than as a raw
        /// int; the same conversion is used by the other view-array readers.
        /// </summary>
        private IntPtr TM1ViewArrayAxisIndexGet(IntPtr hPool, IntPtr hView, int iIndex)
        {
            IntPtr hValue;
            hValue = IntPtr.Zero;
            try
            {
                hValue = _dllTM1ViewArrayAxisIndexGet(hPool, hView, TM1ValIndex(hPool, iIndex));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get number of axes in a view.    [" + e.Message + "]", e.InnerException);
            }
            return hValue;
        }

        /// <summary>
        /// Returns the axis count, or 0 when the native call returns an error value; exceptions in
        /// the call or in the conversion are rethrown instead. A result of 0 can therefore mean
        /// either no axes or a reported error.
        /// </summary>
        private int TM1ViewArrayAxesCount(IntPtr hPool, IntPtr hView)
        {
            IntPtr hResult;
            int iCount;
            iCount = 0;

            hResult = IntPtr.Zero;
            try
            {
                hResult = _dllTM1ViewArrayAxesNof(hPool, hView);
                if (!TM1IsError(hResult))
                    iCount = TM1ValIndexGet(hResult);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get number of axes in a view.    [" + e.Message + "]", e.InnerException);
            }
            return iCount;
        }

        /// <summary>
        /// Column count, with the same handling as the axis count: an error value from the native
        /// call gives 0.
        /// </summary>
        private int TM1ViewArrayColumnCount(IntPtr hPool, IntPtr hView)
        {
            IntPtr hResult;
            int iCount;
            iCount = 0;

            hResult = IntPtr.Zero;
            try
            {
                hResult = _dllTM1ViewArrayColumnsNof(hPool, hView);
                if (!TM1IsError(hResult))
                    iCount = TM1ValIndexGet(hResult);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get number of columns in a view.    [" + e.Message + "]", e.InnerException);
            }
            return iCount;
        }

        /// <summary>
        /// Row count, with the same handling: an error value gives 0, which callers cannot tell
        /// apart from an empty view.
        /// </summary>
        private int TM1ViewArrayRowCount(IntPtr hPool, IntPtr hView)
        {
            IntPtr hResult;
            int iCount;
            iCount = 0;

            hResult = IntPtr.Zero;
            try
            {
                hResult = _dllTM1ViewArrayRowsNof(hPool, hView);
                if (!TM1IsError(hResult))
                    iCount = TM1ValIndexGet(hResult);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get number of rows in a view.    [" + e.Message + "]", e.InnerException);
            }
            return iCount;
        }

        /// <summary>
        /// Column and row are each wrapped as index values in hPool, with the column first to match
        /// the native argument order. The cell handle is returned without an error-value test.
        /// </summary>
        private IntPtr TM1ViewArrayValueGet(IntPtr hPool, IntPtr hView, int iColumn, int iRow)
        {
            IntPtr hValue;

            hValue = IntPtr.Zero;
            try
            {
                hValue = _dllTM1ViewArrayValueGet(hPool, hView, TM1ValIndex(hPool, iColumn), TM1ValIndex(hPool, iRow));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a value from the view.    [" + e.Message + "]", e.InnerException);
            }

            return hValue;
        }

        /// <summary>
        /// Same as TM1ViewArrayValueGet, but calls the formatted-value variant, so the handle holds
        /// the cell's formatted form.
        /// </summary>
        private IntPtr TM1ViewArrayFormattedValueGet(IntPtr hPool, IntPtr hView, int iColumn, int iRow)
        {
            IntPtr hValue;

            hValue = IntPtr.Zero;
            try
            {
                hValue = _dllTM1ViewArrayFormattedValueGet(hPool, hView, TM1ValIndex(hPool, iColumn), TM1ValIndex(hPool, iRow));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a value from the view.    [" + e.Message + "]", e.InnerException);
            }

            return hValue;
        }

        /// <summary>
        /// iAxis is wrapped as an index value. As with the other counts, an error value from the
        /// native call yields 0.
        /// </summary>
        private int TM1ViewArrayAxisTupleCount(IntPtr hPool, IntPtr hView, int iAxis)
        {
            IntPtr hResult;
            int iCount;
            iCount = 0;

            hResult = IntPtr.Zero;
            try
            {
                hResult = _dllTM1ViewArrayAxisTupleNof(hPool, hView, TM1ValIndex(hPool, iAxis));
                if (!TM1IsError(hResult))
                    iCount = TM1ValIndexGet(hResult);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get number of tuples in an axis.    [" + e.Message + "]", e.InnerException);
            }
            return iCount;
        }

        /// <summary>
        /// Title dimensions become one-element subsets. Row dimensions take the distinct element
        /// IDs found across all rows. Column dimensions take the '|'-separated pieces of the first
        /// row's column IDs. The view is created from these subsets, given zero-suppression flags,
        /// and registered on the cube as viewName.
        /// </summary>
        public void TM1ViewCreateByViewObject(ESView esView, ESViewDefn esViewDefn, String viewName)
        {
            IntPtr hWorkPool;
            IntPtr[] hColumnDimSubsets;
            IntPtr[] hViewDimSubsets;
            IntPtr[] hRowDimSubsets;
            IntPtr[] hColumnDims;
            IntPtr[] hRowDims;
            int[] aSubsetPos;
            int[] aColumnSubsetInsertPos;

            IntPtr hTmpDim;
            IntPtr hTmpSubset;
            IntPtr hTmpElement;

            hWorkPool = IntPtr.Zero;

            try
            {
                // Every handle created below belongs to this pool, and the finally block destroys
                // it both after registration and when an exception escapes.
                hWorkPool = TM1ValPoolCreate();

                IntPtr hCube;

                //tm1ViewDefn properties set the initially suppress zero values option in the view.
                Boolean bRowZeroSuppress = true;
                // Without a definition, zeros are suppressed on rows and kept on columns; a
                // definition overrides both flags.
                Boolean bColumnZeroSuppress = false;

                if (esViewDefn != null)
                {
                    bRowZeroSuppress = esViewDefn.SuppressZerosOnRows;
                    bColumnZeroSuppress = esViewDefn.SuppressZerosOnColumns;
                }

                List<string> allColumnDimensions = new List<string>();

                // A null view, RowSet or Rows list, or zero rows, is reported as "Invalid View"
                // through TM1ErrorException before ColDims is read; the first row's Columns are
                // checked the same way further down.
                if (esView == null || esView.RowSet == null || esView.RowSet.Rows == null || esView.RowSet.Rows.Count == 0)
                    TM1ErrorException("Invalid View", true);

                // ColDims is a '|'-joined list of column dimension names, and its order fixes
                // which dimension each piece of a column ID maps to. Example: "Version|Measure"
                // makes index 0 Version and index 1 Measure. An empty string splits into one empty
                // name, which fails the blank-name check in the column loop.
                allColumnDimensions = esView.RowSet.ColDims.Split('|').ToList<string>();

                var typicalRow = esView.RowSet.Rows[0];     //we end up using this as the prototype row for the view we are building

                // Row-side arrays are sized from the first row's RowDimensions. Later rows are
                // read with indices up to their own RowDimensions.Count, so no row may have more
                // row dimensions than the first.
                hRowDims = new IntPtr[typicalRow.RowDimensions.Count];
                hColumnDims = new IntPtr[allColumnDimensions.Count];
                // A missing TitleDimensions list gives an empty title subset array.
                hViewDimSubsets = new IntPtr[esView.TitleDimensions == null ? 0 : esView.TitleDimensions.Count];
                hRowDimSubsets = new IntPtr[typicalRow.RowDimensions.Count];
                hColumnDimSubsets = new IntPtr[allColumnDimensions.Count];
                aSubsetPos = new int[typicalRow.RowDimensions.Count];
                aColumnSubsetInsertPos = new int[allColumnDimensions.Count];

                if (typicalRow.Columns == null || typicalRow.Columns.Count == 0)
                    TM1ErrorException("Invalid View", true);

                // These lists record element IDs already inserted for each row and column
                // dimension, and they are used for duplicate checks. Each stays null when there
                // are no dimensions of its kind.
                List<string>[] aLists = null;
                List<string>[] aLists2 = null;

                if (typicalRow.RowDimensions.Count > 0)
                {
                    aLists = new List<string>[typicalRow.RowDimensions.Count];
                    for (int j = 0; j < aLists.Length; ++j)
                        aLists[j] = new List<string>();
                }

                if (allColumnDimensions.Count > 0)
                {
                    aLists2 = new List<string>[allColumnDimensions.Count];
                    for (int j = 0; j < aLists2.Length; ++j)
                        aLists2[j] = new List<string>();
                }

                if (string.IsNullOrEmpty(esView.CubeName))
                    throw new Exception("Required property [CubeName] was not found");

                // A zero handle means the cube was not found, while an error value gets its own
                // message carrying the server's error text.
                hCube = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerCubes(), esView.CubeName);
                if (hCube == IntPtr.Zero)
                    throw new Exception("Cube [" + esView.CubeName + "] was not found or could not be accessed.");

                if (TM1IsError(hCube))
                    throw new Exception("Error occured while trying to access cube [" + esView.CubeName + "]. Error received: " + TM1ValErrorString(hCube));

                if (esView.TitleDimensions != null)
                {
                    int i = 0;
                    // Each title dimension gets a new subset holding only the element named by
                    // dim.ID, inserted at position 1. hViewDimSubsets keeps the subsets in
                    // TitleDimensions order.
                    foreach (var dim in esView.TitleDimensions)
                    {
                        //Get a handle to the dimension
                        hTmpDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dim.DimName);

                        // For dimensions, a zero handle and an error value share one "not found"
                        // message, unlike the cube and element lookups, which report the error
                        // text.
                        if (hTmpDim == IntPtr.Zero || TM1IsError(hTmpDim))
                            throw new Exception("Dimension [" + dim.DimName + "] was not found or could not be accessed.");

                        hTmpSubset = TM1SubsetCreate(hWorkPool, hTmpDim);
                        if (hTmpSubset == IntPtr.Zero)
                            throw new Exception("Unable to create subset");

                        if (TM1IsError(hTmpSubset))
                            throw new Exception(TM1ValErrorString(hTmpSubset));


                        // dim.ID is looked up by name in the dimension's element list, so it must
                        // hold an element name that the dimension contains.
                        hTmpElement = TM1ObjectListHandleByNameGet(hWorkPool, hTmpDim, TM1DimensionElements(), dim.ID);
                        if (hTmpElement == IntPtr.Zero)
                            throw new Exception("Element [" + dim.ID + "] for dimension [" + dim.DimName + "] was not found or could not be accessed.");

                        if (TM1IsError(hTmpElement))
                            throw new Exception("Error occured while trying to obtain a handle to element [" + dim.ID + "] for dimension [" + dim.DimName + "]. Error: " + TM1ValErrorString(hTmpElement));

                        TM1SubsetElementInsert(hWorkPool, hTmpSubset, hTmpElement, 1);

                        //store off our handle to the title subset
                        hViewDimSubsets[i] = hTmpSubset;

                        ++i;
                    }
                }

                //now deal with our row dimensions and their elements

                for (var z = 0; z < hRowDims.Length; z++)
                {
                    // Row dimension names come only from the first row; later rows contribute only
                    // element IDs for the same positions.
                    var dimName = ((ESDimension)(typicalRow.RowDimensions[z])).DimName;
                    if (string.IsNullOrEmpty(dimName))
                        throw new Exception("Dimension name is blank for row dimension at position " + z);

                    hTmpDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);

                    if (hTmpDim == IntPtr.Zero || TM1IsError(hTmpDim))
                        throw new Exception("Dimension [" + dimName + "] was not found or could not be accessed.");

                    //store off our handle to the dimension
                    hRowDims[z] = hTmpDim;

                    hTmpSubset = TM1SubsetCreate(hWorkPool, hTmpDim);
                    if (hTmpSubset == IntPtr.Zero)
                        throw new Exception("Unable to create subset for dimension [" + dimName + "]");

                    if (TM1IsError(hTmpSubset))
                        throw new Exception(TM1ValErrorString(hTmpSubset));

                    hRowDimSubsets[z] = hTmpSubset;
                    // Insert positions start at 1, and each insert below post-increments them, so
                    // elements land at 1, 2, 3 in the order they are first met.
                    aSubsetPos[z] = 1;
                }

                //now deal with our column dimensions and their elements

                for (var z = 0; z < hColumnDims.Length; z++)
                {
                    var dimName = allColumnDimensions[z];
                    if (string.IsNullOrEmpty(dimName))
                        throw new Exception("Dimension name is blank for column dimension at position " + z);

                    hTmpDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);

                    if (hTmpDim == IntPtr.Zero || TM1IsError(hTmpDim))
                        throw new Exception("Dimension [" + dimName + "] was not found or could not be accessed.");

                    //store off our handle to the dimension
                    hColumnDims[z] = hTmpDim;

                    hTmpSubset = TM1SubsetCreate(hWorkPool, hTmpDim);
                    if (hTmpSubset == IntPtr.Zero)
                        throw new Exception("Unable to create subset for dimension [" + dimName + "]");

                    if (TM1IsError(hTmpSubset))
                        throw new Exception(TM1ValErrorString(hTmpSubset));

                    hColumnDimSubsets[z] = hTmpSubset;
                    aColumnSubsetInsertPos[z] = 1;
                }

                int iSize;
                int j2;

                //puts all elements of a particular dimension in the row axis into their corresponding subset elements.
                iSize = 0;
                // Every row is walked; iSize counts rows only so the error messages can name the
                // row number.
                foreach (var row in esView.RowSet.Rows)
                {
                    for (j2 = 0; j2 < row.RowDimensions.Count; ++j2)
                    {
                        var elemId = ((ESDimension)row.RowDimensions[j2]).ID;
                        if (string.IsNullOrEmpty(elemId))
                            throw new Exception("Element ID not specified for row dimension at position " + j2 + ", row number " + iSize);

                        // With two or more row dimensions, an element already inserted for that
                        // dimension is skipped, so each subset holds distinct elements in
                        // first-seen order. With a single row dimension no check is made, and each
                        // row's element is inserted, repeats included. Example: rows (A,X), (A,Y),
                        // (B,X) give subsets {A,B} and {X,Y}.
                        if (row.RowDimensions.Count > 1)
                        {
                            List<string> aList = aLists[j2];

                            if (aList.Contains(elemId))
                                continue;

                            aList.Add(elemId);
                        }

                        hTmpDim = hRowDims[j2];
                        hTmpSubset = hRowDimSubsets[j2];

                        hTmpElement = TM1ObjectListHandleByNameGet(hWorkPool, hTmpDim, TM1DimensionElements(), elemId);
                        if (hTmpElement == IntPtr.Zero)
                            throw new Exception("Element [" + elemId + "] for dimension [" + ((ESDimension)row.RowDimensions[j2]).DimName + "] was not found or could not be accessed.");

                        if (TM1IsError(hTmpElement))
                            throw new Exception("Error occured while trying to obtain a handle to element [" + elemId + "] for dimension [" + ((ESDimension)row.RowDimensions[j2]).DimName + "]. Error: " + TM1ValErrorString(hTmpElement));

                        TM1SubsetElementInsert(hWorkPool, hTmpSubset, hTmpElement, aSubsetPos[j2]++);
                    }
                    iSize += 1;
                }

                for (int k = 0; k < typicalRow.Columns.Count; ++k)
                {
                    // Only the first row's Columns are read. Each column ID holds one element per
                    // column dimension, '|'-separated, in ColDims order. Example: with ColDims
                    // "Version|Measure", the ID "Actual|Sales" puts Actual in the Version subset
                    // and Sales in the Measure subset.
                    var elemId = typicalRow.Columns[k].ID;
                    if (string.IsNullOrEmpty(elemId))
                        throw new Exception("Element ID not specified for column at position " + k + ", row number " + iSize);

                    //we must put the individual elet of the columns into their corresponding dimension subsets
                    int z = 0;
                    var pieces = elemId.Split('|');
                    var piecesLen = pieces.Length;
                    for (var a = 0; a < piecesLen; ++a)
                    {
                        var piece = pieces[a];

                        // With more than one column dimension, repeated pieces are skipped. z
                        // still advances on a skip, so the next piece goes to the next dimension.
                        // With a single column dimension, every column ID is inserted, repeats
                        // included.
                        if (allColumnDimensions.Count > 1)
                        {
                            List<string> aList2 = aLists2[z];

                            if (aList2.Contains(piece))
                            {
                                ++z;
                                continue;
                            }

                            aList2.Add(piece);
                        }

                        hTmpDim = hColumnDims[z];
                        hTmpSubset = hColumnDimSubsets[z];

                        hTmpElement = TM1ObjectListHandleByNameGet(hWorkPool, hTmpDim, TM1DimensionElements(), piece);
                        if (hTmpElement == IntPtr.Zero)
                            throw new Exception("Element [" + piece + "] for dimension [" + allColumnDimensions[z] + "] was not found or could not be accessed.");

                        if (TM1IsError(hTmpElement))
                            throw new Exception("Error occured while trying to obtain a handle to element [" + piece + "] for dimension [" + allColumnDimensions[z] + "]. Error: " + TM1ValErrorString(hTmpElement));

                        // Each column dimension keeps its own insert counter starting at 1, so its
                        // elements appear in the order the columns list them.
                        TM1SubsetElementInsert(hWorkPool, hTmpSubset, hTmpElement, aColumnSubsetInsertPos[z]++);

                        ++z;
                    }
                }

                //now actually create the view
                IntPtr hView = TM1ViewCreate(hWorkPool, hCube, hViewDimSubsets, hColumnDimSubsets, hRowDimSubsets);
                if (hView == IntPtr.Zero)
                    throw new Exception("Unable to create view");

                if (TM1IsError(hView))
                    throw new Exception("Unable to create view. " + TM1ValErrorString(hView));


                // Both suppression flags are set on the created view before TM1ObjectRegister is
                // called, so they are applied prior to registering it under viewName.
                TM1ObjectPropertySet(hWorkPool, hView, TM1ViewRowSuppressZeroes(), TM1ValBool(hWorkPool, bRowZeroSuppress));
                TM1ObjectPropertySet(hWorkPool, hView, TM1ViewColumnSuppressZeroes(), TM1ValBool(hWorkPool, bColumnZeroSuppress));

                //save the view to the server
                TM1ObjectRegister(hWorkPool, hCube, hView, viewName);
            }
            finally
            {
                //free the classes we allocated
                TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Both the axis and the tuple position are wrapped as index values in hPool; the tuple
        /// handle comes back without an error-value test.
        /// </summary>
        private IntPtr TM1ViewArrayAxisTupleGet(IntPtr hPool, IntPtr hView, int iAxis, int iTuple)
        {
            IntPtr hTuple;
            hTuple = IntPtr.Zero;
            try
            {
                hTuple = _dllTM1ViewArrayAxisTupleGet(hPool, hView, TM1ValIndex(hPool, iAxis), TM1ValIndex(hPool, iTuple));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a tuple from an axis within a view.    [" + e.Message + "]", e.InnerException);
            }
            return hTuple;
        }

        /// <summary>
        /// Creates the view from native value-array handles. An error value is turned into an
        /// exception here, so a handle returned from this overload is never an error value.
        /// </summary>
        private IntPtr TM1ViewCreate(IntPtr hPool, IntPtr hCube, IntPtr hTitleSubsetArray, IntPtr hColumnSubsetArray, IntPtr hRowSubsetArray)
        {
            IntPtr hList;
            hList = IntPtr.Zero;
            try
            {
                hList = _dllTM1ViewCreate(hPool, hCube, hTitleSubsetArray, hColumnSubsetArray, hRowSubsetArray);
                if (TM1IsError(hList))
                    throw new Exception(TM1ValErrorString(hList));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get a tuple from an axis within a view.    [" + e.Message + "]", e.InnerException);
            }
            return hList;
        }

        /// <summary>
        /// Each IntPtr[] becomes a native value array through TM1ValArray, whose size counts only
        /// non-zero handles. A null array yields IntPtr.Zero for that axis.
        /// </summary>
        private IntPtr TM1ViewCreate(IntPtr hPool, IntPtr hCube, IntPtr[] hTitleSubsetArray, IntPtr[] hColumnSubsetArray, IntPtr[] hRowSubsetArray)
        {
            IntPtr hRowArray;
            IntPtr hColumnArray;
            IntPtr hTitleArray;


            hRowArray = TM1ValArray(hPool, hRowSubsetArray);
            hColumnArray = TM1ValArray(hPool, hColumnSubsetArray);
            hTitleArray = TM1ValArray(hPool, hTitleSubsetArray);

            return TM1ViewCreate(hPool, hCube, hTitleArray, hColumnArray, hRowArray);
        }

        /// <summary>
        /// Fetches a record handle from the extract of hView. No end-of-data test is made here, so
        /// the caller decides when to stop reading.
        /// </summary>
        private IntPtr TM1ViewExtractGetNext(IntPtr hPool, IntPtr hView)
        {
            IntPtr hRecord;
            hRecord = IntPtr.Zero;
            try
            {
                hRecord = _dllTM1ViewExtractGetNext(hPool, hView);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to extract the view.    [" + e.Message + "]", e.InnerException);
            }
            return hRecord;
        }

        /// <summary>
        /// Creates the extract without setting any skip options; the three-argument overload sets
        /// them first and then calls this one.
        /// </summary>
        private IntPtr TM1ViewExtractCreate(IntPtr hPool, IntPtr hView)
        {
            IntPtr hRecord;
            hRecord = IntPtr.Zero;
            try
            {
                hRecord = _dllTM1ViewExtractCreate(hPool, hView);
            }
            catch (Exception e)
            {
                throw new Exception("Unable to extract the view.    [" + e.Message + "]", e.InnerException);
            }
            return hRecord;
        }

        /// <summary>
        /// UseLabels is not used. Without a definition the named view is fetched.
        /// </summary>
        public ESView TM1View(String CubeName, String ViewName, Boolean UseLabels)
        {
            return TM1View(CubeName, ViewName, null, false);
        }

        /// <summary>
        /// Supplies a default XMLViewOptions and forwards to the five-argument overload;
        /// PrivateView defaults to false.
        /// </summary>
        protected ESView TM1View(String CubeName, String ViewName, ESViewDefn viewDefn, Boolean PrivateView = false)
        {
            return TM1View(CubeName, ViewName, viewDefn, new XMLViewOptions(), PrivateView);
        }

        /// <summary>
        /// A definition is fetched with PrivateView; without one, the view named by CubeName and
        /// ViewName is. viewOpts is ignored.
        /// </summary>
        protected ESView TM1View(String CubeName, String ViewName, ESViewDefn viewDefn, XMLViewOptions viewOpts, Boolean PrivateView)
        {
            return viewDefn == null ? TM1View(CubeName, ViewName) : TM1ViewByDefn(viewDefn, PrivateView);
        }

        /// <summary>
        /// When drill-to-detail is requested, the drill view replaces hView, so the three skip
        /// settings and the extract apply to that drill view. The settings are placed on the view
        /// before the extract is created from it.
        /// </summary>
        private IntPtr TM1ViewExtractCreate(IntPtr hWorkPool, IntPtr hView, XMLViewOptions viewOpts)
        {
            if (viewOpts.bDrillToDetail == true)
            {
                hView = TM1ViewDrillToDetail(hView);
            }
            TM1ObjectPropertySet(hWorkPool, hView, TM1ViewExtractSkipRuleValues(), TM1ValBool(hWorkPool, viewOpts.bSkipRuleValues));
            TM1ObjectPropertySet(hWorkPool, hView, TM1ViewExtractSkipZeroes(), TM1ValBool(hWorkPool, viewOpts.bSkipZeros));
            TM1ObjectPropertySet(hWorkPool, hView, TM1ViewExtractSkipConsolidatedValues(), TM1ValBool(hWorkPool, viewOpts.bSkipConsolidatedValues));
            return TM1ViewExtractCreate(hWorkPool, hView);
        }

        /// <summary>
        /// Builds a default layout from the cube's dimension list: the last dimension goes on
        /// columns, the second-to-last on rows, and all others become titles. Row and column
        /// definitions get an all-members MDX set, while titles get only a name. Example:
        /// dimensions A, B, C, D give titles A and B, row C and column D. A one-dimension cube
        /// yields only a column.
        /// </summary>
        public ESViewDefn TM1CubeDefnGet(String CubeName)
        {
            ESViewDefn vdResult = new ESViewDefn();    //return the viewdefnition of this cube
            vdResult.CubeName = CubeName;

            IntPtr hLocalPool = IntPtr.Zero;    //just used if we're not using OData

            try
            {
                // A value pool is created only when _use_OData is false, and the finally block
                // destroys it under the same test.
                if (_use_OData == false)
                {
                    hLocalPool = TM1ValPoolCreate();
                }

                List<ESDimension> dims = TM1CubeDimensions(CubeName);
                // When the dimension lookup returns null, the definition comes back with only
                // CubeName set and no row, column or title entries.
                if (dims == null)   //error in finding the dims
                    return vdResult;

                int i = 0;
                foreach (ESDimension dim in dims)
                {
                    // dims.Count - i counts down to 1 at the last dimension; with four dimensions
                    // it goes 4, 3, 2, 1, so only the last two values select row and column.
                    if (dims.Count - i == 2)    //the second from the end is the row dim
                    {
                        // The MDX set wraps the name in brackets; a dimension named Region gives
                        // {[Region].Members}.
                        vdResult.RowDims.Add(new ESRowDefn { Name = dim.Name, MDX = "{[" + dim.Name + "].Members}" });
                    }
                    else if (dims.Count - i == 1)   //the last dim is the column dim
                    {
                        vdResult.ColumnDims.Add(new ESColumnDefn { Name = dim.Name, MDX = "{[" + dim.Name + "].Members}" });
                    }
                    else    //must be a title dim
                    {
                        ESTitleDefn tmpTdim = new ESTitleDefn { Name = dim.Name };

                        vdResult.TitleDims.Add(tmpTdim);
                    }

                    ++i;
                }

                return vdResult;
            }
            finally
            {
                if (_use_OData == false)
                {
                    TM1ValPoolDestroy(hLocalPool);
                }
            }
        }
    }
}
