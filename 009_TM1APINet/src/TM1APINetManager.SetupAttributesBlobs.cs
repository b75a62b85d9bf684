using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

using EvviTix;
using ES = EvviTix.ES;
using ESObjects;

namespace TM1APINet
{
	public partial class TM1APINetManager
	{
        /// <summary>
        /// Set the logging information for the TM1OData adapter that provides diagnostic information
        /// </summary>
        /// <param name="info">LogInfo structure provided by the platform (declared in ESConstants)</param>
        public void SetLogInfo(ES.LogInfo info)
        {
            _oDataNet.SetLogInfo(info);
        }

        /// <summary>
        /// Property that contains the name of the configured connection controlled by this instance of the API
        /// </summary>
        public string GetConnectionName()
        {
            if (_oDataNet != null)
                return _oDataNet.GetConnectionName();
            return string.Empty;
        }

        #region Protected Variables
        private string _serverName = "";
        /// <summary>
        /// -1 means the version is not known yet. These fields are filled from the DLL file version
        /// (native) or from the server information (OData).
        /// </summary>
        private int _API_Major_Version = -1;
        private int _API_Minor_Version = -1;
        private int _API_Build = -1;
        private string _CAM_Dispatch_Uri = "";
        private double _ES_Compatibility_Version = -1;
        private string _objectPrefix = "";
        private string _dllPath = "";
        private int _subsetChunkSize = 10000;
        #endregion

        #region TM1API initialization
        /// <summary>
        /// Returns the name of the TM1 server
        /// </summary>
        public string ServerName { get { return _serverName; } }
        /// <summary>
        /// Property that determines whether this instance of the API acts through the TM1OData adapter instead of the TM1 API
        /// </summary>
        public bool Use_OData
        {
            get { return _use_OData; }
            set { _use_OData = value; }
        }

        /// <summary>
        /// Returns the major version of the TM1 API
        /// </summary>
        public int API_Major_Version
        {
            get { return _API_Major_Version; }
            set { _API_Major_Version = value; }
        }
        /// <summary>
        /// Returns the minor version of the TM1 API
        /// </summary>
        public int API_Minor_Version
        {
            get { return _API_Minor_Version; }
            set { _API_Minor_Version = value; }
        }
        /// <summary>
        /// Returns the build number of the TM1 API
        /// </summary>
        public int API_Build
        {
            get { return _API_Build; }
            set { _API_Build = value; }
        }
        /// <summary>
        /// Returns the URI of the CAM dispatcher for the Active HA Cluster (not available if a single server)
        /// </summary>
        public string CAM_Dispatch_Uri { get { return _CAM_Dispatch_Uri; } }
        /// <summary>
        /// Returns the version of the Enterprise Services DLL, formatted as a decimal number
        /// </summary>
        public double ES_Compatibility_Version
        {
            get { return _ES_Compatibility_Version; }
            set { _ES_Compatibility_Version = value; }
        }
        /// <summary>
        /// Prefix used for object names
        /// </summary>
        public string ObjectPrefix
        {
            get { return _objectPrefix; }
            set { _objectPrefix = value; }
        }
        /// <summary>
        /// Returns the path of the TM1 API DLLs
        /// </summary>
        public string DLLPath { get { return _dllPath; } }
        /// <summary>
        /// Connects to the TM1 API, either through the local DLLs or through the TM1OData adapter DLL
        /// </summary>
        private void TM1APIInitialize()
        {
            IntPtr module = IntPtr.Zero;
            SetDllDirectory(_dllPath);
            // SetDllDirectory must run before this call. It adds _dllPath to the DLL search path,
            // so the bare file name resolves to the TM1 API in that folder and to its dependent
            // DLLs. Path.Combine with a single element just returns "tm1api.dll".
            module = LoadLibrary(Path.Combine(new string[] { "tm1api.dll" }));
            if (module == IntPtr.Zero)
            {
                throw new Exception("Unable to initialize TM1 API.  Check DLL path (" + _dllPath + ")");
            }
            try
            {
                _dllTM1APIInitialize();
            }
            catch (Exception e)
            {
                throw new Exception("Unable to initialize TM1 API.  Check DLLs.   [" + e.Message + "]", e.InnerException);
            }
        }
        /// <summary>
        /// Disconnect from either the TM1 API or TM1OData adapter DLLs
        /// </summary>
        private void TM1APIFinalize()
        {
            try
            {
               _dllTM1APIFinalize();
            }
            catch (Exception e)
            {
                throw new Exception("Unable to unload TM1 API.   [" + e.Message + "]", e.InnerException);
            }
        }
        /// <summary>
        /// Connects to the TM1 server and provides the connection pointer for use in subsequent TM1 API calls.
        /// </summary>
        private void TM1SystemOpen()
        {
            // The handle is reset first, so a failed open leaves IntPtr.Zero rather than a stale
            // connection.
            hConnectUser = IntPtr.Zero;
            try
            {
                hConnectUser = _dllTM1SystemOpen();
            }
            catch (Exception e)
            {
                throw new Exception("Unable to open TM1 API.   [" + e.Message + "]", e.InnerException);
            }
        }

