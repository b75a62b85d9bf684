/*
 * Relays the current ASP.NET request to one remote URL and helps copy the reply back. A caller
 * builds the outgoing request with GetRequest and sends it with GetResponse, which answers the
 * client with 404 and gives null on a WebException. It then reads the body with
 * GetResponseStreamBytes and copies cookies with SetContextCookies; that last step relies on
 * GetRequest having set a CookieContainer, without which the response carries no parsed cookies.
 */
using System;
using System.Net;
using System.IO;
using System.Web;

namespace ESWebService.Utils
{

    class ReverseProxy
    {
        private string _remoteUrl = null;
        private HttpContext _context;
        public ReverseProxy(HttpContext context, string remoteUri)
        {
            _context = context;
            _remoteUrl = remoteUri;

            // These ServicePointManager settings are static, so each construction changes them for
            // every later outgoing request in the application domain, not only for this proxy.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        }

        public string RemoteUrl { get { return _remoteUrl; } }

        public HttpWebRequest GetRequest()
        {
            CookieContainer cookieContainer = new CookieContainer();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_remoteUrl);
            request.Method = _context.Request.HttpMethod;
            request.UserAgent = _context.Request.UserAgent;
            request.KeepAlive = true;
            request.CookieContainer = cookieContainer;

            for (int i = 0; i < _context.Request.Cookies.Count; i++)
            {
                HttpCookie cookieFromRequest = _context.Request.Cookies[i];
                Cookie cookie = new Cookie(
                    cookieFromRequest.Name,
                    cookieFromRequest.Value);

                // Each incoming cookie is rebound to the remote host so the container sends it
                // with the request to the remote URL, whatever domain it had before.
                cookie.Domain = new Uri(_remoteUrl).Host;
                cookie.Expires =
                    cookieFromRequest.Expires;
                cookie.HttpOnly =
                    cookieFromRequest.HttpOnly;
                cookie.Path =
                    cookieFromRequest.Path;
                cookie.Secure =
                    cookieFromRequest.Secure;

                cookieContainer.Add(cookie);
            }

            // Only a POST has its body copied; the whole input is read with one Read call, and
            // ContentLength is set before the request stream is opened, as HttpWebRequest
            // requires.
            if (request.Method.Equals("POST"))
            {
                Stream input = _context.Request.InputStream;
                byte[] buffer = new byte[_context.Request.InputStream.Length];

                input.Read(buffer, 0, (int)_context.Request.InputStream.Length);

                request.ContentType = _context.Request.ContentType;
                request.ContentLength = buffer.Length;

                Stream output = request.GetRequestStream();
                output.Write(buffer, 0, buffer.Length);
                output.Close();
            }

            return request;
        }

        public HttpWebResponse GetResponse(HttpWebRequest request)
        {
            HttpWebResponse response;
            try
            {
                // HttpWebRequest throws WebException for error statuses as well as network
                // failures, so a remote 401 or 500 also reaches the client as 404.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException)
            {
                _context.Response.StatusCode = 404;
                _context.Response.StatusDescription = "Page Not Found";
                _context.Response.Write("Page not found");
                _context.Response.End();
                return null;
            }
            return response;
        }

        public byte[] GetResponseStreamBytes(HttpWebResponse response)
        {
            const int size = 256;
            byte[] buffer = new byte[size];
            byte[] responseBytes;

            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            using (System.IO.Stream responseStream = response.GetResponseStream())
            {
                // Copies in 256-byte chunks until Read returns 0; when each read fills the buffer,
                // a 600-byte body takes reads of 256, 256, 88 and then 0.
                int count = responseStream.Read(buffer, 0, size);

                while (count > 0)
                {
                    memoryStream.Write(buffer, 0, count);
                    count = responseStream.Read(buffer, 0, size);
                }

                responseBytes = memoryStream.ToArray();

            }
            return responseBytes;
        }

        public void SetContextCookies(HttpWebResponse response)
        {
            // Existing outgoing cookies are cleared first, and only name, value, expiry, HttpOnly
            // and Secure are copied, so domain and path take HttpCookie defaults.
            _context.Response.Cookies.Clear();
            foreach (Cookie cookie in response.Cookies)
            {
                HttpCookie newCookie = new HttpCookie(
                    cookie.Name,
                    cookie.Value);

                newCookie.Expires = cookie.Expires;
                newCookie.HttpOnly = cookie.HttpOnly;
                newCookie.Secure = cookie.Secure;

                _context.Response.Cookies.Add(newCookie);
            }
        }
    }
}
