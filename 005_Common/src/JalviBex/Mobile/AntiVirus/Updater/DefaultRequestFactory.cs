/*
 * Builds the HttpWebRequest objects the updater uses for each kind of server call, and sends them
 * through the controller's transfer object. The base class's CreateRequest dispatches to one of
 * the Create overrides here. Each override takes a base URL from the controller (service URL,
 * software file name, operator config URL or database file name) and passes it to a matching Build
 * method, which appends product id, settings-store values and device identifiers as a query
 * string. For POST requests the parameters stay in the URL, and SendRequest strips the leading "?"
 * and posts that query as the form body; all other requests are sent as downloads.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using System.IO;
using System.Globalization;
using Common;

namespace JalviBex.Mobile.AntiVirus.Updater
{
  internal class DefaultRequestFactory : RequestFactoryBase
  {
    /// <summary>
    /// Provides every base URL, the product id and versions, and the transfer object used by
    /// SendRequest; it is set once by the constructor.
    /// </summary>
    private UpdateController controller;
    /// <summary>
    /// This is a copy of the tracing flag taken at construction, so a later change to that flag
    /// does not affect a factory that already exists.
    /// </summary>
    private Boolean clientTypeEnabled;

    public DefaultRequestFactory(UpdateController l)
    {
      // All six builders read this stored value to decide whether to append CLIENT_TYPE=1.
      this.ClientTypeEnabled = FeatureFlags.LoggingFlags.IsTracingEnabled;
      this.controller = l;
    }

    protected UpdateController Controller
    {
      get { return this.controller; }
    }

    protected override HttpWebRequest CreatePrimaryRequest()
    {
      // The primary request is a POST to the service URL and is the only request that carries the
      // NEW_KEY license parameter.
      HttpWebRequest result = this.BuildRequestUrl(this.controller.ServiceUrl.ToString());
      return result;
    }

    /// <summary>
    /// Here the base URL must not already contain a query, because this method inserts the "?"
    /// itself, giving s?PLATFORM=...&amp;KEY=...; the other single-purpose builders put the "?" at
    /// the start of their own query instead.
    /// </summary>
    protected HttpWebRequest BuildRequestUrl(String s)
    {
      UpdateInfo platform = this.controller.Info;
      SettingsStore settings = SettingsStore.GetInstance();
      String queryString = "";
      queryString = queryString + "PLATFORM=" + this.controller.Controller.ProductId;
      queryString = queryString + "&KEY=" + settings.UserName;
      queryString = queryString + "&OLD_KEY=" + settings.ProxyUser;
      queryString = queryString + "&NEW_KEY=" + platform.LicenseKey;
      queryString = queryString + "&IMEI=" + PhoneIdentity.DeviceId();
      queryString = queryString + "&AVS_ID_CODE=" + settings.Region;
      if (this.ClientTypeEnabled)
      {
        queryString += "&CLIENT_TYPE=" + 1;
      }
      // The Uri constructor throws UriFormatException if the combined string is not an absolute
      // URI, so an empty or relative base fails here before any network work.
      Uri theUri = new Uri(s + "?" + queryString);
      HttpWebRequest response = (HttpWebRequest)HttpWebRequest.Create(theUri);
      response.MaximumAutomaticRedirections = 5;
      response.KeepAlive = false;
      // SendRequest only checks Method to choose UploadForm over Download, so "POST" is what sends
      // this query as a form body.
      response.Method = "POST";
      response.ContentType = "application/x-www-form-urlencoded";
      response.AllowWriteStreamBuffering = true;
      return response;
    }

    protected override HttpWebRequest CreateSecondaryRequest()
    {
      // The secondary request is a GET on the software file name in controller.Info, and it has no
      // NEW_KEY parameter.
      HttpWebRequest result = this.BuildSecondaryUrl(this.controller.Info.SoftwareFileName);
      return result;
    }

    protected HttpWebRequest BuildSecondaryUrl(String s)
    {
      String queryString = "";
      queryString = queryString + "?PLATFORM=" + this.controller.Controller.ProductId;
      queryString = queryString + "&KEY=" + SettingsStore.GetInstance().UserName;
      queryString = queryString + "&OLD_KEY=" + SettingsStore.GetInstance().ProxyUser;
      queryString = queryString + "&IMEI=" + PhoneIdentity.DeviceId();
      queryString = queryString + "&AVS_ID_CODE=" + SettingsStore.GetInstance().Region;
      if (this.ClientTypeEnabled)
      {
        queryString += "&CLIENT_TYPE=" + 1;
      }
      Uri theUri = new Uri(s + queryString);
      HttpWebRequest response = (HttpWebRequest)HttpWebRequest.Create(theUri);
      response.MaximumAutomaticRedirections = 5;
      response.KeepAlive = false;
      return response;;
    }

    protected override HttpWebRequest CreateImsiRequest()
    {
      // This is a GET on the operator config URL; the IMSI parameter takes the value returned by
      // SystemIdentity.IsEvaluation.
      String s = this.controller.Info.OperatorConfigUrl.ToString();
      HttpWebRequest result = this.BuildImsiUrl(s);
      return result;
    }

    protected HttpWebRequest BuildImsiUrl(String s)
    {
      String queryString = "";
      queryString = queryString + "?KEY=" + SettingsStore.GetInstance().UserName;
      queryString = queryString + "&OLD_KEY=" + SettingsStore.GetInstance().ProxyUser;
      queryString = queryString + "&PLATFORM=" + this.controller.Controller.ProductId;
      queryString = queryString + "&IMSI=" + SystemIdentity.IsEvaluation();
      if (this.ClientTypeEnabled)
      {
        queryString += "&CLIENT_TYPE=" + 1;
      }
      Uri theUri = new Uri(s + queryString);
      HttpWebRequest response = (HttpWebRequest)HttpWebRequest.Create(theUri);
      response.MaximumAutomaticRedirections = 5;
      response.KeepAlive = false;
      return response;
    }

    protected override HttpWebRequest CreatePostImsiRequest()
    {
      // It uses the same URL and IMSI value as the IMSI request, but is sent as a POST, with
      // PLATFORM placed first.
      String s = this.controller.Info.OperatorConfigUrl.ToString();
      HttpWebRequest result = this.BuildPostImsiUrl(s);
      return result;
    }

    protected HttpWebRequest BuildPostImsiUrl(String s)
    {
      String queryString = "";
      queryString = queryString + "?PLATFORM=" + this.controller.Controller.ProductId;
      queryString = queryString + "&KEY=" + SettingsStore.GetInstance().UserName;
      queryString = queryString + "&OLD_KEY=" + SettingsStore.GetInstance().ProxyUser;
      queryString = queryString + "&IMSI=" + SystemIdentity.IsEvaluation();
      if (this.ClientTypeEnabled)
      {
        queryString += "&CLIENT_TYPE=" + 1;
      }
      Uri theUri = new Uri(s + queryString);
      HttpWebRequest response = (HttpWebRequest)HttpWebRequest.Create(theUri);
      response.MaximumAutomaticRedirections = 5;
      response.KeepAlive = false;
      response.Method = "POST";
      response.ContentType = "application/x-www-form-urlencoded";
      response.AllowWriteStreamBuffering = true;
      return response;
    }

    protected override HttpWebRequest CreateImeiRequest()
    {
      // This is a GET on the database file name, with the same device parameters as the secondary
      // request plus AVS_ID_CODE.
      String s = this.controller.Info.DatabaseFileName;
      HttpWebRequest result = this.BuildImeiUrl(s);
      return result;
    }

    protected HttpWebRequest BuildImeiUrl(String s)
    {
      String queryString = "";
      queryString = queryString + "?PLATFORM=" + this.controller.Controller.ProductId;
      queryString = queryString + "&KEY=" + SettingsStore.GetInstance().UserName;
      queryString = queryString + "&OLD_KEY=" + SettingsStore.GetInstance().ProxyUser;
      queryString = queryString + "&IMEI=" + PhoneIdentity.DeviceId();
      queryString = queryString + "&AVS_ID_CODE=" + SettingsStore.GetInstance().Region;
      if (this.ClientTypeEnabled)
      {
        queryString += "&CLIENT_TYPE=" + 1;
      }
      Uri theUri = new Uri(s + queryString);
      HttpWebRequest response = (HttpWebRequest)HttpWebRequest.Create(theUri);
      response.MaximumAutomaticRedirections = 5;
      response.KeepAlive = false;
      return response;;
    }

    protected override HttpWebRequest CreateCombinedRequest()
    {
      // C# evaluates arguments left to right, so GetImsiOrThrow runs before GetImeiOrThrow; if
      // either throws UpdaterException, no request is built.
      HttpWebRequest result = this.BuildDeviceRequest(DefaultRequestFactory.GetImsiOrThrow(), DefaultRequestFactory.GetImeiOrThrow(), this.controller.ServiceUrl.ToString());
      return result;
    }

    /// <summary>
    /// s is the IMSI value, imei the device id and s1 the base service URL that the "?" and query
    /// are appended to.
    /// </summary>
    protected HttpWebRequest BuildDeviceRequest(String s, String imei, String s1)
    {
      SettingsStore settings = SettingsStore.GetInstance();
      String queryString = "";
      queryString = queryString + "PLATFORM=" + this.controller.Controller.ProductId;
      queryString = queryString + "&KEY=" + settings.UserName;
      queryString = queryString + "&OLD_KEY=" + settings.ProxyUser;
      queryString = queryString + "&IMEI=" + imei;
      queryString = queryString + "&AVS_ID_CODE=" + settings.Region;
      queryString = queryString + "&IMSI=" + s;
      String result;
      // If GetMachineInfo throws, DEVICE_ID is sent empty as long as an IMEI is present; without
      // an IMEI the original exception propagates. When called from CreateCombinedRequest the IMEI
      // is never empty, because GetImeiOrThrow has already checked it.
      try
      {
        result = SystemIdentity.GetMachineInfo();
      }
      catch (Exception)
      {
        if (imei != null && imei.Length > 0)
        {
          result = "";
        }
        else
        {
          throw;
        }
      }
      catch
      {
        if (imei != null && imei.Length > 0)
        {
          result = "";
        }
        else
        {
          throw;
        }
      }
      queryString = queryString + "&DEVICE_ID=" + result;
      queryString = queryString + "&OS=" + SystemIdentity.GetOsVersion();
      // Only FIRMW and VENDOR go through EscapeValue, which turns null into an empty value; all
      // other values are inserted as they are.
      queryString = queryString + "&FIRMW=" + DefaultRequestFactory.EscapeValue(SystemIdentity.GetFirmwareRevision());
      queryString = queryString + "&VENDOR=" + DefaultRequestFactory.EscapeValue(SystemIdentity.GetManufacturer());
      // DEV_LANG is the UI culture name, for example "en-US".
      queryString = queryString + "&DEV_LANG=" + CultureInfo.CurrentUICulture.Name;
      queryString = queryString + "&AV_LANG=" + Language.GetCurrentLanguage().Name;
      queryString = queryString + "&AV_VER=" + this.controller.Controller.ClientVersion;
      queryString = queryString + "&DB_VER=" + this.controller.Controller.DefinitionsUpdateCounter;
      queryString = queryString + "&HYD_VER=" + this.controller.Controller.ProductVersion;
      if (this.ClientTypeEnabled)
      {
        queryString += "&CLIENT_TYPE=" + 1;
      }
      Uri theUri = new Uri(s1 + "?" + queryString);
      HttpWebRequest response = (HttpWebRequest)HttpWebRequest.Create(theUri);
      response.MaximumAutomaticRedirections = 5;
      response.KeepAlive = false;
      response.Method = "POST";
      response.ContentType = "application/x-www-form-urlencoded";
      response.AllowWriteStreamBuffering = true;
      return response;;
    }

    /// <summary>
    /// The request object only carries the URI, headers, method and redirect flag to the transfer
    /// object; it is never executed itself. A null output is replaced with Stream.Null, so the body
    /// is discarded while the response headers are still returned.
    /// </summary>
    public override void SendRequest(HttpWebRequest request, out WebHeaderCollection responseHeaders, Stream output)
    {
      if (output == null)
      {
        output = Stream.Null;
      }
      if (request.Method == "POST")
      {
        // The URL's query without its leading "?" becomes the form body, while RequestUri still
        // includes that query. For example, "?PLATFORM=7&KEY=a" is posted as "PLATFORM=7&KEY=a".
        this.controller.Transfer.UploadForm(request.RequestUri, request.Headers, request.RequestUri.Query.TrimStart('?'), out responseHeaders, output, request.AllowAutoRedirect);
      }
      else
      {
        this.controller.Transfer.Download(request.RequestUri, request.Headers, out responseHeaders, output, request.AllowAutoRedirect);
      }
    }

    /// <summary>
    /// A null or empty device id raises UpdaterException with the localized device-information
    /// error; otherwise the id is returned.
    /// </summary>
    protected static String GetImeiOrThrow()
    {
      String imei = PhoneIdentity.DeviceId();
      if (imei == null || imei.Length == 0)
      {
        throw new UpdaterException(LocalizedText.GetText("M.Error.UnableToGetDeviceInformation"));
      }
      return imei;
    }

    /// <summary>
    /// When IsLicensed is false this returns an empty string, so the combined request carries an
    /// empty IMSI. When licensed, it throws if the network is unavailable or the value is null or
    /// empty.
    /// </summary>
    protected static String GetImsiOrThrow()
    {
      String result = "";
      if (SystemIdentity.IsLicensed())
      {
        result = SystemIdentity.IsEvaluation();
        if (!NetworkState.IsNetworkAvailable() || result == null || result.Length == 0)
        {
          throw new UpdaterException(LocalizedText.GetText("M.Error.UnableToGetDeviceInformation"));
        }
      }
      return result;
    }

    private Boolean ClientTypeEnabled
    {
      get { return this.clientTypeEnabled; }
      set { this.clientTypeEnabled = value; }
    }

    /// <summary>
    /// Values are percent-encoded with Uri.EscapeDataString, so "A B" becomes "A%20B".
    /// </summary>
    private static String EscapeValue(String value)
    {
      return value == null ? "" : Uri.EscapeDataString(value);
    }
  }
}
