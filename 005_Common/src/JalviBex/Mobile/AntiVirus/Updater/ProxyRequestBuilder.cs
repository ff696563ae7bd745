/*
 * Builds the updater's HTTP requests so that they go to a configured proxy instead of straight to
 * the service. Each override asks the DefaultRequestFactory base for a request aimed at the proxy
 * URI, then attaches a fresh header set. The fsmspTargetUrl header names the real target, and two
 * headers identify the device. The overrides differ only in the base builder they call and in the
 * value they put in fsmspTargetUrl.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
    using Common;
    using System.Net;

    internal class ProxyRequestBuilder : DefaultRequestFactory
    {
        private string proxyUri;

        public ProxyRequestBuilder(UpdateController controller) : base(controller)
        {
            // Read once when the builder is created. Every request built afterwards uses this
            // value as its base address.
            this.proxyUri = FeatureFlags.Instance().GetString("Configuration/MobileServicePlatform/Protocol/RequestProvider/Tim/ProxyUri");
        }

        protected override HttpWebRequest CreatePrimaryRequest()
        {
            // The real destination, the controller's current ServiceUrl, goes in a header.
            // ServiceUrl itself depends on the activation state at the moment the request is
            // built.
            HttpWebRequest request = base.BuildRequestUrl(this.proxyUri);
            WebHeaderCollection headers = new WebHeaderCollection();
            headers.Add("fsmspTargetUrl", base.Controller.ServiceUrl.ToString());
            headers.Add("Imei-Code", PhoneIdentity.DeviceId());
            headers.Add("Imsi-Code", SystemIdentity.IsEvaluation());
            // Assigning a new collection replaces any headers the base builder set on the request,
            // so only these three are sent.
            request.Headers = headers;
            return request;
        }

        protected override HttpWebRequest CreateSecondaryRequest()
        {
            HttpWebRequest request = base.BuildSecondaryUrl(this.proxyUri);
            WebHeaderCollection headers = new WebHeaderCollection();
            // For this request the target header carries the software file name from the last
            // parsed UpdateInfo rather than a URL.
            headers.Add("fsmspTargetUrl", base.Controller.Info.SoftwareFileName);
            headers.Add("Imei-Code", PhoneIdentity.DeviceId());
            headers.Add("Imsi-Code", SystemIdentity.IsEvaluation());
            request.Headers = headers;
            return request;
        }

        protected override HttpWebRequest CreateImsiRequest()
        {
            HttpWebRequest request = base.BuildImsiUrl(this.proxyUri);
            WebHeaderCollection headers = new WebHeaderCollection();
            // Needs Info.OperatorConfigUrl to be set. UpdateInfo.Load leaves it null when the
            // response has no op_id element, and calling ToString on null throws here.
            headers.Add("fsmspTargetUrl", base.Controller.Info.OperatorConfigUrl.ToString());
            headers.Add("Imei-Code", PhoneIdentity.DeviceId());
            headers.Add("Imsi-Code", SystemIdentity.IsEvaluation());
            request.Headers = headers;
            return request;
        }

        protected override HttpWebRequest CreatePostImsiRequest()
        {
            HttpWebRequest request = base.BuildPostImsiUrl(this.proxyUri);
            WebHeaderCollection headers = new WebHeaderCollection();
            headers.Add("fsmspTargetUrl", base.Controller.Info.OperatorConfigUrl.ToString());
            headers.Add("Imei-Code", PhoneIdentity.DeviceId());
            headers.Add("Imsi-Code", SystemIdentity.IsEvaluation());
            request.Headers = headers;
            return request;
        }

        protected override HttpWebRequest CreateImeiRequest()
        {
            HttpWebRequest request = base.BuildImeiUrl(this.proxyUri);
            WebHeaderCollection headers = new WebHeaderCollection();
            // For this request the target header carries the database file name from the parsed
            // UpdateInfo.
            headers.Add("fsmspTargetUrl", base.Controller.Info.DatabaseFileName);
            headers.Add("Imei-Code", PhoneIdentity.DeviceId());
            headers.Add("Imsi-Code", SystemIdentity.IsEvaluation());
            request.Headers = headers;
            return request;
        }

        protected override HttpWebRequest CreateCombinedRequest()
        {
            // Both identity lookups run before the request is built; the OrThrow helpers throw
            // rather than return an empty value.
            HttpWebRequest request = base.BuildDeviceRequest(DefaultRequestFactory.GetImsiOrThrow(), DefaultRequestFactory.GetImeiOrThrow(), this.proxyUri);
            WebHeaderCollection headers = new WebHeaderCollection();
            headers.Add("fsmspTargetUrl", base.Controller.ServiceUrl.ToString());
            headers.Add("Imei-Code", PhoneIdentity.DeviceId());
            headers.Add("Imsi-Code", SystemIdentity.IsEvaluation());
            request.Headers = headers;
            return request;
        }
    }
}
