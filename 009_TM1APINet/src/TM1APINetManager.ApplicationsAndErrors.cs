using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq.Expressions;
using System.Xml.Linq;
using RenneNia;
using ESObjects;

namespace TM1APINet
{
	/// <summary>
	/// Managed wrapper for TM1API32.DLL and FrameworkObjects.TM1.DLL
	/// </summary>
	public partial class TM1APINetManager
	{
		public void TM1HierarchyFillGaps(ESObjects.ESMember esMember, List<ESObjects.ESMember> hierarchyList, ESObjects.ESDimensionDefn esDimDefn, int dimensionDepth)
		{
			//if the input list is null, nothing to do.  The list should be set before calling this method
			if(hierarchyList == null)
				return;

			//add the input member to the hierarchy
			if(esDimDefn.IncludeMemberInHierarchy)
				hierarchyList.Add(esMember);

			// The gap count is dimensionDepth minus the current list size, so a depth of 4 with 1
			// member already in the list inserts 3 gap entries. Nothing is added when the list is
			// already at or beyond the depth.
			if((dimensionDepth-hierarchyList.Count) > 0)
			{
				// With FillGapsRToL the gaps go in at index 0, ahead of the existing members.
				// Otherwise iNext is the current count, so the gaps are appended after them. iNext
				// is fixed before the loop, so every gap lands at the same insertion point.
				int iNext = 0;
				if(esDimDefn.FillGapsRToL)
					iNext = 0;
				else
					iNext = hierarchyList.Count;
				// A single gap instance is inserted for every missing level. Each gap slot in
				// hierarchyList refers to the same object, so a change made through one slot shows
				// in all of them.
				ESObjects.ESMember esGapOutGuy = new ESMember();
				esGapOutGuy.Name = "";
				esGapOutGuy.ID = "";
				esGapOutGuy.Attributes = new List<ESAttribute>();
				//since this dimension is an alternate hierarchy, we need to use the last or first member of this hierarchy as our
				//base name for filling in the gaps.  
				//Further, if the user has elected to show attributes in the hierarchy (non-ES specific construct)
				//we need to load up the gap member with the attributes disregarded and attributes values we use in the 
				//name lookups.
				if(hierarchyList.Count > 0 && esDimDefn.FillGapsInHierarchy)
				{
					// The gap copies its name and ID from the member next to the gaps: the first
					// member when filling right to left, and the last member otherwise.
					ESObjects.ESMember lastDimGuy = null;
					if(esDimDefn.FillGapsRToL == true)
						lastDimGuy = hierarchyList.First();
					else
						lastDimGuy = hierarchyList.Last();
					esGapOutGuy.Name = lastDimGuy.Name;
					esGapOutGuy.ID = lastDimGuy.ID;
					// This assigns the same attribute list object that the source member holds.
					// Attribute changes made through the gap also appear on that member.
					esGapOutGuy.Attributes = lastDimGuy.Attributes;
				}
				//no hierarchy, so well need an empty guy, possibly with attributes
				else
				{
					// This branch runs when the list is empty or FillGapsInHierarchy is off. The
					// gap keeps an empty name and ID, and it gets one blank-valued attribute per
					// defined attribute so that attribute columns stay aligned.
					if(esDimDefn.IncludeAttributesInHierarchy == true && ((ESObjects.TM1DimensionDefn)esDimDefn).Attributes != null)
					{
						foreach(ESObjects.ESAttributeDefn definition in ((ESObjects.TM1DimensionDefn)esDimDefn).Attributes)
						{
							esGapOutGuy.Attributes.Add(new ESObjects.ESAttribute() {Name = definition.Name, Value =""});
						}
					}
				}
				//add the gap to the hierarchyList
				while((dimensionDepth-hierarchyList.Count) > 0)
					hierarchyList.Insert(iNext, esGapOutGuy);
			}
		}

		/// <summary>
		/// static public methods for getting more detail from exceptions
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static string GetUnwrappedMessageText(Exception ex)
		{
			string sMessage = "";

			//bail if null
			if(ex == null)
				return sMessage;

			//File "unwrap" the exception as TM1api uses this exception wrapper pattern
			if(ex.GetType() == typeof(System.Runtime.CompilerServices.RuntimeWrappedException))
			{
				System.Runtime.CompilerServices.RuntimeWrappedException wEx = (System.Runtime.CompilerServices.RuntimeWrappedException)ex;
				// The type test is an exact match, so a subclass of ESError does not take this
				// path and falls back to ex.Message.
				if(wEx.WrappedException != null && wEx.WrappedException.GetType() == typeof(ESObjects.ESError))
				{
					ESObjects.ESError tm1Ex = (ESObjects.ESError)wEx.WrappedException;
					sMessage = tm1Ex.Message;
					// Details are appended on a new line only when present. A wrapped error with
					// an empty Message and no Details therefore still falls back to ex.Message.
					if(!string.IsNullOrEmpty(tm1Ex.Details) == true)
						sMessage += "\n" +  tm1Ex.Details;
				}
			}

			//if still empty, fall back to the base exception message 
			if(string.IsNullOrEmpty(sMessage) == true)
				sMessage = ex.Message;

			return sMessage;
		}

