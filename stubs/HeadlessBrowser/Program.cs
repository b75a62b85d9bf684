// Stand-in for the headless browser (phantomjs) that the web service and ESMgrWin run on their
// scripts; a browser, with its rendering, is not rebuilt. It runs the JavaScript file it is
// given (through Jint) with the members of phantomjs that the project's scripts use:
// require('system').args, require('fs').write, require('webpage').create() with open (a GET,
// or a POST of its data), content and cookies, phantom.addCookie and phantom.exit, and
// console.log. A page is fetched as it is: no rendering and none of its own scripts. Cookies
// go with each request to the hosts of their domain.
//
//   phantomjs.exe <script> [arguments...]   (the launcher beside this file runs it with Mono)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using Newtonsoft.Json;

namespace HeadlessBrowser
{
    public class Browser
    {
        private readonly Engine _engine;
        private readonly List<KeyValuePair<string, Cookie>> _cookies = new List<KeyValuePair<string, Cookie>>();

        public Browser(Engine engine)
        {
            _engine = engine;
        }

        public JsValue Json(object value)
        {
            return new JsonParser(_engine).Parse(JsonConvert.SerializeObject(value));
        }

        public void addCookie(JsValue cookie)
        {
            var o = cookie.AsObject();
            Func<string, string> text = key => o.Get(key).IsUndefined() ? "" : o.Get(key).ToString();
            AddCookie(text("domain"), text("name"), text("value"));
        }

        private void AddCookie(string domain, string name, string value)
        {
            domain = domain.TrimStart('.');
            _cookies.RemoveAll(c => c.Value.Name == name && c.Key == domain);
            _cookies.Add(new KeyValuePair<string, Cookie>(domain, new Cookie(name, value)));
        }

        public void exit(int code)
        {
            Console.Out.Flush();
            Environment.Exit(code);
        }

        /// <summary>The cookies that go to a host: those of its domain or of no domain.</summary>
        public List<Cookie> CookiesFor(string host)
        {
            return _cookies.Where(c => c.Key == "" || host.EndsWith(c.Key, StringComparison.OrdinalIgnoreCase)).Select(c => c.Value).ToList();
        }

        public void SetCookie(string host, string header)
        {
            string pair = header.Split(';')[0];
            int eq = pair.IndexOf('=');
            if (eq > 0)
                AddCookie(host, pair.Substring(0, eq).Trim(), pair.Substring(eq + 1).Trim());
        }
    }

    public class Page
    {
        private readonly Engine _engine;
        private readonly Browser _browser;
        private Uri _url;

        public Page(Engine engine, Browser browser)
        {
            _engine = engine;
            _browser = browser;
        }

        public string content { get; private set; } = "";

        public JsValue cookies
        {
            get { return _browser.Json(_url == null ? new object[0] : _browser.CookiesFor(_url.Host).Select(c => new { name = c.Name, value = c.Value }).ToArray()); }
        }

        /// <summary>open(url, callback) or open(url, settings, callback); the callback gets "success" or "fail".</summary>
        public void open(string url, JsValue callback)
        {
            open(url, JsValue.Undefined, callback);
        }

        public void open(string url, JsValue settings, JsValue callback)
        {
            _url = new Uri(url);
            string status = "success";
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(_url);
                request.Headers[HttpRequestHeader.Cookie] = String.Join("; ", _browser.CookiesFor(_url.Host).Select(c => c.Name + "=" + c.Value));
                if (settings.IsObject() && settings.AsObject().Get("operation").ToString().Equals("POST", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] data = Encoding.UTF8.GetBytes(settings.AsObject().Get("data").ToString());
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (Stream body = request.GetRequestStream())
                        body.Write(data, 0, data.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                {
                    foreach (string header in response.Headers.GetValues("Set-Cookie") ?? new string[0])
                        _browser.SetCookie(_url.Host, header);
                    using (var reader = new StreamReader(response.GetResponseStream()))
                        content = reader.ReadToEnd();
                }
            }
            catch (WebException)
            {
                status = "fail";
            }
            _engine.Invoke(callback, status);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var engine = new Engine();
            var browser = new Browser(engine);
            var modules = new Dictionary<string, object>
            {
                ["system"] = new { args = browser.Json(args) },
                ["fs"] = new { write = new Action<string, string, string>((path, text, mode) => { if (mode == "a") File.AppendAllText(path, text); else File.WriteAllText(path, text); }) },
                ["webpage"] = new { create = new Func<Page>(() => new Page(engine, browser)) }
            };
            engine.SetValue("phantom", browser);
            engine.SetValue("console", new { log = new Action<object>(text => Console.WriteLine(text)) });
            engine.SetValue("require", new Func<string, object>(name => modules[name]));
            try
            {
                engine.Execute(File.ReadAllText(args[0]));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }
    }
}
