/*
 * Serves the file or application named by the Path query parameter. A path that is an existing
 * file under the Forms folder is sent as a download. Otherwise the path is parsed as a TM1
 * application reference. A document application resolves either to a file, including ones under
 * the server's }Externals folder, which is downloaded, or to an HTTP address, which is shown in
 * the preview iframe and can be rewritten to go through the TM1Web proxy. Local applications are
 * downloaded. Errors appear in the page as HTML-encoded red labels, and unhandled exceptions go
 * through Page_Error, which shows them the same way.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ESObjects;
using ESUtils = ESWebService.Utils;
using RenneNia;
using System.IO;
using System.Text.RegularExpressions;

namespace ESWebService
{
    public partial class Form : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if(HttpContext.Current == null || HttpContext.Current.Request == null)
            {
                return;
            }
            var path = "";
            var folderPath = HttpContext.Current.Request.QueryString.Get("Path");

            if (string.IsNullOrEmpty(folderPath))
            {
                Response.Write(FormatError("Unable to render application. Path is not specified."));
                return;
            }
            var config = Global.ESSessionGet(HttpContext.Current, null, null).ESManager;
            var esConfig = Global.GetESConfig();

            string filePath = Path.Combine(ESUtils.PathUtils.ESWebDataPath, "Forms");
            filePath = Path.Combine(filePath, folderPath);
            // IsUnderFolder returns false for paths it cannot resolve, so such values fall through
            // to application parsing instead of throwing here.
            if (IsUnderFolder(Path.Combine(ESUtils.PathUtils.ESWebDataPath, "Forms"), filePath) && File.Exists(filePath))
            {
                try
                {
                    RenderFile(new FileInfo(filePath), esConfig);
                }
                catch (Exception ex)
                {
                    Response.Write(FormatError("Error occurred while rendering the file. " + ex.Message));
                }
            }
            else
            {
                ESApplicationType appType = ESApplicationType.None;
                path = ESManager.ESMgrWeb.PathParse(folderPath, out appType);


                if (string.IsNullOrEmpty(path) || appType == ESApplicationType.None)
                {
                    // Exceptions thrown in this method are not caught here; Page_Error writes
                    // their message into the page.
                    throw new Exception("Unable to resolve TM1 application uri. Initial path specified: " + folderPath);
                }

                if (appType == ESApplicationType.Document)
                {
                    var appsResp = config.TM1ServerApplications();
                    path = ESManager.ESMgrWeb.ResolveAppUri(config.TM1ConnectionGet(), appsResp.Results, esConfig.TM1WebUrl, path);
                    if (string.IsNullOrEmpty(path))
                    {
                        throw new Exception("Unable to resolve TM1 application uri. Initial path specified: " + folderPath);
                    }

                    string externalString = "}Externals\\";
                    bool tm1ExternalPath = path.StartsWith("TM1://") && path.Contains(externalString);

                    // Anything that is not an HTTP address, or any }Externals path, is treated as
                    // a file to download, so the iframe is hidden.
                    if (!path.ToLower().StartsWith("http") || tm1ExternalPath)
                    {
                        string errorMessage = "Unable to render file. File does not exist or no required permissions to access the file. ";
                        previewIframe.Visible = false;

                        if (tm1ExternalPath)
                        {
                            path = path.Substring(path.IndexOf(externalString));
                            path = Path.Combine(config.SystemDirectoryPathGet(), path);
                        }

                        if (!File.Exists(path))
                        {
                            Response.Write(FormatError(errorMessage + "File path: " + path));
                            return;
                        }
                        try
                        {
                            RenderFile(new FileInfo(path), esConfig);
                        }
                        catch (Exception ex)
                        {
                            Response.Write(FormatError("Error occurred while rendering the file. " + ex.Message));
                        }
                    }
                    else
                    {
                        if (Global.GetConfig().GetESConfig().UseTm1WebProxy)
                        {
                            var context = HttpContext.Current;
                            var prefix = $"{context.Request.Url.Scheme}://{context.Request.Url.Host}{context.Request.ApplicationPath}/TM1Web";
                            path = path.Replace(Global.GetConfig().GetESConfig().TM1WebUrl, prefix);
                        }

                        previewIframe.Attributes["src"] = path;
                    }
                }
                else if (appType == ESApplicationType.LocalApplication)
                {
                    try
                    {
                        RenderFile(new FileInfo(path), esConfig);
                    }
                    catch (Exception ex)
                    {
                        Response.Write(FormatError("Error occurred while rendering the file. " + ex.Message));
                    }
                }
            }
        }

        private void Page_Error(object sender, EventArgs e)
        {
            Exception exc = Server.GetLastError();
            Response.Write(FormatError(exc.Message));
            // Clearing the error stops ASP.NET from replacing the page with its default error
            // page.
            Server.ClearError();
        }

        private static bool IsUnderFolder(string baseFolder, string path)
        {
            try
            {
                // Same containment rule as the upload handler, but any failure to resolve a path
                // counts as being outside the folder.
                string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string FormatError(string error)
        {
            // HTML-encodes the message so that file paths or exception text in it are shown as
            // text, not markup.
            return "<label style='color:Red;font-size:14px;font-weight:Bold'>" + HttpUtility.HtmlEncode(error) + "</label>";
        }

        private void RenderFile(FileInfo fileInfo, ESObjects.ESConfig esConfig)
        {
            // Runs only when a list is configured; the file's extension with its leading dot must
            // occur in the lowercased list and must not be followed by a letter, digit or
            // underscore, so .xls does not match inside .xlsx.
            if (!string.IsNullOrEmpty(esConfig.AllowedUploadExtensions) && 
                (string.IsNullOrEmpty(fileInfo.Extension) ||
                 !Regex.IsMatch(esConfig.AllowedUploadExtensions.ToLower(), Regex.Escape(fileInfo.Extension.ToLower()) + @"(?![a-z0-9_])")))
            {
                Response.Write(FormatError("Unable to render file. File extension is not allowed."));
                return;
            }

            // octet-stream with an attachment disposition makes the browser download the file, and
            // the whole file is sent from offset 0 with a matching Content-Length.
            Response.ContentType = "application/octet-stream";
            Response.AddHeader("Content-Disposition", "attachment; filename=" + fileInfo.Name);
            Response.AddHeader("Content-Length", fileInfo.Length.ToString());
            Response.WriteFile(fileInfo.FullName, 0, fileInfo.Length);
        }
    }
}
