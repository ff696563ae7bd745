// Stand-in for the update server (and the licence server behind the same address) that the Updater reaches
// through its MirrorUrl setting. It listens on 127.0.0.1 and answers every request with the file of the same
// path from the folder it is given (the avupdate XML, the operator settings, the database, the CAB); a request
// it has no file for gets 404. A licence confirmation (a request carrying NEW_KEY) is always refused with 401.
// Started as a program, it points the device's MirrorUrl setting at its avupdate.xml:
//   mono bin/UpdateServer.exe <folder> [port]
using System;
using System.IO;
using System.Net;
using System.Threading;
using Common;
using Devices;

namespace UpdateServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly Thread thread;

        /// <summary>Whether each request is also written to the console.</summary>
        public bool Echo;

        /// <summary>Requests answered so far, one line each: method, path and query.</summary>
        public readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();

        public Server(string folder, int port)
        {
            this.folder = folder;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string line = request.HttpMethod + " " + request.Url.AbsolutePath + request.Url.Query;
            lock (Log) Log.Add(line);
            if (Echo)
            {
                Console.WriteLine(line);
            }
            new StreamReader(request.InputStream).ReadToEnd();
            string path = Path.Combine(folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
            HttpListenerResponse response = context.Response;
            if (request.QueryString["NEW_KEY"] != null)
            {
                response.StatusCode = 401;
            }
            else if (File.Exists(path))
            {
                byte[] body = File.ReadAllBytes(path);
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
            response.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            using (Server server = new Server(args[0], port))
            {
                server.Echo = true;
                SettingsStore settings = SettingsStore.GetInstance();
                settings.SetBackend(new NativeHandleApi());
                settings.Load();
                settings.MirrorUrl = new Uri("http://127.0.0.1:" + port + "/avupdate.xml");
                settings.Save();
                Console.WriteLine("MirrorUrl = " + settings.MirrorUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
