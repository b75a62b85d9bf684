// Stand-in for IBM Cognos Access Manager (CAM), the sign-in service that the TM1 stand-in names
// as its ClientCAMURI; Cognos itself is not rebuilt. At the address of that URI it signs a user
// of the TM1 stand-in's model on with user, password and namespace (h_CAM_action=logonAs, with
// CAMNamespace, CAMUsername and CAMPassword, in the query or a form) and hands out a passport as
// the cam_passport cookie; it tells the TM1 stand-in whose passport it is
// (h_CAM_action=validate&CAMPassport=...). Nothing else of Cognos.
//
//   mono CAM.exe [--model ../TM1Server/model.json]
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace CAM
{
    public static class Program
    {
        private static readonly ConcurrentDictionary<string, string> Passports = new ConcurrentDictionary<string, string>();

        public static int Main(string[] args)
        {
            string modelPath = args.Length == 2 && args[0] == "--model" ? args[1]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "TM1Server", "model.json");
            JObject model = JObject.Parse(File.ReadAllText(modelPath));
            var uri = new Uri((string)model["ClientCAMURI"]);
            string ns = (string)model["CAMNamespace"];
            var listener = new HttpListener();
            listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Console.WriteLine("CAM stand-in listening on " + uri + " (namespace " + ns + ")");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, model, ns);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
        }

        private static void Answer(HttpListenerContext context, JObject model, string ns)
        {
            NameValueCollection values = HttpUtility.ParseQueryString(context.Request.Url.Query);
            if (context.Request.HasEntityBody)
                using (var reader = new StreamReader(context.Request.InputStream))
                    values.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            HttpListenerResponse response = context.Response;
            string text;
            switch (values["h_CAM_action"])
            {
                case "logonAs":
                    JToken user = model["Users"].FirstOrDefault(u => String.Equals((string)u["Name"], values["CAMUsername"], StringComparison.OrdinalIgnoreCase)
                        && (string)u["Password"] == values["CAMPassword"]);
                    if (user == null || !String.Equals(values["CAMNamespace"], ns, StringComparison.OrdinalIgnoreCase))
                    {
                        response.StatusCode = 403;
                        text = "The provided credentials are invalid.";
                        break;
                    }
                    string passport = Guid.NewGuid().ToString("N");
                    Passports[passport] = (string)user["Name"];
                    response.AppendHeader("Set-Cookie", "cam_passport=" + passport + "; Path=/");
                    text = "<html><body>Signed on as " + (string)user["Name"] + ".</body></html>";
                    break;
                case "validate":
                    string name;
                    if (Passports.TryGetValue(values["CAMPassport"] ?? "", out name))
                        text = name;
                    else
                    {
                        response.StatusCode = 403;
                        text = "Unknown passport.";
                    }
                    break;
                default:
                    response.StatusCode = 400;
                    text = "Unknown action.";
                    break;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = text.StartsWith("<") ? "text/html; charset=utf-8" : "text/plain; charset=utf-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
