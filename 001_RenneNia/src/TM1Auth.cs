/*
 * Constants and data shapes for authentication over HTTP. They describe a request, record a
 * response, wrap a headless-browser result together with its referer, and pair a passport with
 * cookies. They hold values only.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Script.Serialization;

namespace RenneNia
{
    public struct Constants
    {
        public static string AUTH_TYPE_CAM_PASSPORT_SAML_INTEGRATED = "CAMPassportSAML";
    }

    /// <summary>
    /// HTTPRequestInfo is a struct, but its CookieContainer, certificate collection and
    /// ExtraCookies list are references, so copies of a request share them.
    /// </summary>
    public struct HTTPRequestInfo
    {
        public string Url { get; set; }
        public string Method { get; set; }
        public string Referer { get; set; }
        public string UserAgent { get; set; }
        public string Proxy { get; set; }
        public string Payload { get; set; }
        public bool AllowAutoRedirect { get; set; }
        public bool Integrated { get; set; }
        public System.Net.CookieContainer CookieContainer { get; set; }
        public System.Security.Cryptography.X509Certificates.X509Certificate2Collection ClientCertificates { get; set; }
        public List<Tuple<string, string>> ExtraCookies { get; set; }
    }

    public class HTTPResponseInfo
    {
        public string RedirectUri { get; set; }
        public string Body { get; set; }
        public string PostData { get; set; }
        public string PostUri { get; set; }
        public int StatusCode { get; set; }
        public CookieContainer CookieContainer { get; set; }
        public List<Tuple<string, string>> ExtraCookies { get; set; }
    }

    public struct HeadlessBrowserResponseInfo
    {
        /// <summary>
        /// HTTPResponseInfo is a class, so copying this struct copies only the reference, and both
        /// copies point to the same response object.
        /// </summary>
        public HTTPResponseInfo HTTPResponseInfo { get; set; }
        public string Referer { get; set; }
    }

    public struct CAMAuthData
    {
        public string Passport { get; set; }
        public Dictionary<string, string> Cookies { get; set; }
    }
}
