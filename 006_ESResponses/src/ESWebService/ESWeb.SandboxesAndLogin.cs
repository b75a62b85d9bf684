/*
 * Exposes service operations for TM1 sandboxes, server details and user sign-in, each returning a
 * response object whose ErrorInfo carries any failure instead of letting the exception leave the
 * service. Most operations check method permission, make sure a TM1 connection exists through
 * TM1Login and then delegate to the shared _tm1ApiManager. TM1Login returns at once when the
 * manager is already connected; otherwise it picks a sign-on path from the configured AuthType
 * (basic, integrated, CAM passport, CAM namespace or CAM passport with SAML), possibly
 * impersonating a Windows identity while it connects. Sign-on writes _userName, _password,
 * _camPassport and _camAuthData, which later calls reuse, and on failure it clears the stored
 * non-admin credentials and the cached passport before rethrowing.
 */
using AutoMapper;
using EvviTix.ES;
using RenneNia;
using ESObjects;
using ESWebService.Utils;
using MiscUtils = RenneNia.MiscUtils;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using System.Web.SessionState;
using System.Xml.Serialization;
using TM1APINet;

namespace ESWebService 
{
    public partial class ESWeb : ESBase, IESWebBase
    {

        #region Methods List

        #region Non-Class Methods
        #region TM1 related functions

        #region TM1 Methods (v2)

