using System;
using System.Web;
using System.Web.SessionState;
using System.Collections;
using System.Web.Hosting;
using System.IO;
using System.Text;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Runtime.CompilerServices;
using System.Xml;

using RenneNia;
using ESWebService.Utils;
using ESObjects;
using EvviTix.ES;
using EvviTix.ES.Managed;

using Timer = System.Timers.Timer;

namespace ESWebService
{
	public class Global : System.Web.HttpApplication
	{
		//Global constants
		private Int32 _sessionTimeout = 1440; //minutes  1 day
		private Int32 _connectionTimeout = 20; //minutes
		private Timer _sessionTimer;
		private Timer _connectionTimer;

		// Globals
		private static readonly object _SESSION_MUTEX = new object();
		private static readonly object _INIT_MUTEX = new object();
		private static WebSettings _webSettings = null;
		private static HttpApplicationState _application = null;
		private static string _authenticationType = "";
		private static ESConfig _config = null;
		private static ConfigNet _confignet = null;
		private static LoggerNet _loggernet = null;
		private static LanguageNet _languagenet = null;
		private static DataCacheNet _cachenet = null;
		private static string _default_connectionname;
		private static bool _isInitialized = false;
		public static bool UseTableMappings = false;
		public static bool EnableViewExtracts = true;

		public static WebSettings WebSettings
		{
			get
			{
				if (_webSettings == null)
				{ _webSettings = new WebSettings(); }
				return _webSettings;
			}
		}
		public static void Initialize()
		{
			if (_isInitialized == true)
			{ return; }
			try
			{
				//Thread safe!  There is only one per app...
				Monitor.Enter(_INIT_MUTEX);

				//config
				_webSettings = new WebSettings();

				_default_connectionname = "Default";

				//path to ESWebData where config file is located
				ESManager.ESMgrWeb.ConfigPath = PathUtils.ConfigPath;

				//config
				_confignet = new ConfigNet(ESManager.ESMgrWeb.ConfigPath);
				_config = _confignet.GetESConfig();

				// Set a default language path if not set
				if (String.IsNullOrEmpty(_config.LanguagePath))
					_config.LanguagePath = PathUtils.ESWebDataPath;
				if (!_config.LanguagePath.EndsWith("\\"))
					_config.LanguagePath += "\\";

				//language
				_languagenet = new LanguageNet(_config.LanguagePath, "Language", "en");

				//logger
				_loggernet = new LoggerNet(_languagenet);
				_loggernet.Initialize(_confignet);

				// Check for globally cached views and mark in configuration
				RequestContextNet oRequestContext = new RequestContextNet();

				//path to DataLib
				oRequestContext.DatabaseFilePath = PathUtils.DatabaseFilePath;

				// See if global caching is turned off
				if (_config.CacheSettings.Global == true && _config.GlobalCacheViews != null && _config.GlobalCacheViews.Count > 0)
				{
					//iniitalize the list
					oRequestContext.PublishedViews = new List<ESViewDefn>();

					//make sure the path is set
					ESManager.ESMgrWeb.ESWebDataPath = PathUtils.ESWebDataPath;

					//loop through the views - create an array (viewdefns)
					//To have to convert this way as REST service returns an array of views, not published views
					foreach (ESPublishedView oPublishedView in ESManager.ESMgrWeb.PublishedViews)
					{
						// Need to clone for some reason
						ESViewDefn oViewDefn = oPublishedView.ViewDefn.Clone<ESViewDefn>();
						foreach (ESTitleDefn oSelection in oViewDefn.TitleDims)
						{
							if (String.IsNullOrEmpty(oSelection.MDX) == true)
								oSelection.MDX = oSelection.LibraryToMDX();
						}
						foreach (ESRowDefn oRow in oViewDefn.RowDims)
						{
							if (String.IsNullOrEmpty(oRow.MDX) == true)
								oRow.MDX = oRow.LibraryToMDX();
						}
						foreach (ESColumnDefn oColumn in oViewDefn.ColumnDims)
						{
							if (String.IsNullOrEmpty(oColumn.MDX) == true)
								oColumn.MDX = oColumn.LibraryToMDX();
						}
						oRequestContext.PublishedViews.Add(oViewDefn);

					}
				}

				//cache
				_cachenet = new DataCacheNet(_languagenet, _loggernet, oRequestContext);
				_cachenet.Initialize(_confignet, _default_connectionname);

				//done
				_loggernet.Write(LogLevel.INFO_DETAIL, AppSection.CORE_RUNTIME, "System Initialized");
				_isInitialized = true;
			}
			catch (Exception ex)
			{
				RuntimeWrappedException oNetException = null;
				string sMessage = "";
				string sDetails = "";

				if (ex.GetType() == typeof(System.Runtime.CompilerServices.RuntimeWrappedException))
				{
					oNetException = (System.Runtime.CompilerServices.RuntimeWrappedException)ex;
					if (oNetException.WrappedException != null)
					{
						if (oNetException.WrappedException.GetType() == typeof(ESError))
						{
							sMessage = ((ESError)oNetException.WrappedException).Message;
							sDetails = ((ESError)oNetException.WrappedException).Details;
						}
					}
				}
				else if (ex.InnerException != null)
				{
					if (ex.InnerException.GetType() == typeof(System.Runtime.CompilerServices.RuntimeWrappedException))
					{
						oNetException = (System.Runtime.CompilerServices.RuntimeWrappedException)ex.InnerException;
						if (oNetException.WrappedException != null)
						{
							if (oNetException.WrappedException.GetType() == typeof(ESError))
							{
								sMessage = ((ESError)oNetException.WrappedException).Message;
								sDetails = ((ESError)oNetException.WrappedException).Details;
							}
						}
					}
				}

				if (String.IsNullOrEmpty(sMessage))
					sMessage = ex.Message;

				throw new Exception(Environment.NewLine + Environment.NewLine + "STARTUP FAILURE: " + Environment.NewLine + "   " + sMessage + (String.IsNullOrEmpty(sDetails) ? "" : Environment.NewLine + "   " + sDetails) + Environment.NewLine + Environment.NewLine);
			}
			finally
			{
				Monitor.Exit(_INIT_MUTEX);
			}
		}
		protected void Application_Start(Object sender, EventArgs e)
		{
			//initialize the system
			Initialize();

			UseTableMappings = Boolean.Parse(WebSettings.GetAppSetting("UseTableMappings", "true"));
			if (UseTableMappings == true)
				_loggernet.Write(LogLevel.INFO_NORMAL, AppSection.CORE_RUNTIME, "Table mappings are enabled");
			else
				_loggernet.Write(LogLevel.INFO_NORMAL, AppSection.CORE_RUNTIME, "Table mappings are not enabled");

			EnableViewExtracts = Boolean.Parse(WebSettings.GetAppSetting("EnableViewExtracts", "true"));

			//get session settings
			_authenticationType = _config.TM1Connection.AuthType;
			_sessionTimeout = _config.SessionTimeout;
			_connectionTimeout = _config.ConnectionTimeout;

			//set globals
			_application = Application;

			//Reset session/user lists
			Application["UserName_to_TM1Session"] = Hashtable.Synchronized(new Hashtable());
			Application["SessionID_to_UserName"] = Hashtable.Synchronized(new Hashtable());

			//load any persisted sessions
			LoadSessions();

			//init the session and connection timeout timers
			InitTimers();
		}

