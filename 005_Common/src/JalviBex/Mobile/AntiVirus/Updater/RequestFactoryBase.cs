/*
 * Defines the six request kinds that each subclass must build, plus an abstract SendRequest.
 * CreateRequest is the public entry point: it maps a RequestKind to the matching protected factory
 * method. Callers create a request with it and then pass that request to SendRequest on the same
 * factory, which decides how to transmit it.
 */
using System.Windows.Forms;
using System.Net;

namespace JalviBex.Mobile.AntiVirus.Updater
{
  internal abstract class RequestFactoryBase
  {
    protected abstract HttpWebRequest CreatePrimaryRequest();
    protected abstract HttpWebRequest CreateSecondaryRequest();
    protected abstract HttpWebRequest CreateImsiRequest();
    protected abstract HttpWebRequest CreatePostImsiRequest();
    protected abstract HttpWebRequest CreateImeiRequest();
    protected abstract HttpWebRequest CreateCombinedRequest();

    /// <summary>
    /// Sends the request and writes the answer's body into the output.
    /// </summary>
    public abstract void SendRequest(HttpWebRequest request, out WebHeaderCollection responseHeaders, System.IO.Stream output);

    /// <summary>
    /// Each call builds a new request. A RequestKind value outside the six cases returns null
    /// instead of throwing, so callers must check for null.
    /// </summary>
    public HttpWebRequest CreateRequest(RequestKind requestKind)
    {
		HttpWebRequest result = null;
		RequestKind kind = requestKind;
		switch(kind) 
		{
			case RequestKind.Primary:
				result = this.CreatePrimaryRequest();
				break;
			case RequestKind.Secondary:
				result = this.CreateSecondaryRequest();
				break;
			case RequestKind.Imsi:
				result = this.CreateImsiRequest();
				break;
			case RequestKind.PostImsi:
				result = this.CreatePostImsiRequest();
				break;
			case RequestKind.Imei:
				result = this.CreateImeiRequest();
				break;
			case RequestKind.Combined:
				result = this.CreateCombinedRequest();
				break;
			default:
				result = null;
				break;
		}
		return result;
    }

    protected RequestFactoryBase()
    {
    }
  }
}