		/// <summary>
		/// The prefix is repeated on every inner level. The stack trace is added only for the
		/// outermost exception, because the recursive call passes false.
		/// </summary>
		public static string GeExceptionMessageRecurse(Exception ex, string prefix = "", bool includeStackTrace = false)
		{
			//bail if empty
			if(ex == null)
				return "";

			// Each level contributes its own unwrapped text, so a chain of three exceptions yields
			// three lines joined by newlines.
			string sMessage = prefix + GetUnwrappedMessageText(ex);

			if(includeStackTrace && !string.IsNullOrEmpty(ex.StackTrace))
				sMessage += Environment.NewLine + "StackTrace = " + ex.StackTrace;

			if(ex.InnerException != null)
				sMessage += Environment.NewLine + GeExceptionMessageRecurse(ex.InnerException, prefix, false);

			return sMessage;
		}
		public static string GetExceptionMessage(Exception ex)
		{
			string exceptionDetails;
			return GetExceptionMessage(ex, out exceptionDetails);
		}
		/// <summary>
		/// The returned text combines the top message with the inner chain under an "Error
		/// Details:" heading. The out value holds only the inner chain, and it stays empty when
		/// there is no inner exception.
		/// </summary>
		public static string GetExceptionMessage(Exception ex, out string innerExceptionMessage)
		{
			innerExceptionMessage = "";

			//bail if empty
			if(ex == null)
				return "";

			// The top-level exception is handled here rather than in the recursion, so that it is
			// kept apart from the details section.
			string sMessage = GetUnwrappedMessageText(ex);

			//get what we think is useful and parseable
			string exInner = GeExceptionMessageRecurse(ex.InnerException);
			if(!string.IsNullOrEmpty(exInner))
				sMessage += Environment.NewLine + Environment.NewLine + "Error Details:" + Environment.NewLine + exInner;

			innerExceptionMessage = exInner;

			return sMessage;
		}

		//check to see if what we get back was an error
		private bool TM1IsError(IntPtr hTM1Val)
		{
			// A zero handle counts as "not an error", so callers that need to reject missing
			// handles must test for IntPtr.Zero themselves.
			if(hTM1Val == IntPtr.Zero)
				return false;

			if(TM1ValType(hTM1Val) == Convert.ToInt64(TM1ValTypeError()))
				return true;

			return false;
		}


		/// <summary>
		/// Exception when producing managed code, in case we don't want it thrown
		/// </summary>
		/// <param name="Message">Text for the exception message</param>
		/// <param name="ThrowError">Flag to throw exception</param>
		/// <returns></returns>
		private Exception TM1ErrorException(string Message, bool ThrowError)
		{
			Exception theEx = new Exception(Message);

			if(ThrowError)
				throw theEx;
			else
				return theEx;
		}

		/// <summary>
		/// Exception when producing managed code, in case we don't want it thrown
		/// </summary>
		/// <param name="Message">Text for the exception message</param>
		/// <param name="ThrowError">Flag to throw exception</param>
		/// <param name="InnerException">InnerException holding the details of the detail exception</param>
		/// <returns></returns>
		private Exception TM1ErrorException(string Message, bool ThrowError, Exception InnerException)
		{
			// InnerException must be non-null, because its Message, StackTrace and Data are read
			// without a check.
			Exception theEx = new Exception(Message, InnerException);

			//put the tm1 error message and stack trace in the data collection
			if(!theEx.Data.Contains("TM1ErrorMessage") == true)
				theEx.Data.Add("TM1ErrorMessage", InnerException.Message);
			if(!theEx.Data.Contains("StackTrace") == true)
				theEx.Data.Add("StackTrace", InnerException.StackTrace);

			//copy all the exception Data members from the inner exception to this exception
			if(InnerException.Data != null)
			{
				// Keys from the inner exception overwrite the TM1ErrorMessage and StackTrace
				// entries set just above when the same key exists there.
				foreach(string oKey in InnerException.Data.Keys)
				{
					if(theEx.Data.Contains(oKey) == true)
					{
						theEx.Data[oKey] = InnerException.Data[oKey];
					}
					else
					{
						theEx.Data.Add(oKey, InnerException.Data[oKey]);
					}
				}
			}

			//either throw it or its not and its the return value
			if(ThrowError)
				throw theEx;
			else
				return theEx;
		}

		//throw the tm1 error directily providing this is an error object
		private Exception TM1ErrorCheck(IntPtr hTM1Val, bool ThrowError, string Message)
		{
			// A zero handle and a non-error value both return null. A returned Exception exists
			// only for an error value that is not thrown.
			if(hTM1Val == IntPtr.Zero)
				return null;

			//if we got an error back from the value get the code and message, to act on it
			if(TM1ValType(hTM1Val) == Convert.ToInt64(TM1ValTypeError()))
			{
				// The caller's message becomes the exception text. The server's code and message
				// travel in Data under TM1ErrorCode and TM1ErrorMessage.
				Exception theEx = new Exception(Message);

				//put some of the tm1 error information in the error data
				//collection
				if(!theEx.Data.Contains("TM1ErrorCode"))
					theEx.Data.Add("TM1ErrorCode", TM1ValErrorCode(hTM1Val));
				if(!theEx.Data.Contains("TM1ErrorMessage"))
					theEx.Data.Add("TM1ErrorMessage", TM1ValErrorString(hTM1Val));

				//either throw it or its not and its the return value
				if(ThrowError)
					throw theEx;
				else
					return theEx;
			}
			else
				return null;
		}

		//access a value's error code
		private unsafe UInt64 TM1ValErrorCode(IntPtr hTM1Val)
		{
			UInt64 iRetCode = 0;
			try
			{
				if(hTM1Val != IntPtr.Zero)
				{
					// The code is read only for error values. Any other handle yields 0.
					if(TM1IsError(hTM1Val) == true)
						iRetCode = _dllTM1ValErrorCode(hConnectUser.ToPointer(), hTM1Val.ToPointer());
					else
						iRetCode = 0;
				}
			}
			catch(Exception ex)
			{
				// The new exception takes ex.InnerException, not ex itself, as its inner
				// exception.
				throw new Exception("Unable to get the error code.   [" + ex.Message + "]", ex.InnerException);
			}

			//return to caller
			return iRetCode;
		}

