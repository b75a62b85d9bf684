/*
 * Serves a page that opens TM1 Web for the session user by running a headless browser script.
 * Page_Load checks the params query value and the configured TM1Web URL, then builds an argument
 * string from the session's ESManager. That string holds the CAM dispatch URI, the redirect URL,
 * the credentials, the passport and any CAM cookies, and it is passed to application.js. The
 * script's output handler copies cookies found between marker lines onto the response and writes
 * the text between the content markers as UTF-8 HTML. Error output is written as a red label, and
 * the finally block ends the response.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using ESManager;
using RenneNia;

namespace ESWebService
{
  public partial class Application : System.Web.UI.Page
  {
    /// <summary>
    /// Read from the configuration when the page instance is created; an empty value stops the
    /// request with an error.
    /// </summary>
    private string _tm1WebUrl = Global.GetConfig().GetESConfig().TM1WebUrl;

    protected void Page_Load(object sender, EventArgs e)
    {
      try
      {
        string requestParams = HttpContext.Current.Request.QueryString.Get("params");
        if (string.IsNullOrEmpty(requestParams))
        {
          Response.Write(FormatError("Application parameters not specified"));
          return;
        }

        if (string.IsNullOrEmpty(_tm1WebUrl))
        {
          Response.Write(FormatError("TM1Web URL is unknown"));
          return;
        }

        var esManager = Global.ESSessionGet(HttpContext.Current, "", null, true).ESManager;
        Uri camUri = new Uri(esManager.TM1ApiNetManager.CAM_Dispatch_Uri);

        // The params value follows '#' in the UrlApi.jsp address, so a base URL U and params p
        // give U/UrlApi.jsp#p, which is then URL-encoded into the JSON.
        string redirectUri = string.Format("{0}/UrlApi.jsp#{1}", _tm1WebUrl, requestParams);
        // Quotes are written as \" so they survive being passed as a process argument. Only the
        // user name and password also go through JsonArgValue.
        StringBuilder json = new StringBuilder("{\\\"CamUri\\\":\\\"");
        json.Append(esManager.TM1ApiNetManager.CAM_Dispatch_Uri).Append("\\\",\\\"RedirectUri\\\":\\\"").Append(HttpUtility.UrlEncode(redirectUri)).Append("\\\",\\\"Username\\\":\\\"").Append(JsonArgValue(esManager.UserName)).Append("\\\",\\\"ServerName\\\":\\\"").Append(esManager.TM1ApiNetManager.ServerName).Append("\\\",\\\"CamPassport\\\":\\\"").Append(esManager.CAMPassport).Append("\\\",\\\"CamUriDomain\\\":\\\"").Append("." + camUri.Host).Append("\\\",\\\"Password\\\":\\\"").Append(JsonArgValue(esManager.Password));
        if(esManager.CAMAuthData.Cookies != null)
        {
          if(esManager.CAMAuthData.Cookies.Keys.Count > 0)
          {
              string del = "";
              StringBuilder cookies = new StringBuilder();
              // Cookies are joined as name=value pairs separated by ';', for example a=1;b=2.
              foreach (string key in esManager.CAMAuthData.Cookies.Keys)
              {
                  cookies.Append(del).Append(key).Append("=").Append(esManager.CAMAuthData.Cookies[key]);
                  del = ";";
              }
              json.Append("\\\",\\\"Cookies\\\":\\\"").Append(cookies);
          }
        }
        json.Append("\\\"}");
        ProcessStartInfo processInfo = new ProcessStartInfo();
        processInfo.ExePath = Resource.DefaultHeadlessBrowserName;
        processInfo.OutputDataReceived = (string s) =>
        {
            string respData = "";

            // Only output starting with "file:" carries data. With any other output respData stays
            // empty, so an empty body is written.
            if (s.Trim().StartsWith("file:"))
            {
                #region file response
                //newline is not allowed in process invoke args, all of the escape chatacters work except the new line = \n
                //so we will write the response to a file and then read it from this file. also there is a windows limit of 32K character in the command line.

                string filename = s.Replace("file:", "");

                // Everything from '#' onward is cut off to leave the file name, which is read from
                // the ESWeb data folder.
                int index = filename.IndexOf('#');        //used by sessionid instrumentation
                filename = filename.Substring(0, index); //used by sessionid instrumentation

                using (StreamReader sr = new StreamReader(Path.Combine(Utils.PathUtils.ESWebDataPath, filename)))
                {
                    respData = sr.ReadToEnd();
                }

                #endregion
            }

            //cookies
            string resp = "";
            string startMarker = "##cookies-start##";
            int preIndex = respData.IndexOf(startMarker);

            if (preIndex != -1)
            {
                String sCookies = respData.Substring(preIndex + startMarker.Length);
                String endMarker = "##cookies-end##";
                int postIndex = sCookies.IndexOf(endMarker);
                if (postIndex != -1)
                {
                    sCookies = sCookies.Substring(0, postIndex);

                    // Each cookie line has the form "name: N, value: V". The name is the text
                    // between "name: " (6 characters) and ", value: ", and the value is everything
                    // after that 9-character separator.
                    string[] lines = sCookies.Split(new char[] { '\r', '\n' });
                    foreach (string line in lines)
                    {
                        int pos1 = line.IndexOf("name: "); //name: JSESSIONID, value: 59D32512F8B869E17BD253AA9A602A5B

                        int pos2 = line.IndexOf(", value: ");
                        if ((pos1 != -1) && (pos2 != -1))
                        {
                            string sName = line.Substring(pos1 + 6, pos2 - (pos1 + 6)); //assuming no coma charcater (':') in the name

                            string sValueTemp = line.Substring(pos2 + 9);
                            string sValue = sValueTemp;
                            HttpCookie reqCookie = new HttpCookie(sName);
                            reqCookie.Value = sValue;

                            HttpContext.Current.Response.SetCookie(reqCookie);
                        }
                    }

                }
            }

            //content
            startMarker = "##content-start##";
            // Only the text between the content markers is sent, so if either marker is missing
            // the body is empty.
            preIndex = respData.IndexOf(startMarker);
            if (preIndex != -1)
            {
                respData = respData.Substring(preIndex + startMarker.Length);
                String endMarker = "##content-end##";
                int postIndex = respData.IndexOf(endMarker);
                if (postIndex != -1)
                {
                    resp = respData.Substring(0, postIndex);
                }
            }

            byte[] buf = Encoding.UTF8.GetBytes(resp);

            HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;
            HttpContext.Current.Response.ContentType = "text/html; charset=UTF-8";

            HttpContext.Current.Response.OutputStream.Write(buf, 0, buf.Length);
        };
        processInfo.ErrorDataReceived = (string s) =>
        {
          Response.Write(FormatError(s));
        };

        MiscUtils.RunHeadlessBrowserScript(new HeadlessBrowserData
        {
          ProcessInfo = processInfo,
          ScriptPath = Path.Combine(Utils.PathUtils.ESWebDataPath, "application.js"),
          ScriptArgs = json.ToString()
        });
      }
      finally
      {
        // Ends the response on every path, including the early returns for a missing params value
        // or URL.
        HttpContext.Current.Response.End();
      }
      
    }

    /// <summary>
    /// Returns null for a null response. The body is decoded and re-encoded with Encoding.Default
    /// around the path replacement.
    /// </summary>
    private byte[] GetResponseData(HttpWebResponse response, Utils.ReverseProxy proxy)
    {
      if (response == null)
        return null;

      byte[] respData = proxy.GetResponseStreamBytes(response);

      //must replace target server prefix in the response with the current one. Otherwise, it will call the target server directly omitting ESWebservice responsility to track sessions
      string text = Encoding.Default.GetString(respData);
      text = text.Replace("/tm1web/dwr", HttpContext.Current.Request.ApplicationPath + "/TM1Web/dwr");
      return Encoding.Default.GetBytes(text);
    }


    private static string JsonArgValue(string value)
    {
      if (value == null)
        return "";
      return value.Replace("\\", "\\u005c").Replace("\"", "\\u0022");
    }

    private string FormatError(string error)
    {
      return "<label style='color:Red;font-size:14px;font-weight:Bold'>" + error + "</label>";
    }
  }
}
