/*
 * Talks to a TM1 server's REST API through HttpWebRequest and keeps the session state that this
 * needs. Configuration comes first (Initialize or ReadConfig). SetConnection then picks the
 * connection, copying it and filling its URL and type from the configured one, and
 * UpdateConnection swaps its credentials. Every call goes through Send, which adds an
 * Authorization header only while the cookie container holds no cookie for the URL, so the
 * server's session cookie carries the later calls. Emptying the container on a credential change,
 * a 401 or Disconnect makes the next call sign in again, and a static list of weak references lets
 * Shutdown reach every client still alive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ESObjects;
using EvviTix.ES.Managed;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneNia;

namespace EvviTix.ES
{
    /// <summary>
    /// The client of a TM1 server's REST API (OData v4 under /api/v1): it signs in with the
    /// connection's credentials, keeps the server's session cookie, and turns the answers into
    /// the ES objects its callers expect. It also writes the TM1 layer's log.
    /// </summary>
    public partial class TM1ODataNet
    {
        /// <summary>
        /// Weak references, so that this registry alone keeps no client from being collected; it is
        /// locked on every use because clients may be built on several threads.
        /// </summary>
        private static readonly List<WeakReference> Instances = new List<WeakReference>();

        private readonly LanguageNet _language;
        private readonly LoggerNet _logger;
        /// <summary>
        /// Runs from construction; WriteLog appends its elapsed milliseconds to each line, and
        /// ResetLogTimer starts it again from zero.
        /// </summary>
        private readonly Stopwatch _logTimer = Stopwatch.StartNew();
        private ConfigNet _config;
        private DataCacheNet _cache;
        private string _connectionName = ConfigNet.DefaultConnectionName;
        /// <summary>
        /// The connection read from the configuration; SetConnection takes the URL and connection
        /// type from it when the given connection leaves them empty.
        /// </summary>
        private TM1Connection _configured;
        /// <summary>
        /// The connection that requests use, always a private copy; it is null until SetConnection
        /// or UpdateConnection runs, and BaseUrl throws while it is null.
        /// </summary>
        private TM1Connection _connection;
        /// <summary>
        /// Holds the server's session cookie. It is replaced by an empty container when the
        /// connection or credentials change, on a 401 and on Disconnect, so the next Send signs in
        /// again with the Authorization header.
        /// </summary>
        private CookieContainer _cookies = new CookieContainer();
        /// <summary>
        /// Set only by SetConnection(TM1Connection) and cleared by Disconnect; UpdateConnection
        /// leaves it as it is, so IsConnected stays false until a connection is set.
        /// </summary>
        private bool _active;
        private LogInfo _logInfo;
        /// <summary>
        /// The request in flight, so that Abort, called from another thread, can cancel it; Send
        /// clears it in its finally block.
        /// </summary>
        private HttpWebRequest _current;

        public TM1ODataNet(LanguageNet language, LoggerNet logger)
        {
            _language = language;
            _logger = logger;
            lock (Instances)
            {
                // Entries of collected clients are pruned here, so the list grows only with the
                // clients that are alive.
                Instances.RemoveAll(w => !w.IsAlive);
                Instances.Add(new WeakReference(this));
            }
        }

        /// <summary>
        /// Signs every live client out of its server.
        /// </summary>
        public static void Shutdown()
        {
            List<TM1ODataNet> live;
            // The live clients are copied under the lock and signed out outside it, so a slow
            // sign-out holds up no constructor.
            lock (Instances)
                live = Instances.Select(w => w.Target as TM1ODataNet).Where(c => c != null).ToList();
            foreach (TM1ODataNet client in live)
            {
                // Errors are swallowed so that one failing client does not stop the others from
                // signing out.
                try { client.Disconnect(); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// TM1 compares names without regard to case (and to spaces, which this ignores too).
        /// </summary>
        public static int CompareStrings(string a, string b)
        {
            // Spaces are removed and null counts as empty before an ordinal, case-insensitive
            // compare: "My Cube" and "mycube" give 0, and null equals "".
            return String.Compare((a ?? "").Replace(" ", ""), (b ?? "").Replace(" ", ""), StringComparison.OrdinalIgnoreCase);
        }

        // ------------------------------------------------------------------ logging

        public void SetLogInfo(LogInfo info)
        {
            _logInfo = info;
        }

        public string GetConnectionName()
        {
            return _connectionName;
        }

        public bool IsTraceEnabled(AppSection section, LogLevel level)
        {
            return _logger != null && _logger.IsEnabled(section, level);
        }

        public void WriteLog(LogLevel level, AppSection section, string message, string details, int sourceLineNumber, string fileName, string function)
        {
            // Checked before anything is formatted, so a disabled level costs no string work.
            if (_logger == null || !_logger.IsEnabled(section, level))
                return;
            var line = new StringBuilder();
            // The prefix appears only after SetLogInfo; a line then reads like "[S1|admin|7]
            // Opened cube (Cubes.cs:42 Open, +15 ms)".
            if (_logInfo != null)
                line.AppendFormat("[{0}|{1}|{2}] ", _logInfo.SessionID, _logInfo.TM1UserName, _logInfo.ThreadID);
            line.Append(message);
            if (!String.IsNullOrEmpty(details))
                line.Append(" ").Append(details);
            line.AppendFormat(" ({0}:{1} {2}, +{3} ms)", fileName, sourceLineNumber, function, _logTimer.ElapsedMilliseconds);
            _logger.Write(level, section, line.ToString());
        }

        public void ResetLogTimer()
        {
            _logTimer.Restart();
        }

        /// <summary>
        /// Internal messages go out without the session prefix, source location or timer that
        /// WriteLog adds.
        /// </summary>
        private void Log(LogLevel level, AppSection section, string message)
        {
            if (_logger != null && _logger.IsEnabled(section, level))
                _logger.Write(level, section, message);
        }

        // ------------------------------------------------------------------ configuration and connection

        public void Initialize(ConfigNet config, DataCacheNet cache, string connectionName)
        {
            _cache = cache;
            // A null or empty name falls back to the default connection name.
            _connectionName = String.IsNullOrEmpty(connectionName) ? ConfigNet.DefaultConnectionName : connectionName;
            ReadConfig(config);
        }

        public void ReadConfig(ConfigNet config)
        {
            _config = config;
            TM1Connection connection = config.GetESConfig().TM1Connection;
            // A configuration without a TM1 connection keeps the previously configured one.
            if (connection != null)
                _configured = connection;
        }

        /// <summary>
        /// Uses this connection from now on; settings it leaves empty (the server's URL) come
        /// from the configured connection. It signs in on the next request.
        /// </summary>
        public void SetConnection(TM1Connection connection)
        {
            if (connection == null)
                return;
            // A copy of its own: a session's credentials never reach the caller's connection.
            connection = Copy(connection);
            // With nothing configured yet, the first connection set (already a copy) becomes the
            // source of defaults for later calls.
            if (_configured == null)
                _configured = connection;
            // Only the URL and the connection type are filled in from the configured connection;
            // an empty proxy, AuthType or credential stays empty.
            if (String.IsNullOrEmpty(connection.ODATAUrl) && _configured != null)
                connection.ODATAUrl = _configured.ODATAUrl;
            if (String.IsNullOrEmpty(connection.ConnectionType) && _configured != null)
                connection.ConnectionType = _configured.ConnectionType;
            _connection = connection;
            // Dropping the old cookies ends reuse of the previous session, so the first request
            // signs in with this connection's credentials.
            _cookies = new CookieContainer();
            _active = true;
        }

        /// <summary>
        /// Uses the named connection of the configuration.
        /// </summary>
        public void SetConnection(string connectionName)
        {
            if (_config == null)
                throw new InvalidOperationException("No configuration to take connection [" + connectionName + "] from.");
            // The name is set on the configuration before its TM1Connection is read. If that
            // connection is null, SetConnection returns at once and the previous _connection stays
            // in use.
            _config.SetConnectionName(connectionName);
            _connectionName = connectionName;
            _configured = _config.GetESConfig().TM1Connection;
            SetConnection(_configured);
        }

        public void UpdateConnection(string userName, string password, string camNamespace, string camPassport)
        {
            // Without a current connection, the credentials go onto a copy of the configured one
            // or onto an empty one; otherwise the current copy is changed in place.
            if (_connection == null)
                _connection = Copy(_configured) ?? new TM1Connection();
            _connection.UserName = userName;
            _connection.Password = password;
            _connection.CamNamespace = camNamespace;
            _connection.CamPassport = camPassport;
            // A new container forces the next request to sign in with these credentials.
            _cookies = new CookieContainer();
        }

        private static TM1Connection Copy(TM1Connection connection)
        {
            // A deep copy by a JSON round trip: members that Json.NET does not serialize keep
            // their default values in the copy.
            return connection == null ? null : JsonConvert.DeserializeObject<TM1Connection>(JsonConvert.SerializeObject(connection));
        }

        public void Abort()
        {
            // Read once into a local, because Send may set the field to null on another thread
            // between the check and the call.
            HttpWebRequest request = _current;
            if (request != null)
                request.Abort();
        }

        public void Disconnect()
        {
            // Sign-out is tried only when some cookie is held, that is, when a session may exist;
            // a failure is logged, and the client is marked inactive and its cookies dropped in
            // any case.
            if (_active && _connection != null && _cookies.Count > 0)
            {
                try { Send("POST", "ActiveSession/tm1.Close", null); }
                catch (Exception e) { Log(LogLevel.Warning, AppSection.Connections, "Sign-out failed: " + e.Message); }
            }
            _active = false;
            _cookies = new CookieContainer();
        }

        /// <summary>
        /// Whether a connection is set and the server accepts its credentials.
        /// </summary>
        public bool IsConnected()
        {
            // Without a URL, no request is made.
            if (!_active || _connection == null || String.IsNullOrEmpty(_connection.ODATAUrl))
                return false;
            try
            {
                // Any request failure, a refused sign-in as much as an unreachable server, makes
                // the answer false.
                Get("ActiveSession");
                return true;
            }
            catch (Exception e)
            {
                Log(LogLevel.Info, AppSection.Connections, "Not connected: " + e.Message);
                return false;
            }
        }

        // ------------------------------------------------------------------ HTTP

        private string BaseUrl
        {
            get
            {
                if (_connection == null || String.IsNullOrEmpty(_connection.ODATAUrl))
                    throw new InvalidOperationException("No TM1 REST URL is configured for the connection.");
                string url = _connection.ODATAUrl.TrimEnd('/');
                return url.EndsWith("/api/v1", StringComparison.OrdinalIgnoreCase) ? url : url + "/api/v1";
            }
        }

        private string Authorization()
        {
            TM1Connection c = _connection;
            // The checks run in order. AuthType "CAMPassport" with a passport sends that passport.
            // Any type starting with "cam", or a namespace with a type other than "basic", sends
            // user:password:namespace in base64. All else is Basic, so "campassport" without a
            // passport falls to the namespace form.
            string type = (c.AuthType ?? "").ToLowerInvariant();
            if (type.StartsWith("campassport") && !String.IsNullOrEmpty(c.CamPassport))
                return "CAMPassport " + c.CamPassport;
            if (type.StartsWith("cam") || !String.IsNullOrEmpty(c.CamNamespace) && type != "basic")
                return "CAMNamespace " + Convert.ToBase64String(Encoding.UTF8.GetBytes(c.UserName + ":" + c.Password + ":" + c.CamNamespace));
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes((c.UserName ?? "") + ":" + (c.Password ?? "")));
        }

        /// <summary>
        /// Quotes a name as an OData key: Cubes('It''s').
        /// </summary>
        protected static string Key(string name)
        {
            // Quotes are doubled before the name is percent-encoded, so the name stays one URL
            // segment: "My Cube" becomes "('My%20Cube')".
            return "('" + Uri.EscapeDataString((name ?? "").Replace("'", "''")) + "')";
        }

        protected static string HierarchyPath(string dimName)
        {
            // The path addresses the hierarchy that has the dimension's own name.
            return "Dimensions" + Key(dimName) + "/Hierarchies" + Key(dimName);
        }

        protected JToken Get(string path)
        {
            return Parse(Send("GET", path, null));
        }

        protected JToken Post(string path, JToken body)
        {
            // A null body is sent as none at all, and Send then sets Content-Length 0; Patch needs
            // a body.
            return Parse(Send("POST", path, body == null ? null : Encoding.UTF8.GetBytes(body.ToString(Formatting.None))));
        }

        protected JToken Patch(string path, JToken body)
        {
            return Parse(Send("PATCH", path, Encoding.UTF8.GetBytes(body.ToString(Formatting.None))));
        }

        protected void Delete(string path)
        {
            Send("DELETE", path, null);
        }

        /// <summary>
        /// Only 404 counts as absent; any other failure is still thrown.
        /// </summary>
        protected bool Exists(string path)
        {
            try
            {
                Send("GET", path, null);
                return true;
            }
            catch (TM1RestException e) when (e.StatusCode == 404)
            {
                return false;
            }
        }

        /// <summary>
        /// An empty answer gives null. JSON objects and arrays are parsed, and other text is
        /// wrapped as a string value, so "42" becomes the string "42".
        /// </summary>
        private static JToken Parse(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            string text = Encoding.UTF8.GetString(data).Trim();
            return text.StartsWith("{") || text.StartsWith("[") ? JToken.Parse(text) : new JValue(text);
        }

        /// <summary>
        /// Sends one request, signing in when no session is held; a failure throws with the
        /// server's message.
        /// </summary>
        protected byte[] Send(string method, string path, byte[] body, string contentType = "application/json; charset=utf-8")
        {
            // The path is appended as given, so callers must escape names in it, as Key does.
            string url = BaseUrl + "/" + path;
            Log(LogLevel.Trace, AppSection.ServerRequests, method + " " + url);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.CookieContainer = _cookies;
            request.Accept = "application/json";
            request.Headers["TM1-SessionContext"] = "Back end";
            // Credentials go only with a request that has no cookie for this URL; once the
            // server's session cookie is stored, later requests use the session.
            if (_cookies.GetCookies(new Uri(url)).Count == 0)
                request.Headers["Authorization"] = Authorization();
            if (!String.IsNullOrEmpty(_connection.Proxy))
                request.Proxy = new WebProxy(_connection.Proxy);
            // A POST or PATCH without a body gets an explicit Content-Length of 0; GET and DELETE
            // send no body header.
            if (body != null)
            {
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            else if (method != "GET" && method != "DELETE")
                request.ContentLength = 0;
            // Set before GetResponse so that Abort can reach a request that is still waiting.
            _current = request;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var buffer = new MemoryStream())
                {
                    // The whole answer is buffered in memory before it is returned.
                    response.GetResponseStream().CopyTo(buffer);
                    Log(LogLevel.Debug, AppSection.ServerResponses, (int)response.StatusCode + " " + url);
                    return buffer.ToArray();
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse failed)
            {
                // Only failures that carry an HTTP response reach here; timeouts, name failures
                // and aborts leave Send as plain WebExceptions.
                int status = (int)failed.StatusCode;
                string message;
                using (failed)
                using (var reader = new StreamReader(failed.GetResponseStream()))
                    message = reader.ReadToEnd();
                try
                {
                    // A body like {"error":{"message":"Cube not found"}} yields "Cube not found";
                    // text that is not JSON, or has no such message, is kept whole.
                    message = (string)JObject.Parse(message)["error"]?["message"] ?? message;
                }
                catch (JsonException)
                {
                }
                // After a 401 the session is dropped, so the next Send sends the Authorization
                // header again.
                if (status == 401)
                    _cookies = new CookieContainer();
                Log(LogLevel.Error, AppSection.ServerResponses, status + " " + url + ": " + message);
                throw new TM1RestException(status, method + " " + path + " failed (" + status + "): " + message);
            }
            finally
            {
                _current = null;
            }
        }

        protected static IEnumerable<JToken> Values(JToken answer)
        {
            // Collection answers carry their items under "value"; a null answer or one without
            // that array yields an empty sequence.
            return answer?["value"] as JArray ?? (IEnumerable<JToken>)new JToken[0];
        }

        protected static bool IsControlObject(string name)
        {
            // True for names that start with "}", as in "}Clients"; null gives false.
            return name != null && name.StartsWith("}");
        }
    }

    /// <summary>
    /// A request that the TM1 server refused, with its HTTP status.
    /// </summary>
    public class TM1RestException : Exception
    {
        public TM1RestException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// The HTTP status the server answered with; Exists treats 404 as absent.
        /// </summary>
        public int StatusCode { get; private set; }
    }
}