        /// <summary>
        /// Disconnect a user connection identified by the pointer value provided
        /// </summary>
        /// <param name="hUser">Pointer for the user connection to disconnect as provided in TM1SystemOpen</param>
        private unsafe void TM1SystemClose(IntPtr hUser)
        {
            try
            {
                if ((hUser != IntPtr.Zero) && !TM1IsError(hUser))
                {
                    _dllTM1SystemClose(hUser.ToPointer());
                    hUser = IntPtr.Zero;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to close the system connection.   [" + e.Message + "]", e.InnerException);
            }
        }

        /// <summary>
        /// Get the version of the TM1 API currently being used for this connection
        /// </summary>
        /// <param name="dllPath"></param>
        private void TM1ApiDLLVersionGet(string dllPath)
        {
            // simple approach: read dll file version info
            if (File.Exists(Path.Combine(dllPath, "tm1api.dll")))
            {
                FileVersionInfo dllVersionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(dllPath, "tm1api.dll"));
                if (dllVersionInfo != null)
                {
                    _API_Major_Version = dllVersionInfo.FileMajorPart;
                    _API_Minor_Version = dllVersionInfo.FileMinorPart;
                    _API_Build = dllVersionInfo.ProductBuildPart;
                }
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Checks the trace settings on the manager to see if the requested level/section combination will produce any output
        /// </summary>
        /// <param name="section">A section of code (AppSection)</param>
        /// <param name="level">Level of detail for the log (LogLevel)</param>
        /// <returns>True if the provided log section and level produce output by the currently configured platform settings</returns>
        public bool IsTraceEnabled(ES.AppSection section, ES.LogLevel level)
        {
            if (_oDataNet == null)
                return false;
            return _oDataNet.IsTraceEnabled(section, level);
        }
        /// <summary>
        ///  Write a message to the log file using the logging system of the platform with a specified logging level and section
        /// </summary>
        /// <param name="level">Log level depicting the importance of the log statement (LogLevel)</param>
        /// <param name="section">Log section depicting the class or method being logged (AppSection)</param>
        /// <param name="message">The log message to enter in the log</param>
        /// <param name="sourceLineNumber">The source line number for the log (don't pass this, it is populated by the platform)</param>
        /// <param name="function">The class or function in which logging is being done (don't pass this, it is populated automatically)</param>
        /// <param name="filePath">The file in which logging is being done (don't pass this, it is populated automatically)</param>
        public void WriteLog(ES.LogLevel level, ES.AppSection section, string message, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string function = "", [CallerFilePath] string filePath = "")
        {
            WriteLog(level, section, message, "", sourceLineNumber, filePath.Substring(filePath.LastIndexOf("\\") + 1), function);
        }
        /// <summary>
        ///  Write a message to the log file using the logging system of the platform with a specified logging level and section
        /// </summary>
        /// <param name="level">Log level depicting the importance of the log statement (LogLevel)</param>
        /// <param name="section">Log section depicting the class or method being logged (AppSection)</param>
        /// <param name="message">The log message to enter in the log</param>
        /// <param name="details">Placeholder, currently not used.  Pass an empty string (i.e., "")</param>
        /// <param name="sourceLineNumber">The source line number for the log (don't pass this, it is populated by the platform)</param>
        /// <param name="function">The class or function in which logging is being done (don't pass this, it is populated automatically)</param>
        /// <param name="filePath">The file in which logging is being done (don't pass this, it is populated automatically)</param>
        public void WriteLog(ES.LogLevel level, ES.AppSection section, string message, string details, [CallerLineNumber] int sourceLineNumber = 0, [CallerMemberName] string function = "", [CallerFilePath] string filePath = "")
        {
            if (_oDataNet == null)
                return;
            _oDataNet.WriteLog(level, section, message, details, sourceLineNumber, filePath.Substring(filePath.LastIndexOf("\\") + 1), function);
        }
        /// <summary>
        /// Resets the timer used to track the time between log messages
        /// </summary>
        public void ResetLogTimer()
        {
            if (_oDataNet == null)
                return;
            _oDataNet.ResetLogTimer();
        }

        #endregion

        #region Object management
        /// <summary>
        /// Default constructor for the TM1APINetManager
        /// </summary>
        public TM1APINetManager(ES.Managed.LanguageNet Lang, ES.Managed.LoggerNet Logger)
        {
            _oDataNet = new ES.TM1ODataNet(Lang, Logger);
        }

        /// <summary>
        /// Initializes the manager with the configuration and data cache options
        /// </summary>
        /// <param name="Config">Configuration option object (ES.Managed.ConfigNet)</param>
        /// <param name="Cache">Data Cache option object (ES.Managed.DataCacheNet)</param>
        /// <param name="ConnectionName">The configured connection is used (provided by the platform)</param>
        public void Initialize(ES.Managed.ConfigNet Config, ES.Managed.DataCacheNet Cache, string ConnectionName)
        {
            _config = Config.GetESConfig();
            // This is an exact, case-sensitive match. Any other ConnectionType value selects the
            // native TM1 API, which then requires CertFile.
            _use_OData = _config.TM1Connection.ConnectionType == "TM1OData";
            if (!_use_OData)
            {
                string certFile = _config.TM1Connection.CertFile;
                if (string.IsNullOrEmpty(certFile))
                    throw new Exception("Missing TM1 certificate file in the configuration.");
                // The DLL folder is taken to be the parent of the certificate's folder. For
                // example, C:\TM1\bin\ssl\cert.pem gives C:\TM1\bin\ssl, whose parent is
                // C:\TM1\bin. FixDLLPath then adjusts that folder for 32/64 bit.
                string TM1DLLPath = Directory.GetParent(Path.GetDirectoryName(certFile)).FullName;
                _dllPath = FixDLLPath(TM1DLLPath);
            }

            // The connection must be passed to the adapter before Initialize, which uses it.
            if (_config != null)
                _oDataNet.SetConnection(_config.TM1Connection);
            _oDataNet.Initialize(Config, Cache, ConnectionName);
            if (_use_OData)
            {
                try
                {
                    TM1ServerInformation tm1Svr = _oDataNet.GetServerInformation();
                    if (tm1Svr != null)
                    {
                        _CAM_Dispatch_Uri = tm1Svr.ClientCAMURI;
                        _API_Major_Version = tm1Svr.VersionMajor;
                        _API_Minor_Version = tm1Svr.VersionMinor;
                        _serverName = tm1Svr.ServerName;
                    }
                }
                catch
                { }
            }
        }
        /// <summary>
        /// Update the settings for the manager with a new configuration object
        /// </summary>
        /// <param name="Config">Configuration object with new settings (ES.Managed.ConfigNet)</param>
        public void UpdateSettings(ES.Managed.ConfigNet Config)
        {
            _config = Config.GetESConfig();
            if (_use_OData) // must update all the session variables
                _oDataNet.ReadConfig(Config);
        }

        /// <summary>
        /// Stop the current operation in process
        /// </summary>
        public void Abort()
        {
            if (_oDataNet == null)
                return;
            _oDataNet.Abort();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~TM1APINetManager()
        {
            if (!_use_OData)
            {
                // In native mode, Disconnect runs only if tm1api.dll is loaded in the process.
                // This avoids calling into a library that was never loaded.
                if (GetModuleHandle("tm1api.dll") != IntPtr.Zero)
                    Disconnect();
            }
            else
                Disconnect();
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Adjusts the path for the TM1 DLLs to account for 32/64 bit
        /// </summary>
        /// <param name="TM1DLLPath">Original path</param>
        /// <returns>Adjusted path</returns>
        private string FixDLLPath(string TM1DLLPath)
        {
            string dllPath = TM1DLLPath;
            WriteLog(ES.LogLevel.Debug, ES.AppSection.API, "Getting TM1 API Version ");
            TM1ApiDLLVersionGet(TM1DLLPath);
            WriteLog(ES.LogLevel.Debug, ES.AppSection.API, "TM1 Bin Path " + TM1DLLPath);

            // The major version comes from the tm1api.dll file version. If that file is missing,
            // the version stays -1 and the bin/bin64 branch below is used.
            if (API_Major_Version == 9)
            {
                // version 9 - simple determination of whether we have 32 or 64 bit and 32 or 64 bin directory
                if (Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
                {
                    // 64 bit process on 64 bit os means the path is in the 64 bit directory (program files)
                    // check for '32' directory & adjust
                    dllPath = TM1DLLPath.Replace(@"\Program Files (x86)\", @"\Program Files\");
                }
                else if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
                {
                    // 32 bit process on 64 bit os needs 32 bit directory
                    // change to 32 bit directory
                    dllPath = TM1DLLPath.Replace(@"\Program Files\", @"\Program Files (x86)\");
                }
            }
            else
            {
                // version 8 - bin(x64) directories - might be anywhere
                string dirName = Path.GetFileName(TM1DLLPath);
                string parentDir = Directory.GetParent(TM1DLLPath).FullName;
                if (Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
                {
                    // 64 bit process on 64 bit os needs the bin64 directory
                    if (dirName.ToLower() == "bin")
                        dllPath = Path.Combine(parentDir, "bin64");
                }
                else if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem)
                {
                    // 32 bit process on 64 bit os needs the bin directory
                    if (dirName.ToLower() == "bin64")
                        dllPath = Path.Combine(parentDir, "bin");
                }
            }
            WriteLog(ES.LogLevel.Debug, ES.AppSection.API, "TM1 DLL path (adjusted) " + dllPath);
            return dllPath;

        }

        /// <summary>
        /// Removes non-name characters from a string so it can be used in an item name
        /// </summary>
        /// <param name="Name">Original string</param>
        /// <returns>Adjusted string</returns>
        private string CleanName(string Name)
        {
            if (string.IsNullOrEmpty(Name))
            {
                return Name;
            }
            string escapedName = Name;

            // Every occurrence of these characters is removed, not replaced. For example, "1st
            // Plan-A" becomes "1stPlanA".
            char[] invalidChars = " `~!@#$%^&*()+-=[]{}\\|;:\"'<>?,/".ToCharArray();
            int index;
            while ((index = escapedName.IndexOfAny(invalidChars)) != -1)
            {
                escapedName = escapedName.Remove(index, 1);
            }
            // A name starting with a digit gets an underscore prefix, so "1stPlanA" becomes
            // "_1stPlanA".
            if ((escapedName[0] >= '0') && (escapedName[0] <= '9'))
            {
                escapedName = "_" + escapedName;
            }
            return escapedName;
        }

        /// <summary>
        /// Get the TM1.DataDirectory from the server
        /// </summary>
        /// <returns>Value of TM1.DataDirectory</returns>
        public string TM1SystemDirectoryPathGet()
        {
            IntPtr hPool = IntPtr.Zero;
            try
            {
                hPool = TM1ValPoolCreate();
                IntPtr hDataDirectory = TM1ObjectPropertyGet(hPool, hServer, TM1ServerDirectories());
                return TM1ValStringGet(hDataDirectory);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Writes the value of an attribute of an object
        /// </summary>
        public void TM1ObjectAttributeValueSet(IntPtr hPool, IntPtr hObject, IntPtr hAttribute, IntPtr hValue)
        {
            try
            {
                _dllTM1ObjectAttributeValueSet(hPool, hObject, hAttribute, hValue);
            }
            catch (Exception)
            {
                throw new Exception("Unable to write the attribute value");
            }
        }

        /// <summary>
        /// Inserts an attribute into an object
        /// </summary>
        public void TM1ObjectAttributeInsert(IntPtr hPool, IntPtr hObject, IntPtr hAttributeBefore, IntPtr hName, IntPtr hType)
        {
            try
            {
                _dllTM1ObjectAttributeInsert(hPool, hObject, hAttributeBefore, hName, hType);
            }
            catch (Exception)
            {
                throw new Exception("Unable to insert the attribute");
            }
        }

        /// <summary>
        /// Deletes an attribute from an object
        /// </summary>
        public void TM1ObjectAttributeDelete(IntPtr hPool, IntPtr hObject, IntPtr hAttribute)
        {
            try
            {
                _dllTM1ObjectAttributeDelete(hPool, hObject, hAttribute);
            }
            catch (Exception)
            {
                throw new Exception("Unable to delete the attribute");
            }
        }

        /// <summary>
        /// Reads the value of an element attribute
        /// </summary>
        protected string TM1AttributeRead(string dimName, string elemName, string attrName)
        {
            IntPtr hPool = IntPtr.Zero;
            try
            {
                // A value pool is created only for the native API. In OData mode a zero pool is
                // passed on and never destroyed.
                if (!_use_OData)
                    hPool = TM1ValPoolCreate();
                return TM1AttributeRead(hPool, dimName, elemName, attrName);
            }
            finally
            {
                if (!_use_OData)
                    TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// Reads the value of an element attribute using the pool provided
        /// </summary>
        protected string TM1AttributeRead(IntPtr hWorkPool, string dimName, string elemName, string attrName)
        {
            IntPtr hDim = IntPtr.Zero;
            IntPtr hElement = IntPtr.Zero;
            if (!_use_OData)
            {
                hDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);
                if (hDim == IntPtr.Zero || TM1IsError(hDim))
                    throw new Exception("Dimension [" + dimName + "] was not found or could not be accessed.");
                hElement = TM1ObjectListHandleByNameGet(hWorkPool, hDim, TM1DimensionElements(), elemName);
                if (hElement == IntPtr.Zero || TM1IsError(hElement))
                    throw new Exception("Element [" + elemName + "] was not found or could not be accessed.");
            }
            // In OData mode hElement is still zero. The overload called here goes straight to the
            // adapter by name, so the handle is not used.
            return TM1AttributeRead(hWorkPool, hElement, dimName, elemName, attrName);
        }

        /// <summary>
        /// Reads the value of an attribute of the element provided
        /// </summary>
        protected string TM1AttributeRead(IntPtr hWorkPool, IntPtr hElement, string dimName, string elemName, string attrName)
        {
            if (_use_OData)
                return _oDataNet.TM1AttributeValueGet(dimName, elemName, attrName);
            IntPtr hAttribute = TM1ObjectListHandleByNameGet(hWorkPool, hElement, TM1ObjectAttributes(), attrName);
            if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
                throw new Exception("Attribute [" + attrName + "] for dimension [" + dimName + "] for element [" + elemName + "] was not found or could not be accessed.");
            return TM1ObjectAttributeValueGet(hWorkPool, hElement, hAttribute);
        }

        /// <summary>
        /// Checks whether an attribute exists for an element
        /// </summary>
        protected bool TM1AttributeExists(IntPtr hWorkPool, string dimName, string elemName, string attrName)
        {
            IntPtr hDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);
            if (hDim == IntPtr.Zero || TM1IsError(hDim))
                return false;
            IntPtr hElement = TM1ObjectListHandleByNameGet(hWorkPool, hDim, TM1DimensionElements(), elemName);
            if (hElement == IntPtr.Zero || TM1IsError(hElement))
                return false;
            IntPtr hAttribute = TM1ObjectListHandleByNameGet(hWorkPool, hElement, TM1ObjectAttributes(), attrName);
            if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
                return false;
            return true;
        }

        /// <summary>
        /// Reads the value of an element attribute into a member object
        /// </summary>
        protected ESMember TM1AttributeReadXML(string dimName, string elemName, string attrName)
        {
            IntPtr hPool = TM1ValPoolCreate();
            ESMember member = new ESMember();
            try
            {
                IntPtr hDim = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerDimensions(), dimName);
                if (hDim == IntPtr.Zero || TM1IsError(hDim))
                    throw new Exception("Dimension [" + dimName + "] was not found or could not be accessed.");
                IntPtr hElement = TM1ObjectListHandleByNameGet(hPool, hDim, TM1DimensionElements(), elemName);
                if (hElement == IntPtr.Zero || TM1IsError(hElement))
                    throw new Exception("Element [" + elemName + "] was not found or could not be accessed.");
                IntPtr hAttribute = TM1ObjectListHandleByNameGet(hPool, hElement, TM1ObjectAttributes(), attrName);
                if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
                    throw new Exception("Attribute [" + attrName + "] for dimension [" + dimName + "] was not found or could not be accessed.");
                string attrValue = TM1ObjectAttributeValueGet(hPool, hElement, hAttribute);
                // The element's ID attribute is read separately. When it is empty, the element
                // name is used as the ID.
                hAttribute = TM1ObjectListHandleByNameGet(hPool, hElement, TM1ObjectAttributes(), "ID");
                string id = TM1ObjectAttributeValueGet(hPool, hElement, hAttribute);
                if (string.IsNullOrEmpty(id))
                    id = elemName;
                member.Name = elemName;
                member.ID = id;
                ESAttribute attribute = new ESAttribute();
                attribute.Name = attrName;
                attribute.Value = attrValue;
                member.Attributes.Add(attribute);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
            return member;
        }

        /// <summary>
        /// Writes the value of an element attribute
        /// </summary>
        protected void TM1AttributeWrite(string value, string dimName, string elemName, string attrName)
        {
            RenneNia.Error errorInfo = null;
            // With a null error object, the lower overloads return silently when the dimension or
            // element is missing. They throw only when the attribute itself is missing.
            TM1AttributeWrite(value, dimName, elemName, attrName, ref errorInfo);
        }

        /// <summary>
        /// Writes the value of an element attribute, reporting problems in the error object
        /// </summary>
        protected void TM1AttributeWrite(string value, string dimName, string elemName, string attrName, ref RenneNia.Error errorInfo)
        {
            if (_use_OData)
            {
                _oDataNet.TM1AttributeValueSet(dimName, elemName, attrName, value, _API_Major_Version, _API_Minor_Version);
                return;
            }
            IntPtr hPool = IntPtr.Zero;
            try
            {
                hPool = TM1ValPoolCreate();
                IntPtr hDim = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerDimensions(), dimName);
                if (hDim == IntPtr.Zero || TM1IsError(hDim))
                {
                    // The message is stored only when the caller supplied an error object, because
                    // only a non-null reference is replaced.
                    if (errorInfo != null)
                        errorInfo = new RenneNia.Error("", "Dimension [" + dimName + "] was not found of could not be accessed.");
                    return;
                }
                TM1AttributeWrite(value, hPool, hDim, elemName, attrName, "", ref errorInfo);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// Writes the value of an attribute of an element in the dimension provided
        /// </summary>
        protected void TM1AttributeWrite(string value, IntPtr hWorkPool, IntPtr hDim, string elemName, string attrName, string attrType, ref RenneNia.Error errorInfo)
        {
            if (hWorkPool == IntPtr.Zero)
                throw new Exception("Unable to write value for attribute [" + attrName + "]. Pool is null.");
            // These attribute names are computed by this manager, not stored on the server. Writes
            // to them are silently ignored (names are compared case-insensitively).
            if (attrName.ToLower() == "membertype" || attrName.ToLower() == "memberlevel" || attrName.ToLower() == "parentid" || attrName.ToLower() == "memberdepth" || attrName.ToLower() == "memberindex")
                return;
            IntPtr hElement = TM1ObjectListHandleByNameGet(hWorkPool, hDim, TM1DimensionElements(), elemName);
            if (hElement == IntPtr.Zero || TM1IsError(hElement))
            {
                if (errorInfo != null)
                    errorInfo = new RenneNia.Error("", "Element [" + elemName + "] was not found of could not be accessed.");
                return;
            }
            IntPtr hValue = IntPtr.Zero;
            IntPtr hAttribute = TM1ObjectListHandleByNameGet(hWorkPool, hElement, TM1ObjectAttributes(), attrName);
            if (hAttribute == IntPtr.Zero || TM1IsError(hAttribute))
            {
                string message = "Attribute [" + attrName + "] was not found or could not be accessed.";
                if (errorInfo != null)
                {
                    errorInfo = new RenneNia.Error("", message);
                    return;
                }
                else
                    throw new Exception(message);
            }
            uint valueType = TM1ValTypeString();
            // With no attrType given, the value type is taken from the attribute's current value.
            // "numeric" forces a real value. Any other text writes a string.
            if (string.IsNullOrEmpty(attrType))
            {
                IntPtr hCurrentValue = TM1ObjectAttributeValueGet(hWorkPool, hElement, hAttribute, true);
                valueType = (uint)TM1ValType(hCurrentValue);
            }
            else if (attrType.ToLower() == "numeric")
                valueType = TM1ValTypeReal();
            if (valueType == TM1ValTypeReal())
                hValue = TM1ValReal(hWorkPool, value);
            else
                hValue = TM1ValString(value);
            TM1ObjectAttributeValueSet(hWorkPool, hElement, hAttribute, hValue);
        }

        /// <summary>
        /// Inserts an attribute into a dimension
        /// </summary>
        protected void TM1AttributeInsert(string dimName, string attrName, string type)
        {
            RenneNia.Error errorInfo = null;
            TM1AttributeInsert(dimName, attrName, type, ref errorInfo);
        }

        /// <summary>
        /// Inserts an attribute into a dimension, reporting problems in the error object
        /// </summary>
        protected void TM1AttributeInsert(string dimName, string attrName, string type, ref RenneNia.Error errorInfo)
        {
            TM1AttributeInsert(dimName, attrName, type, false, ref errorInfo);
        }

        /// <summary>
        /// Inserts an attribute into a dimension, optionally creating the dimension when it does not exist
        /// </summary>
        protected void TM1AttributeInsert(string dimName, string attrName, string type, bool createDimIfMissing, ref RenneNia.Error errorInfo)
        {
            if (_use_OData)
            {
                _oDataNet.TM1DimensionAttributeInsert(dimName, attrName, type);
                return;
            }
            IntPtr hPool = TM1ValPoolCreate();
            try
            {
                IntPtr hDim = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerDimensions(), dimName);
                // The dimension is created only when the lookup returned a zero handle. An error
                // handle is not treated as missing here and is rejected by the check below.
                if (hDim == IntPtr.Zero & createDimIfMissing)
                {
                    TM1DimensionCreate(dimName);
                    hDim = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerDimensions(), dimName);
                }
                if (hDim == IntPtr.Zero || TM1IsError(hDim))
                {
                    if (errorInfo != null)
                        errorInfo = new RenneNia.Error("W-ESAPI-DIM-0001", "Dimension [" + dimName + "] was not found of could not be accessed.");
                    return;
                }
                bool tempElementAdded = false;
                // Attributes belong to the whole dimension but are reached through an element.
                // Index 1 is the first element of the dimension.
                IntPtr hFirstElement = TM1ObjectListHandleByIndexGet(hPool, hDim, TM1DimensionElements(), 1);
                if (hFirstElement == IntPtr.Zero || TM1IsError(hFirstElement))
                {
                    // an attribute needs an element, so add a temporary one
                    IntPtr hDimCopy = TM1ObjectDuplicate(hPool, hDim);
                    TM1DimensionElementInsert(hPool, hDimCopy, TM1ObjectNull(), TM1ValString(hPool, "Temp", 0u), TM1ValIndex(hPool, TM1TypeElementSimple()));
                    TM1DimensionUpdate(hPool, hDim, hDimCopy);
                    tempElementAdded = true;
                }
                // The lookup is repeated so the handle refers to the updated dimension, including
                // a temporary element if one was just added.
                hFirstElement = TM1ObjectListHandleByIndexGet(hPool, hDim, TM1DimensionElements(), 1);
                if (hFirstElement == IntPtr.Zero || TM1IsError(hFirstElement))
                {
                    if (errorInfo != null)
                        errorInfo = new RenneNia.Error("W-ESAPI-DIM-0001", "First element in dimension [" + dimName + "] was not found of could not be accessed.");
                    return;
                }
                int attrType = -1;
                if (type.ToLower() == "string")
                    attrType = TM1TypeAttributeString();
                else if (type.ToLower() == "numeric")
                    attrType = TM1TypeAttributeNumeric();
                else if (type.ToLower() == "alias")
                    attrType = TM1TypeAttributeAlias();
                // An unrecognised type string (anything but string, numeric or alias, in any case)
                // inserts nothing and reports no error.
                if (attrType != -1)
                    TM1ObjectAttributeInsert(hPool, hFirstElement, TM1ObjectNull(), TM1ValString(hPool, attrName, 0u), TM1ValIndex(hPool, attrType));
                if (tempElementAdded)
                    TM1DimensionDeleteMember(dimName, "Temp");
            }
            catch (Exception e)
            {
                if (errorInfo != null)
                    errorInfo = new RenneNia.Error("W-ESAPI-DIM-0001", e.Message, e);
                else
                    throw;
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// Inserts an attribute into the element provided
        /// </summary>
        protected void TM1AttributeInsert(IntPtr hWorkPool, IntPtr hElement, string attrName, string type, ref RenneNia.Error errorInfo)
        {
            if (_use_OData)
                return;
            // A pool created here is owned and destroyed by this method. A pool passed in by the
            // caller is left for the caller to destroy.
            bool poolCreated = false;
            if (hWorkPool == IntPtr.Zero)
            {
                hWorkPool = TM1ValPoolCreate();
                poolCreated = true;
            }
            try
            {
                int attrType = -1;
                if (type.ToLower() == "string")
                    attrType = TM1TypeAttributeString();
                else if (type.ToLower() == "numeric")
                    attrType = TM1TypeAttributeNumeric();
                else if (type.ToLower() == "alias")
                    attrType = TM1TypeAttributeAlias();
                if (attrType != -1)
                    TM1ObjectAttributeInsert(hWorkPool, hElement, TM1ObjectNull(), TM1ValString(hWorkPool, attrName, 0u), TM1ValIndex(hWorkPool, attrType));
            }
            catch (Exception e)
            {
                if (errorInfo != null)
                    errorInfo = new RenneNia.Error("W-ESAPI-DIM-0001", e.Message, e);
                else
                    throw;
            }
            finally
            {
                if (poolCreated)
                    TM1ValPoolDestroy(hWorkPool);
            }
        }

        /// <summary>
        /// Deletes an attribute from a dimension
        /// </summary>
        protected void TM1AttributeDelete(string dimName, string attrName)
        {
            RenneNia.Error errorInfo = null;
            TM1AttributeDelete(dimName, attrName, ref errorInfo);
        }

        /// <summary>
        /// Deletes an attribute from a dimension, reporting problems in the error object
        /// </summary>
        protected void TM1AttributeDelete(string dimName, string attrName, ref RenneNia.Error errorInfo)
        {
            if (_use_OData)
            {
                _oDataNet.TM1AttributeDelete(dimName, attrName);
                return;
            }
            IntPtr hPool = IntPtr.Zero;
            try
            {
                hPool = TM1ValPoolCreate();
                IntPtr hDim = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerDimensions(), dimName);
                // Each missing step (dimension, first element, attribute) makes this a silent
                // no-op.
                if (hDim != IntPtr.Zero)
                {
                    IntPtr hFirstElement = TM1ObjectListHandleByIndexGet(hPool, hDim, TM1DimensionElements(), 1);
                    if (hFirstElement != IntPtr.Zero)
                    {
                        IntPtr hAttribute = TM1ObjectListHandleByNameGet(hPool, hFirstElement, TM1ObjectAttributes(), attrName);
                        if (hAttribute != IntPtr.Zero)
                            TM1ObjectAttributeDelete(hPool, hFirstElement, hAttribute);
                    }
                }
            }
            catch (Exception e)
            {
                if (errorInfo != null)
                    errorInfo = new RenneNia.Error("", e.Message, e);
                else
                    TM1ErrorException(e.Message, true, e);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// Gets the type of a dimension attribute (A = alias, N = numeric, S = string)
        /// </summary>
        protected string TM1AttributeType(string dimName, string attrName)
        {
            IntPtr hPool = IntPtr.Zero;
            string attrType = "";
            try
            {
                hPool = TM1ValPoolCreate();
                attrType = this.TM1AttributeType(hPool, dimName, attrName);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
            return attrType;
        }

        /// <summary>
        /// Gets the type of a dimension attribute using the pool provided (A = alias, N = numeric, S = string)
        /// </summary>
        protected string TM1AttributeType(IntPtr hWorkPool, string dimName, string attrName)
        {
            // Computed attributes have fixed types and need no server lookup.
            if (attrName.ToLower() == "memberdepth")
                return "N";
            if (attrName.ToLower() == "memberlevel")
                return "N";
            if (attrName.ToLower() == "membertype")
                return "S";
            IntPtr hDim = TM1ObjectListHandleByNameGet(hWorkPool, hServer, TM1ServerDimensions(), dimName);
            if (hDim != IntPtr.Zero)
            {
                IntPtr hFirstElement = TM1ObjectListHandleByIndexGet(hWorkPool, hDim, TM1DimensionElements(), 1);
                if (hFirstElement != IntPtr.Zero)
                {
                    IntPtr hAttribute = TM1ObjectListHandleByNameGet(hWorkPool, hFirstElement, TM1ObjectAttributes(), attrName);
                    if (hAttribute != IntPtr.Zero)
                    {
                        IntPtr hType = TM1ObjectPropertyGet(hWorkPool, hAttribute, TM1AttributeType());
                        int attrType = TM1ValIndexGet(hType);
                        if (attrType == TM1TypeAttributeAlias())
                            return "A";
                        if (attrType == TM1TypeAttributeNumeric())
                            return "N";
                        if (attrType == TM1TypeAttributeString())
                            return "S";
                    }
                }
            }
            // An empty string means the dimension, its first element or the attribute was not
            // found, or the type is not alias, numeric or string.
            return "";
        }

        /// <summary>
        /// Converts an attribute value to a string
        /// </summary>
        protected string TM1AttributeValueGet(IntPtr hAttrVal)
        {
            string value = "";
            // Real values are formatted with the current culture's ToString. Every other value
            // type is read as a string.
            if (TM1ValType(hAttrVal) == TM1ValTypeReal())
                value = TM1ValRealGet(hAttrVal).ToString();
            else
                value = TM1ValStringGet(hAttrVal);
            return value;
        }

        /// <summary>
        /// Fills an attribute object from the value at the given index of the attribute value pool
        /// </summary>
        protected void TM1AttributeValueGet(ESAttribute esAttr, string attrName, IntPtr hAttrValPool, int poolIdx)
        {
            esAttr.Name = attrName;
            IntPtr hValue = TM1ValPoolGet(hAttrValPool, poolIdx);
            // Level and index arrive as index values, not reals, so they are read with
            // TM1ValIndexGet.
            if (attrName.ToLower() == "memberlevel" || attrName.ToLower() == "memberindex")
            {
                esAttr.Value = TM1ValIndexGet(hValue);
                esAttr.DataType = ESAttributeType.Numeric;
                return;
            }
            if (attrName.ToLower() == "memberdepth")
            {
                // Depth is always reported as 0 here.
                esAttr.Value = 0;
                esAttr.DataType = ESAttributeType.Numeric;
                return;
            }
            if (attrName.ToLower() == "membertype")
            {
                int elemType = TM1ValIndexGet(hValue);
                // The element type index is mapped to C (consolidated), N (simple) or S (string).
                // Any other type leaves Value unchanged.
                if (elemType == TM1TypeElementConsolidated())
                    esAttr.Value = "C";
                else if (elemType == TM1TypeElementSimple())
                    esAttr.Value = "N";
                else if (elemType == TM1TypeElementString())
                    esAttr.Value = "S";
                esAttr.DataType = ESAttributeType.String;
                return;
            }
            if (TM1ValType(hValue) == TM1ValTypeReal())
            {
                esAttr.Value = TM1ValRealGet(hValue);
                esAttr.DataType = ESAttributeType.Numeric;
                return;
            }
            esAttr.Value = TM1ValStringGet(hValue);
            esAttr.DataType = ESAttributeType.String;
        }
        #endregion

        #region Blobs
        /// <summary>
        /// Deletes a blob from the server
        /// </summary>
        public void TM1BlobDelete(string Name)
        {
            if (_use_OData)
            {
                ESApplicationDefn app = new ESApplicationDefn();
                ((TM1ApplicationDefn)app).ID = Name;
                ((TM1ApplicationDefn)app).ApplicationTypeEnum = ESApplicationType.Blob;
                _oDataNet.TM1AplicationDelete(app);
                return;
            }
            IntPtr hPool = IntPtr.Zero;
            try
            {
                hPool = TM1ValPoolCreate();
                IntPtr hBlob = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerBlobs(), Name);
                // A missing blob is not an error. Nothing is deleted.
                if (hBlob != IntPtr.Zero && !TM1IsError(hBlob))
                    TM1ObjectDelete(hPool, hBlob);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// Creates a blob on the server
        /// </summary>
        public IntPtr TM1BlobCreate(string Name)
        {
            if (_use_OData)
            {
                ESApplicationDefn app = new ESApplicationDefn();
                ((TM1ApplicationDefn)app).Name = Name;
                ((TM1ApplicationDefn)app).ApplicationTypeEnum = ESApplicationType.Blob;
                _oDataNet.TM1AplicationCreate(app);
                // In OData mode there is no blob handle, so IntPtr.Zero is returned even on
                // success.
                return IntPtr.Zero;
            }
            IntPtr hPool = TM1ValPoolCreate();
            IntPtr hBlob = IntPtr.Zero;
            try
            {
                IntPtr hName = TM1ValString(Name);
                hBlob = _dllTM1BlobCreate(hPool, hServer, hName);
                // An error handle is turned into an exception carrying the server's error text.
                // The outer catch then wraps that message once more.
                if (TM1IsError(hBlob))
                    throw new Exception("Unable to create blob.  [" + Name + "] - " + TM1ValErrorString(hBlob));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create blob.  [" + e.Message + "]", e.InnerException);
            }
            return hBlob;
        }

        /// <summary>
        /// Reads the content of a blob
        /// </summary>
        public byte[] TM1BlobContentGet(string blobName, int bufferSize = 8192)
        {
            if (_use_OData)
            {
                ESApplicationDefn app = _oDataNet.TM1ApplicationDefnGet(blobName, "Blobs", true);
                // The text is turned into bytes with the system's default ANSI code page, not
                // UTF-8. An empty or null Data gives a null result, just as a missing blob does on
                // the native path.
                if (!string.IsNullOrEmpty(((TM1ApplicationDefn)app).Data))
                    return Encoding.Default.GetBytes(((TM1ApplicationDefn)app).Data);
                return null;
            }
            IntPtr hPool = TM1ValPoolCreate();
            IntPtr hBlob = IntPtr.Zero;
            byte[] buffer = new byte[bufferSize];
            byte[] content = null;
            try
            {
            hBlob = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerBlobs(), blobName);
            // Content stays null if the blob is not found or cannot be opened. Callers must handle
            // a null result.
            if (hBlob != IntPtr.Zero && TM1BlobOpen(hPool, hBlob) != IntPtr.Zero)
            {
                IntPtr hSize = TM1ObjectPropertyGet(hPool, hBlob, TM1BlobSize());
                int blobSize = TM1ValIndexGet(hSize);
                int chunkSize = 0;
                int requested = 0;
                int bytesRead = 0;
                int offset = 0;
                content = new byte[blobSize];
                // The loop requests fixed chunks of bufferSize and stops once the total requested
                // reaches blobSize. For example, a 20000-byte blob with an 8192 buffer takes three
                // reads: requested becomes 8192, then 16384, then 24576. The last read should
                // return only 3616 bytes, and offset advances by the bytes actually read.
                while (requested < blobSize)
                {
                    chunkSize = bufferSize;
                    requested += chunkSize;
                    // TM1BlobGet fills the shared buffer from the start. BlockCopy then moves only
                    // the bytesRead bytes of this chunk to their place in content.
                    bytesRead = TM1BlobGet(hConnectUser, hBlob, offset, chunkSize, buffer);
                    Buffer.BlockCopy(buffer, 0, content, offset, bytesRead);
                    offset += bytesRead;
                }
                TM1BlobClose(hPool, hBlob);
            }
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
            return content;
        }

        /// <summary>
        /// Writes the content of a blob to a file
        /// </summary>
        public void TM1BlobContentWriteToFile(string blobName, string fileName, int bufferSize = 8192)
        {
            byte[] content = TM1BlobContentGet(blobName, bufferSize);
            string directory = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            // When the blob is missing, content is null and File.WriteAllBytes throws
            // ArgumentNullException. By then the target directory may already have been created.
            File.WriteAllBytes(fileName, content);
        }
        #endregion

        #region Chores
        /// <summary>
        /// Creates an empty chore on the server
        /// </summary>
        protected IntPtr TM1ChoreCreateEmpty(IntPtr hPool, string sChoreName)
        {
            IntPtr hChore = IntPtr.Zero;
            try
            {
                // The returned handle comes from hPool and is only valid while the caller keeps
                // that pool.
                hChore = _dllTM1ChoreCreateEmpty(hPool, hServer, TM1ValString(sChoreName));
            }
            catch (Exception e)
            {
                throw new Exception("Unable to create empty chore.  [" + e.Message + "]", e.InnerException);
            }
            return hChore;
        }

        /// <summary>
        /// Executes a chore
        /// </summary>
        public void TM1ChoreExecute(string ChoreName)
        {
            // Running a chore without e-mail settings passes null to ChoreExecute.
            ChoreExecute(ChoreName, null);
        }

        /// <summary>
        /// Executes a chore in the background
        /// </summary>
        public void TM1ChoreExecuteBackground(string Email, string ChoreName)
        {
            ChoreExecute(ChoreName, null);
        }

        /// <summary>
        /// Executes a chore with the e-mail settings provided
        /// </summary>
        protected void TM1ChoreExecute(string ChoreName, RenneNia.EmailInfo emailInfo)
        {
            // The e-mail settings are forwarded unchanged to ChoreExecute.
            ChoreExecute(ChoreName, emailInfo);
        }
        #endregion
    }
}