		//access a value's error string if an error
		private unsafe string TM1ValErrorString(IntPtr hTM1Val)
		{
			//setup default return
			string szTM1ErrorString = "";
			try
			{
				//just return empty string if handle is not an error
				if(hTM1Val != IntPtr.Zero)
				{
					//get the string
					IntPtr szRet = _dllTM1ValErrorString(hConnectUser.ToPointer(), hTM1Val.ToPointer());
					// The returned pointer is read as an ANSI string.
					szTM1ErrorString = Marshal.PtrToStringAnsi(szRet);
				}
			}
			catch(Exception ex)
			{
				throw new Exception("Unable to get the error string value.   [" + ex.Message + "]", ex.InnerException);
			}

			//return to caller
			return szTM1ErrorString;
		}

		//create folder entry in a folder
		private IntPtr TM1FolderEntryAdd(IntPtr hPool, IntPtr hParent, IntPtr hEntryName, IntPtr hValue, IntPtr hURL)
		{
			IntPtr hReturn = IntPtr.Zero;
			try
			{
				hReturn = _dllTM1FolderEntryAdd(hPool, hParent, hEntryName, hValue, hURL);
			}
			catch(Exception ex)
			{
				throw new Exception("Unable to create a folder entry.    [" + ex.Message + "]", ex.InnerException);
			}
			return hReturn;
		}

		//build a publish entries work structure
		private IntPtr TM1EntryPublishUrl()
		{
			//allocate the new handle
			IntPtr hReturn = IntPtr.Zero;

			try
			{
				//create the new structure
				hReturn = _dllTM1EntryPublishUrl();
			}
			catch(Exception ex)
			{
				throw new Exception("Unable to create a value pool.   [" + ex.Message + "]", ex.InnerException);
			}

			//return to caller
			return hReturn;
		}

		public List<ESObjects.ESApplication> TM1ServerApplications()
		{
			return TM1ApplicationEntries();
		}

		public List<ESApplication> TM1ApplicationEntries()
		{

			// With the web interface enabled, the native pool and handle work below is skipped
			// entirely.
			if(_use_OData == true)
				return _oDataNet.TM1ServerApplications();

			//setup locals
			IntPtr hWorkPool = IntPtr.Zero, hFolderEntry = IntPtr.Zero, hApplicationFolder = IntPtr.Zero;
			List<ESApplication> appList = new List<ESApplication>();
			try
			{
				//create the work pool
				hWorkPool = TM1ValPoolCreate();

				//get the handle of the applications folder
				hApplicationFolder = TM1ObjectPropertyGet(hWorkPool, hServer, TM1ServerFolder());
				//loop through all items in the folder
				int nEntryCount = TM1ObjectListCountGet(hWorkPool, hApplicationFolder, TM1FolderEntries());
				// Folder entry lists are indexed from 1, so the loop runs from 1 to the count
				// inclusive.
				for(int i=1; i<=nEntryCount; i++)
				{
					hFolderEntry = TM1ObjectListHandleByIndexGet(hWorkPool, hApplicationFolder, TM1FolderEntries(), i);

					ESApplication esAppItem = new ESApplication();
					// The item is added to the list before it is populated. If population throws,
					// the partial list is discarded anyway, because the exception propagates past
					// the return.
					appList.Add(esAppItem);
					//populate the handled item
					PopulateItemObject(hWorkPool, esAppItem, hFolderEntry);

					//if the item is a folder imbed or recurse to get to underlying files
					if(TM1EntryType(hWorkPool, hFolderEntry) == TM1EntryTypeFolder())
						TM1ApplicationEntriesRecurse(hWorkPool, esAppItem, hFolderEntry);
				}
			}
			finally
			{
				// The pool is destroyed even on failure. Handles obtained from it must not be used
				// after this point.
				TM1ValPoolDestroy(hWorkPool);
			}
			return appList;
		}

		protected void TM1ApplicationEntriesRecurse(IntPtr hWorkPool, ESApplication parentApp, IntPtr hParentFolder)
		{
			IntPtr hFolderEntry = IntPtr.Zero, hReference = IntPtr.Zero, hRef = IntPtr.Zero;
 
			//get the number of items in the folder
			int nEntryCount = TM1ObjectListCountGet(hWorkPool, hParentFolder, TM1FolderEntries());
			//instantiate the subordinate list
			parentApp.Children = new List<ESApplication>();
			// This loop counts from 0 and passes i+1 because the native list is 1-based.
			for(int i=0; i<nEntryCount; i++)
			{
				ESApplication appNode = new ESApplication();
				parentApp.Children.Add(appNode);
				//build a path to this node
				string sPath = parentApp.TM1Path;
				if(!string.IsNullOrEmpty(sPath))
					sPath += @"\";
				sPath += parentApp.Name;
				appNode.TM1Path = sPath;

				//get the item and populate the object
				hFolderEntry = TM1ObjectListHandleByIndexGet(hWorkPool, hParentFolder, TM1FolderEntries(), i+1);
				PopulateItemObject(hWorkPool, appNode, hFolderEntry);

				//if a folder recurse further
				if(TM1EntryType(hWorkPool, hFolderEntry) == TM1EntryTypeFolder())
					TM1ApplicationEntriesRecurse(hWorkPool, appNode, hFolderEntry);
			}

		}

