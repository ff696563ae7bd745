using System;
using System.IO;
using System.Net;
using System.Text;

namespace Activation
{
    /// <summary>
    /// Sends a request to the licence or billing server and gives back the HTTP status, 0 when no
    /// server answers.
    /// </summary>
    internal static class ServerRequest
    {
        public static int Send(string url, string form)
        {
            if (string.IsNullOrEmpty(url))
            {
                return 0;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.KeepAlive = false;
                if (form != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(form);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode;
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                return response == null ? 0 : (int)response.StatusCode;
            }
            catch (UriFormatException)
            {
                return 0;
            }
        }

        /// <summary>
        /// The message for a refused request, as the Updater words the same answers.
        /// </summary>
        public static string MessageKey(int status)
        {
            switch (status)
            {
                case 401:
                    return "M.Error.CannotAuthenticate";
                case 402:
                    return "M.Error.SubscriptionExpired";
                case 403:
                    return "M.Error.UnableToTransferSubscription";
                default:
                    return "M.Error.ConnectionError";
            }
        }
    }
}
