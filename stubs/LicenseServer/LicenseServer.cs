// Stand-in for the licence/activation server and the billing server that the subscription plug-in
// (and the Updater's licence check) send their requests to. It listens on 127.0.0.1; the port is its
// argument (default 8081), and the programs find it through their server address settings.
// Started as a program, it points the device's server address setting (the one the main program hands the
// subscription plug-in) at itself.
// Every licence or activation request is refused (401); every purchase (a path under /buy or
// /purchase) is answered unpaid (402). Each request is logged to the console.
using System;
using System.Net;
using System.Threading;
using Common;
using Devices;

namespace LicenseServer
{
    public sealed class LicenseServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private int requestCount;

        public LicenseServer(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        /// <summary>
        /// How many requests reached the server.
        /// </summary>
        public int RequestCount
        {
            get { return requestCount; }
        }

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8081;
            using (new LicenseServer(port))
            {
                SettingsStore settings = SettingsStore.GetInstance();
                settings.SetBackend(new NativeHandleApi());
                settings.Load();
                settings.ServerName = "http://127.0.0.1:" + port + "/activate";
                settings.Save();
                Console.WriteLine("Licence and billing stand-in on http://127.0.0.1:" + port + "/; server address = " + settings.ServerName);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (HttpListenerException)
            {
                return;
            }
            string path = context.Request.Url.AbsolutePath.ToLowerInvariant();
            bool purchase = path.StartsWith("/buy") || path.StartsWith("/purchase");
            context.Response.StatusCode = purchase ? 402 : 401;
            Interlocked.Increment(ref requestCount);
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + context.Response.StatusCode);
            context.Response.Close();
        }
    }
}