		protected void PopulateItemObject(IntPtr hWorkPool, ESApplication esAppItem, IntPtr hItem)
		{
			//get the reference path
			IntPtr hReference = TM1ObjectPropertyGet(hWorkPool, hItem, TM1EntryReference());
			esAppItem.URL = TM1ValStringGet(hReference);
			//determine the type of the underlying object

			int oType = TM1EntryType(hWorkPool, hItem);
			if(oType == TM1EntryTypeBlob())
				esAppItem.ApplicationTypeEnum = ESApplicationType.xlBlob;
			else if(oType == TM1EntryTypeChore())
				esAppItem.ApplicationTypeEnum = ESApplicationType.xlChore;
			else if(oType == TM1EntryTypeCube())
				esAppItem.ApplicationTypeEnum = ESApplicationType.xlCube;
			else if(oType == TM1EntryTypeDimension())
				esAppItem.ApplicationTypeEnum = ESApplicationType.xlDimension;
			else if(oType == TM1EntryTypeExternal())
			{
				//web addresses are flagged apart from other external entries
				if(!string.IsNullOrEmpty(esAppItem.URL) && (esAppItem.URL.ToLower().StartsWith("http://") || esAppItem.URL.ToLower().StartsWith("https://")))
					esAppItem.ApplicationTypeEnum = ESApplicationType.xlWebLink;
				else
					esAppItem.ApplicationTypeEnum = ESApplicationType.xlExternal;
			}
			else if(oType == TM1EntryTypeFolder())
				esAppItem.ApplicationTypeEnum = ESApplicationType.xlFolder;
			else if(oType == TM1EntryTypeFolderReference())
				esAppItem.ApplicationTypeEnum = ESApplicationType.xlFolderReference;
			else if(oType == TM1EntryTypeProcess())
				esAppItem.ApplicationTypeEnum = ESApplicationType.xlProcess;
			else if(oType == TM1EntryTypeSubset())
				esAppItem.ApplicationTypeEnum = ESApplicationType.xlSubset;
			else if(oType == TM1EntryTypeView())
				esAppItem.ApplicationTypeEnum = ESApplicationType.xlView;
			else
				esAppItem.ApplicationTypeEnum = ESApplicationType.xlUnknown;

			// The string form is kept in step with the enum name, for example "xlFolder".
			esAppItem.ApplicationType = System.Enum.GetName(typeof(ESApplicationType), esAppItem.ApplicationTypeEnum);

			//default to the TM1 system name
			string sObjectName = TM1ObjectNameGet(hWorkPool, hItem);

			string sName = "";
			
			// Folders, explorer entries and folder references keep their full name. Other entries
			// drop their extension for display, so "Plan.xlsx" shows as "Plan", while ID keeps the
			// full system name.
			if(esAppItem.ApplicationTypeEnum != ESApplicationType.xlFolder && esAppItem.ApplicationTypeEnum != ESApplicationType.xlExplorer && esAppItem.ApplicationTypeEnum != ESApplicationType.xlFolderReference)
				sName = Path.GetFileNameWithoutExtension(sObjectName);
			else
				sName = sObjectName;

			esAppItem.Name = sName;

			esAppItem.ID = sObjectName;
		}

		//add a URL type application
		public void TM1ApplicationURLAdd(string sURL, string sURLName, string sFolderPath)
		{
			// The value is passed to the web interface in ID as the entry name, with the target in
			// URL.
			if(_use_OData == true)
			{
				ESApplicationDefn defn = new ESApplicationDefn();
				defn.ApplicationTypeEnum = ESApplicationType.xlURL;
				defn.URL = sURL;
				defn.ID = sURLName;
				defn.TM1Path = sFolderPath;
				_oDataNet.TM1AplicationCreate(defn);
				return;
			}

			//setup locals
			IntPtr hWorkPool = IntPtr.Zero;
			try
			{
				//create the pool structure we'll use throughout
				hWorkPool = TM1ValPoolCreate();

				//add the referenced folder if it doesn't already exist
				IntPtr hParentFolder = TM1FolderAdd(hWorkPool, sFolderPath);

				//add the new url
				IntPtr hName = TM1ValString(hWorkPool, sURLName, 0);
				IntPtr hURL = TM1ValString(hWorkPool, sURL, 0);
				// The entry is created under the folder returned by TM1FolderAdd, which creates
				// any missing path segments first.
				TM1FolderEntryAdd(hWorkPool, hParentFolder, hName, TM1ValBool(hWorkPool, true), hURL);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				//destroy the temp working value pool
				TM1ValPoolDestroy(hWorkPool);
			}
		}

		public void TM1ApplicationURLDelete(string FolderPath, string URLName)
		{
			if(_use_OData == true)
			{
				ESApplicationDefn defn = new ESApplicationDefn();
				defn.ID = URLName;
				defn.TM1Path = FolderPath;
				_oDataNet.TM1AplicationDelete(defn);
				return;
			}

			//split apart the passed folder by "/", because sometimes TM1 passes back
			//the path on "system:relative" for some reason in its dump output...even though we
			//pass back the value as we request it.
			string[] sFolderPath = FolderPath.Split(new char[] { '/' });

			//build a work pool
			IntPtr hWorkPool = TM1ValPoolCreate();
			try
			{
				//get the folder of folder objects corresponding to the dump of the TM1
				IntPtr hFolder = TM1ObjectPropertyGet(hWorkPool, hServer, TM1ServerFolder());

				//loop over the path and get to the folder object
				foreach(string Folder in sFolderPath)
				{
					IntPtr hEntry = IntPtr.Zero;
					int iFolderCount = TM1ObjectListCountGet(hWorkPool, hFolder, TM1FolderEntries());
					for(int i=1;i <= iFolderCount; i++)
					{
						hEntry = TM1ObjectListHandleByIndexGet(hWorkPool, hFolder, TM1FolderEntries(), i);
						//if we get a match on folder name, stash and continue
						if(TM1ObjectNameGet(hWorkPool, hEntry).ToLower() == Folder.ToLower())
						{
							hFolder = hEntry;
							break;
						}
					}
				}
				//get the object handle of the url
				IntPtr hFile = TM1ObjectListHandleByNameGet(hWorkPool, hFolder, TM1FolderEntries(), URLName + ".extr");
				if(hFile != System.IntPtr.Zero && ! TM1IsError(hFile))
					TM1ObjectDelete(hWorkPool, hFile);
			}
			finally
			{
				//clean up the work pool
				TM1ValPoolDestroy(hWorkPool);
			}
			return;
		}