		protected void Session_Start(Object sender, EventArgs e)
		{

		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_Error(Object sender, EventArgs e)
		{
			// Sometimes an error occurs after the exception handler cleared the error
			// I think this happens when the client has cancelled the task. So ignore the error in this instance
			Exception poException = Server.GetLastError();

			if (poException.GetType() == typeof(HttpException))
			{
				if (poException.Message.Contains("NoCatch") == true || poException.Message.Contains("maxUrlLength") == true)
				{ return; }
				else
				{
					Server.ClearError();
				}
			}
			else
			{
				string sError = "<!DOCTYPE html>" +
								"<html>" +
								"   <H2>Error occured during startup</H2>" +
								"   Error: " + HttpUtility.HtmlEncode(poException.Message) + "<br><br>" +
								(poException.InnerException == null ? "" : "   Inner: " + HttpUtility.HtmlEncode(poException.InnerException.Message) + "<br><br>") +
								"   Trace: " + HttpUtility.HtmlEncode(poException.StackTrace) +
								"</html>";
				Response.Write(sError);
				Server.ClearError();
			}

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{
			_loggernet.Write(LogLevel.INFO_DETAIL, AppSection.CORE_RUNTIME, "System shutting down");

			// Stop cache timers
			ESWeb.KillCacheTimers();

			// Stop SQLite
			ESWebService.Utils.SQLite.Shutdown();

			// Stop ODATA
			TM1ODataNet.Shutdown();

			// Shut down the cache
			if (_cachenet != null)
			{
				_cachenet.Shutdown();
			}

			//Save sessions for restore when we restart
			if (_application != null)
			{
				Hashtable userNameHashTable = (Hashtable)_application["SessionID_to_UserName"];
				Hashtable sessionHashTable = (Hashtable)_application["UserName_to_TM1Session"];

				//Don't save session info if there are no psssions
				if (userNameHashTable.Count == 0 || sessionHashTable.Count == 0)
				{ return; }

				//get the file location
				string sPath = Path.Combine(Directory.GetParent(HttpRuntime.AppDomainAppPath).Parent.FullName, "ESWebData/Sessions.xml");

				//delete file if it exists
				if (File.Exists(sPath))
					File.Delete(sPath);

				//create the xml document for writing
				XmlDocument xmlSessionsDoc = new XmlDocument();
				XmlNode xmlSessionsNode = xmlSessionsDoc.CreateElement("Sessions");
				xmlSessionsDoc.AppendChild(xmlSessionsNode);

				//save the sessions
				string sSessionID;
				ESSession oESSession;
				UserNameData oUserNameData;
				foreach (string sUsernameKey in userNameHashTable.Keys)
				{
					oUserNameData = (UserNameData)userNameHashTable[sUsernameKey];
					if (oUserNameData != null)
					{
						// Only restore session if less than timeout
						TimeSpan reqDiff = DateTime.Now.Subtract(oUserNameData.LastAccessed);
						if (reqDiff.TotalMinutes < _sessionTimeout)
						{
							sSessionID = sUsernameKey;
							oESSession = (ESSession)sessionHashTable[oUserNameData.UserName];
							if (oESSession != null)
							{
								if (oESSession.TM1ConnectionType == TM1ConnType.TM1)
								{
									//get the session
									string sUserName = oUserNameData.UserName;
									DateTime dtLastAccessed = oUserNameData.LastAccessed;
									string sTM1UserName = oESSession.ESManager.UserName;
									string sTM1Password = oESSession.ESManager.Password;
									string sTM1NameSpace = oESSession.ESManager.CAMNamespace;
									string sTM1Passport = oESSession.ESManager.CAMPassport;

									if (!String.IsNullOrEmpty(sTM1UserName))
									{
										//create node
										XmlNode node = xmlSessionsDoc.CreateElement("Session");
										xmlSessionsNode.AppendChild(node);

										//Session unique ID
										XmlAttribute attr = xmlSessionsDoc.CreateAttribute("SessionID");
										attr.Value = sSessionID;
										node.Attributes.Append(attr);

										//Username key
										attr = xmlSessionsDoc.CreateAttribute("UsernameKey");
										attr.Value = sUserName;
										node.Attributes.Append(attr);

										//Accessed
										attr = xmlSessionsDoc.CreateAttribute("LastAccessed");
										attr.Value = dtLastAccessed.ToString();
										node.Attributes.Append(attr);

										//UserName
										attr = xmlSessionsDoc.CreateAttribute("Username");
										attr.Value = sTM1UserName;
										node.Attributes.Append(attr);

										if (String.IsNullOrEmpty(sTM1NameSpace) == false)
										{
											//CAM Namespace
											attr = xmlSessionsDoc.CreateAttribute("CAMNamespace");
											attr.Value = sTM1NameSpace;
											node.Attributes.Append(attr);
										}
										if (String.IsNullOrEmpty(sTM1Passport) == false)
										{
											//CAM Passport
											attr = xmlSessionsDoc.CreateAttribute("CAMPassport");
											attr.Value = sTM1Passport;
											node.Attributes.Append(attr);
										}

										//Password
										attr = xmlSessionsDoc.CreateAttribute("Password");
										if (String.IsNullOrEmpty(sTM1Password) == false)
										{
											attr.Value = sTM1Password.Encrypt();
										}
										node.Attributes.Append(attr);

									}
								}
							}
						}
					}
				}

				//Save the file
				xmlSessionsDoc.Save(sPath);

				//Clear the application lists
				_application.RemoveAll();

			}
		}

		private void InitTimers()
		{

			//Init the session check timeout timer
			if (_sessionTimeout > 0)
			{
				_sessionTimer = new Timer();
				_sessionTimer.Elapsed += new ElapsedEventHandler(_session_timer_Elapsed);
				_sessionTimer.Interval = _sessionTimeout * 60000;		//minutes * 60sec/min * 1000ms/sec
				_sessionTimer.AutoReset = true;
				_sessionTimer.Start();
			}

			//Init the connection check timeout timer
			if (_connectionTimeout > 0)
			{
				_connectionTimer = new Timer();
				_connectionTimer.Elapsed += new ElapsedEventHandler(_connection_timer_Elapsed);
				_connectionTimer.Interval = _connectionTimeout * 60000;		//minutes * 60sec/min * 1000ms/sec
				_connectionTimer.AutoReset = true;
				_connectionTimer.Start();
			}
		}
		public void LoadSessions()
		{
			//get hashtables
			Hashtable sessionIDHashTable = (Hashtable)_application["SessionID_to_UserName"];
			Hashtable userNameHashTable = (Hashtable)_application["UserName_to_TM1Session"];

			//load and delete file if it exists
			string sPath = Path.Combine(Directory.GetParent(HttpRuntime.AppDomainAppPath).Parent.FullName, "ESWebData/Sessions.xml");

			if (File.Exists(sPath))
			{
				//xml stuff
				XmlAttribute oAttribute = null;
				XmlDocument xmlSessionsDoc = new XmlDocument();
				try
				{
					xmlSessionsDoc.Load(sPath);
				}
				catch { }

				//load the sessions
				if (xmlSessionsDoc.DocumentElement != null)
				{
					foreach (XmlNode node in xmlSessionsDoc.DocumentElement.ChildNodes)
					{
						if (node.NodeType == XmlNodeType.Element)
						{
							//basic info about session
							DateTime dtAccessed;
							string sESSessionID = "";
							string sTM1SessionID = "";
							string sTM1UserName = "";
							string sTM1Password = "";
							string sTM1NameSpace = "";
							string sTM1Passport = "";
							string sESUserName = "";

							//get attributes
							oAttribute = (XmlAttribute)node.Attributes.GetNamedItem("LastAccessed");
							if (oAttribute != null && DateTime.TryParse(oAttribute.Value, out dtAccessed) == true)
							{
								//get SessionID
								oAttribute = (XmlAttribute)node.Attributes.GetNamedItem("SessionID");
								if (oAttribute != null)
								{
									sESSessionID = oAttribute.Value;
									if (String.IsNullOrEmpty(sESSessionID) == false)
									{
										//get username
										oAttribute = (XmlAttribute)node.Attributes.GetNamedItem("Username");
										if (oAttribute != null)
										{
											sTM1UserName = oAttribute.Value;
										}
										if (String.IsNullOrEmpty(sTM1UserName) == false)
										{ 
											//get the namespace 
											oAttribute = (XmlAttribute)node.Attributes.GetNamedItem("CAMNamespace");
											if (oAttribute != null)
											{
												sTM1NameSpace = oAttribute.Value;
											}

											//get the passport 
											oAttribute = (XmlAttribute)node.Attributes.GetNamedItem("CAMPassport");
											if (oAttribute != null)
											{
												sTM1Passport = oAttribute.Value;
											}

											//get the user key
											oAttribute = (XmlAttribute)node.Attributes.GetNamedItem("UsernameKey");
											if (oAttribute != null)
											{ 
												sESUserName = oAttribute.Value; 
											}

											//Default to TM1 username if no key
											if (String.IsNullOrEmpty(sESUserName))
												sESUserName = sTM1UserName;

											if (String.IsNullOrEmpty(sESUserName) == false)
											{ 
												//get the password
												oAttribute = (XmlAttribute)node.Attributes.GetNamedItem("Password");
												if (oAttribute != null) 
												{ 
													sTM1Password = oAttribute.Value;
												}
												if (String.IsNullOrEmpty(sTM1Password) == false)
												{ 
													 sTM1Password = sTM1Password.Decrypt();
												}

												//if it is not too old, initialize
												TimeSpan loDiff = DateTime.Now.Subtract(dtAccessed);
												if (loDiff.TotalMinutes < _sessionTimeout)
												{ 
													//create session
													ESSession oESSession = new ESSession();
													oESSession.TM1ConnectionType = TM1ConnType.TM1;											
													oESSession.LastAccessed = dtAccessed;
													oESSession.ESManager = new ESWeb();
													oESSession.ESManager.Initialize(GetConfig(), GetDataCache(), GetDefaultConnectionName());
													oESSession.ESManager.UserName = sTM1UserName;
													oESSession.ESManager.Password = sTM1Password;
													oESSession.ESManager.CAMNamespace = sTM1NameSpace;
													oESSession.ESManager.CAMPassport = sTM1Passport;
													oESSession.ESManager.SessionID = sESSessionID;
													oESSession.ESManager.SessionInit("", "");

													//add to hashtables
													UserNameData oUserNameData = new UserNameData();
													oUserNameData.UserName = sESUserName;
													oUserNameData.LastAccessed = dtAccessed;

													sessionIDHashTable[sESSessionID] = oUserNameData;										//ESSessionID -> UserName
													userNameHashTable[sESUserName] = oESSession;											//UserName -> ESSession

													// only try to validate if connection hasn't expired yet
													TimeSpan timeOutDiff = DateTime.Now.Subtract(dtAccessed);
													if (timeOutDiff.TotalMinutes < _connectionTimeout)
													{
														//test to make sure passport is still valid
														try
														{
															oESSession.ESManager.TM1Login(sTM1UserName, sTM1Password, sTM1NameSpace, sTM1Passport);
														}
														catch { }
													}

													oESSession.ESManager.WriteLog(LogLevel.INFO_DETAIL, AppSection.ESAMNGR_CONNECTION, "Session [" + sESSessionID + "] loaded on startup.");
												}
											}
										}
									}
								}
							}
						}
					}
				}

				//Delete it - as we loaded into memory
				File.Delete(sPath);
			}

		}
		private static ESSession ESSessionCreate(HttpContext httpContext, string sessionID, string userName = "")
		{
			//create session
			ESSession oESSession = new ESSession();
			oESSession.ESManager = new ESWeb();
			oESSession.ESManager.Initialize(GetConfig(), GetDataCache(), GetDefaultConnectionName());
			oESSession.ESManager.UserName = userName;
			oESSession.ESManager.WebContext = httpContext;
			oESSession.ESManager.SessionID = sessionID;
			oESSession.ESManager.SessionInit("", "");

			if (string.IsNullOrEmpty(_authenticationType) == false)
			{
				if (_authenticationType.ToLower() == "tm1")
				{ oESSession.TM1ConnectionType = TM1ConnType.TM1; }
				else if (_authenticationType.ToLower() == "single")
				{ oESSession.TM1ConnectionType = TM1ConnType.Single; }
				else if (_authenticationType.ToLower() == "integrated")
				{ oESSession.TM1ConnectionType = TM1ConnType.Integrated; }
				else if (_authenticationType.ToLower() == "campassport")
				{ oESSession.TM1ConnectionType = TM1ConnType.CAMPassport; }
				else if (_authenticationType.ToLower() == "camnamespace")
				{ oESSession.TM1ConnectionType = TM1ConnType.CAMNamespace; }
			}

			return oESSession;
		}
		public static ESSession ESSessionGet(HttpContext httpContext, string methodName, ParameterList parameters, bool createIfMissing = true)
		{
			//Method to get a sesison - which won't typically have a session
			string sUserName = "";
			string sPassword = "";
			Parameter oParameter = null;

			//only used for TM1 login
			if (String.IsNullOrEmpty(methodName) == false && methodName.ToLower() == "tm1login")
			{ 
				if (parameters != null && parameters.Count > 0)
				{
					object oTestParam = parameters[0].ParamValue; 
					if (oTestParam != null)
					{ 
						sUserName = Convert.ToString(oTestParam); 

						//also get password
						oParameter = parameters.FirstOrDefault(x => x.ParamName == "Password");
						if (oParameter != null && oParameter.ParamValue != null)
						{ sPassword = oParameter.ParamValue.ToString(); }
					}
				}
			}

			//let private method do the work
			return ESSessionGet(httpContext, sUserName, sPassword, methodName, createIfMissing);

		}
		private static ESSession ESSessionGet(HttpContext pHttpContext, string pUserName, string pPassword, string pMethodName, bool createIfMissing)
		{
			bool bFound = false;
			UserNameData oUserNameData = null;
			ESSession oESSession = null;

			//get hashtables
			string sSessionID = "";
			Hashtable sessionIDHashTable = (Hashtable)_application["SessionID_to_UserName"];
			Hashtable userNameHashTable = (Hashtable)_application["UserName_to_TM1Session"];

			//Attempt to get session id
			if (pHttpContext == null)
			{
				//make sure we're supposed to create a session if it is missing
				if (!createIfMissing)
				{ return null; }
			}
			else
			{
				//Get the session ID to look up
				HttpCookie oCookie = pHttpContext.Request.Cookies.Get("ES_SessionID");
				bool bFromCookie = false;
				if (oCookie != null)
				{
					//We set a cookie on the request/response and keep that in cookie
					sSessionID = oCookie.Value;
					bFromCookie = !string.IsNullOrEmpty(sSessionID);
				}

				//Attempt to get session ID - the excel add in MAY pass this - or any web client
				//CASTIRON NOTE: The Session is missing when we set it on logon - so we need the cookie
				if (string.IsNullOrEmpty(sSessionID) && pHttpContext.Session != null)
				{
					//1 hr timeout, so session ID will be the same over the 1 hour timeout
					sSessionID = pHttpContext.Session.SessionID;
				}

				//check existing session (created on logon)
				if (!string.IsNullOrEmpty(sSessionID))
				{
					oUserNameData = (UserNameData)sessionIDHashTable[sSessionID];				//get username from session id
					string sUserName = "";
					if (oUserNameData != null)
					{ 
						sUserName = oUserNameData.UserName;
					}
					else if (!createIfMissing)
					{ return null; }
					else if (bFromCookie)
					{
						//Session IDs are only issued by this service - an unknown cookie value gets a new ID
						sSessionID = "";
					}

					bool bUpdate = false;
					if (String.IsNullOrEmpty(sUserName) == false)
					{ 
						//If a user name is passed in and it doesn't match the session-associated username - update the HashTable
						if (String.IsNullOrEmpty(pUserName) == false)
						{
							if (sUserName.ToLower() != pUserName.ToLower())
							{
								//Update the username key in the sessions hashtable
								oUserNameData.UserName = pUserName;
								sessionIDHashTable[sSessionID] = oUserNameData;

								bUpdate = true;
							}
						}

						//grab seesion, by UserName and Password
						oESSession = (ESSession)userNameHashTable[sUserName];
						if (oESSession != null)
						{
							oESSession.ESManager.WriteLog(LogLevel.INFO_DETAIL, AppSection.ESAMNGR_CONNECTION, "Reusing existing session with user name [" + sUserName + "] for session [" + sSessionID + "].");

							//Update httpContext - we have a copy and session id from creation
							oESSession.ESManager.WebContext = pHttpContext;
							oESSession.ESManager.SessionID = sSessionID;

							if (bUpdate)
							{
								//Re-add it with the updated Username key
								userNameHashTable.Remove(sUserName);
								userNameHashTable[pUserName] = oESSession;
							}

							//Update last accessed, if we pull a session
							oUserNameData.LastAccessed = DateTime.Now;
							oESSession.LastAccessed = DateTime.Now;

							return oESSession;
						}
					}
				}
			}

			//If no session was loaded, create a new session id
			if (string.IsNullOrEmpty(sSessionID))
				sSessionID = Guid.NewGuid().ToString("N");

			//Create a cookie to return for future reference
			if (pHttpContext != null && pHttpContext.Response != null)				//we can have a session id, but not an actual context
				pHttpContext.Response.SetCookie(new HttpCookie("ES_SessionID", sSessionID));

			//At this point, we didn't find a session for ths cookie
			//Instead, look at usename and match then look at identity/autoname
			string sTM1UserName = "";
			if (!string.IsNullOrEmpty(pUserName))
			{
				sTM1UserName = pUserName;

				//If this user is already logged in - use the same session
				// The table is locked while it is enumerated, as other requests and the timers
				// add and remove sessions.
				lock (userNameHashTable.SyncRoot)
				foreach (ESWebService.Utils.ESSession oTestSession in userNameHashTable.Values)
				{
					string sTestUserName = oTestSession.ESManager.UserName;
					string sTestPassword = oTestSession.ESManager.Password;
					if (sTestUserName == null)
						sTestUserName = "";
					if (sTestPassword == null)
						sTestPassword = "";
					if (pPassword == null)
						pPassword = "";

					//Case insensitve compare
					if (sTestUserName.ToLower() == pUserName.ToLower() && sTestPassword == pPassword)
					{
						oESSession = oTestSession;
						oESSession.ESManager.WriteLog(LogLevel.INFO_DETAIL, AppSection.ESAMNGR_CONNECTION, "Reusing existing session with user name [" + pUserName + "]...");
						bFound = true;
						break;
					}
				}

				//If we didn't create one - create it and I will log on with that measage
				if (!bFound)
				{
					oESSession = ESSessionCreate(pHttpContext, sSessionID, pUserName);
					oESSession.ESManager.WriteLog(LogLevel.INFO_DETAIL, AppSection.ESAMNGR_CONNECTION, "New session created. User name [" + sTM1UserName + "].");
				}
			}
			// Get authentication type from config file
			else
			{
				//first, find any login session if the config is not set to "windows"
				// Note, changed this to handle predefined (in the released server config)
				// Note, changed this also to handle iwa here ("windows" or "iwa")
				string sAuthType = _config.TM1Connection.AuthType;
				bool bPredefined = false;
				if (String.IsNullOrEmpty(sAuthType) == false)
				{ 
					if (sAuthType.ToLower() == "tm1" || sAuthType.ToLower() == "single" || sAuthType.ToLower() == "camnamespace" || sAuthType.ToLower() == "predefined")
					{ 
						sTM1UserName= _config.TM1Connection.UserName;
						bPredefined = true;
					}
				}

				//create if new
				if (!bFound)
				{
					//whether authType is "windows" or "single"; use LOGON_USER
					//I believe this is the last fall back - so I'll leave it here.
					//Ideally, we identify this in the config
					if (!bPredefined && pHttpContext != null)
						sTM1UserName = pHttpContext.Request.ServerVariables["LOGON_USER"];

					//this is the predefined TM1 user (set in configuration/connection)
					if (!string.IsNullOrEmpty(sTM1UserName))
					{
						//Before creating a session, make sure this user name is not already mapped to a user session
						//If we are using a  predefined TM1 user, there's no reason to ever create a session for that user
						lock (userNameHashTable.SyncRoot)
						foreach (ESWebService.Utils.ESSession oTestSession in userNameHashTable.Values)
						{
							if (string.IsNullOrEmpty(oTestSession.ESManager.UserName) == false)
							{ 
								if (oTestSession.ESManager.UserName.ToLower() == sTM1UserName.ToLower())
								{
									oESSession = oTestSession;
									oESSession.ESManager.WriteLog(LogLevel.INFO_DETAIL, AppSection.ESAMNGR_CONNECTION, "Reusing existing session with user name [" + oTestSession.ESManager.UserName + "]...");
									bFound = true;
									break;
								}
							}
						}
					}

					//Create
					if (!bFound)
					{
						oESSession = ESSessionCreate(pHttpContext, sSessionID, sTM1UserName);
						oESSession.ESManager.WriteLog(LogLevel.INFO_DETAIL, AppSection.ESAMNGR_CONNECTION, "New session created. User name [" + sTM1UserName + "].");
					}
				}
			}

			//if no user name assume session id
			if (string.IsNullOrEmpty(sTM1UserName))
			{ sTM1UserName = sSessionID; }

			//store in my user name to session id hash table
			oUserNameData = new UserNameData();
			oUserNameData.UserName = sTM1UserName;
			oUserNameData.LastAccessed = DateTime.Now;
			sessionIDHashTable[sSessionID] = oUserNameData;

			//store in my session id hash table
			userNameHashTable[sTM1UserName] = oESSession;
			oESSession.LastAccessed = DateTime.Now;

			//return session
			return oESSession;
		}
		public static ConfigNet GetConfig()
		{
			return _confignet;
		}
		public static LanguageNet GetLanguage()
		{
			return _languagenet;
		}
		public static LoggerNet GetLogger()
		{
			return _loggernet;
		}
		public static DataCacheNet GetDataCache()
		{
			return _cachenet;
		}
		public static string GetDefaultConnectionName()
		{
			return _default_connectionname;
		}
		public static ESObjects.ESConfig GetESConfig(Boolean ForceRefresh = false)
		{
			if (_confignet != null && (_config == null || ForceRefresh == true))
			{ _config = _confignet.GetESConfig(); }

			return _config;
		}
		void _session_timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			//handle problems during near close (revoke permission)
			try
			{
				ArrayList removeList = new ArrayList();

				//Get the list of sessions
				Hashtable userNameHashTable = (Hashtable)_application["SessionID_to_UserName"];
				lock (userNameHashTable.SyncRoot)
				foreach (string sUsernameKey in userNameHashTable.Keys)
				{
					UserNameData oUserNameData = (UserNameData)userNameHashTable[sUsernameKey];
					if (oUserNameData != null)
					{ 
						TimeSpan reqDiff = System.DateTime.Now.Subtract(oUserNameData.LastAccessed);
						if (reqDiff.TotalMinutes >= _sessionTimeout)
						{
							removeList.Add(sUsernameKey);
						}
					}
				}

				//remove it
				foreach (string key in removeList)
				{
					userNameHashTable.Remove(key);
				}
				removeList.Clear();

				//get the list of tm1 user names
				ESSession oESSession;
				Hashtable sessionHashTable = (Hashtable)_application["UserName_to_TM1Session"];
				lock (sessionHashTable.SyncRoot)
				foreach (string userNameKey in sessionHashTable.Keys)
				{
					oESSession = (ESSession)sessionHashTable[userNameKey];
					if (oESSession != null)
					{ 
						TimeSpan reqDiff = System.DateTime.Now.Subtract(oESSession.LastAccessed);
						if (reqDiff.TotalMinutes >= _sessionTimeout)
						{
							//logout
							try
							{
								oESSession.ESManager.Logout(true);
							}
							catch { }

							//remove it - regardless
							removeList.Add(userNameKey);
						}
					}
				}

				//remove it
				foreach (string key in removeList)
				{
					sessionHashTable.Remove(key);
				}
				removeList.Clear();
			}
			catch { }
		}
		void _connection_timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				//get the list of tm1 user names
				ESSession oESSession;
				Hashtable sessionHashTable = (Hashtable)_application["UserName_to_TM1Session"];
				lock (sessionHashTable.SyncRoot)
				foreach (string userNameKey in sessionHashTable.Keys)
				{
					oESSession = (ESSession)sessionHashTable[userNameKey];
					if (oESSession != null)
					{ 
						TimeSpan reqDiff = System.DateTime.Now.Subtract(oESSession.LastAccessed);
						if (reqDiff.TotalMinutes >= _connectionTimeout)
						{
							//logout
							try
							{
								oESSession.ESManager.Logout(false);
							}
							catch { }
						}
					}
				}
			}
			catch { }
		}
	}

	// HTTP handler to reverse proxy to TM1 Administration Console root
	public class TM1WebHandler : IHttpHandler, IRequiresSessionState
	{
		public void ProcessRequest(HttpContext context)
		{
			// Get session
			ESWeb oESWeb = Global.ESSessionGet(HttpContext.Current, "", null, true).ESManager;

			ESConfig oConfig = Global.GetESConfig();

			// TM1Web is the name of the virtual directory set up at TM1
			string validatedPath = System.Text.RegularExpressions.Regex.Replace(context.Request.Url.AbsoluteUri, string.Format("{0}://{1}{2}/TM1Web/", context.Request.Url.Scheme, context.Request.Url.Authority, context.Request.ApplicationPath.TrimEnd('/')), "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

			//Just get the camnamespace from the URI
			Uri uri = new Uri(oESWeb.TM1ApiNetManager.CAM_Dispatch_Uri);
			string TM1NamespaceName = uri.AbsolutePath;					//returns "/TM1/tm1/tm1uriv1/internal/cam/adminhost/"

			// Use the first path segment as the namespace when there is more than one
			if (uri.Segments.Length > 2)
			{
				TM1NamespaceName = uri.Segments[1];
			}

			string TM1PolicyHost = uri.Host;

			string TM1Url = String.Format("{0}://{1}/{2}{3}", uri.Scheme, TM1PolicyHost, TM1NamespaceName, validatedPath);

			// Create the reverse proxy
			ReverseProxy oReverseProxy = new ReverseProxy(context, TM1Url);

			// Get request from reverse proxy
			HttpWebRequest oTM1WebRequest = oReverseProxy.GetRequest();

			// Add proxy information
			if (String.IsNullOrEmpty(oConfig.Proxy) == false)
			{
				oTM1WebRequest.Proxy = new WebProxy(oConfig.Proxy);
			}

			// Add cookie to the request
			Cookie camPassport = new Cookie();
			camPassport.Name = "cam_passport";
			camPassport.Domain = uri.Host;
			camPassport.Value = oESWeb.CAMPassport;
			oTM1WebRequest.CookieContainer.Add(camPassport);

			// Get response from reverse proxy
			HttpWebResponse oTM1WebResonse = oReverseProxy.GetResponse(oTM1WebRequest);

			// Get response stream
			byte[] byteArray = oReverseProxy.GetResponseStreamBytes(oTM1WebResonse);

			// Set UTF8 encoding
			string strResponse = Encoding.Default.GetString(byteArray);
			byteArray = Encoding.Default.GetBytes(strResponse);

			context.Response.ContentEncoding = Encoding.UTF8;
			context.Response.ContentType = oTM1WebResonse.ContentType;
			context.Response.OutputStream.Write(byteArray, 0, byteArray.Length);

			// Modify cookies to remove domain
			oReverseProxy.SetContextCookies(oTM1WebResonse);

			oTM1WebResonse.Close();

			context.Response.End();
		}

		public bool IsReusable
		{
			get { return false; }
		}
	}
}