        /// <summary>
        /// For TM1 10+ returns the active sandbox.
        /// </summary>
        /// <returns>Active Sandbox</returns>
        public ESResponses.TM1SandboxGetActiveResponse TM1SandboxGetActive()
        {
            // The response is created before the try block so the catch can still attach ErrorInfo
            // and return it; Results stays at its default when any step fails.
            var response = new ESResponses.TM1SandboxGetActiveResponse();
            try
            {
                // The permission check runs before TM1Login, so a caller without permission fails
                // without opening or reusing a TM1 connection.
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Connects only if the shared manager reports no connection yet; a failed sign-on
                // throws here and ends up in ErrorInfo below.
                TM1Login();
                response.Results = _tm1ApiManager.TM1SandboxGetActive();
            }
            catch (Exception ex)
            {
                // Exceptions are turned into error info rather than rethrown, so callers must
                // inspect ErrorInfo to detect failure.
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Resets the specified sandbox.
        /// </summary>
        /// <param name="SandboxName">Name of sandbox to reset</param>
        [Utils.AdminMethod]
        public ESResponses.TM1SandboxResetResponse TM1SandboxReset(string SandboxName)
        {
            // The reset response carries only ErrorInfo; an empty ErrorInfo is the sole sign that
            // the reset succeeded.
            var response = new ESResponses.TM1SandboxResetResponse();
            try
            {
                // The AdminMethod attribute on this method is read through the reflected
                // MethodBase passed to the permission check.
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // Runs on the non-admin connection made by TM1Login(), whatever identity the
                // stored credentials belong to.
                _tm1ApiManager.TM1SandboxReset(SandboxName);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Sets the specified sandbox as active and ready for writeback.
        /// </summary>
        /// <param name="SandboxName">Name of sandbox to activate</param>
        [Utils.AdminMethod]
        public ESResponses.TM1SandboxSetActiveResponse TM1SandboxSetActive(string SandboxName)
        {
            // Like the reset, activation reports success only through the absence of ErrorInfo.
            var response = new ESResponses.TM1SandboxSetActiveResponse();
            try
            {
                // Same admin-attributed permission check as the reset, done before any TM1
                // connection is attempted.
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // The active sandbox is set on the shared manager's connection, so it stays in
                // effect for later calls that use the same manager.
                _tm1ApiManager.TM1SandboxSetActive(SandboxName);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Returns a cube view for the specified sandbox.
        /// </summary>
        /// <param name="CubeName">Name of Cube</param>
        /// <param name="ViewName">Name of View</param>
        /// <param name="UseLabels">Use element labels</param>
        /// <param name="SandboxName">Name of sandbox</param>
        public ESResponses.TM1SandboxViewResponse TM1SandboxView(string CubeName, string ViewName, bool UseLabels, string SandboxName)
        {
            // Same wrapper pattern; the view arguments pass straight through to the manager
            // without validation here.
            var response = new ESResponses.TM1SandboxViewResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                // UseLabels and SandboxName are forwarded unchanged, so an empty or unknown
                // sandbox name is left for the manager to handle.
                response.Results = _tm1ApiManager.TM1SandboxView(CubeName, ViewName, UseLabels, SandboxName);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// For TM1 10+, returns a listing of all Sandboxes present on TM1 Server.
        /// </summary>
        /// <returns>List of Sandboxes</returns>
        public ESResponses.TM1ServerSandboxesResponse TM1ServerSandboxes()
        {
            // Listing sandboxes needs a live connection, so TM1Login runs before the manager is
            // asked.
            var response = new ESResponses.TM1ServerSandboxesResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                response.Results = _tm1ApiManager.TM1ServerSandboxes();
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Returns the name of the TM1 Server.
        /// </summary>
        /// <returns>String</returns>
        public ESResponses.TM1ServerNameResponse TM1ServerName()
        {
            // The server name comes from two places depending on whether the OData interface is in
            // use.
            var response = new ESResponses.TM1ServerNameResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // Without OData the configured server name is returned without contacting TM1, so
                // this succeeds even when sign-on would fail.
                if (!_useOdata)
                {
                    response.Results = _esConfig.TM1Connection.TM1Server;
                }
                else
                {
                    // With OData the name is read from the server itself, which needs a connection
                    // first.
                    TM1Login();
                    response.Results = _tm1ApiManager.TM1ServerName();
                }
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Reports the configured authentication type, except that under OData it always reports
        /// "tm1" regardless of configuration; no TM1 connection is made.
        /// </summary>
        public ESResponses.TM1ConnectionTypeGetResponse TM1ConnectionTypeGet()
        {
            var response = new ESResponses.TM1ConnectionTypeGetResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // The configured value is assigned first and then overwritten when _useOdata is
                // set, so the OData case wins.
                response.Type = _esConfig.TM1Connection.AuthType;
                if (_useOdata)
                {
                    response.Type = "tm1";
                }
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Returns true of false depending on whether a connection is being maintained to TM1.
        /// </summary>
        /// <returns>boolean</returns>
        public ESResponses.TM1IsConnectedResponse TM1IsConnected()
        {
            // TM1Login runs before the check, so a true result reflects a connection this call may
            // just have made, and a failed sign-on yields ErrorInfo rather than false.
            var response = new ESResponses.TM1IsConnectedResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                TM1Login();
                response.Results = _tm1ApiManager.TM1IsConnected();
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Returns IsAdmin() directly; unlike the other operations no permission check or TM1
        /// sign-on happens here.
        /// </summary>
        public ESResponses.TM1IsAdminResponse TM1IsAdmin()
        {
            var response = new ESResponses.TM1IsAdminResponse();
            try
            {
                response.Results = IsAdmin();
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Returns the stored user name if one exists; otherwise, only for integrated
        /// authentication inside an HTTP request, the name of the request's Windows user. In every
        /// other case Results is left unset.
        /// </summary>
        public ESResponses.TM1UserNameResponse TM1UserName()
        {
            var response = new ESResponses.TM1UserNameResponse();
            try
            {
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                // _userName is filled by TM1Login or TM1Login(UserName, ...), so its value depends
                // on whether a sign-on has already happened in this instance.
                if (!String.IsNullOrEmpty(_userName))
                {
                    response.Results = _userName;
                }
                else
                {
                    var connType = _esConfig.TM1Connection.AuthType;
                    // The comparison lower-cases the configured type, so "Integrated" and
                    // "INTEGRATED" both qualify; a null or empty AuthType skips the lookup.
                    if (HttpContext.Current != null && !String.IsNullOrEmpty(connType) && connType.ToLower() == "integrated")
                    {
                        if (HttpContext.Current.User != null && HttpContext.Current.User.Identity != null)
                        {
                            response.Results = HttpContext.Current.User.Identity.Name; 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Non-admin sign-on using the shared API manager; the form the public operations call.
        /// </summary>
        protected void TM1Login()
        {
            TM1Login(false); 
        }

        /// <summary>
        /// Lets callers choose admin credentials while still using the shared _tm1ApiManager.
        /// </summary>
        protected void TM1Login(bool isAdmin)
        {
            TM1Login(isAdmin, _tm1ApiManager); 
        }
        /// <summary>
        /// Signs on to TM1 with the manager passed in, choosing the method from
        /// connection.AuthType. Impersonation started inside any branch is undone in the finally
        /// block, and any failure is logged and rethrown as a new exception whose message names the
        /// server.
        /// </summary>
        protected void TM1Login(bool isAdmin, TM1APINetManager apiNetManager)
        {
            // Both are assigned only by the branches that impersonate; the finally block always
            // passes impersonationContext to Unimpersonate, even when no branch set it.
            WindowsImpersonationContext impersonationContext = null;
            SafeTokenHandle handle = null;
            // An existing connection short-circuits the whole method, so changed credentials have
            // no effect until the manager is disconnected.
            if (apiNetManager.IsConnected() == true) { return; }
            WriteLog(LogLevel.TRACE, AppSection.TM1, "Logging into TM1");
            // Connection settings are read once; the basic branch writes admin credentials back
            // onto this object before connecting.
            var connection = TM1ConnectionGet();
            var adminHost = connection.AdminHost;
            var serverName = connection.TM1Server;
            var certFile = connection.CertFile;
            var certId = connection.CertID;
            string username = "";
            string password = ""; 
            try
            {
                var authType = connection.AuthType;
                // Any type other than "integrated" that does not start with "cam" is treated as
                // basic sign-on, for example "basic" or an empty string; a null AuthType throws
                // inside the try and is reported as a connection error.
                if(authType.ToLower() != "integrated" && !authType.ToLower().StartsWith("cam"))//basic authentication
                {
                    // Explicitly supplied credentials take precedence; otherwise configured admin
                    // or user credentials are used, depending on isAdmin.
                    TM1CredentialsGet(isAdmin, out username, out password);
                    // A non-admin sign-on stores the credentials in the instance fields for reuse
                    // by later calls; an admin sign-on only puts them on the connection settings,
                    // leaving the user's stored credentials untouched.
                    if (!isAdmin)
                    {
                        _userName = username;
                        _password = password;
                    }
                    else
                    {
                        connection.UserName = username;
                        connection.Password = password; 
                    }
                    WriteLog(LogLevel.TRACE, AppSection.TM1, $"Using {authType} signon."
                        + $"  AdminHost = [{adminHost}], ServerName = [{serverName}], Username = [{username}],"
                        + $" CertificateFile = [{certFile}], CertificateID = [{certId}]"
                        );
                    apiNetManager.ConnectBasic(connection, false);
                }
                else if (authType.ToLower() == "integrated")
                {
                    // The user name comes from configuration first and falls back to the request
                    // context's identity, for example when the configuration leaves UserName
                    // empty.
                    _userName = connection.UserName;
                    if (String.IsNullOrEmpty(_userName))
                    {
                        if (_context != null && _context.User != null && _context.User.Identity != null)
                        {
                            _userName = _context.User.Identity.Name;
                        }

                    }
                    WriteLog(LogLevel.TRACE, AppSection.TM1, $"Using single integrated logon."
                         + $"  AdminHost = [{adminHost}], ServerName = [{serverName}], CertificateFile = [{certFile}],"
                         + $" CertificateID = [{certId}], UserName = [{_userName}]"
                        );
                    // For admin work the process impersonates the configured admin account, but
                    // only when both its user name and password are present; otherwise it connects
                    // under the current identity.
                    if (isAdmin)
                    {
                        TM1CredentialsGet(isAdmin, out username, out password);
                        if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                        {
                            impersonationContext = Impersonation.Impersonate(username, password, "", out handle);
                        }
                    }
                    else
                    {
                        string domain = "";
                        string user = "";
                        bool specifiedCreds = false; 
                        if (!String.IsNullOrEmpty(_userName) && !String.IsNullOrEmpty(_password))
                        {
                            var index = _userName.IndexOf("\\");
                            if (index != -1)
                            {
                                domain = _userName.Substring(0, index);
                                user = _userName.Substring(index + 1);
                            }
                            else
                            {
                                user = _userName; 
                            }
                            specifiedCreds = true; 
                        }
                        // Explicit credentials win over the caller's identity; the caller's
                        // Windows identity is used only when the WCF call is authenticated and not
                        // anonymous.
                        if (specifiedCreds)
                        {
                            impersonationContext = Impersonation.Impersonate(user, _password, domain, out handle);
                        }
                        else if (ServiceSecurityContext.Current != null && !ServiceSecurityContext.Current.IsAnonymous)
                        {
                            if (ServiceSecurityContext.Current.WindowsIdentity != null)
                            {
                                try
                                {
                                    impersonationContext = ServiceSecurityContext.Current.WindowsIdentity.Impersonate();
                                }
                                catch (Exception ex)
                                {
                                    // The failure is rethrown with the original message appended,
                                    // and the outer catch then wraps it again with the server
                                    // name.
                                    throw new Exception("Authentication type is not set to anonymous and impersonation was not successful. " + ex.Message);
                                }
                            }
                        }
                    }
                    // The integrated connection is made while any impersonation above is still
                    // active, so TM1 sees the impersonated Windows identity.
                    apiNetManager.ConnectIntegrated(connection, false);
                }
                else if (authType.ToLower() == "campassport")
                {
                    WriteLog(LogLevel.TRACE, AppSection.TM1, $"Using CAM Passport logon."
                         + $"  AdminHost = [{adminHost}], ServerName = [{serverName}], CertificateFile = [{certFile}],"
                         + $" CertificateID = [{certId}]"
                        );
                    // A passport cached from an earlier sign-on, or supplied through
                    // TM1Login(UserName, ...), is reused and skips the whole passport fetch.
                    string passport = _camPassport;
                    if (String.IsNullOrEmpty(passport))
                    {
                        //Get CAM Passport
                        string camUri = !String.IsNullOrEmpty(connection.CamUri) ? connection.CamUri : _tm1ApiManager.TM1CAMDispatchUriGet(connection);
                        if (String.IsNullOrEmpty(camUri))
                        {
                            throw new Exception("Unable to connect using CAM passport. CAM dispatch uri is blank.");
                        }

                        //if single integrated signon
                        if (ServiceSecurityContext.Current != null && !ServiceSecurityContext.Current.IsAnonymous)
                        {
                            if (ServiceSecurityContext.Current.WindowsIdentity != null)
                            {
                                impersonationContext = ServiceSecurityContext.Current.WindowsIdentity.Impersonate();
                            }
                        }

                        // A separate connection object holds only what the passport fetch needs:
                        // the CAM URI, proxy, API version, page selectors for the sign-in form,
                        // script settings, browser path and the configured credentials.
                        TM1Connection camConnection = new TM1Connection() { CamUri = camUri, Proxy = _esConfig.Proxy, VersionMajor = _tm1ApiManager.API_Major_Version,
                            VersionMinor = _tm1ApiManager.API_Minor_Version, PAUsernameInputSelector = connection.PAUsernameInputSelector,
                            PAPasswordInputSelector = connection.PAPasswordInputSelector, PASigninBtnSelector = connection.PASigninBtnSelector,
                            AuthScript = connection.AuthScript, AuthScriptTimeout = connection.AuthScriptTimeout, AuthScriptWriteToFile = connection.AuthScriptWriteToFile,
                            AuthScriptDeleteOutputFile = connection.AuthScriptDeleteOutputFile,
                            HeadlessBrowserPath = connection.HeadlessBrowserPath, UserName = connection.UserName, Password = connection.Password
                        };

                        if (camConnection.AuthScriptWriteToFile)
                        {
                            camConnection.AuthScriptWriteDirectory = PathUtils.ESWebDataPath; 
                        }
                        
                        // A custom script name is resolved against the web data directory; without
                        // one the default script from that directory is used.
                        if (!String.IsNullOrEmpty(camConnection.AuthScript))
                        {
                            camConnection.UseCustomAuthScript = true;
                            camConnection.AuthScript = Path.Combine(PathUtils.ESWebDataPath, camConnection.AuthScript); 
                        }
                        else
                        {
                            camConnection.AuthScript = Path.Combine(PathUtils.ESWebDataPath, Resource.DefaultHeadlessBrowserScriptName);
                        }

                        // An empty browser path falls back to the default browser executable in
                        // the web data directory.
                        if (String.IsNullOrEmpty(camConnection.HeadlessBrowserPath))
                        {
                            camConnection.HeadlessBrowserPath = Path.Combine(PathUtils.ESWebDataPath, Resource.DefaultHeadlessBrowserName); 
                        }

                        // Attempt one, as the impersonated caller; impersonation is reverted in
                        // the inner finally as soon as the fetch returns or throws.
                        if (impersonationContext != null)
                        {
                            //First try using CamPassportGet for CAM single integrated logon
                            try
                            {
                                var data = MiscUtils.CAMPassportGet(camConnection);
                                passport = data.Passport;
                                _camAuthData = data; 
                            }
                            finally
                            {
                                Impersonation.Unimpersonate(impersonationContext);
                            }
                        }
                        // Attempt two, reached only if no passport yet and a user name is stored:
                        // the stored user name, password and CAM namespace are set on the passport
                        // connection.
                        if (String.IsNullOrEmpty(passport) && !String.IsNullOrEmpty(_userName))
                        {
                            //This code path will be utlized when Web Service authentication is anonymous and logon credentials are set.
                            camConnection.UserName = _userName;
                            camConnection.Password = _password;
                            camConnection.CamNamespace = connection.CamNamespace;
                            var data = MiscUtils.CAMPassportGet(camConnection);
                            passport = data.Passport;
                            _camAuthData = data; 
                        }
                        // Attempt three, for admin sign-on only: admin credentials are tried when
                        // both parts are non-empty. Each successful attempt also stores the full
                        // result in _camAuthData.
                        if (String.IsNullOrEmpty(passport) & isAdmin)
                        {
                            //try admin credentials
                            TM1CredentialsGet(isAdmin, out username, out password);
                            if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                            {
                                camConnection.UserName = username;
                                camConnection.Password = password;
                                var data = MiscUtils.CAMPassportGet(camConnection);
                                passport = data.Passport;
                                _camAuthData = data; 
                            }
                        }

                    }
                    // Checked after the fetch block so that an empty cached passport and a failed
                    // fetch both end in the same error.
                    if (String.IsNullOrEmpty(passport))
                    {
                        throw new Exception("Unable to get CAM passport."); 
                    }
                    // In this branch username is filled only by the admin attempt, so the log
                    // usually shows an empty name.
                    WriteLog(LogLevel.TRACE, AppSection.TM1, $"Using CAM passport, Username = [{username}].");
                    // The passport is cached before connecting; the catch block clears it if the
                    // connection fails so the next sign-on fetches a fresh one.
                    _camPassport = passport;
                    apiNetManager.TM1SystemServerConnectWithCAMPassport(passport, serverName, adminHost, certFile, certId, false);
                }
                else if (authType.ToLower().StartsWith("camnamespace"))
                {
                    string camUri = "";
                    // "camnamespaceintegrated" selects single integrated sign-on; any other type
                    // starting with "camnamespace" uses explicit credentials.
                    var single = authType.ToLower() == "camnamespaceintegrated" ? true : false; //Single Integrated Login CAM NameSpace
                    WriteLog(LogLevel.TRACE, AppSection.TM1, $"Using CAM Namespace logon."
                         + $"  AdminHost = [{adminHost}], ServerName = [{serverName}], CertificateFile = [{certFile}],"
                         + $" CertificateID = [{certId}]"
                        );
                    //CAM NameSpace logon
                    var camNamespace = _camNamespace;

                    // A namespace set on this instance, for example through TM1Login(UserName,
                    // ...), overrides the configured one; if both are blank the sign-on fails.
                    if (String.IsNullOrEmpty(camNamespace))
                    {
                        camNamespace = _esConfig.TM1Connection.CamNamespace;
                        if (String.IsNullOrEmpty(camNamespace))
                        {
                            throw new Exception("Unable to connect using CAM namespace. CAM namespace cannot be blank."); 
                        }
                    }

                    TM1CredentialsGet(isAdmin, out username, out password);

                    // Only the user name is stored for a non-admin sign-on here; _password keeps
                    // whatever value it already had.
                    if (!isAdmin)
                    {
                        _userName = username; 
                    }

                    WriteLog(LogLevel.TRACE, AppSection.TM1, $"Using CAM namespace [{camNamespace}], Username = [{username}].");

                    string domain = "";
                    string user = "";
                    bool specifiedCreds = false;
                    if (!String.IsNullOrEmpty(_userName) && !String.IsNullOrEmpty(_password))
                    {
                        var index = _userName.IndexOf("\\");
                        if (index != -1)
                        {
                            domain = _userName.Substring(0, index);
                            user = _userName.Substring(index + 1);
                        }
                        else
                        {
                            user = _userName;
                        }
                        specifiedCreds = true;
                    }

                    // Impersonation is attempted only for single integrated sign-on without a
                    // custom script: the caller's Windows identity if the WCF call is
                    // authenticated, otherwise the stored credentials.
                    if (single && String.IsNullOrEmpty(connection.AuthScript))
                    {
                        if (ServiceSecurityContext.Current != null && !ServiceSecurityContext.Current.IsAnonymous && ServiceSecurityContext.Current.WindowsIdentity != null)
                        {
                            try
                            {
                                impersonationContext = ServiceSecurityContext.Current.WindowsIdentity.Impersonate();
                                // The stored user name is replaced by the caller's Windows name so
                                // later calls and logs report the impersonated user.
                                _userName = ServiceSecurityContext.Current.WindowsIdentity.Name;
                                WriteLog(LogLevel.TRACE, AppSection.TM1, $"Authenticating in the context of user [{_userName}].");
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Authentication type is not set to anonymous and impersonation was not successful. " + ex.Message);
                            }
                        }
                        else
                        {
                            if (specifiedCreds)
                            {
                                impersonationContext = Impersonation.Impersonate(user, _password, domain, out handle);
                            }
                        }
                    }

                    var passport = "";
                    // Start information for the external passport process; the handlers only log
                    // its output and error lines at debug level.
                    var psi = new ProcessStartInfo();
                    psi.OutputDataReceived = new Action<string>((data) =>
                    {
                        WriteLog(LogLevel.DEBUG, AppSection.TM1, $"Output data received from process [{data}]");
                    });

                    psi.ErrorDataReceived = new Action<string>((data) =>
                    {
                        WriteLog(LogLevel.DEBUG, AppSection.TM1, $"Error data received from process [{data}]"); 
                    }); 

                    // A headless browser fetches the passport when impersonating or when a custom
                    // script is configured; otherwise single sign-on uses the browser with plain
                    // credentials, and the remaining case signs on to the namespace directly.
                    if (impersonationContext != null || !String.IsNullOrEmpty(connection.AuthScript))
                    {
                        //use headless browser
                        if (impersonationContext != null)
                        {
                            WriteLog(LogLevel.DEBUG, AppSection.TM1, $"Connecting using CAM passport in the context of user [{_userName}].");
                        }

                        if (!String.IsNullOrEmpty(connection.AuthScript))
                        {
                            WriteLog(LogLevel.DEBUG, AppSection.TM1, $"Using custom authentication script [{connection.AuthScript}].");
                        }

                        // The dispatch URI is resolved here rather than earlier because the direct
                        // namespace path passes connection.CamUri itself.
                        camUri = !String.IsNullOrEmpty(connection.CamUri) ? connection.CamUri : _tm1ApiManager.TM1CAMDispatchUriGet(connection);
                        WriteLog(LogLevel.DEBUG, AppSection.TM1, $"Attempting to obtain CAM passport. CAM dispatch URI [{camUri}].");
                        if (String.IsNullOrEmpty(camUri))
                        {
                            throw new Exception("CAM dispatch URI unknown.");//get camuri failed
                        }

                        TM1Connection camConnection = new TM1Connection()
                        {
                            CamUri = camUri,
                            Proxy = _esConfig.Proxy,
                            VersionMajor = _tm1ApiManager.API_Major_Version,
                            VersionMinor = _tm1ApiManager.API_Minor_Version,
                            CamNamespace = camNamespace,
                            PAUsernameInputSelector = connection.PAUsernameInputSelector,
                            PAPasswordInputSelector = connection.PAPasswordInputSelector,
                            PASigninBtnSelector = connection.PASigninBtnSelector,
                            AuthScript = connection.AuthScript,
                            AuthScriptTimeout = connection.AuthScriptTimeout,
                            AuthScriptWriteToFile = connection.AuthScriptWriteToFile,
                            AuthScriptDeleteOutputFile = connection.AuthScriptDeleteOutputFile,
                            HeadlessBrowserPath = connection.HeadlessBrowserPath
                        };
                        if (String.IsNullOrEmpty(camConnection.HeadlessBrowserPath))
                        {
                            camConnection.HeadlessBrowserPath = Path.Combine(PathUtils.ESWebDataPath, Resource.DefaultHeadlessBrowserName); 
                        }
                        if (camConnection.AuthScriptWriteToFile)
                        {
                            camConnection.AuthScriptWriteDirectory = PathUtils.ESWebDataPath; 
                        }
                        // Here the configured script name is kept as given and only flagged as
                        // custom; the default script is resolved against the web data directory.
                        if (!String.IsNullOrEmpty(camConnection.AuthScript))
                        {
                            camConnection.UseCustomAuthScript = true;
                        }
                        else
                        {
                            camConnection.AuthScript = Path.Combine(PathUtils.ESWebDataPath, Resource.DefaultHeadlessBrowserScriptName);
                        }
                        
                        // With explicit credentials the browser process is started as that Windows
                        // user and the same credentials are put on the passport connection.
                        if (specifiedCreds)
                        {
                            camConnection.UserName = _userName;
                            camConnection.Password = _password;
                            psi.Username = user;
                            psi.Password = _password;
                            psi.Domain = domain;

                        }
                        psi.ExePath = camConnection.HeadlessBrowserPath;
                        // The full passport result is stored on the instance before the passport
                        // is checked, so _camAuthData is overwritten even by an empty result.
                        _camAuthData = MiscUtils.CAMPassportGet(camConnection, psi);
                        passport = _camAuthData.Passport;

                        if (String.IsNullOrEmpty(passport))
                        {
                            throw new Exception("Unable to obtain CAM passport.");
                        }

                        apiNetManager.TM1SystemServerConnectWithCAMPassport(passport, serverName, adminHost, certFile, certId, false);//connect with CAM passport
                    }
                    else if (single)
                    {
                        //single login
                        WriteLog(LogLevel.DEBUG, AppSection.TM1, $"Connecting using CAM passport...");

                        // Single sign-on without impersonation or a custom script: the browser is
                        // given the credentials from TM1CredentialsGet instead of running as
                        // another Windows user.
                        camUri = !String.IsNullOrEmpty(connection.CamUri) ? connection.CamUri : _tm1ApiManager.TM1CAMDispatchUriGet(connection);
                        WriteLog(LogLevel.DEBUG, AppSection.TM1, $"Attempting to obtain CAM passport. CAM dispatch URI [{camUri}]");
                        if (String.IsNullOrEmpty(camUri))
                        {
                            throw new Exception("CAM dispatch URI unknown.");//get camuri failed
                        }
                        TM1Connection camConnection = new TM1Connection()
                        {
                            CamUri = camUri,
                            Proxy = _esConfig.Proxy,
                            VersionMajor = _tm1ApiManager.API_Major_Version,
                            VersionMinor = _tm1ApiManager.API_Minor_Version,
                            CamNamespace = camNamespace,
                            UserName = username,
                            Password = password,
                            AuthScript = connection.AuthScript,
                            AuthScriptTimeout = connection.AuthScriptTimeout,
                            AuthScriptWriteToFile = connection.AuthScriptWriteToFile,
                            AuthScriptDeleteOutputFile = connection.AuthScriptDeleteOutputFile,
                            HeadlessBrowserPath = connection.HeadlessBrowserPath
                        };
                        if (String.IsNullOrEmpty(camConnection.HeadlessBrowserPath))
                        {
                            camConnection.HeadlessBrowserPath = Path.Combine(PathUtils.ESWebDataPath, Resource.DefaultHeadlessBrowserName); 
                        }
                        if (camConnection.AuthScriptWriteToFile)
                        {
                            camConnection.AuthScriptWriteDirectory = PathUtils.ESWebDataPath;
                        }
                        if (!String.IsNullOrEmpty(camConnection.AuthScript))
                        {
                            camConnection.UseCustomAuthScript = true;
                        }
                        else
                        {
                            camConnection.AuthScript = Path.Combine(PathUtils.ESWebDataPath, Resource.DefaultHeadlessBrowserScriptName);
                        }

                        psi.ExePath = camConnection.HeadlessBrowserPath;
                        _camAuthData = MiscUtils.CAMPassportGet(camConnection, psi);
                        passport = _camAuthData.Passport;

                        if (String.IsNullOrEmpty(passport))
                        {
                            throw new Exception("Unable to obtain CAM passport."); 
                        }

                        apiNetManager.TM1SystemServerConnectWithCAMPassport(passport, serverName, adminHost, certFile, certId, false);//connect with CAM passport
                    }
                    else
                    {
                        //Use CAM Namespace authentication
                        apiNetManager.TM1SystemServerConnectWithCAMNamespace(camNamespace, serverName, username, password, adminHost, certFile, certId, false, connection.CamUri);
                    }
                }
                else if (authType.ToLower().StartsWith("campassportsaml"))
                {
                    //CAM Passport with SAML
                    RenneNia.CAMAuthData camAuthData; 
                   
                    // Types starting with "campassportsaml" reach this branch because the CAM
                    // passport branch above matches only the exact string "campassport".
                    var camUri = !String.IsNullOrEmpty(connection.CamUri) ? connection.CamUri : _tm1ApiManager.TM1CAMDispatchUriGet(connection);
                    if (String.IsNullOrEmpty(camUri))
                    {
                        throw new Exception("CAM dispatch URI unknown.");//get camuri failed
                    }
                    TM1Connection camConnection = new TM1Connection()
                    {
                        CamUri = camUri,
                        Proxy = _esConfig.Proxy,
                        AuthType = connection.AuthType,
                        VersionMajor = _tm1ApiManager.API_Major_Version,
                        VersionMinor = _tm1ApiManager.API_Minor_Version,
                        UserName = connection.UserName,
                        Password = connection.Password,
                        AuthScript = connection.AuthScript,
                        AuthScriptTimeout = connection.AuthScriptTimeout,
                        AuthScriptWriteToFile = connection.AuthScriptWriteToFile,
                        AuthScriptDeleteOutputFile = connection.AuthScriptDeleteOutputFile,
                        HeadlessBrowserPath = connection.HeadlessBrowserPath,
                        PAUsernameInputSelector = connection.PAUsernameInputSelector,
                        PAPasswordInputSelector = connection.PAPasswordInputSelector,
                        PASigninBtnSelector = connection.PASigninBtnSelector
                    };
                    if (String.IsNullOrEmpty(camConnection.HeadlessBrowserPath))
                    {
                        camConnection.HeadlessBrowserPath = Path.Combine(PathUtils.ESWebDataPath, Resource.DefaultHeadlessBrowserName); 
                    }
                    var psi = new ProcessStartInfo()
                    {
                        ExePath = camConnection.HeadlessBrowserPath
                    }; 
                    // A SAML sign-on cannot proceed without a script; the script name is resolved
                    // against the web data directory below.
                    if (String.IsNullOrEmpty(camConnection.AuthScript))
                    {
                        throw new Exception("Authentication script not specified"); //should not happen here since this was validated on service start
                    }
                    var hbData = new HeadlessBrowserData();
                    hbData.ProcessInfo = psi;
                    hbData.ScriptPath = System.IO.Path.Combine(PathUtils.ESWebDataPath, camConnection.AuthScript); 

                    var passport = ""; 
                    
                    string domain = "";
                    string user = "";
                    bool specifiedCreds = false;
                    if (!String.IsNullOrEmpty(_userName) && !String.IsNullOrEmpty(_password))
                    {
                        var index = _userName.IndexOf("\\");
                        if (index != -1)
                        {
                            domain = _userName.Substring(0, index);
                            user = _userName.Substring(index + 1);
                        }
                        else
                        {
                            user = _userName;
                        }
                        specifiedCreds = true;
                    }
                    
                    // Explicit credentials both start the browser process as that user and
                    // impersonate it; otherwise the authenticated WCF caller is impersonated.
                    if (specifiedCreds)
                    {
                        hbData.ProcessInfo.Username = user;
                        hbData.ProcessInfo.Password = _password;
                        hbData.ProcessInfo.Domain = domain;
                        impersonationContext = Impersonation.Impersonate(user, _password, domain, out handle);
                    }
                    else if (ServiceSecurityContext.Current != null && !ServiceSecurityContext.Current.IsAnonymous)
                    {
                        if (ServiceSecurityContext.Current.WindowsIdentity != null)
                        {
                            impersonationContext = ServiceSecurityContext.Current.WindowsIdentity.Impersonate();
                        }
                    }
                    // SAML requires an impersonated identity; with none the sign-on fails before
                    // any passport fetch.
                    if (impersonationContext != null)
                    {
                        camAuthData = MiscUtils.CAMPassportGetSAML(camConnection, hbData);                          
                        // Only a non-empty passport replaces the stored auth data, so a failed
                        // fetch leaves _camAuthData from an earlier sign-on in place.
                        if (!String.IsNullOrEmpty(camAuthData.Passport))
                        {
                            passport = camAuthData.Passport;
                            _camAuthData = camAuthData; 
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to impersonate current user. Check the web server settings.");
                    }

                    if (String.IsNullOrEmpty(passport))
                    {
                        throw new Exception("Unable to get CAM passport.");
                    }
                    WriteLog(LogLevel.TRACE, AppSection.TM1, $"Using CAM passport, Username = [{username}].");
                    _camPassport = passport;
                    apiNetManager.TM1SystemServerConnectWithCAMPassport(passport, serverName, adminHost, certFile, certId, false);
                }
                // Catches every path that did not end connected, including an AuthType starting
                // with "cam" that matches no branch, such as "cam" alone.
                if (apiNetManager.IsConnected() == false) { throw new Exception("Unable to connect using specified credentials"); }
            }
            catch(Exception ex)
            {
                // A failed non-admin sign-on clears the stored user credentials through the
                // properties so the next attempt does not reuse them; admin failures leave them
                // untouched.
                if (isAdmin == false)
                {
                    UserName = "";
                    Password = "";
                }
                _camPassport = "";
                // Only the message of the original exception is carried into the new one; the
                // stack trace and exception type are not kept.
                var msg = "ERROR: Unable to connect to server [" + serverName + "]" + " " + "  Error reason: " + ex.Message;
                
                // Only Log critical events (e.g. unable to connect to TM1.)
                WriteLog(LogLevel.ERROR, AppSection.TM1, msg);

                //throw a general exception to avoid potential security breach
                throw new Exception(msg);
            }
            finally
            {
                // Runs on success and failure alike, so the thread never leaves this method still
                // impersonating a branch's identity.
                Impersonation.Unimpersonate(impersonationContext); 
            }
        }

        /// <summary>
        /// Resolves sign-on credentials in priority order: explicitly specified credentials with a
        /// non-empty stored user name, then for admin the configured admin account, falling back to
        /// the ordinary configured account when no admin user name is set.
        /// </summary>
        private void TM1CredentialsGet(bool isAdmin, out string username, out string password)
        {
            username = "";
            password = ""; 
            // Explicit credentials are returned regardless of isAdmin, so an admin sign-on also
            // runs as the specified user.
            if (_credentialsSpecified && !String.IsNullOrEmpty(_userName))
            {
                username = _userName;
                password = _password;
                return; 
            }
            var hostName = Dns.GetHostName();
            if (isAdmin)
            {
                // The admin password is taken together with the admin user name whenever that name
                // is non-empty, even if the password is empty.
                if (!String.IsNullOrEmpty(_esConfig.TM1Connection.AdminUserName))
                {
                    username = _esConfig.TM1Connection.AdminUserName;
                    password = _esConfig.TM1Connection.AdminPassword;
                }
                else
                {
                    //Possible (but unlikely) to use non-admin credentials for admin functions fom admin host
                    username = _esConfig.TM1Connection.UserName;
                    password = _esConfig.TM1Connection.Password;
                }

            }
            else
            {
                username = _esConfig.TM1Connection.UserName;
                password = _esConfig.TM1Connection.Password;
            }
        }

        /// <summary>
        /// Records the supplied sign-on details on this instance and then signs on. Blank user
        /// name, namespace or passport keep their previous values, but the password is always
        /// replaced, even by null.
        /// </summary>
        public ESResponses.TM1LoginResponse TM1Login(string UserName, string Password, string CAMNamespace, string CAMPassport)
        {
            var response = new ESResponses.TM1LoginResponse();
            try
            {
                // Blocks until initialization signals completion so configuration is loaded before
                // the permission check and sign-on.
                if (_isInitialized == false)
                {
                    _initWaitHandle.WaitOne();
                }
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                
                if (!String.IsNullOrEmpty(UserName))
                {
                    this.UserName = UserName;
                }
                this.Password = Password;
                if (!String.IsNullOrEmpty(CAMNamespace))
                {
                    this.CAMNamespace = CAMNamespace;
                }
                if (!String.IsNullOrEmpty(CAMPassport))
                {
                    this.CAMPassport = CAMPassport;
                }
                // The manager receives the raw arguments, including blanks the property
                // assignments above skipped.
                _tm1ApiManager.UpdateConnection(UserName, Password, CAMNamespace, CAMPassport); 
                // If the manager already reports a connection, TM1Login returns at once and the
                // new details are not used for this call.
                TM1Login();
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        /// <summary>
        /// Logs the session out through Logout(true); failures are returned in ErrorInfo like the
        /// other operations.
        /// </summary>
        public ESResponses.TM1LogoutResponse TM1Logout()
        {
            var response = new ESResponses.TM1LogoutResponse();
            try
            {
                // Logout also requires method permission, so a caller without it keeps the
                // existing connection.
                EnsureMethodPermission(MethodBase.GetCurrentMethod());
                Logout(true);
            }
            catch (Exception ex)
            {
                response.ErrorInfo = ESErrorGet(ex, MethodBase.GetCurrentMethod());
            }
            return response;
        }

        #endregion
#endregion
#endregion
        #endregion
    }
}