		//add the binary file to TM1
		public void TM1ApplicationFileAdd(string FileLocation, string FileName, string FolderPath)
		{
			if(_use_OData == true)
			{
				ESApplicationDefn defn = new ESApplicationDefn();
				defn.ID = FileName;
				defn.TM1Path = FolderPath;
				defn.URL = FileLocation;
				_oDataNet.TM1AplicationCreate(defn);
				return;
			}
			//setup locals
			IntPtr hWorkPool = IntPtr.Zero;
			IntPtr hBlobHandle = IntPtr.Zero;
			try
			{
				//create the pool structure we'll use throughout
				hWorkPool = TM1ValPoolCreate();

				//get the folder of folder objects corresponding to the dump of the TM1
				IntPtr hFolder = TM1ObjectPropertyGet(hWorkPool, hServer, TM1ServerFolder());

				//add the referenced folder if it doesn't already exist
				IntPtr hParentFolder = TM1FolderAdd(hWorkPool, FolderPath);

				//add the new folder entry referencing the new folder
				IntPtr hName = TM1ValString(hWorkPool, FileName, 0);
				string sExtension = "";
				try
				{
					// A name without a dot makes LastIndexOf return -1, and Substring then throws,
					// which is turned into the message below. For "report.xlsx" the extension is
					// ".xlsx".
					sExtension = FileName.Substring(FileName.LastIndexOf("."));
				}
				catch(ArgumentOutOfRangeException)
				{
					throw new Exception("File name must have a valid extension");
				}

				IntPtr hValue = TM1ValString(hWorkPool, sExtension, 0);

				//add the folder entry which (for some reason) requires an attribute
				IntPtr hTM1Folder = TM1FolderEntryAdd(hWorkPool, hParentFolder, hName, TM1ValBool(hWorkPool, true), hValue);

				//get the reference to the folder entry just created
				IntPtr hTM1Reference = TM1ObjectPropertyGet(hWorkPool, hTM1Folder, TM1EntryReference());

				//get the TM1 System name
				string tm1SystemFileName = TM1ValStringGet(hTM1Reference);


				//open the url which creates a ghost blob
				hBlobHandle = TM1SystemURLHandleGet(hWorkPool, tm1SystemFileName);

				//Checkout the Blob to get an exclusive lock
				TM1BlobOpen(hWorkPool, hBlobHandle);

				//open the source file
				using(FileStream fsSourceStream = File.OpenRead(FileLocation))
				{
					int buffsize = 1024; // 1K
					int counter = 0;
					int TM1Written = 0;
					int TM1Offset = 0;
					Int64 fileWritten = 0;
					byte[] buffer = new byte[buffsize];
					//convert the buffer to a unicode string
					string str = "";
					// The source is read in 1024-byte blocks until the byte count reaches the file
					// length. The blob offset advances by what the server reports as written, not
					// by what was read.
					while(fileWritten < fsSourceStream.Length)
					{
						counter = fsSourceStream.Read(buffer, 0, buffsize);
						str = System.Text.Encoding.Default.GetString(buffer);
						fileWritten += counter;

						TM1Written = TM1BlobPut(hConnectUser, hBlobHandle, TM1Offset, counter, str);

						//advance the blob position by what TM1 wrote
						TM1Offset += TM1Written;
					}
				}
			}
			finally
			{
				// The blob is closed only when it was obtained as a valid handle. The pool is
				// destroyed afterwards, because the blob handle belongs to it.
				if(hBlobHandle != System.IntPtr.Zero && !TM1IsError(hBlobHandle))
					TM1BlobClose(hWorkPool, hBlobHandle);
				//destroy the temp working value pool
				TM1ValPoolDestroy(hWorkPool);
			}
		}

		/// <summary>
		/// The lookup ignores case and accepts either the full entry name or the name without its
		/// extension, so "Plan" matches "Plan.xlsx". The first match wins. Zero is returned when
		/// nothing matches or the folder handle is unusable.
		/// </summary>
		protected IntPtr TM1ApplicationEntryReferenceGet(IntPtr hWorkPool, IntPtr hParentFolder, string appName)
		{
			if(hParentFolder != IntPtr.Zero && !TM1IsError(hParentFolder))
			{
				int nEntryCount = TM1ObjectListCountGet(hWorkPool, hParentFolder, TM1FolderEntries());
				for(int i=1; i<=nEntryCount; i++)
				{
					IntPtr hEntry = TM1ObjectListHandleByIndexGet(hWorkPool, hParentFolder, TM1FolderEntries(), i);
					if(hEntry != IntPtr.Zero && !TM1IsError(hEntry))
					{
						string szName = TM1ObjectNameGet(hWorkPool, hEntry);
						if(!string.IsNullOrEmpty(szName))
						{
							//if the app name matches exactly what's there or per the path, same
							if(szName.ToLower().Equals(appName.ToLower()) || Path.GetFileNameWithoutExtension(szName).ToLower().Equals(appName.ToLower()))
								return TM1ObjectPropertyGet(hWorkPool, hEntry, TM1EntryReference());
						}
					}
				}
			}
			return IntPtr.Zero;
		}

		//add the binary file to TM1
		protected void TM1ApplicationFileAddBinary(string sData, string sFileName, string sSystemName, string sFolderPath)
		{
			//this overload just throws all errors
			RenneNia.Error error = null;
			// A null error object makes every failure throw instead of being returned.
			TM1ApplicationFileAddBinary(sData, sFileName, sSystemName, sFolderPath, ref error);
		}

