// Stand-in for TM1Web, the web application beside a TM1 server; it is not rebuilt. It listens
// where TM1WebHandler and Application.aspx look for TM1Web (the CAM host, on the default port:
// http://127.0.0.1/) and answers UrlApi.jsp, under any path, with a small page that shows the
// cam_passport cookie it received. Any other page is not found.
//
//   mono TM1Web.exe [--address 127.0.0.1] [--port 80]
using System;
using System.Net;
using System.Text;

namespace TM1Web
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = "127.0.0.1";
            int port = 80;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--address") address = args[i + 1];
                else if (args[i] == "--port") port = int.Parse(args[i + 1]);
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + ":" + port + "/");
            listener.Start();
            Console.WriteLine("TM1Web stand-in listening on http://" + address + ":" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerResponse response = context.Response;
                string page;
                if (context.Request.Url.AbsolutePath.EndsWith("/UrlApi.jsp", StringComparison.OrdinalIgnoreCase))
                {
                    Cookie passport = context.Request.Cookies["cam_passport"];
                    page = "<html><head><title>TM1Web</title></head><body><p>TM1Web UrlApi.jsp</p><p>cam_passport: "
                        + WebUtility.HtmlEncode(passport == null ? "" : passport.Value) + "</p></body></html>";
                    response.AppendHeader("Set-Cookie", "TM1WebSession=" + Guid.NewGuid().ToString("N") + "; Path=/");
                }
                else
                {
                    response.StatusCode = 404;
                    page = "<html><body>Not found</body></html>";
                }
                byte[] bytes = Encoding.UTF8.GetBytes(page);
                response.ContentType = "text/html; charset=utf-8";
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
        }
    }
}
