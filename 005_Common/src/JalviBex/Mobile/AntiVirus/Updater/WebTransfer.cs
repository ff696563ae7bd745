namespace JalviBex.Mobile.AntiVirus.Updater
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Common;

    /// <summary>
    /// Moves the update files over HTTP, reporting the bytes received; can be paused, resumed and aborted.
    /// </summary>
    internal class WebTransfer : IDeviceLink
    {
        private const int ChunkSize = 4096;
        private ManualResetEvent resumed = new ManualResetEvent(true);
        private bool aborted;

        public event StatusChanged Progress;

        public void AddProgress(StatusChanged handler)
        {
            this.Progress += handler;
        }

        public void IsResumed(bool value)
        {
            if (value)
            {
                this.Resume();
            }
            else
            {
                this.Pause();
            }
        }

        public void Download(Uri address, WebHeaderCollection requestHeaders, out WebHeaderCollection responseHeaders, Stream output, bool allowRedirect)
        {
            this.Transfer(this.Open(address, requestHeaders, "GET", allowRedirect), out responseHeaders, output);
        }

        public void UploadForm(Uri address, WebHeaderCollection requestHeaders, string form, out WebHeaderCollection responseHeaders, Stream output, bool allowRedirect)
        {
            HttpWebRequest post = this.Open(address, requestHeaders, "POST", allowRedirect);
            byte[] body = Encoding.ASCII.GetBytes(form);
            post.ContentType = "application/x-www-form-urlencoded";
            post.ContentLength = body.Length;
            using (Stream stream = post.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            this.Transfer(post, out responseHeaders, output);
        }

        public void Pause()
        {
            this.resumed.Reset();
        }

        public void Resume()
        {
            this.aborted = false;
            this.resumed.Set();
        }

        public void Abort()
        {
            this.aborted = true;
            this.resumed.Set();
        }

        public void Dispose()
        {
            this.resumed.Close();
        }

        private HttpWebRequest Open(Uri address, WebHeaderCollection requestHeaders, string method, bool allowRedirect)
        {
            HttpWebRequest open = (HttpWebRequest)WebRequest.Create(address);
            open.Method = method;
            open.KeepAlive = false;
            open.AllowAutoRedirect = allowRedirect;
            open.MaximumAutomaticRedirections = 5;
            foreach (string name in requestHeaders)
            {
                if (!WebHeaderCollection.IsRestricted(name))
                {
                    open.Headers[name] = requestHeaders[name];
                }
            }
            return open;
        }

        /// <summary>
        /// Copies the response into the output chunk by chunk; LicenseCheckException once aborted.
        /// </summary>
        private void Transfer(HttpWebRequest sent, out WebHeaderCollection responseHeaders, Stream output)
        {
            using (WebResponse response = sent.GetResponse())
            {
                responseHeaders = response.Headers;
                using (Stream input = response.GetResponseStream())
                {
                    byte[] buffer = new byte[ChunkSize];
                    int total = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        total += read;
                        if (this.Progress != null)
                        {
                            this.Progress(this, new TransferProgressEventArgs(total));
                        }
                        this.resumed.WaitOne();
                        if (this.aborted)
                        {
                            throw new LicenseCheckException();
                        }
                    }
                }
            }
        }
    }
}
