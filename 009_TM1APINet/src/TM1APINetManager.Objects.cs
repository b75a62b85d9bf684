/*
 * Wraps native API calls that navigate and change objects on a connected server: value pools,
 * object lists looked up by index or name, properties, attributes, registration, deletion and
 * duplication, plus two application-folder operations built on top of them. Most native handles
 * come from a value pool, so each public entry point creates a pool with TM1ValPoolCreate, passes
 * it down through the wrappers and destroys it in a finally block. When _use_OData is set, the
 * folder delete and the application lookup hand off to _oDataNet and skip the native path. Most
 * wrappers catch any exception and rethrow a plain Exception whose message embeds the caught
 * message. Several wrappers also turn a native error handle into IntPtr.Zero, so callers test for
 * Zero alone.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using ESObjects;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        /// <summary>
        /// delete an Applications folder
        /// </summary>

        public void TM1FolderDelete(String sFolderPath)
        {
            // In OData mode the delete is handed off with only TM1Path set on the definition, and
            // no native pool is created.
            if (_use_OData)
            {
                var appDefn = new ESApplicationDefn()
                {
                    TM1Path = sFolderPath
                };
                _oDataNet.TM1AplicationDelete(appDefn);
                return;
            }

            int _iIndex;
            String[] _sFolders;
            IntPtr hPool;

            _iIndex = 0;
            // Split keeps empty segments. For example, "A//x" gives ["A", "", "x"] and a leading
            // slash gives an empty first segment. The last segment names the entry to delete, and
            // every earlier segment names a folder to descend into.
            _sFolders = sFolderPath.Split((char)'/');

            // Every handle fetched below lives in this pool, so none of them can be used once the
            // finally block destroys it.
            hPool = TM1ValPoolCreate();

            try
            {
                int _iCol;
                int _iEntry;
                String _sName;
                IntPtr hParent;
                IntPtr hRef;

                // hParent starts at the server's root application folder and moves down one level
                // for each matched folder segment.
                hParent = TM1ObjectPropertyGet(hPool, hServer, TM1ServerFolder());

                // The loop walks down from the server's root folder. An empty segment is skipped,
                // and a folder segment that is not found ends the delete, so nothing in a higher
                // folder is deleted in its place.
                foreach (String _sFolderName in _sFolders)
                {
                    IntPtr hObjectName;
                    hObjectName = IntPtr.Zero;

                    // The count and the 1-based index are both set up in the loop header. When no
                    // entry matches, the loop ends with _iEntry equal to _iCol + 1, and the check
                    // after the loop reads that value.
                    for (_iCol = TM1ObjectListCountGet(hPool, hParent, TM1FolderEntries()), _iEntry = 1; _iEntry <= _iCol; _iEntry++)
                    {
                        hObjectName = TM1ObjectListHandleByIndexGet(hPool, hParent, TM1FolderEntries(), _iEntry);
                        _sName = TM1ObjectNameGet(hPool, hObjectName);

                        // Names are compared without regard to case by lower-casing both sides.
                        if (_sName.ToLower() == _sFolderName.ToLower())
                        {
                            // Only a segment before the last one moves hParent down. A match on
                            // the final segment leaves hParent on the folder that holds the
                            // target.
                            if (_iIndex < _sFolders.Length - 1) hParent = hObjectName;
                            break;
                        }
                    }
                    // Worked case "A/B/x" with no B under A: at _iIndex 1 the scan ends with
                    // _iEntry = _iCol + 1, 1 < 2 and "B" is not empty, so the method returns and
                    // nothing is deleted.
                    if (_iEntry > _iCol && _iIndex < _sFolders.Length - 1 && !String.IsNullOrEmpty(_sFolderName)) return;

                    _iIndex++;
                }

                // The string overload returns Zero for an empty name, so a path that ends in '/'
                // (for example "A/", whose last segment is "") deletes nothing. Depending on the
                // property list, the name may also get _objectPrefix.
                hRef = TM1ObjectListHandleByNameGet(hPool, hParent, TM1FolderEntries(), _sFolders[_sFolders.Length - 1]);

                // A missing target or an error handle is ignored without a message. A native
                // failure during the delete itself makes TM1ObjectDelete throw.
                if (hRef != IntPtr.Zero && !TM1IsError(hRef)) TM1ObjectDelete(hPool, hRef);
            }
            finally { TM1ValPoolDestroy(hPool); }
        }

        /// <summary>
        /// Owns the pool for the protected overload. A pool is created only on the native path, so
        /// OData mode passes IntPtr.Zero. The finally block destroys the pool, and
        /// TM1ValPoolDestroy also ignores Zero.
        /// </summary>
        public ESApplicationDefn TM1ApplicationDefnGet(string AppName, string FolderPath, bool IncludeContent)
        {
            var pool = IntPtr.Zero;

            try
            {
                if (!_use_OData)
                {
                    pool = TM1ValPoolCreate();
                }
                return TM1ApplicationDefnGet(pool, AppName, FolderPath, IncludeContent);
            }
            finally
            {
                if (!_use_OData)
                {
                    TM1ValPoolDestroy(pool);
                }
            }
        }

        /// <summary>
        /// get the application's definition
        /// </summary>
        protected ESApplicationDefn TM1ApplicationDefnGet(IntPtr hWorkPool, String sAppName, String sFolderPath, bool IncludeContent)
        {
            // Leading and trailing slashes are removed before either path runs. For example,
            // "/Applications/Sales/" becomes "Applications/Sales".
            if (!String.IsNullOrEmpty(sFolderPath))
            {
                sFolderPath = sFolderPath.Trim(new char[] { '/' });
            }
            if (_use_OData)
            {
                return _oDataNet.TM1ApplicationDefnGet(sAppName, sFolderPath, IncludeContent);
            }

            // The native walk starts at the server's application root, so a leading
            // "applications/" in any case is dropped, and a bare "applications" becomes "",
            // meaning the root itself. For example, "Applications/Sales" becomes "Sales".
            if (!String.IsNullOrEmpty(sFolderPath) && sFolderPath.ToLower().StartsWith("applications/")) sFolderPath = sFolderPath.Substring("applications/".Length);
            if (!String.IsNullOrEmpty(sFolderPath) && sFolderPath.ToLower() == "applications") sFolderPath = "";

            int iIndex;
            // When no entry matches, this definition is returned with every property unset, never
            // null.
            var oDef = new ESApplicationDefn();
            IntPtr hServerFolder;
            IntPtr hCond;
            IntPtr hFolder;
            IntPtr hObjectBlob;
            IntPtr hProperty2;
            IntPtr hBlob = IntPtr.Zero;
            IntPtr hBlobEntry = IntPtr.Zero;
            var sRef = "";
            var lBlobSize = 0;
            var sTime = "";
            var sModified = "";
            var sContent = "";
            ESApplicationType eApp = default(ESApplicationType);

            // The finally block closes the blob entry once, when it was opened; hWorkPool is the
            // caller's to destroy.
            try
            {
                IntPtr hName;
                int iCol;

                hName = TM1ValString(hWorkPool, sAppName);

                var _sFolders = sFolderPath.Split((char)'/');

                // hServerFolder tracks the deepest folder found so far. hFolder holds the result
                // of the latest name lookup.
                hServerFolder = hFolder = TM1ObjectPropertyGet(hWorkPool, hServer, TM1ServerFolder());

                // Each non-empty segment is looked up in the current folder, and only a hit of
                // folder type moves the walk down. The listing below uses hFolder, the result of
                // the last lookup, so an unresolved final segment skips the search.
                foreach (String _sFolderName in _sFolders)
                {
                    if (!String.IsNullOrEmpty(_sFolderName))
                    {
                        hFolder = TM1ObjectListHandleByNameGet(hWorkPool, hServerFolder, TM1FolderEntries(), _sFolderName);

                        if (hFolder != IntPtr.Zero && !TM1IsError(hFolder) && TM1EntryType(hWorkPool, hFolder) == TM1EntryTypeFolder())
                        {
                            hServerFolder = hFolder;
                        }
                    }
                }
                if (hFolder != IntPtr.Zero && !TM1IsError(hFolder))
                {
                    // Linear 1-based scan of the folder's entries. The break at the end stops it
                    // at the first entry that matches.
                    for (iCol = TM1ObjectListCountGet(hWorkPool, hFolder, TM1FolderEntries()), iIndex = 1; iIndex <= iCol; iIndex++)
                    {
                        IntPtr hEntry = TM1ObjectListHandleByIndexGet(hWorkPool, hFolder, TM1FolderEntries(), iIndex);
                        if (hEntry != IntPtr.Zero && !TM1IsError(hEntry))
                        {
                            var iReference = TM1EntryType(hWorkPool, hEntry);
                            var sEntryName = TM1ObjectNameGet(hWorkPool, hEntry);

                            // Matches the full entry name or the name without its extension,
                            // ignoring case. For example, entry "Report.xlsx" matches sAppName
                            // "report", because Path.GetFileNameWithoutExtension gives "Report".
                            if (!String.IsNullOrEmpty(sEntryName) && (sEntryName.ToLower().Equals(sAppName.ToLower()) || Path.GetFileNameWithoutExtension(sEntryName).ToLower().Equals(sAppName.ToLower())))
                            {
                                // The entry's reference property holds the string that the entry
                                // points at. Each branch below reads it differently, depending on
                                // the entry type.
                                hCond = TM1ObjectPropertyGet(hWorkPool, hEntry, TM1EntryReference());

                                var sAppPath = TM1ValStringGet(hCond);

                                if (iReference == TM1EntryTypeBlob())
                                {
                                    eApp = ESApplicationType.BLOB;
                                    // For a blob entry, the reference is resolved to a system
                                    // object. That object's name becomes SystemName and is the key
                                    // used to find the blob in the server's blob list.
                                    hObjectBlob = TM1SystemURLHandleGet(hWorkPool, sAppPath);
                                    var _sName = TM1ObjectNameGet(hWorkPool, hObjectBlob);

                                    oDef.SystemName = _sName;

                                    hBlobEntry = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerBlobs(), _sName);

                                    if (hBlobEntry != IntPtr.Zero && !TM1IsError(hBlobEntry))
                                    {
                                        // Once hBlob is valid, the outer finally block closes
                                        // hBlobEntry, whether or not the content read below
                                        // completes.
                                        hBlob = TM1BlobOpen(hWorkPool, hBlobEntry);

                                        if (hBlob != IntPtr.Zero && !TM1IsError(hBlob))
                                        {
                                            hProperty2 = TM1ObjectPropertyGet(hWorkPool, hBlobEntry, TM1BlobSize());

                                            // The size comes from the blob entry's size property.
                                            // It sets FileSize even when IncludeContent is false.
                                            int _iBlobSize = TM1ValIndexGet(hProperty2);

                                            lBlobSize = _iBlobSize;

                                            if (IncludeContent)
                                            {
                                                int iStart = 0;
                                                int iTotal = 0;
                                                int iSize = 0;
                                                int OI = 0;
                                                var rThis = new byte[1024];
                                                var rData = new byte[_iBlobSize];

                                                // Each pass asks for 1024 bytes at offset OI. iTotal
                                                // grows by the requested 1024, while OI grows by the
                                                // count actually returned. For example, a 2500-byte
                                                // blob takes three passes, at offsets 0, 1024 and
                                                // 2048 when each full request is met.
                                                while (iTotal < _iBlobSize)
                                                {
                                                    iStart = 1024;
                                                    iTotal = iTotal + iStart;
                                                    // The blob read goes through hConnectUser and the
                                                    // entry handle, not through the work pool.
                                                    iSize = TM1BlobGet(hConnectUser, hBlobEntry, OI, iStart, rThis);
                                                    Buffer.BlockCopy(rThis, 0, rData, OI, iSize);
                                                    OI = OI + iSize;
                                                }

                                                // Content is returned as Base64 text in Data, for
                                                // both blob and external-file entries.
                                                sContent = Convert.ToBase64String(rData);
                                            }
                                        }
                                    }
                                }
                                else if (iReference == TM1EntryTypeExternal())
                                {
                                    if (!String.IsNullOrEmpty(sAppPath))
                                    {
                                        sRef = sAppPath;

                                        if (sRef.ToLower().StartsWith("http://") || sRef.ToLower().StartsWith("https://"))
                                        {
                                            eApp = ESApplicationType.URL;
                                        }
                                        else
                                        {
                                            eApp = ESApplicationType.EXTERNAL_BLOB;

                                            // Any exception from file access is swallowed. The
                                            // definition still comes back as EXTERNAL_BLOB, with
                                            // whatever size, times and content had been set before
                                            // the failure.
                                            try
                                            {
                                                var oFile = new FileInfo(sAppPath);

                                                if (oFile.Exists)
                                                {
                                                    lBlobSize = (int)oFile.Length;
                                                    // The times are formatted with DateTime.ToString in
                                                    // the current culture. sModified is taken from
                                                    // LastAccessTime. Only this branch fills either
                                                    // time, so the other entry types return "".
                                                    sTime = oFile.CreationTime.ToString();
                                                    sModified = oFile.LastAccessTime.ToString();

                                                    if (IncludeContent)
                                                    {
                                                        FileStream hRead = null;

                                                        try
                                                        {
                                                            hRead = File.OpenRead(sAppPath);

                                                            int iSize = (int)hRead.Length;
                                                            var rData = new byte[iSize];
                                                            int iCount;
                                                            int AI = 0;

                                                            // A single Read can return fewer bytes than asked
                                                            // for, so the loop keeps reading at offset AI. It
                                                            // stops when Read returns 0, which also happens once
                                                            // AI reaches iSize and zero bytes are requested.
                                                            while ((iCount = hRead.Read(rData, AI, iSize - AI)) > 0)
                                                            {
                                                                AI = AI + iCount;
                                                            }

                                                            sContent = Convert.ToBase64String(rData);
                                                        }
                                                        finally
                                                        {
                                                            // The stream is flushed, closed and disposed only if
                                                            // File.OpenRead succeeded.
                                                            if (hRead != null)
                                                            {
                                                                hRead.Flush();
                                                                hRead.Close();
                                                                hRead.Dispose();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (System.Exception) { }
                                        }
                                    }
                                }
                                else
                                {
                                    // For any other entry type, the reference is copied unchanged
                                    // and the type is mapped. A type not listed leaves eApp at
                                    // default(ESApplicationType).
                                    sRef = sAppPath;

                                    if (iReference == TM1EntryTypeChore()) eApp = ESApplicationType.CHORE;
                                    else if (iReference == TM1EntryTypeCube()) eApp = ESApplicationType.CUBE;
                                    else if (iReference == TM1EntryTypeDimension()) eApp = ESApplicationType.DIMENSION;
                                    else if (iReference == TM1EntryTypeFolder()) eApp = ESApplicationType.FOLDER;
                                    else if (iReference == TM1EntryTypeFolderReference()) eApp = ESApplicationType.LINK;
                                    else if (iReference == TM1EntryTypeProcess()) eApp = ESApplicationType.PROCESS;
                                    else if (iReference == TM1EntryTypeSubset()) eApp = ESApplicationType.SUBSET;
                                    else if (iReference == TM1EntryTypeView()) eApp = ESApplicationType.VIEW;
                                }
                                // Name keeps the requested name, and ID holds the actual entry
                                // name, which may carry an extension (for example "Report.xlsx").
                                oDef.Name = sAppName;
                                oDef.ID = sEntryName;
                                oDef.Reference = sRef;
                                oDef.FileSize = lBlobSize;
                                oDef.Created = sTime;
                                oDef.Modified = sModified;
                                oDef.ApplicationTypeEnum = eApp;
                                // ApplicationType is the enum member name as a string, kept next
                                // to the enum value.
                                oDef.ApplicationType = Enum.GetName(typeof(ESApplicationType), eApp);
                                oDef.Data = sContent;

                                if ((eApp == ESApplicationType.SUBSET || eApp == ESApplicationType.VIEW) && !String.IsNullOrEmpty(sRef) && sRef.StartsWith("TM1://"))
                                {
                                    var _oParts = sRef.Split((char)'/');
                                    if (_oParts.Length > 2) oDef.URL = String.Concat(_oParts[_oParts.Length - 2], "/", _oParts[_oParts.Length - 1]);
                                }
                                // Only the first matching entry is used.
                                break;
                            }
                        }
                    }
                }
            }
            finally { if (hBlob != IntPtr.Zero && !TM1IsError(hBlob)) TM1BlobClose(hWorkPool, hBlobEntry); }

            return oDef;
        }

        /// <summary>
        /// Reads the index value behind the native private-object property handle. Any failure is
        /// rethrown as an Exception with a fixed message.
        /// </summary>
        private int TM1ObjectPrivate()
        {
            IntPtr hGet;
            int iType;

            hGet = IntPtr.Zero;
            iType = -1;

            try { iType = TM1ValIndexGet(_dllTM1ObjectPrivate()); }
            catch (Exception e) { throw new Exception("Unable to determine whether the object is private.    [" + e.Message + "]", e.InnerException); }

            return iType;
        }

        /// <param name="iIndex">1-based</param>
        private IntPtr TM1ObjectListHandleByIndexGetFast(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList, int iIndex)
        {
            IntPtr hGet = IntPtr.Zero;

            try
            {
                // Lists are 1-based, so index 0 names no entry and returns Zero without a native
                // call. Negative indexes are not checked.
                if (iIndex == 0) return IntPtr.Zero;

                // The int index is wrapped into a pool-owned value handle with TM1ValIndex before
                // the native call.
                hGet = _dllTM1ObjectListHandleByIndexGet(hPool, hObject, hPropertyList, TM1ValIndex(hPool, iIndex));
            }
            catch (Exception e) { throw new Exception("Unable to create a string.   Possibly out of memory.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// Asks the native API, through the user connection hConnectUser, whether the current user
        /// may read the object.
        /// </summary>
        private bool TM1ValObjectCanRead(IntPtr hObject)
        {
            bool bCanRead = false;

            // determine whether the user can read the object or not

            try { bCanRead = _dllTM1ValObjectCanRead(hConnectUser, hObject); }
            catch (Exception e) { throw new Exception("Unable to get user's read permission to the object. Possibly out of memory.   [" + e.Message + "]", e.InnerException); }

            return bCanRead;
        }

        /// <param name="iIndex">1-based</param>
        private IntPtr TM1ObjectListHandleByIndexGet(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList, int iIndex)
        {
            IntPtr hGet = IntPtr.Zero;

            try
            {
                if (iIndex == 0) return IntPtr.Zero;

                hGet = _dllTM1ObjectListHandleByIndexGet(hPool, hObject, hPropertyList, TM1ValIndex(hPool, iIndex));
            }
            catch (Exception e) { throw new Exception("Unable to create a handle to object.   Possibly out of memory.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// Takes an index that is already a value handle. A Zero index and a native error both come
        /// back as Zero, so callers need only test for Zero.
        /// </summary>
        private IntPtr TM1ObjectListHandleByIndexGet(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList, IntPtr hIndex)
        {
            IntPtr hGet = IntPtr.Zero;

            try
            {
                if (hIndex == IntPtr.Zero) return IntPtr.Zero;

                hGet = _dllTM1ObjectListHandleByIndexGet(hPool, hObject, hPropertyList, hIndex);

                if (TM1IsError(hGet))
                {
                    hGet = IntPtr.Zero;
                }
            }
            catch (Exception e) { throw new Exception("Unable to create a string.   Possibly out of memory.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// Passes straight through, with no Zero check and no error mapping.
        /// </summary>
        private IntPtr TM1ObjectListHandleByIndexGetFast(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList, IntPtr hIndex)
        {
            IntPtr hGet = IntPtr.Zero;

            try { hGet = _dllTM1ObjectListHandleByIndexGet(hPool, hObject, hPropertyList, hIndex); }
            catch (Exception e) { throw new Exception("Unable to create object handle.   Possibly out of memory.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// Unlike the public string overload, this adds no prefix and makes no empty-name check. It
        /// returns the raw native result, error handles included.
        /// </summary>
        private IntPtr TM1ObjectListHandleByNameGetFast(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList, String sName)
        {
            IntPtr hGet = IntPtr.Zero;

            // get the object handle

            try { hGet = _dllTM1ObjectListHandleByNameGet(hPool, hObject, hPropertyList, TM1ValString(hPool, sName)); }
            catch (Exception e) { throw new Exception("Unable to create a string.   Possibly out of memory.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// Public name lookup. It may prefix the name, returns Zero for an empty name and otherwise
        /// returns the native result unchanged. Error handles are not mapped to Zero, which is why
        /// TM1FolderDelete tests both Zero and TM1IsError.
        /// </summary>
        public IntPtr TM1ObjectListHandleByNameGet(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList, String sName)
        {
            var Name = sName;

            if (!String.IsNullOrEmpty(_objectPrefix))
            {
                // czy ma dodać prefiks do nazwy obiektu?

                if ((int)TM1ValType(hPropertyList) == TM1ValTypeIndex())
                {
                    switch (TM1ValIndexGet(hPropertyList))
                    {
                        case 92:
                        case 97:
                        case 330: Name = RenneNia.TextUtils.AddPrefix(Name, _objectPrefix); break;
                    }
                }
            }

            var hGet = IntPtr.Zero;

            // get the object handle

            try
            {
                // The empty-name test runs after any prefixing, on the name that will actually be
                // sent.
                if (String.IsNullOrEmpty(Name)) return IntPtr.Zero;

                hGet = _dllTM1ObjectListHandleByNameGet(hPool, hObject, hPropertyList, TM1ValString(hPool, Name));
            }
            catch (Exception e) { throw new Exception("Unable to create a string.   Possibly out of memory.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// Takes a name that is already a value handle and applies no prefix. A native error comes
        /// back as Zero.
        /// </summary>
        public IntPtr TM1ObjectListHandleByNameGet(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList, IntPtr hName)
        {
            IntPtr hGet = IntPtr.Zero;

            // get the object handle

            try
            {
                hGet = _dllTM1ObjectListHandleByNameGet(hPool, hObject, hPropertyList, hName);

                if (TM1IsError(hGet))
                {
                    hGet = IntPtr.Zero;
                }
            }
            catch (Exception e) { throw new Exception("Unable to create a string.   Possibly out of memory.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// An error handle yields 0, so for callers a failed count looks the same as an empty
        /// private list.
        /// </summary>
        private int TM1ObjectPrivateListCountGet(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList)
        {
            IntPtr hCount;
            int iCount = 0;

            // get the object list count

            try
            {
                hCount = _dllTM1ObjectPrivateListCountGet(hPool, hObject, hPropertyList);

                if (TM1IsError(hCount))
                {
                    iCount = 0;
                }
                else
                {
                    iCount = TM1ValIndexGet(hCount);
                }
            }
            catch (Exception e) { throw new Exception("Unable to get the list count.    [" + e.Message + "]", e.InnerException); }

            return iCount;
        }

        /// <summary>
        /// Index 0 returns Zero without a native call, and a native error also becomes Zero.
        /// </summary>
        private IntPtr TM1ObjectPrivateListHandleByIndexGet(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList, int iIndex)
        {
            IntPtr hGet = IntPtr.Zero;

            try
            {
                if (iIndex == 0) return IntPtr.Zero;

                hGet = _dllTM1ObjectPrivateListHandleByIndexGet(hPool, hObject, hPropertyList, TM1ValIndex(hPool, iIndex));

                if (TM1IsError(hGet))
                {
                    hGet = IntPtr.Zero;
                }
            }
            catch (Exception e) { throw new Exception("Unable to create a string.   Possibly out of memory.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// A null or empty name returns Zero before any value is made in the pool, and a native
        /// error also becomes Zero.
        /// </summary>
        private IntPtr TM1ObjectPrivateListHandleByNameGet(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList, String sName)
        {
            IntPtr hGet = IntPtr.Zero;

            try
            {
                if (sName == null) return IntPtr.Zero;
                if (sName.Length == 0) return IntPtr.Zero;

                hGet = _dllTM1ObjectPrivateListHandleByNameGet(hPool, hObject, hPropertyList, TM1ValString(hPool, sName));

                if (TM1IsError(hGet))
                {
                    hGet = IntPtr.Zero;
                }
            }
            catch (Exception e) { throw new Exception("Unable to locate an object.   Possibly out of memory.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// Drops the error flag, so a failed count and an empty list both return 0 here.
        /// </summary>
        private int TM1ObjectListCountGet(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList)
        {
            bool _isError = false;
            return TM1ObjectListCountGet(hPool, hObject, hPropertyList, ref _isError);
        }

        /// <summary>
        /// isError tells a native error apart from an empty list, since both return 0. The flag is
        /// reset first, so a value left from an earlier call cannot leak through.
        /// </summary>
        private int TM1ObjectListCountGet(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList, ref bool isError)
        {
            IntPtr hCount;
            int iCount = 0;

            isError = false;

            // get the object list count

            try
            {
                hCount = _dllTM1ObjectListCountGet(hPool, hObject, hPropertyList);

                if (TM1IsError(hCount))
                {
                    isError = true;
                    iCount = 0;
                }
                else
                {
                    iCount = TM1ValIndexGet(hCount);
                }
            }
            catch (Exception e) { throw new Exception("Unable to get the list count.    [" + e.Message + "]", e.InnerException); }

            return iCount;
        }

        /// <summary>
        /// Returns the raw count handle. The caller reads it with TM1ValIndexGet and checks for
        /// errors itself.
        /// </summary>
        private IntPtr TM1ObjectListCountGetFast(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList)
        {
            IntPtr hCount;

            // get the object list count

            try { hCount = _dllTM1ObjectListCountGet(hPool, hObject, hPropertyList); }
            catch (Exception e) { throw new Exception("Unable to get the list count.    [" + e.Message + "]", e.InnerException); }

            return hCount;
        }

        /// <summary>
        /// The native set returns a value handle, which is read as a bool.
        /// </summary>
        private bool TM1ObjectPropertySet(IntPtr hPool, IntPtr hObject, IntPtr hProperty, IntPtr hValue)
        {
            bool bSet = false;

            try { bSet = TM1ValBoolGet(_dllTM1ObjectPropertySet(hPool, hObject, hProperty, hValue)); }
            catch (Exception e) { throw new Exception("Unable to set the object property.    [" + e.Message + "]", e.InnerException); }

            return bSet;
        }

        /// <summary>
        /// Same shape as TM1ObjectPropertySet, using the native ODBO property call.
        /// </summary>
        private bool TM1ODBOPropertySet(IntPtr hPool, IntPtr hObject, IntPtr hProperty, IntPtr hValue)
        {
            bool bSet = false;

            try { bSet = TM1ValBoolGet(_dllTM1ODBOPropertySet(hPool, hObject, hProperty, hValue)); }
            catch (Exception e) { throw new Exception("Unable to set the object property.    [" + e.Message + "]", e.InnerException); }

            return bSet;
        }

        /// <summary>
        /// Returns the raw property handle, with no error check, so callers test TM1IsError where
        /// they need to.
        /// </summary>
        private IntPtr TM1ObjectPropertyGet(IntPtr hPool, IntPtr hObject, IntPtr hPropertyList)
        {
            IntPtr hGet = IntPtr.Zero;

            try { hGet = _dllTM1ObjectPropertyGet(hPool, hObject, hPropertyList); }
            catch (Exception e) { throw new Exception("Unable to get the object property.    [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// The attribute is found by name through the public string overload, so a prefix may
        /// apply. A Zero result throws, and the catch below rewraps that throw, so the message
        /// reads "Unable to get the object property. [Attribute [...] was not found ...]".
        /// </summary>
        private String TM1ObjectAttributeValueGet(IntPtr hPool, IntPtr hObject, String sAttribName)
        {
            IntPtr hKey;
            IntPtr hGet = IntPtr.Zero;
            String sGet = null;

            try
            {
                hKey = TM1ObjectListHandleByNameGet(hPool, hObject, TM1ObjectAttributes(), sAttribName);

                if (hKey == IntPtr.Zero) throw new Exception("Attribute [" + sAttribName + "] was not found or could not be accessed.");

                hGet = _dllTM1ObjectAttributeValueGet(hPool, hObject, hKey);

                if (!TM1IsError(hGet))
                {
                    // Real values are turned into strings with ToString in the current culture.
                    // Every other type is read as a string, and an error handle leaves the result
                    // null.
                    if ((int)TM1ValType(hGet) == TM1ValTypeReal())
                    {
                        sGet = TM1ValRealGet(hGet).ToString();
                    }
                    else
                    {
                        sGet = TM1ValStringGet(hGet);
                    }
                }
            }
            catch (Exception e) { throw new Exception("Unable to get the object property.    [" + e.Message + "]", e.InnerException); }

            return sGet;
        }

        /// <summary>
        /// Returns the raw attribute value handle, with no type conversion or error check.
        /// </summary>
        private IntPtr TM1ObjectAttributeValueGetFast(IntPtr hPool, IntPtr hObject, IntPtr hAttribute)
        {
            IntPtr hGet = IntPtr.Zero;

            try { hGet = _dllTM1ObjectAttributeValueGet(hPool, hObject, hAttribute); }
            catch (Exception e) { throw new Exception("Unable to get the object property.    [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// Same conversion as the name-based overload, but for an attribute handle already in hand,
        /// so no lookup can fail first.
        /// </summary>
        private String TM1ObjectAttributeValueGet(IntPtr hPool, IntPtr hObject, IntPtr hAttribute)
        {
            IntPtr hGet = IntPtr.Zero;
            String sGet = null;

            try
            {
                hGet = _dllTM1ObjectAttributeValueGet(hPool, hObject, hAttribute);

                if (!TM1IsError(hGet))
                {
                    if ((int)TM1ValType(hGet) == TM1ValTypeReal())
                    {
                        sGet = TM1ValRealGet(hGet).ToString();
                    }
                    else
                    {
                        sGet = TM1ValStringGet(hGet);
                    }
                }
            }
            catch (Exception e) { throw new Exception("Unable to get the object property.    [" + e.Message + "]", e.InnerException); }

            return sGet;
        }

        /// <summary>
        /// Returns the raw native handle, the same as TM1ObjectAttributeValueGetFast.
        /// </summary>
        private IntPtr TM1ObjectAttributeValueGet(IntPtr hPool, IntPtr hObject, IntPtr hAttribute, bool returnIntPtr)
        {
            IntPtr hGet = IntPtr.Zero;

            try { hGet = _dllTM1ObjectAttributeValueGet(hPool, hObject, hAttribute); }
            catch (Exception e) { throw new Exception("Unable to get the object property.    [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        /// <summary>
        /// Reads the object's type property as an index. Callers such as TM1ObjectRegisterForce
        /// compare it with TM1TypeView(), TM1TypeCube() and similar values.
        /// </summary>
        private int TM1ObjectType(IntPtr hPool, IntPtr hObject)
        {
            IntPtr hGet = IntPtr.Zero;
            int iType = 0;

            // get the object type

            try
            {
                hGet = TM1ObjectPropertyGet(hPool, hObject, _dllTM1ObjectType());
                iType = TM1ValIndexGet(hGet);
            }
            catch (Exception e) { throw new Exception("Unable to get the object type.    [" + e.Message + "]", e.InnerException); }

            return iType;
        }

        /// <summary>
        /// Passes raw pointers for the user connection, the source object and the destination
        /// handle to the native call, which fills the destination.
        /// </summary>
        private unsafe void TM1ValObjectGet(IntPtr hObject, HandleRef hDestObject)
        {
            try
            {
                _dllTM1ValObjectGet(hConnectUser.ToPointer(), hObject.ToPointer(), hDestObject.Handle.ToPointer());
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get the object.    [" + e.Message + "]", e.InnerException);
            }
        }

        /// <summary>
        /// Owns its own pool. The finally block destroys the pool before the return inside try
        /// completes, and the returned String stays usable afterwards. Any exception is swallowed
        /// and "" is returned.
        /// </summary>
        private String TM1ObjectNameGet(IntPtr hObject)
        {
            var hPool = IntPtr.Zero;

            try
            {
                hPool = TM1ValPoolCreate();
                return TM1ObjectNameGet(hPool, hObject);
            }
            catch { }
            finally { TM1ValPoolDestroy(hPool); }

            return "";
        }

        /// <summary>
        /// No error check. The pool must still be alive when TM1ValStringGet reads the name handle.
        /// </summary>
        private String TM1ObjectNameGet(IntPtr hPool, IntPtr hObject)
        {
            IntPtr hName = IntPtr.Zero;

            hName = TM1ObjectPropertyGet(hPool, hObject, TM1ObjectName());

            return TM1ValStringGet(hName);
        }

        /// <summary>
        /// A native error throws with the native error text. The catch then wraps that message
        /// again, so the final message holds the object name twice.
        /// </summary>
        private IntPtr TM1ObjectPrivateRegister(IntPtr hPool, IntPtr hParent, IntPtr hObject, String sName)
        {
            IntPtr hCheck = IntPtr.Zero;

            // register the object

            try
            {
                hCheck = _dllTM1ObjectPrivateRegister(hPool, hParent, hObject, TM1ValString(hPool, sName));

                if (TM1IsError(hCheck)) throw new Exception("Unable to register object [" + sName + "].  Error returned: " + TM1ValErrorString(hCheck));
            }
            catch (Exception e) { throw new Exception("Unable to register object [" + sName + "].  Error returned:  " + e.Message, e.InnerException); }

            return hCheck;
        }

        private void TM1ObjectPrivateDelete(IntPtr hPool, IntPtr hObject)
        {
            try
            {
                IntPtr hCheck = _dllTM1ObjectPrivateDelete(hPool, hObject);

                if (TM1IsError(hCheck)) throw new Exception("Unable to delete object.  Error returned: " + TM1ValErrorString(hCheck));
            }
            catch (Exception e) { throw new Exception("Unable to delete object.  Error returned:  " + e.Message, e.InnerException); }
        }

        /// <summary>
        /// Public counterpart of TM1ObjectPrivateRegister, with the same two-level error message.
        /// </summary>
        public IntPtr TM1ObjectRegister(IntPtr hPool, IntPtr hParent, IntPtr hObject, String sName)
        {
            IntPtr hCheck = IntPtr.Zero;

            // register the object

            try
            {
                hCheck = _dllTM1ObjectRegister(hPool, hParent, hObject, TM1ValString(hPool, sName));

                if (TM1IsError(hCheck)) throw new Exception("Unable to register object [" + sName + "].  Error returned: " + TM1ValErrorString(hCheck));
            }
            catch (Exception e) { throw new Exception("Unable to register object [" + sName + "].  Error returned:  " + e.Message, e.InnerException); }

            return hCheck;
        }

        private IntPtr TM1ObjectRegisterForce(IntPtr hPool, IntPtr hParent, IntPtr hObject, String sName)
        {
            IntPtr hCheck = IntPtr.Zero;

            // register the object

            try
            {
                hCheck = _dllTM1ObjectRegister(hPool, hParent, hObject, TM1ValString(hPool, sName));

                // If the name is already registered, the object registered under it is deleted
                // and registration is tried once more. A second failure throws.
                if (TM1ValErrorCode(hCheck) == TM1ErrorObjectIsRegistered())
                {
                    // The delete must come before the retry, or the second registration would hit
                    // the same already-registered error. The registered object is found in the
                    // parent's list for the new object's type.
                    int type = TM1ObjectType(hPool, hObject);
                    // The list follows the new object's type: views in the parent cube, subsets in
                    // the parent dimension, and dimensions, cubes and processes in the server. Any
                    // other type falls back to server chores, so hParent must be the container
                    // that matches the type.
                    IntPtr hList = type == TM1TypeView() ? TM1CubeViews() : type == TM1TypeSubset() ? TM1DimensionSubsets()
                        : type == TM1TypeDimension() ? TM1ServerDimensions() : type == TM1TypeCube() ? TM1ServerCubes()
                        : type == TM1TypeProcess() ? TM1ServerProcesses() : TM1ServerChores();
                    TM1ObjectDelete(hPool, TM1ObjectListHandleByNameGet(hPool, hParent, hList, sName));

                    hCheck = _dllTM1ObjectRegister(hPool, hParent, hObject, TM1ValString(hPool, sName));
                }

                // A failure on the first attempt for any other reason, or on the retry, ends here
                // and throws.
                if (TM1IsError(hCheck)) throw new Exception("Unable to register object [" + sName + "].  Error returned: " + TM1ValErrorString(hCheck));
            }
            catch (Exception e) { throw new Exception("Unable to register object [" + sName + "].  Error returned:  " + e.Message, e.InnerException); }

            return hCheck;
        }

        /// <summary>
        /// A native error becomes an exception, so callers that expect a missing object must check
        /// the handle before calling.
        /// </summary>
        public void TM1ObjectDelete(IntPtr hPool, IntPtr hObject)
        {
            try
            {
                IntPtr hCheck = _dllTM1ObjectDelete(hPool, hObject);

                if (TM1IsError(hCheck)) throw new Exception("Unable to delete object.  Error returned: " + TM1ValErrorString(hCheck));
            }
            catch (Exception e) { throw new Exception("Unable to delete object.  Error returned:  " + e.Message, e.InnerException); }
        }

        /// <summary>
        /// Calls the native destroy rather than the delete used by TM1ObjectDelete, and throws on a
        /// native error.
        /// </summary>
        private void TM1ObjectRelease(IntPtr hPool, IntPtr hObject)
        {
            try
            {
                IntPtr hCheck = _dllTM1ObjectDestroy(hPool, hObject);

                if (TM1IsError(hCheck)) throw new Exception("Unable to release object from memory.  Error returned: " + TM1ValErrorString(hCheck));
            }
            catch (Exception e) { throw new Exception("Unable to release object from memory.  Error returned:  " + e.Message, e.InnerException); }
        }

        /// <summary>
        /// The copy is allocated in hPool, so it lives no longer than that pool. A native error
        /// throws.
        /// </summary>
        public IntPtr TM1ObjectDuplicate(IntPtr hPool, IntPtr hObject)
        {
            IntPtr hCheck = IntPtr.Zero;

            // duplicste the object

            try
            {
                hCheck = _dllTM1ObjectDuplicate(hPool, hObject);

                if (TM1IsError(hCheck)) throw new Exception("Unable to duplicate object.  Error returned: " + TM1ValErrorString(hCheck));
            }
            catch (Exception e) { throw new Exception("Unable to duplicate object.  Error returned:  " + e.Message, e.InnerException); }

            return hCheck;
        }

        /// <summary>
        /// The pool is tied to hConnectUser. Every handle made in it becomes invalid once
        /// TM1ValPoolDestroy runs.
        /// </summary>
        public unsafe IntPtr TM1ValPoolCreate()
        {
            IntPtr hPool = IntPtr.Zero;

            // create a value pool

            try
            {
                hPool = (IntPtr)_dllTM1ValPoolCreate(hConnectUser.ToPointer());
            }
            catch (Exception e) { throw new Exception("Unable to create a value pool.   [" + e.Message + "]", e.InnerException); }

            return hPool;
        }

        public unsafe void TM1ValPoolDestroy(IntPtr hPool)
        {
            // A Zero pool is ignored, so callers can destroy from a finally block even when no
            // pool was made, as the public TM1ApplicationDefnGet does in OData mode.
            try { if (hPool != IntPtr.Zero) _dllTM1ValPoolDestroy(hPool.ToPointer()); }
            catch (Exception e) { throw new Exception("Unable to destroy a value pool.   [" + e.Message + "]", e.InnerException); }
        }

        public IntPtr TM1ValPoolGet(IntPtr hPool, int iIndex)
        {
            IntPtr hGet = IntPtr.Zero;

            // The int index is cast to uint, so a negative value wraps around. For example, -1
            // becomes 4294967295. A Zero pool returns Zero without a native call.
            try { if (hPool != IntPtr.Zero) hGet = _dllTM1ValPoolGet(hPool, (uint)iIndex); }
            catch (Exception e) { throw new Exception("Unable to destroy a value pool.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        public IntPtr TM1ValPoolGet(IntPtr hPool, uint uIndex)
        {
            IntPtr hGet = IntPtr.Zero;

            // A Zero pool returns Zero without a native call.
            try { if (hPool != IntPtr.Zero) hGet = _dllTM1ValPoolGet(hPool, uIndex); }
            catch (Exception e) { throw new Exception("Unable to destroy a value pool.   [" + e.Message + "]", e.InnerException); }

            return hGet;
        }

        public int TM1ValPoolCount(IntPtr hPool)
        {
            int iCount = 0;

            // A Zero pool returns a count of 0 without a native call.
            try { if (hPool != IntPtr.Zero) iCount = _dllTM1ValPoolCount(hPool); }
            catch (Exception e) { throw new Exception("Unable to the a count of pool items.   [" + e.Message + "]", e.InnerException); }

            return iCount;
        }
    }
}