		//add the binary file to TM1
		protected void TM1ApplicationFileAddBinary(string sData, string sFileName, string sSystemName, string sFolderPath, ref RenneNia.Error errorInfo)
		{
			//the reference will be the same as the filename if not set
			TM1ApplicationFileAddBinary(sData, sFileName, sSystemName, sFolderPath, "", ref errorInfo);
		}

		//add the binary file to TM1
		protected void TM1ApplicationFileAddBinary(string sData, string sFileName, string sSystemName, string sFolderPath, string sReference, ref RenneNia.Error errorInfo)
		{
			// With the web interface, the data, name, path and system name are handed over as a
			// blob definition, and sReference is not used.
			if(_use_OData == true)
			{
				ESApplicationDefn defn = new ESApplicationDefn();
				defn.Data = sData;
				defn.ID = sFileName;
				defn.TM1Path = sFolderPath;
				defn.SystemName = sSystemName;
				defn.ApplicationTypeEnum = ESApplicationType.xlBlob;
				_oDataNet.TM1AplicationCreate(defn);
				return;
			}

			//setup locals
			IntPtr hWorkPool = IntPtr.Zero;
			IntPtr hBlobHandle = IntPtr.Zero;
			IntPtr hSourceBlobHandle = IntPtr.Zero;
			string tm1SystemFileName = "";
			try
			{
				//create the pool structure we'll use throughout
				hWorkPool = TM1ValPoolCreate();

				//get the folder of folder objects corresponding to the dump of the TM1
				IntPtr hFolder = TM1ObjectPropertyGet(hWorkPool, hServer, TM1ServerFolder());

				//loop over the path and get to the folder object
				foreach(string Folder in sFolderPath.Split(new char[] { '/' }))
				{
					IntPtr hEntry = IntPtr.Zero;
					bool bFound = false;
					int iFolderCount = TM1ObjectListCountGet(hWorkPool, hFolder, TM1FolderEntries());
					for(int i=1;i <= iFolderCount; i++)
					{
						hEntry = TM1ObjectListHandleByIndexGet(hWorkPool, hFolder, TM1FolderEntries(), i);
						//if we get a match on folder name, stash and continue
						if(TM1ObjectNameGet(hWorkPool, hEntry).ToLower() == Folder.ToLower())
						{
							hFolder = hEntry;
							bFound = true;
							break;
						}
					}
					if(!bFound)
					{
						hFolder = IntPtr.Zero;
						break;
					}
				}

				//provide a mechanism to create the folder if it's not there
				if(hFolder == IntPtr.Zero || TM1IsError(hFolder))
					hFolder = TM1FolderAdd(hWorkPool, sFolderPath);

				//delete the file if it's there...we technically don't need this
				//if we don't have to worry about overwriting IBM BI application paths, but it's a safety
				TM1ApplicationFileDelete(sFileName, sFolderPath);

				//add the new folder entry referencing the new folder
				IntPtr hTM1Reference = TM1ApplicationEntryReferenceGet(hWorkPool, hFolder, sFileName);

				//hTM1Reference handle will change if we add the FolderEntry
				if(hTM1Reference == IntPtr.Zero || TM1IsError(hTM1Reference))
				{
					IntPtr hName = TM1ValString(hWorkPool, sFileName, 0);

					//get the item extension either by the original TM1 system name, the provided reference (which doesn't work in api for object dumps)
					//or the binary file name
					string sExtension = Path.GetExtension(sSystemName);
					if(string.IsNullOrEmpty(sExtension) && !string.IsNullOrEmpty(sReference))
						sExtension = Path.GetExtension(sReference);
					if(string.IsNullOrEmpty(sExtension))
						sExtension = Path.GetExtension(sFileName);
					if(string.IsNullOrEmpty(sExtension))
					{
						string sError = "File name must have a valid extension";
						// A non-null errorInfo means the caller wants failures returned rather
						// than thrown. The error replaces the passed object and the method stops.
						if(errorInfo != null)
							errorInfo = new Error("", sError);
						else
							throw new Exception(sError);
						return;
					}
					IntPtr hValue = TM1ValString(hWorkPool, sExtension, 0);

					//add the folder entry which (for some reason) requires an attribute
					IntPtr hTM1Folder = TM1FolderEntryAdd(hWorkPool, hFolder, hName, TM1ValBool(hWorkPool, true), hValue);

					//get the reference to the folder entry just created
					hTM1Reference = TM1ObjectPropertyGet(hWorkPool, hTM1Folder, TM1EntryReference());
				}

				//get the TM1 System name
				tm1SystemFileName = TM1ValStringGet(hTM1Reference);
				// A missing system name means there is no blob to write to, so the upload stops
				// here.
				if(TM1IsError(hTM1Reference) || string.IsNullOrEmpty(tm1SystemFileName))
					throw new Exception("Unable to get TM1SystemURL");
				//open the url which creates a ghost blob
				//if the sysname was passed by the server we should always be able to find it.
				//if it doesn't work (server created a bogus name) then we'll try to create the thing from scratch with the new sysname an it
				hBlobHandle = TM1SystemURLHandleGet(hWorkPool, tm1SystemFileName);
				string sFullExtensionExists = TM1ObjectNameGet(hWorkPool, hBlobHandle);
				// The data is written only when a blob with that name exists on the server.
				// Otherwise the entry stays with no content and no error is raised.
				hSourceBlobHandle = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerBlobs(), sFullExtensionExists);
				if(hSourceBlobHandle != IntPtr.Zero && !TM1IsError(hSourceBlobHandle))
				{
					//Checkout the Blob to get an exclusive lock
					TM1BlobOpen(hWorkPool, hBlobHandle);

					int buffsize = 1024; // 1K
					int counter = 0;
					int TM1Written = 0;
					byte[] buffer = new byte[buffsize];

					//convert tbe base64string to an array of binary data
					byte[] bExcelFile = Convert.FromBase64String(sData);

					// The data is written in chunks of at most 1024 bytes at increasing offsets. A
					// 2500-byte file goes out as 1024, 1024 and 452 bytes.
					while(TM1Written < bExcelFile.Length)
					{
						counter = bExcelFile.Length - TM1Written;
						if(counter > buffsize)
							counter = buffsize;
					
						//get the smaller pieces						
						Buffer.BlockCopy(bExcelFile, TM1Written, buffer, 0, counter);

						//call the TM1 put blob
						int tm1WriteRet = TM1BlobPut(hConnectUser, hSourceBlobHandle, TM1Written, counter, buffer);
						// A write that reports 0 or fewer bytes aborts the upload. Without this,
						// the loop would never advance.
						if(tm1WriteRet > 0)
							TM1Written += tm1WriteRet;
						else
							throw new Exception("Could not write file.");
					}
				}
			}
			catch(Exception ex)
			{
				//return the error or throw it
				if(errorInfo != null)
					errorInfo = new RenneNia.Error("", ex.Message, ex);
				else
					throw ex;
				return;
			}
			finally
			{
				if(hSourceBlobHandle != System.IntPtr.Zero && !TM1IsError(hSourceBlobHandle))
					TM1BlobClose(hWorkPool, hSourceBlobHandle);
				//destroy the temp working value pool
				TM1ValPoolDestroy(hWorkPool);
			}
		}

