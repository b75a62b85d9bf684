/*
 * Connects to, checks and disconnects from a TM1 server along one of two paths, chosen by the
 * _use_OData flag. One path hands the work to _oDataNet. The other calls native API functions and
 * keeps their handles in the shared fields hServer, hConnectPool and hConnectUser. On the native
 * path, SystemInitialize must run before a server connect or a config read, and ConnectBasic and
 * TM1CAMDispatchUriGet call it when no server handle is held. IsConnected tests each handle and
 * then probes the server, clearing hServer on any failure, and Disconnect releases the handles,
 * zeroes all three fields and finalizes the API.
 */
using System;

using RenneNia;
using EvviTix.ES;
using System.Text.RegularExpressions;

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        #region "Server Management"

        /// <summary>
        /// Connect to TM1 server using forced basic authentication without CAM
        /// </summary>
        /// <param name="connection">Connection details (admin host, certificates, server, username and password)</param>
        /// <param name="reInitialize">Re-initialize the API before connecting</param>
        public void ConnectBasic(TM1Connection connection, Boolean reInitialize = false)
        {
            // In OData mode only the connection details are handed over; no native handle is
            // created or changed.
            if (_use_OData)
            {
                _oDataNet.SetConnection(connection);
            }
            else
            {
                // The non-short-circuit OR evaluates both operands, which has no side effect here.
                // The API is initialized on first use or when reInitialize is set.
                if ((hServer == IntPtr.Zero) | reInitialize) SystemInitialize(connection.AdminHost, connection.CertFile, connection.CertID);

                // A connect is attempted only when no server handle is held; an existing non-zero
                // hServer is kept as is.
                if (hServer == IntPtr.Zero)
                    hServer = TM1SystemServerConnect(connection.TM1Server, connection.UserName, connection.Password);

                // The connect call reports failure through an error value returned in place of a
                // handle, not by throwing, so the handle itself is tested.
                if (TM1IsError(hServer))
                {
                    // Only the "already connected" error is tolerated: the existing session is
                    // looked up by server name and reused. Every other error clears hServer and
                    // throws.
                    if (TM1ValErrorCode(hServer) != TM1ErrorSystemServerClientAlreadyConnected())
                    {
                        // The error text has to be read from the handle before hServer is cleared
                        // on the next line.
                        String EM = TM1ValErrorString(hServer);
                        hServer = IntPtr.Zero;
                        throw new Exception("Unable to connect to server [" + connection.TM1Server + "] with username [" + connection.UserName + "]  Error reason: " + EM);
                    }
                    else
                    {
                        WriteLog(LogLevel.DIAGNOSTIC, AppSection.Server, "Basic login warning: already connected. Reusing the server connection...");
                        hServer = TM1SystemServerHandle(connection.TM1Server);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: API init, system open and pool creation must come before the admin host
        /// and SSL settings are applied. The new pool replaces whatever hConnectPool held.
        /// </summary>
        public void SystemInitialize(string AdminHost, string CertFile, string CertID)
        {
            TM1APIInitialize();
            TM1SystemOpen();
            hConnectPool = TM1ValPoolCreate();

            TM1SystemAdminHostSet(AdminHost);
            TM1SystemSetAdminSSLCertAuthority(CertFile);
            TM1SystemSetAdminSSLCertID(CertID);
        }

        /// <summary>
        /// The lookup tries a non-empty cached CAM_Dispatch_Uri first, then OData mode, which gives
        /// an empty string. Otherwise it reads the native server config, initializing the API if no
        /// server handle exists. The value found is returned but not stored in CAM_Dispatch_Uri.
        /// </summary>
        public string TM1CAMDispatchUriGet(TM1Connection tm1Connection)
        {
            if (!string.IsNullOrEmpty(CAM_Dispatch_Uri))
                return CAM_Dispatch_Uri;

            if (_use_OData)
            {
                return "";
            }
            else
            {
                if (hServer == IntPtr.Zero)
                    SystemInitialize(tm1Connection.AdminHost, tm1Connection.CertFile, tm1Connection.CertID);

                IntPtr hServerConfig = TM1SystemGetServerConfig(hConnectPool, TM1ValString(tm1Connection.TM1Server));

                // The config must be an array of exactly two entries. TM1 value arrays are indexed
                // from 1, so index 2 is the second entry, which holds the nested CAM array.
                if (hServerConfig != IntPtr.Zero && !TM1IsError(hServerConfig) && TM1ValArrayMaxSize(hServerConfig) == 2)
                {
                    IntPtr hServerCAM = TM1ValArrayGet(hServerConfig, 2);
                    if (hServerCAM != IntPtr.Zero && !TM1IsError(hServerCAM) && TM1ValArrayMaxSize(hServerCAM) > 0)
                    {
                        String CAMDispatcherURL = TM1ValStringGet(TM1ValArrayGet(hServerCAM, 1));

                        if (!string.IsNullOrEmpty(CAMDispatcherURL))
                            CAMDispatcherURL = CAMDispatcherURL.Trim(new char[] { '\"' });

                        return CAMDispatcherURL;
                    }
                }
                // A zero handle, an error value or an unexpected array shape all give an empty
                // string rather than an exception.
                return "";
            }
        }

        /// <summary>
        /// Does not actually change the connection but modifies the internal objects used to track username and password changes.
        /// Allows for una actual TM1 SetConnection() if / when not required.
        /// </summary>
        public void UpdateConnection (string UserName, string Password, string CAMNamespace, string CAMPassport)
        {
            // In native mode nothing happens, since no credentials are tracked on that path.
            if (_use_OData)
            {
                _oDataNet.UpdateConnection(UserName, Password, CAMNamespace, CAMPassport);
            }
        }
        /// <summary>
        /// This always goes to _oDataNet, whatever the value of _use_OData.
        /// </summary>
        public void TM1ConnectionSet (string conn)
        {
            _oDataNet.SetConnection(conn);
        }

        /// <summary>
        /// Gets the current TM1 server name
        /// </summary>
        /// <returns>TM1 Server name</returns>
        public String TM1ServerName()
        {
            if (_use_OData)
            {
                return (_oDataNet.TM1ServerName());
            }
            else
            {
                // The native path has no stored server name, so it returns an empty string.
                return "";
            }
        }

        /// <summary>
        /// Gets the TM1 username of the current connection.  This is not necessarily the passport or external login name used during authentication.
        /// </summary>
        /// <returns>Current TM1 username</returns>
        public String TM1ConnectionUsernameGet()
        {
            IntPtr hPool = IntPtr.Zero;
            try
            {
                // The pool is created before the connection check so that the finally block
                // destroys it on every path, including the throw below.
                hPool = TM1ValPoolCreate();
                if (!this.TM1IsConnected()) throw new Exception("Unable to get username. Not connected to TM1.");
                IntPtr hUsername = TM1ObjectPropertyGet(hPool, this.hServer, TM1ConnectionUsername());
                return TM1ValStringGet(hUsername);
            }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }
        }

        /// <summary>
        /// Disconnects from the TM1 server and finalises the API
        /// </summary>

        public void Disconnect()
        {
            if (_use_OData)
            {
                _oDataNet.Disconnect();
                return;
            }
            // GetModuleHandle returns zero when tm1api.dll is not loaded in the process. In that
            // case there are no native handles left to release.
            if (GetModuleHandle("tm1api.dll") == IntPtr.Zero)
            {
                // TM1 API is already finalized, do nothing.
                return;
            }
            
            // The server disconnect and the pool release both depend on the pool existing, because
            // the disconnect call needs the pool.
            if (hConnectPool != IntPtr.Zero)
            {
                // Disconnect from server if there is a connection to server
                TM1SystemServerDisconnect(hConnectPool, hServer);
                TM1ValPoolDestroy(hConnectPool);
            }

            if (hConnectUser != IntPtr.Zero)
            {
                // close TM1 service
                TM1SystemClose(hConnectUser);
            }

            // All three handles are zeroed so that IsConnected reports false afterwards and a
            // later ConnectBasic initializes again and reconnects.
            hServer = IntPtr.Zero;
            hConnectUser = IntPtr.Zero;
            hConnectPool = IntPtr.Zero;

            // Finalizing comes last, after every handle has been released.
            TM1APIFinalize();
        }

        /// <summary>
        /// Tests whether already connected to a TM1 server
        /// </summary>
        /// <returns>Connected status</returns>
        public Boolean IsConnected()
        {
            if(_use_OData)
            {
                return _oDataNet.IsConnected();
            }
            else
            {
                // The checks run in order and stop at the first failure. Each failure clears
                // hServer so that the next ConnectBasic makes a fresh connect instead of reusing a
                // stale handle.
                WriteLog(LogLevel.DIAGNOSTIC, AppSection.Server, "Checking if already connected...");

                if (hConnectUser == IntPtr.Zero)
                {
                    WriteLog(LogLevel.DIAGNOSTIC, AppSection.Server, "hConnectUser is NULL. Not connected.");
                    hServer = IntPtr.Zero;
                    return false;
                }
                if (hServer == IntPtr.Zero)
                {
                    WriteLog(LogLevel.DIAGNOSTIC, AppSection.Server, "hServer is NULL. Not connected.");
                    hServer = IntPtr.Zero;
                    return false;
                }
                if (hConnectPool == IntPtr.Zero)
                {
                    WriteLog(LogLevel.DIAGNOSTIC, AppSection.Server, "hConnectPool is NULL. Not connected.");
                    hServer = IntPtr.Zero;
                    return false;
                }
                // Check if TM1 is still connected by feting server cube count
                Boolean Err = false;
                // The cube count is thrown away; the round trip to the server only serves to set
                // Err when the session no longer answers.
                TM1ObjectListCountGet(hConnectPool, hServer, TM1ServerCubes(), ref Err);
                if (Err)
                {
                    WriteLog(LogLevel.DIAGNOSTIC, AppSection.Server, "Unable to validate connection. Not connected.");
                    hServer = IntPtr.Zero;
                    return false;
                }
                WriteLog(LogLevel.DIAGNOSTIC, AppSection.Server, "Already connected.");
                return true;
            }
        }

        /// <summary>
        /// Used as a guard before server work. It turns a false IsConnected, including the probe
        /// failure, into a general Exception.
        /// </summary>
        protected void CheckConnection()
        {
            if (!IsConnected()) throw new Exception("Not connected to TM1 server, or connection to server lost");
        }

        public Boolean TM1IsConnected()
        {
            return this.IsConnected();
        }

        /// <summary>
        /// Tests whether current connected user is member of group
        /// </summary>
        /// <param name="UserName">Username</param>
        /// <param name="Group">Group name, compared case-insensitively</param>
        /// <returns>Result</returns>
        public Boolean TM1IsClientInGroup(String UserName, String Group)
        {
          // Only hServer is tested here, not the full IsConnected check.
          if (hServer == IntPtr.Zero) throw new Exception("Unable to check client group. Not connected to server.");

          IntPtr hPool = IntPtr.Zero;
          try
          {
              IntPtr hClient = IntPtr.Zero;
              hPool = TM1ValPoolCreate();
              // Three lookups run in turn: the client name of the current session, then that
              // client's object in the server's client list, then that client's groups.
              IntPtr hClientName = TM1ObjectPropertyGet(hPool, hServer, TM1ServerClientName());
              // A missing or failed lookup gives false rather than an exception.
              if (hClientName == IntPtr.Zero || TM1IsError(hClientName))
              { return false; }

              String ClientName = TM1ValStringGet(hClientName);

              hClient = TM1ObjectListHandleByNameGet(hPool, hServer, TM1ServerClients(), ClientName);
              if (hClient == IntPtr.Zero || TM1IsError(hClient))
              { return false; }

              Int32 GCount = TM1ObjectListCountGet(hPool, hClient, TM1ClientGroups());
              // Object lists are 1-based, so i runs from 1 to GCount inclusive.
              for (Int32 i = 1; i <= GCount; i++)
              {
                  IntPtr hGroup = TM1ObjectListHandleByIndexGet(hPool, hClient, TM1ClientGroups(), i);
                  String GName = TM1ObjectNameGet(hGroup);
                  // Both sides are lower-cased, so "Admin" matches "ADMIN". An empty group name
                  // never matches.
                  if (!string.IsNullOrEmpty(GName) && GName.ToLower() == Group.ToLower()) { return true; }
              }
          }
          catch (Exception EX)
          {
              // The new exception keeps EX.InnerException as its inner exception, so EX itself
              // survives only through its Message in the text.
              throw new Exception("Unable to check client group. [" + EX.Message + "]", EX.InnerException);
          }
          finally
          {
              // Runs on the early returns too, so the pool is released on every exit.
              TM1ValPoolDestroy(hPool);
          }

          return false;
        }

        #endregion
    }
}
