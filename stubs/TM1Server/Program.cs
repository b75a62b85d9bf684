// Stand-in for a TM1 server, which can't be had here. It serves the server's REST API
// (OData v4 under /api/v1) on 127.0.0.1 from an in-memory planning model loaded from a JSON
// file, checks users by basic authentication, and keeps application and blob files in a
// folder. Running a process or chore records the run; TurboIntegrator is not rebuilt, and only a
// process that uses what Processes.cs runs (the data agent's export processes) is run.
//
//   mono TM1Server.exe [--port 8010] [--address 127.0.0.1] [--model model.json] [--files dir]
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace TM1Server
{
    /// <summary>The server running on its listener, until disposed.</summary>
    public class Host : IDisposable
    {
        private readonly HttpListener _listener;
        private readonly ManualResetEvent _stopped = new ManualResetEvent(false);

        public Server Server { get; private set; }
        public string Url { get; private set; }

        private Host(HttpListener listener, Server server, string url)
        {
            _listener = listener;
            Server = server;
            Url = url;
            Accept();
        }

        public static Host Start(string address, int port, string modelPath, string files)
        {
            Directory.CreateDirectory(files);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + ":" + port + "/");
            listener.Start();
            return new Host(listener, new Server(Model.Load(modelPath), files), "http://" + address + ":" + port + "/api/v1");
        }

        /// <summary>Waits for the next request without holding a thread.</summary>
        private void Accept()
        {
            try
            {
                _listener.BeginGetContext(result =>
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.EndGetContext(result);
                    }
                    catch (Exception)
                    {
                        _stopped.Set();
                        return;
                    }
                    Accept();
                    Server.Handle(context);
                }, null);
            }
            catch (Exception)
            {
                _stopped.Set();
            }
        }

        public void Wait()
        {
            _stopped.WaitOne();
        }

        public void Dispose()
        {
            _listener.Close();
            _stopped.Set();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = "127.0.0.1", modelPath = null, files = null;
            int port = 8010;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--address": address = args[i + 1]; break;
                    case "--model": modelPath = args[i + 1]; break;
                    case "--files": files = args[i + 1]; break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return 2;
                }
            }
            string here = AppDomain.CurrentDomain.BaseDirectory;
            modelPath = modelPath ?? Path.Combine(here, "model.json");
            files = files ?? Path.Combine(Path.GetTempPath(), "tm1server-files");

            using (Host host = Host.Start(address, port, modelPath, files))
            {
                Console.WriteLine("TM1 stand-in server listening on " + host.Url + " (files in " + files + ")");
                host.Wait();
            }
            return 0;
        }
    }
}