		public void TM1ApplicationFileDelete(string sFileName, string sFolderPath)
		{
			//this overload just throws all errors
			RenneNia.Error error = null;
			TM1ApplicationFileDelete(sFileName, sFolderPath, ref error);
		}

		protected void TM1ApplicationFileDelete(string sFileName, string sFolderPath, ref RenneNia.Error errorInfo)
		{
			// A name without an extension is taken to be a blob, so "Plan" is looked up as
			// "Plan.blob".
			if(!Path.HasExtension(sFileName))	//we would have used the files full name
				sFileName += ".blob";

			if(_use_OData == true)
			{
				ESApplicationDefn defn = new ESApplicationDefn();
				defn.ID = sFileName;
				defn.TM1Path = sFolderPath;
				_oDataNet.TM1AplicationDelete(defn);
				return;
			}

			//split apart the passed folder by "/", because sometimes TM1 passes back
			//the path on "system:relative" for some reason in its dump output...even though we
			//pass back the value as we request it.
			string[] folderList = sFolderPath.Split(new char[] { '/' });

			//setup locals
			IntPtr hWorkPool = IntPtr.Zero;
			try
			{
				//build a work pool
				hWorkPool = TM1ValPoolCreate();

				//get the folder of folder objects corresponding to the dump of the TM1
				IntPtr hFolder = TM1ObjectPropertyGet(hWorkPool, hServer, TM1ServerFolder());

				//loop over the path and get to the folder object
				foreach(string Folder in folderList)
				{
					if(string.IsNullOrEmpty(Folder))
						continue;
					IntPtr hEntry = IntPtr.Zero;
					bool bFound = false;
					int iFolderCount = TM1ObjectListCountGet(hWorkPool, hFolder, TM1FolderEntries());
					for(int i=1;i <= iFolderCount; i++)
					{
						hEntry = TM1ObjectListHandleByIndexGet(hWorkPool, hFolder, TM1FolderEntries(), i);
						//if we get a match on folder name, stash and continue
						if(TM1ObjectNameGet(hWorkPool, hEntry).ToLower() == Folder.ToLower())
						{
							hFolder = hEntry;
							bFound = true;
							break;
						}
					}
					//a path segment that isn't there means there is nothing to delete
					if(!bFound)
						return;
				}


				//get the folder first, if we can't do that we can't delete
				if(TM1IsError(hFolder) || hFolder == IntPtr.Zero)
				{
					// Deletion needs a usable folder handle. With no error object, the failure is
					// thrown to the caller.
					throw new Exception("Unable to get a handle to the object's folder");
				}

				//get the object handle of the file inside the folder
				IntPtr hFile = TM1ObjectListHandleByNameGet(hWorkPool, hFolder, TM1FolderEntries(), sFileName);
				if(hFile != System.IntPtr.Zero && ! TM1IsError(hFile))
					TM1ObjectDelete(hWorkPool, hFile);
				else
				{
					//give it another shot
					hFile = TM1ObjectListHandleByNameGet(hWorkPool, hFolder, TM1FolderEntries(), sFileName);
					if(hFile != System.IntPtr.Zero && ! TM1IsError(hFile))
						TM1ObjectDelete(hWorkPool, hFile);
				}
				// A lookup that returned an error value is reported through errorInfo, even when
				// the caller passed null for it.
				if(TM1IsError(hFile))
					errorInfo = new Error("", TM1ValErrorString(hFile));
			}
			catch(Exception ex)
			{
				//set the error object and continue on
				//or we should rethrow it of no error object exists
				if(errorInfo != null)
				{
					errorInfo = new RenneNia.Error("", ex.Message, ex);
				}
				else
					throw ex;
			}
			finally
			{
				//clean up the work pool
				TM1ValPoolDestroy(hWorkPool);
			}
			return;
		}

		//add a reference entry to TM1
		protected void TM1ApplicationReferenceAdd(string sReferenceName, string sFolderPath, string sReferencePath, ref RenneNia.Error errorInfo)
		{
			ESApplicationDefn defn = new ESApplicationDefn();
			defn.Name = sReferenceName;
			defn.TM1Path = sFolderPath;
			defn.Reference = sReferencePath;
			TM1ApplicationReferenceAdd(defn, ref errorInfo);

		}

