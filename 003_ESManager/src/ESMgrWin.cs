/*
 * Wraps a server API manager behind a single lock so that login, connection checks and object
 * queries run one at a time. The constructor builds the language, logger, cache and API manager in
 * dependency order. Login picks a connect path from the connection's AuthType. The remaining
 * methods share one pattern: take the lock, check IsConnected, call the matching Api method, and
 * log any exception to ESTraceLog. They return null, false or nothing when disconnected or on
 * failure, so callers cannot tell those two cases apart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using EvviTix.ES.Managed;
using ESObjects;
using ESManager;
using RenneNia;
using TM1APINet;

namespace ESManager
{
	public class ESMgrWin
	{
		/// <summary>
		/// Static, so every ESMgrWin instance shares it and calls are serialized across instances.
		/// Monitor locks are re-entrant, which lets methods holding the lock call IsConnected,
		/// which locks again.
		/// </summary>
		private static Object _Lock = new Object();

		#region Constructor
		public ESMgrWin(ESObjects.ESConfig esConfig)
		{
			// The caller's config is passed through ConfigNet and the copy it returns is the one
			// adjusted below.
			ConfigNet configNet = new ConfigNet(esConfig);
			ESConfig newConfig = configNet.GetESConfig();

			// init the language
			if (string.IsNullOrEmpty(newConfig.LanguagePath))
			{
				newConfig.LanguagePath = RenneNia.MiscUtils.GetCurrentDirectory();
			}
			// A trailing backslash is appended so LanguagePath is always handed on as a directory
			// ending in a separator, including the current-directory default.
			if (!newConfig.LanguagePath.EndsWith("\\"))
			{
				newConfig.LanguagePath += "\\";
			}
			LanguageNet languageNet = new LanguageNet(newConfig.LanguagePath, "Language", "en");
			// Order matters: the logger needs the language object, the cache needs both, and the
			// API manager needs all three plus the config.
			LoggerNet loggerNet = new LoggerNet(languageNet);
			loggerNet.Initialize(configNet);
			DataCacheNet cacheNet = new DataCacheNet(languageNet, loggerNet);
			cacheNet.Initialize(configNet, "Default");
			// Api is assigned here, so every later method assumes it is non-null unless a caller
			// replaces it through the setter.
			Api = new TM1APINetManager(languageNet, loggerNet);
			Api.Initialize(configNet, cacheNet, "Default");
		}
		#endregion

		public class Utils
		{
			/// <summary>
			/// Convenience overload that calls the two-argument version and discards the inner
			/// exception message.
			/// </summary>
			public static string GetExceptionMessage(Exception ex)
			{
				string innerExceptionMessage;
                return TM1APINetManager.GetExceptionMessage(ex, out innerExceptionMessage);
			}

			public static string GetExceptionMessage(Exception ex, out string innerExceptionMessage)
			{
                return TM1APINetManager.GetExceptionMessage(ex, out innerExceptionMessage);
			}
		}

		/// <summary>
		/// Backing field for Api; assigning a new manager changes the connection every method of
		/// this class uses.
		/// </summary>
		private TM1APINetManager _apiManager;
		public TM1APINetManager Api	{ get { return _apiManager;	} set { _apiManager = value; } }

		#region Connectivity
		/// <summary>
		/// isIntegrated selects the "integrated" branch of Login; otherwise AuthType is empty and
		/// the default basic connect is used.
		/// </summary>
		public virtual bool Login(string sHost, string sServer, string sUserName, string sPassword, string sCertFile, string sCertID, bool isIntegrated = false)
		{
			TM1Connection tm1Connection = new TM1Connection
			{
				AdminHost = sHost,
				TM1Server = sServer,
				UserName = sUserName,
				Password = sPassword,
				CertFile = sCertFile,
				CertID = sCertID,
				AuthType = isIntegrated ? "integrated" : ""
			};

			return Login(tm1Connection);
		}

		public virtual bool Login(TM1Connection tm1Connection)
		{
			lock (_Lock)
			{
				// Any existing session is closed first, so a failed login leaves the instance
				// disconnected rather than on the old server.
				if (IsConnected()) Disconnect();
				try
				{
                    // A null AuthType becomes "" and the match ignores case, so "CAMPassport" and
                    // "campassport" take the same branch, and unknown values fall to basic login.
                    switch((tm1Connection.AuthType??"").ToLower())
                    {
                        case "camnamespace":
                            Api.TM1SystemServerConnectWithCAMNamespace(tm1Connection, false);
                            break;
                        case "camnamespaceintegrated":
						{
                            // An explicit CamUri wins; only when it is empty is the dispatch URI
                            // asked from the API.
                            string camUriNs = tm1Connection.CamUri;
                            if(string.IsNullOrEmpty(camUriNs))
                            {
                                camUriNs = Api.TM1CAMDispatchUriGet(tm1Connection);
							}

                            if(string.IsNullOrEmpty(camUriNs))
                            {
                                // Exceptions thrown here are caught below and only logged, so the
                                // failure shows up as a false return from IsConnected.
                                throw new Exception("Unable to get CAM dispatch URI.");
                            }

                            // A separate connection object carries just the CAM fields and the API
                            // version to the passport request; the server name and certificate are
                            // passed to the connect call instead.
                            string sPassport = MiscUtils.CAMPassportGet(new TM1Connection { CamUri = camUriNs, UserName = tm1Connection.UserName, Password = tm1Connection.Password, CamNamespace = tm1Connection.CamNamespace, VersionMajor = Api.API_Major_Version, VersionMinor = Api.API_Minor_Version, AuthScript = tm1Connection.AuthScript, HeadlessBrowserPath = tm1Connection.HeadlessBrowserPath }, null).Passport;

                            if(string.IsNullOrEmpty(sPassport))
                            {
                                throw new Exception("Unable to get CAM passport.");
                            }

                            Api.TM1SystemServerConnectWithCAMPassport(sPassport, tm1Connection.TM1Server, tm1Connection.AdminHost, tm1Connection.CertFile, tm1Connection.CertID, false);
                            break;
						}
                        case "campassport":
						{
                            // A passport already on the connection is reused as given; a new one
                            // is fetched only when it is missing.
                            if(string.IsNullOrEmpty(tm1Connection.CamPassport))
							{
								TM1Connection conn = new TM1Connection
								{
									CamUri = tm1Connection.CamUri,
									UserName = tm1Connection.UserName,
									Password = tm1Connection.Password,
									CamNamespace = tm1Connection.CamNamespace,
									VersionMajor = Api.API_Major_Version,
									VersionMinor = Api.API_Minor_Version,
									AuthScript = tm1Connection.AuthScript,
									HeadlessBrowserPath = tm1Connection.HeadlessBrowserPath
								};
								string sPassport = MiscUtils.CAMPassportGet(conn, null).Passport;

								if (string.IsNullOrEmpty(sPassport))
								{
									throw new Exception("Unable to get CAM passport using dispatch URI [" + tm1Connection.CamUri + "]");
								}
								// The fetched passport is written back onto the caller's
								// connection object, so a later Login with that object skips the
								// fetch.
								tm1Connection.CamPassport = sPassport;
							}
                            Api.TM1SystemServerConnectWithCAMPassport(tm1Connection, false);
                            break;
						}
						case "integrated":
						{
							// The connect runs under impersonation, and the finally block reverts
							// it even when ConnectIntegrated throws. A null impersonator is not
							// reverted.
							var impersonator = Impersonation.Impersonate();
							try
							{
								Api.ConnectIntegrated(tm1Connection, false);
							}
							finally
							{
								if (impersonator != null)
								{
									Impersonation.Unimpersonate(impersonator);
								}
							}
							break;
						}
                        default:
                            Api.ConnectBasic(tm1Connection, false);
                            break;
                    }
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			// The result reflects the real connection state, not whether the branch above threw.
			// The lock is released before this call and taken again inside IsConnected.
			return IsConnected();
		}

		public bool IsConnected()
		{
			lock (_Lock)
			{
				// An exception from the API counts as disconnected: it is logged and false is
				// returned.
				try
				{
					return Api.IsConnected();
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
				return false;
			}
		}

		public void Disconnect()
		{
			lock (_Lock)
			{
				try
				{
					Api.Disconnect();
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
		}
		#endregion
		#region Baseline
		#region Cubes
		/// <summary>
		/// Null means either not connected or the call threw; the error is only in the trace log.
		/// </summary>
		public ESList TM1Cubes(bool bIncludeControlObjs)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						return Api.TM1ServerCubes(bIncludeControlObjs);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return null;
		}
		#endregion

		#region Views
		public ESList TM1CubeViews(string sCubeName)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						return Api.TM1CubeViews(sCubeName);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return null;
		}
		#endregion

		#region Subsets
		public ESSubsetList TM1DimensionSubsets(string sDimension)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						return Api.TM1DimensionSubsets(sDimension, true);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return null;
		}
		#endregion

		#region Processes
		public ESProcessDefn TM1ProcessDefn(string sProcName)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						return Api.TM1ProcessDefnGet(sProcName);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return null;
		}

		public void TM1ExecuteProcessByName(string sProcessName)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						Api.TM1ProcessExecute(sProcessName, new List<Parameter>());
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
		}

		/// <summary>
		/// Creates the process under a generated name and, outside OData mode, reads it back to
		/// verify it. Returns null when not connected, on exception, or when verification fails.
		/// </summary>
		public ESProcessDefn TM1CreateProcessByDefn(ESProcessDefn defn)
		{
			ESProcessDefn procDefn = null;
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
					{
						ErrorList errorList = new ErrorList();
						// The name is the current UTC tick count, e.g. "638400000000000000". It
						// overwrites defn.Name on the caller's object.
						string sProcName = DateTime.UtcNow.Ticks.ToString();
						defn.Name = sProcName;
						Api.TM1ProcessCreateByDefn(sProcName, defn, false, ref errorList);
						// Creation errors are logged one by one but do not stop the method; the
						// read-back below decides the result.
						if (errorList.List != null && errorList.List.Count > 0)
						{
							foreach (RenneNia.Error error in errorList.List)
							{
								ESTraceLog.AddItem("Error creating process. " + error.Message, EventLogEntryType.Error);
							}
						}

						// In OData mode the input definition is returned as is, with its new name,
						// and is not read back from the server.
						if (Api.Use_OData) return defn;

                        procDefn = Api.TM1ProcessDefnGet(sProcName);
						// The read-back counts only if it exists and its datasource cube matches
						// the requested one; otherwise the result is null.
						if (procDefn == null || procDefn.Datasource.Cube != defn.Datasource.Cube) return null;
					}
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return procDefn;
		}

		public ESProcessDefn TM1CreateProcess(string sCube
											, string sProlog = ""
											, string sMetaData = ""
											, string sData = ""
											, string sEpilog = ""
											, string sTypeName = ""
											, ESProcessDatasourceType esType = ESProcessDatasourceType.ASCII)
		{
			// Builds a process definition whose datasource is the given cube. sTypeName is stored
			// as the datasource View.
			var tm1ProcessDefn = new ESProcessDefn
			{
				Background = false,
				Save = false,
				SuccessNotify = null,
				WebMethod = null,
				Prolog = sProlog,
				MetaData = sMetaData,
				Data = sData,
				Epilog = sEpilog,
				Parameters = new List<ESProcessParameter>
				{
					new ESProcessParameter
					{
						// A single numeric parameter with no name or value set.
						Type = ESProcessParameterType.Numeric
					}
				},
				Datasource = new ESProcessDatasource
				{
					Unicode = false,
					Cube = sCube,
					Delimiter = ",",
					HeaderRecords = 0,
					Name = "TM1",
					Type = esType,
					View = sTypeName
				}
			};

			// Called before the lock is taken; TM1CreateProcessByDefn takes it later. If this
			// returns null or an empty list, Columns stays unset.
			var cubeDims = TM1CubeDimensions(sCube);
			if (cubeDims != null && cubeDims.Count > 0)
			{
				tm1ProcessDefn.Datasource.Columns = new List<ESProcessColumn>();
				// Each dimension gets a string key column numbered from 1. A cube with 3
				// dimensions yields col1, col2 and col3 at VarPosition 1–3, and the "value" column
				// at 4.
				int i = 1;
				foreach (var dim in cubeDims)
				{
					var column = new ESProcessColumn
					{
						ColType = ESProcessColType.Key,
						Length = 0,
						Type = ESProcessVarType.String,
						Position = 0,
						Name = "col" + i,
						VarPosition = i
					};

					tm1ProcessDefn.Datasource.Columns.Add(column);
					i++;
				}
				var col2 = new ESProcessColumn
				{
					ColType = ESProcessColType.Key,
					Length = 0,
					Type = ESProcessVarType.String,
					Position = 0,
					Name = "value",
					VarPosition = i
				};
				
				tm1ProcessDefn.Datasource.Columns.Add(col2);
			}
			
			// The wizard data entries are fixed strings stored with the definition; their meaning
			// is not interpreted here.
			tm1ProcessDefn.WizardData = new ESProcessWizardData();
			tm1ProcessDefn.WizardData.AdditionalValues.Add(new SerializableTuple("CubeAction", "1511"));
			tm1ProcessDefn.WizardData.AdditionalValues.Add(new SerializableTuple("DataAction", "1503"));
			tm1ProcessDefn.WizardData.AdditionalValues.Add(new SerializableTuple("CubeLogChanges", "0"));

			
			return TM1CreateProcessByDefn(tm1ProcessDefn);
		}
				
		public void TM1DeleteProcess(string sProcName)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						 Api.TM1ProcessDelete(sProcName);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
		}
		#endregion
		#region Views
		public bool TM1ViewCreateByDefn(ESViewDefn viewDefn)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
					{
						// The API reports failure through this ref Error rather than by throwing;
						// its Success flag becomes the return value.
						Error error = new Error();
						Api.TM1ViewCreateByDefn(viewDefn, ref error, false);
						if (!error.Success)
						{
							ESTraceLog.AddItem("Error creating view. " + error.Message, EventLogEntryType.Error);
						}
						return error.Success;
					}
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
				return false;
			}
		}

		public void TM1ViewDelete(string sCubeName, string sViewName)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						Api.TM1ViewDelete(sCubeName, sViewName, false);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
		}

		public ESViewDefn TM1ViewDefnGet(string sCubeName, string sViewName)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						return Api.TM1ViewDefnGet(sCubeName, sViewName);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return null;
		}
		#endregion

		#region Cube Dimensions
		public List<ESDimension> TM1CubeDimensions(string sCubeName)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						return Api.TM1CubeDimensions(sCubeName);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return null;
		}
		#endregion
		#region Views
		public ESView TM1ViewByDefn(ESViewDefn viewDefn)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
					{
						// Only a view with a non-null RowTemplate is returned; otherwise the
						// result is null.
						ESView esView = Api.TM1ViewByDefn(viewDefn, false);
						if (esView.RowTemplate != null)
							return esView;
					}
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return null;
		}

		public ESView TM1View(string sCubeName, string sViewName)
		{
			// Only the cube and view names are set; every other field of the definition keeps its
			// default.
			ESViewDefn viewDefn = new ESViewDefn();
			viewDefn.CubeName = sCubeName;
			viewDefn.ViewName = sViewName;
			return TM1ViewByDefn(viewDefn);
		}
		#endregion
		#region Subsets
		/// <summary>
		/// Same pattern for row and column definitions; the overload is chosen by the argument's
		/// type.
		/// </summary>
		public ESSubset TM1SubsetByDefn(ESRowDefn rowDefn)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						return Api.TM1SubsetByDefn(rowDefn);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return null;
		}

		public ESSubset TM1SubsetByDefn(ESColumnDefn colDefn)
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						return Api.TM1SubsetByDefn(colDefn);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return null;
		}

        /// <summary>
        /// The sort and attribute-name arguments are passed through unchanged. Empty strings are
        /// the defaults when a caller omits them.
        /// </summary>
        public ESSubset TM1DimensionMembers(string sDimName, bool BreakHierarchy = true, string Sort = "", string AttrName1 = "", string AttrName2 = "", string AttrName3 = "", string AttrName4 = "", string AttrName5 = "")
		{
			lock (_Lock)
			{
				try
				{
					if (IsConnected())
						return Api.TM1DimensionMembers(sDimName, BreakHierarchy, Sort, AttrName1, AttrName2, AttrName3, AttrName4, AttrName5);
				}
				catch (Exception ex)
				{
					ESTraceLog.AddItem(ex);
				}
			}
			return null;
		}
		#endregion
		#endregion
	}

}
