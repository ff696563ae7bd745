/*
 * Parses two kinds of binary server responses and applies them. ActivationRecord decodes its
 * payload and requires the whole ASCII text to match one fixed key=value layout. Its Apply stores
 * the expiry, key and URL in AppSettings, then either starts monitoring or adds the Main entry to
 * the Dispatcher. HydiLicense accepts payloads of at least 45 bytes that begin with the ASCII
 * header "HYDI", and its Apply hands the full bytes to InstallLicense. Both Parse methods return
 * null when the payload does not fit.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using App.Device;
using App.Platform;
using Model;

namespace JalviBex.Mobile.AntiVirus
{
    internal class ActivationRecord : EncodedResponseBase
    {
        /// <summary>
        /// Returns null on any failure: DecodePayload returning null, text that does not match, or
        /// an exception while parsing the date or URL, which is swallowed.
        /// </summary>
        public static ActivationRecord Parse(byte[] patternsRulesPull)
        {
            try
            {
                byte[] ssmlDocumentPlainTextArray = DecodePayload(patternsRulesPull);

                if (ssmlDocumentPlainTextArray != null)
                {
                    {
                        //Byte to ASCII String
                        string ssmlAvDocument = Encoding.ASCII.GetString(ssmlDocumentPlainTextArray, 0, ssmlDocumentPlainTextArray.Length);

                        Match match =
                              Regex.Match(ssmlAvDocument,
                              "operation=[1-9][0-9]*;expires=[0-3][0-9]\\.[0-1][0-9]\\.[0-9]{4};Key=.{28};URL=.+",
                              RegexOptions.IgnoreCase);

                        if (!match.Success || match.Length != ssmlAvDocument.Length)
                        {
                            return null;
                        }

                        DateTime expires = DateTime.ParseExact(KeyValueResponseBase.GetValue(ssmlAvDocument, "expires"), "dd.MM.yyyy", null);
                        string updateFilesKey = KeyValueResponseBase.GetValue(ssmlAvDocument, "Key");
                        Uri baseUri = new Uri(KeyValueResponseBase.GetValue(ssmlAvDocument, "URL"));

                        return new ActivationRecord(expires, updateFilesKey, baseUri);
                    }
                }
            }
            catch
            {
            }

            return null;
        } // Ende Of Parse  
         
        /// <summary>
        /// The three values are written between Open and Close, with Close in finally. MaxItems
        /// becomes 1 only when the protection state is ChoosingUpdate or Update and the expiry lies
        /// in the future.
        /// </summary>
        public override void Apply(IScanSession session)
        {
            ScanKind configuration = Dispatcher.GetInstance().GetProtectionState();
            AppSettings s = AppSettings.GetInstance();

            s.Open();

            try
            {
                s.LastSync = expires;
                s.Description = updateFilesKey;
                s.Link = baseUri;

                if (configuration == ScanKind.ChoosingUpdate || configuration == ScanKind.Update)
                {
                    if (expires > DateTime.Now)
                    {
                        s.MaxItems = 1;
                    }
                }
            }
            finally
            {
                s.Close();
            }

            bool registeringNeeded = (SubscriptionPluginHost.Flags & 16) == 16;
            bool updateAfterActivation = (SubscriptionPluginHost.Flags & 64) == 64;

            // Monitoring starts instead of adding the Main entry only when all of these hold: the
            // state is Update, the LicenseState check is false, registration is not required or
            // Pinned is set, and bit 64 is on. Every other case adds ExitCode.Main.
            if (configuration == ScanKind.Update && !LicenseState.GroupB.BoolGroupA.Selected())
            {
                if (!registeringNeeded || s.Pinned)
                {
                    if (updateAfterActivation)
                    {
                        session.StartMonitoring(false, true);
                        return;
                    }
                }
            }

            Dispatcher.GetInstance().Add(ExitCode.Main, null);
        }

        private ActivationRecord(DateTime expires, string updateFilesKey, Uri baseUri)
        {
            this.expires = expires;
            this.updateFilesKey = updateFilesKey;
            this.baseUri = baseUri;
        }

        private readonly Uri baseUri;
        private readonly string updateFilesKey;
        private readonly DateTime expires;
    } // End Of Class ActivationRecord


    internal class HydiLicense : KeyValueResponseBase
    {
        private byte[] license;

        /// <summary>
        /// Only the first four bytes are compared, and the whole array is kept unchanged as the
        /// license. A payload shorter than 45 bytes returns null without its header being read.
        /// </summary>
        public static IScanListener Parse(byte[] licenseData)
        {
            byte[] header = new byte[4];

            if (licenseData.Length >= 45)
            {
                Array.Copy(licenseData, 0, header, 0, 4);

                if (Encoding.ASCII.GetString(header, 0, 4) == "HYDI")
                {
                    return new HydiLicense(licenseData);
                }
            }

            return null;
        }

        /// <summary>
        /// Passes the stored bytes unchanged to InstallLicense on the session's monitor.
        /// </summary>
        public override void Apply(IScanSession session)
        {
            session.GetMonitor().InstallLicense(license);
        }

        private HydiLicense(byte[] license)
        {
            this.license = license;
        }
    } // End Of Class HydiLicense
} // End OfNamespace JalviBex.Mobile.AntiVirus