		//add a reference entry to TM1
		protected void TM1ApplicationReferenceAdd(ESApplicationDefn defn, ref RenneNia.Error errorInfo)
		{
			if(_use_OData == true)
			{
				_oDataNet.TM1AplicationCreate(defn);
				return;
			}

			// On the native path, defn.Name is the entry name and defn.Reference is stored as the
			// entry value.
			string sReferenceName = defn.Name;
			string sFolderPath = defn.TM1Path;
			string sReferencePath = defn.Reference;

			//setup locals
			IntPtr hWorkPool = IntPtr.Zero;
			try
			{
				//create the pool structure we'll use throughout
				hWorkPool = TM1ValPoolCreate();

				//add the referenced folder if it doesn't already exist
				IntPtr hParentFolder = TM1FolderAdd(hWorkPool, sFolderPath);

				//get the folder of folder objects corresponding to the dump of the TM1
				IntPtr hFolder = TM1ObjectPropertyGet(hWorkPool, hServer, TM1ServerFolder());

				foreach(string Folder in sFolderPath.Split(new char[] { '/' }))
				{
					IntPtr hEntry = IntPtr.Zero;
					int iFolderCount = TM1ObjectListCountGet(hWorkPool, hFolder, TM1FolderEntries());
					for(int i=1;i <= iFolderCount; i++)
					{
						hEntry = TM1ObjectListHandleByIndexGet(hWorkPool, hFolder, TM1FolderEntries(), i);
						//if we get a match on folder name, stash and continue
						if(TM1ObjectNameGet(hWorkPool, hEntry).ToLower() == Folder.ToLower())
						{
							hFolder = hEntry;
							break;
						}
					}
				}

				//provide a mechanism to create the folder if it's not there
				if(hFolder == IntPtr.Zero || TM1IsError(hFolder))
					hFolder = TM1FolderAdd(hWorkPool, sFolderPath);

				//create the folder name and reference
				IntPtr hName = TM1ValString(hWorkPool, sReferenceName, 0);
				IntPtr hReference = TM1ValString(hWorkPool, sReferencePath, 0);

				//add the folder entry which (for some reason) requires an attribute
				IntPtr hTM1Folder = TM1FolderEntryAdd(hWorkPool, hFolder, hName, TM1ValBool(hWorkPool, true), hReference);
			}
			catch(Exception ex)
			{
				//return the error or throw it
				if(errorInfo != null)
					errorInfo = new RenneNia.Error("", ex.Message, ex);
				else
					throw ex;
				return;
			}
			finally
			{
				//destroy the temp working value pool
				TM1ValPoolDestroy(hWorkPool);
			}
		}




		protected IntPtr TM1FolderAdd(string sFolderPath)
		{
			if(_use_OData == true)
			{
				ESApplicationDefn defn = new ESApplicationDefn();
				defn.TM1Path = sFolderPath;
				defn.ApplicationTypeEnum = ESApplicationType.xlFolder;
				_oDataNet.TM1AplicationCreate(defn);
				// The web interface returns no handle, so callers on that path receive
				// IntPtr.Zero.
				return IntPtr.Zero;
			}

			IntPtr hWorkPool = TM1ValPoolCreate();
			try
			{
				return TM1FolderAdd(hWorkPool, sFolderPath);
			}
			finally
			{
				TM1ValPoolDestroy(hWorkPool);
			}
		}

		//create the folder path within the caller's pool, so the returned handle lives as long as that pool
		private IntPtr TM1FolderAdd(IntPtr hWorkPool, string sFolderPath)
		{
			string[] fldList = sFolderPath.Split(new char[] { '/' });
			bool bFolderExists = false;
			IntPtr hTM1Folder = IntPtr.Zero;

			{
				IntPtr hFolder = TM1ObjectPropertyGet(hWorkPool, hServer, TM1ServerFolder());
				//loop over the directory, stepping in if it's found,
				//or adding it if it doesn't exist
				foreach(string folder in fldList)
				{
					//if we actually got a value
					//fldList array appear to have an empty cell for no reason we can figure out
					//or maybe the split appends a delimiter
					if(string.IsNullOrEmpty(folder))
						continue;

					IntPtr thisEntry = IntPtr.Zero;
					// The flag is reset for each segment, so a match on one level does not carry
					// over to the next.
					bFolderExists = false;
					int iChildEntryCount = TM1ObjectListCountGet(hWorkPool, hFolder, TM1FolderEntries());
					for(int i=1;i <= iChildEntryCount; i++)
					{
						//actually get the object
						thisEntry = TM1ObjectListHandleByIndexGet(hWorkPool, hFolder, TM1FolderEntries(), i);
						//if we get a match on folder name, stash and break to go to next
						if(TM1ObjectNameGet(hWorkPool, thisEntry).ToLower() == folder.ToLower())
						{
							//set the flag
							bFolderExists = true;
							break;
						}
					}

					//The target directory doesn't exist, so create one
					if(bFolderExists == false)
					{
						IntPtr hNewFolderName = TM1ValString(hWorkPool, folder, 0);
						// A folder entry gets the null object as its value, unlike file and link
						// entries, which carry a string.
						hTM1Folder = TM1FolderEntryAdd(hWorkPool, hFolder, hNewFolderName, TM1ValBool(hWorkPool, true), TM1ObjectNull());
						hFolder = hTM1Folder;
					}
					// Otherwise, navigate to the existing directory to determine if we need to make a sub directory
					else
						hFolder = thisEntry;
				}

				//in case the entire structure already exists and folderadd is called
				//or the structure was fully created, we'll return the handle
				if(hTM1Folder == IntPtr.Zero || TM1IsError(hTM1Folder))
					hTM1Folder = hFolder;
			}
			return hTM1Folder;
		}
	}
}
