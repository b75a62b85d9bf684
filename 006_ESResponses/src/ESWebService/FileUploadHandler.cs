/*
 * Saves each file posted in the request under the Forms folder of the web data directory, or under
 * a subfolder given by the Path query parameter. A file must have an extension. When the
 * AllowedUploadExt setting is non-empty, that extension must be one of its comma-separated
 * entries, and the resolved target must stay inside the Forms folder. The first failing file stops
 * the loop and its message is written as the response text; files saved before it remain on disk.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using ESWebService.Utils;
using System.Web.UI.HtmlControls;

namespace ESWebService
{
    public class FileUploadHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                for (int i = 0; i < context.Request.Files.Count; i++)
                {
                    HttpPostedFile hpf = context.Request.Files[i];
                    string fileExt = Path.GetExtension(hpf.FileName);
                    if (string.IsNullOrEmpty(fileExt))
                    {
                        throw new Exception("Unknown extension for file [" + hpf.FileName + "]");
                    }
                    // Removes the dot and lowercases the extension, so Report.XLSX gives xlsx,
                    // which is then compared with each list entry ignoring case.
                    fileExt = fileExt.Replace(".", "").ToLower();
                    string allowedExt = Global.WebSettings.GetAppSetting("AllowedUploadExt", "");

                    if (!string.IsNullOrEmpty(allowedExt))
                    {
                        bool found = false;
                        string[] ext = allowedExt.Split(',');
                        foreach (string s in ext)
                        {
                            if (s.ToLower() == fileExt.ToLower())
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            throw new Exception("File extension not allowed. File [" + hpf.FileName + "]");
                        }
                    }
                    var filePath = Path.Combine(PathUtils.ESWebDataPath, "Forms");
                    string folderPath = context.Request.QueryString.Get("Path");
                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        filePath = Path.Combine(filePath, folderPath);
                    }

                    // Only the file-name part of the posted name is kept, but the Path parameter
                    // can still contain .. segments, which the following check rejects once the
                    // full path is resolved.
                    filePath = Path.Combine(filePath, Path.GetFileName(hpf.FileName));
                    if (!IsUnderFolder(Path.Combine(PathUtils.ESWebDataPath, "Forms"), filePath))
                    {
                        throw new Exception("Invalid upload path. File [" + hpf.FileName + "]");
                    }
                    hpf.SaveAs(filePath);
                }
            }
            catch (Exception ex)
            {
                context.Response.Write(ex.Message);
            }
        }

        private static bool IsUnderFolder(string baseFolder, string path)
        {
            // Appending a separator to the root stops a sibling such as Forms2\x from passing as
            // being under Forms.
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsReusable
        {
            get
            {
                // False makes ASP.NET use a new handler instance for each request.
                return false;
            }
        }
    }
}
