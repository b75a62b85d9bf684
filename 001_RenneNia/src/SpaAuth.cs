/*
 * Plain data holders for signing in through a headless browser. AuthScriptData carries the
 * credentials, page selectors, proxy, timeout and script paths. ProcessStartInfo describes a
 * process to launch, with callbacks for its output and errors. HeadlessBrowserData pairs such
 * process settings with a script path and its arguments. None of these types has any logic.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace RenneNia
{
    public class AuthScriptData
    {
        public string UserAgent { get; set; }
        public string CamDispatchUri { get; set; }
        public string CamNamespace { get; set; }
        public string UsernameInputSelector { get; set; }
        public string PasswordInputSelector { get; set; }
        public string SigninBtnSelector { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public Proxy Proxy { get; set; }
        public bool Debug { get; set; }
        public string HeadlessBrowserPath { get; set; }
        public string ScriptPath { get; set; }
        public string ScriptArgs { get; set; }
        public int Timeout { get; set; }
        public string AuthScriptOutputFile { get; set; }
    }

    /// <summary>
    /// This class is declared in the RenneNia namespace, so inside that namespace the name resolves
    /// to it rather than to System.Diagnostics.ProcessStartInfo, even though that namespace is
    /// imported above.
    /// </summary>
    public class ProcessStartInfo
    {
        public Action<string> OutputDataReceived { get; set; }
        public Action<string> ErrorDataReceived { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string CurrentDirectory { get; set; }
        public string ExePath { get; set; }
        public string Arguments { get; set; }
        public int Timeout { get; set; }
        public bool EnableIOPipes { get; set; }
        public string OutputFile { get; set; }
        public bool RunAsUser { get; set; }
    }

    /// <summary>
    /// HeadlessBrowserData is a struct, but ProcessInfo holds a reference to a class, so copies of
    /// the struct share the same ProcessStartInfo object.
    /// </summary>
    public struct HeadlessBrowserData
    {
        public ProcessStartInfo ProcessInfo { get; set; }        
        public string ScriptPath { get; set; }
        public string ScriptArgs { get; set; }
    }
}
