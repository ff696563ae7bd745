/*
 * Holds one shared reader and writer over the subscription plugin's configuration store, and
 * exposes each setting as a typed property or setter. Every read goes through ReadConfig. It first
 * looks for a variant of the key scoped to the current purchase type
 * ("PurchaseType.<type>.<key>"), then falls back to the plain key, then to an empty string.
 * GetValue, GetInt, GetFlag and GetFlagOrDefault convert that string, and the private
 * setConfiguration overloads write plain keys back. The single instance is created on the first
 * GetInstance call, and ResetInstance drops it so the next call builds a fresh store.
 */
using System;
using System.Globalization;
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using JalviBex.Mobile.AntiVirus;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /** 
      * \class SubscriptionState
      * 
      * A singleton. Provides access to the configuration entries of the subscription plugin.
      */
    class SubscriptionState
    {
        #region Constant members

        /// <summary>
        /// Key strings for the store. Each is read as given and, through ReadConfig, also as the
        /// suffix of a purchase-type override such as "PurchaseType.3.fees.regularbillingfee".
        /// </summary>
        private class KeyNames
        {
            // Configuration entry keys

            // reflects the SP phone number; used for sending SMS
            internal const string SmscPhoneNumberKey = "serviceprovider.smscphonenumber";
            // the customization ID reflects the SP's customer account.
            internal const string CustomizationIdKey = "serviceprovider.customizationid";
            // operator ID
            internal const string OperatorIdKey = "serviceprovider.operatorid";
            // article ID
            internal const string ArticleIdKey = "serviceprovider.articleid";
            // IMSI range
            internal const string ImsiRangeKey = "serviceprovider.imsirange";
            // Prepare Takeover
            internal const string IsPreparingActivationNeededKey = "serviceprovider.ispreparingactivationneeded";
            // helps identify the customization code we are using at the moment
            internal const string CustomizationCodeKey = "serviceprovider.customizationcode";
            // configuration version
            internal const string ConfigurationVersionKey = "serviceprovider.configurationversion";

            // service request fee, can Operator change it?
            internal const string IsChangingServiceRequestFeeKey = "fees.ischangingservicerequestfee";
            // service request fee
            internal const string ServiceRequestFeeKey = "fees.servicerequestfee";
            // regular billing fee
            internal const string RegularBillingFeeKey = "fees.regularbillingfee";
            // start string for another SMS mode
            internal const string ServiceRequestFormatStartKey = "servicerequestformat.start";
            // stop string for another SMS mode
            internal const string ServiceRequestFormatStopKey = "servicerequestformat.stop";
            // pricerequest string for another SMS mode
            internal const string ServiceRequestFormatPriceRequestKey = "servicerequestformat.pricerequest";

            // how the Operator handles the subscription number
            internal const string AllowChangingSubscriptionNumberKey = "subscriptioninfo.allowchangingsubscriptionnumber";
            // supported by the operator?
            internal const string ChangingSubscriptionNumberSupportedKey = "subscriptioninfo.changingsubscriptionnumbersupported";
            // supported by the operator?
            internal const string ContinuousPurchaseSupportedKey = "subscriptioninfo.continuouspurchasesupported";

            // length of the purchase
            internal const string SubscriptionLengthKey = "subscriptioninfo.length";

            // length in Months
            internal const string OpenbitLengthInMonthsKey = "subscriptioninfo.Openbit.LengthInMonths";

            // default purchase type
            internal const string DefaultPurchaseTypeKey = "subscriptioninfo.defaultpurchasetype";
            // actual purchase type
            internal const string PurchaseTypeKey = "subscriptioninfo.purchasetype";

            // subscription start String
            internal const string SubscriptionTypeStartKey = "subscriptioninfo.subscriptiontypestart";
            // subscription stop String
            internal const string SubscriptionTypeStopKey = "subscriptioninfo.subscriptiontypestop";
            // subscription type
            internal const string SubscriptionTypeKey = "subscriptioninfo.subscriptiontype";
            // price query possible?
            internal const string PriceQuerySupportedKey = "subscriptioninfo.pricequerysupported";

            // enable Phone Number-based activation; Can the Operator provide the user's phone number?
            internal const string ActivationWithSubscriptionNumberKey = "activation.activationwithsubscriptionnumber";
            // action to take after activation
            internal const string PostActivationActionKey = "activation.postactivationaction";
            // allow trial period; 
            internal const string AllowActivationWithTrialPeriodKey = "activation.allowactivationwithtrialperiod";
            // try to activate both by SMS and http in parallel?
            internal const string TriggerActivationWithSmsKey = "activation.triggeractivationwithsms";
            // display a subscribe confirmation dialog
            internal const string ShowSubscribeConfirmationDialogKey = "activation.showsubscribeconfirmationdialog";

            // Payment entries
            // configuration filename
            internal const String OpenbitConfigurationFilenameKey = "payment.openbit.configurationFilename";
            
            // ID number of product type for Openbit payment
            internal const String OpenbitContentIdKey = "payment.openbit.contentId";
	
            // Enable PremiumSMS payment methods
            internal const String UsePremiumSmsKey = "payment.usepremiumsms";
            // Enable CreditCard payment methods
            internal const String UseCreditCardKey = "payment.usecreditcard";

            // the URL to go to when Purchase is used
            internal const string PurchaseUrlKey = "purchase.url";

            // quiet means the user doesn't see application's UI
            internal const string SilentInstallKey = "licenseManager.silentinstall";

            /// <summary>
            /// Private, so this holder of constants is never instantiated.
            /// </summary>
            private KeyNames()
            {
            }
        }

        #endregion // Constant members

        #region Members

        /// <summary>
        /// Created once in the constructor and shared by every read and write of this instance; it
        /// is replaced only when ResetInstance forces a new instance.
        /// </summary>
        private readonly global::E.ConfigurationStore groupConfigurations;

        // a value set for the current purchase type overrides the general value; missing values read as empty
        private string ReadConfig(string key)
        {
            // Stays null until some lookup finds an entry, which is what the fallback below tests.
            string value = null;

            // The purchase type key itself is never scoped, since its value selects the scope;
            // SubscriptionInfoPurchaseType therefore reads the plain entry.
            if (key != KeyNames.PurchaseTypeKey)
            {
                string purchaseType = (string)this.groupConfigurations.Value(KeyNames.PurchaseTypeKey);
                if (purchaseType != null)
                {
                    // Example: with purchase type "2" stored, reading "fees.servicerequestfee"
                    // first tries "PurchaseType.2.fees.servicerequestfee"; if that entry is
                    // absent, the plain key is read below.
                    value = (string)this.groupConfigurations.Value("PurchaseType." + purchaseType + "." + key);
                }
            }

            if (value == null)
            {
                value = (string)this.groupConfigurations.Value(key);
                if (value == null)
                {
                    // Missing entries become empty strings, so callers never see null: GetValue
                    // returns "", GetFlag returns false and GetInt fails to parse.
                    value = "";
                }
            }
            
            return value;
        }

        #endregion // Members

        #region Construction/destruction

        /// <summary>
        /// Set lazily by GetInstance and cleared by ResetInstance.
        /// </summary>
        private static SubscriptionState instance = null;

        /* 
         * Type of instantiation - this is a lazy, non-thread-safe version
         */
        private SubscriptionState()
        {
            try
            {
                // The same value of Flags.SettingsSource.R() is also checked as a file path by
                // IsSubscriptionsDataValid.
                this.groupConfigurations = new global::E.ConfigurationStore(global::Flags.SettingsSource.R());
            }
            catch (Exception)
            {
                // Any construction failure is replaced by a localized internal-error message
                // carrying the code "104". The original exception is not kept as the inner
                // exception, and since the constructor throws, instance stays null and the next
                // GetInstance tries again.
                throw new Exception(string.Format(global::Common.LocalizedText.GetCulture(), global::Common.LocalizedText.GetText("M.Error.InternalError"), "104"));
            }
        }

        /// <summary>
        /// Returns the cached instance, constructing it on the first call or after ResetInstance;
        /// construction errors reach the caller as described in the constructor.
        /// </summary>
        public static SubscriptionState GetInstance()
        {
            if (instance == null)
            {
                instance = new SubscriptionState();
            }
            return instance;
        }

        /// <summary>
        /// References already handed out keep pointing at the old instance and its store; only
        /// later GetInstance calls get a new one.
        /// </summary>
        public static void ResetInstance()
        {
            instance = null;
        }

        #endregion // Construction/destruction

        #region Operations

        /// <summary>
        /// Checks only that a file exists at that path; its contents are not parsed or validated
        /// here.
        /// </summary>
        public bool IsSubscriptionsDataValid()
        {
            return System.IO.File.Exists(global::Flags.SettingsSource.R());
        }

        /// <summary>
        /// Only asks the store to reload; the setters write through WriteValue directly, and
        /// nothing in this method writes.
        /// </summary>
        public void Commit()
        {
            this.groupConfigurations.Reload();
        }

        public int GetInt(string key)
        {
            // NumberStyles.Any with the invariant culture accepts forms such as " 1,000 " (giving
            // 1000). A missing key reads as "" and throws FormatException, and values outside the
            // int range throw OverflowException.
            return int.Parse(this.ReadConfig(key), NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public string GetValue(string key)
        {
            return this.ReadConfig(key);
        }

        public bool GetFlag(string key)
        {
            string value = this.ReadConfig(key);
            // Only a case-insensitive "true" (for example "TRUE") yields true; "1", "yes" or a
            // missing entry all yield false.
            return (((value != null) && (System.Collections.CaseInsensitiveComparer.DefaultInvariant.Compare(value, "true") == 0)));
        }

        public bool GetFlagOrDefault(string key, bool defaultValue)
        {
            string value = this.ReadConfig(key);
            // Unlike GetFlag, a missing or empty entry returns the caller's default instead of
            // false; any other text that is not "true" still yields false.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return (System.Collections.CaseInsensitiveComparer.DefaultInvariant.Compare(value, "true") == 0);
        }

        private void setConfiguration(string key, int value)
        {
            // Formats with the invariant culture so that GetInt can parse the value back.
            this.groupConfigurations.WriteValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        private void setConfiguration(string key, string value)
        {
            // Writes the plain key only. If the current purchase type has its own override for
            // this key, ReadConfig keeps returning the override and the written value is not seen.
            this.groupConfigurations.WriteValue(key, value);
        }

        #endregion // Operations

        #region Accessors

        #region ServiceProvider configurations

        public string ServiceProviderCustomizationId
        {
            // String properties never return null; an unset customization ID comes back as "".
            get { return this.GetValue(KeyNames.CustomizationIdKey); }
        }

        public string ServiceProviderCustomizationCode
        {
            get { return this.GetValue(KeyNames.CustomizationCodeKey); }
        }

        public void SetCustomizationCode(string value)
        {
            this.setConfiguration(KeyNames.CustomizationCodeKey, value);
        }

        public string ServiceProviderSMSCPhoneNumber
        {
            get { return this.GetValue(KeyNames.SmscPhoneNumberKey); }
        }

        public void SetSmscPhoneNumber(string value)
        {
            this.setConfiguration(KeyNames.SmscPhoneNumberKey, value);
        }

        public string ServiceProviderOperatorId
        {
            get { return this.GetValue(KeyNames.OperatorIdKey); }
        }

        public void SetOperatorId(string value)
        {
            this.setConfiguration(KeyNames.OperatorIdKey, value);
        }

        public string ServiceProviderArticleId
        {
            get { return this.GetValue(KeyNames.ArticleIdKey); }
        }

        public void SetArticleId(string value)
        {
            this.setConfiguration(KeyNames.ArticleIdKey, value);
        }

        public string ServiceProviderImsiRange
        {
            get { return this.GetValue(KeyNames.ImsiRangeKey); }
        }

        public void SetImsiRange(string value)
        {
            this.setConfiguration(KeyNames.ImsiRangeKey, value);
        }

        public bool ServiceProviderIsPreparingActivationNeeded
        {
            get { return this.GetFlag(KeyNames.IsPreparingActivationNeededKey); }
        }

        public int ServiceProviderConfigurationVersion
        {
            // GetInt throws when this entry is missing, unlike the string and flag properties,
            // which fall back to "" or false.
            get { return this.GetInt(KeyNames.ConfigurationVersionKey); }
        }

        public void SetConfigurationVersion(int value)
        {
            // Goes through the int overload, so the version is written as invariant-culture
            // digits.
            this.setConfiguration(KeyNames.ConfigurationVersionKey, value);
        }

        #endregion // ServiceProvider configurations

        #region Activation configurations

        public int PostActivationAction
        {
            // Returned as a raw integer; what each number means is decided by callers.
            get { return this.GetInt(KeyNames.PostActivationActionKey); }
        }

        public void SetPostActivationAction(int value)
        {
            this.setConfiguration(KeyNames.PostActivationActionKey, value);
        }

        public bool ActivationWithPhoneNumber
        {
            get { return this.GetFlag(KeyNames.ActivationWithSubscriptionNumberKey); }
        }

        public bool ActivationAllowsActivationWithTrial
        {
            get { return this.GetFlag(KeyNames.AllowActivationWithTrialPeriodKey); }
        }

        public bool ActivationShowsSubscribeConfirmationDialog
        {
            get { return this.GetFlag(KeyNames.ShowSubscribeConfirmationDialogKey); }
        }

        #endregion // Activation configurations

        #region SubscriptionInfo configurations

        public int SubscriptionInfoLength
        {
            get { return this.GetInt(KeyNames.SubscriptionLengthKey); }
        }

        public void SetSubscriptionLength(int value)
        {
            this.setConfiguration(KeyNames.SubscriptionLengthKey, value);
        }

        public int SubscriptionInfoOpenbitLengthInMonths
        {
            get { return this.GetInt(KeyNames.OpenbitLengthInMonthsKey); }
        }

        public PurchaseType SubscriptionInfoDefaultPurchaseType
        {
            // The parsed integer is cast to PurchaseType without checking that it names a defined
            // member.
            get { return (PurchaseType)this.GetInt(KeyNames.DefaultPurchaseTypeKey); }
        }

        public PurchaseType SubscriptionInfoPurchaseType
        {
            get { return (PurchaseType)this.GetInt(KeyNames.PurchaseTypeKey); }
        }

        public void SetCurrentPurchaseType(PurchaseType value)
        {
            // Stored as the enum's integer text, which is what ReadConfig splices into override
            // keys. Changing it switches every later scoped read to the new type's entries.
            this.setConfiguration(KeyNames.PurchaseTypeKey, ((int)value).ToString(CultureInfo.InvariantCulture));
        }

        public int SubscriptionInfoSubscriptionTypeStart
        {
            get { return this.GetInt(KeyNames.SubscriptionTypeStartKey); }
        }

        public int SubscriptionInfoSubscriptionTypeStop
        {
            get { return this.GetInt(KeyNames.SubscriptionTypeStopKey); }
        }

        public int SubscriptionInfoSubscriptionType
        {
            get { return this.GetInt(KeyNames.SubscriptionTypeKey); }
        }

        #endregion

        #region Payment configurations

        public String PaymentOpenbitConfigFilename
        {
            get { return this.GetValue(KeyNames.OpenbitConfigurationFilenameKey); }
        }
	
        public int PaymentOpenbitContentId
        {
            // Parsed like the other integer settings, so a missing content ID throws rather than
            // returning zero.
            get { return this.GetInt(KeyNames.OpenbitContentIdKey); }
        }

        public bool PaymentUsePremiumSms
        {
            // The premium SMS and credit card flags are read independently, so both may be true or
            // both false.
            get { return this.GetFlag(KeyNames.UsePremiumSmsKey); }
        }
	
        public bool PaymentUseCreditCard
        {
            get { return this.GetFlag(KeyNames.UseCreditCardKey); }
        }

        #endregion // Payment configurations

        #region Misc / not-(only)-provisioning-specific configurations

        public bool SubscriptionInfoPriceQuerySupported
        {
            get { return this.GetFlag(KeyNames.PriceQuerySupportedKey); }
        }

        public bool IsChangingSubscriptionNumberEnabled
        {
            get { return this.GetFlag(KeyNames.ChangingSubscriptionNumberSupportedKey); }
        }

        public bool SubscriptionInfoAllowChangingSubscriptionNumber
        {
            get { return this.GetFlag(KeyNames.AllowChangingSubscriptionNumberKey); }
        }

        public bool ContinuousPurchaseSupported
        {
            get { return this.GetFlag(KeyNames.ContinuousPurchaseSupportedKey); }
        }

        public bool IsChangingServiceRequestFee
        {
            get { return this.GetFlag(KeyNames.IsChangingServiceRequestFeeKey); }
        }

        public String ServiceRequestFee
        {
            // Returned as stored text, without numeric parsing, so any formatting in the entry
            // reaches the caller unchanged.
            get { return this.GetValue(KeyNames.ServiceRequestFeeKey); }
        }

        public String RegularBillingFee
        {
            get { return this.GetValue(KeyNames.RegularBillingFeeKey); }
        }

        public void SetRegularBillingFee(string value)
        {
            this.setConfiguration(KeyNames.RegularBillingFeeKey, value);
        }

        // Which string/SMS to send to SC to start the subscription process
        public String ServiceRequestFormatStart
        {
            // Subject to a purchase-type override like every other key, so the start text can
            // differ per purchase type.
            get { return this.GetValue(KeyNames.ServiceRequestFormatStartKey); }
        }

        public void SetServiceRequestFormatStart(string value)
        {
            this.setConfiguration(KeyNames.ServiceRequestFormatStartKey, value);
        }

        // Which string/SMS to send to SC to terminate a subscription
        public string ServiceRequestFormatStop
        {
            get { return this.GetValue(KeyNames.ServiceRequestFormatStopKey); }
        }

        public void SetServiceRequestFormatStop(string value)
        {
            this.setConfiguration(KeyNames.ServiceRequestFormatStopKey, value);
        }

        // Which string/SMS to send to SC to query for price information
        public string ServiceRequestFormatPriceQuery
        {
            get { return this.GetValue(KeyNames.ServiceRequestFormatPriceRequestKey); }
        }

        public void SetServiceRequestFormatPriceRequest(string value)
        {
            this.setConfiguration(KeyNames.ServiceRequestFormatPriceRequestKey, value);
        }

        public bool ProductIsSubscription
        {
            get { return this.GetFlag(""); }
        }

        public String PurchaseURL
        {
            get { return this.GetValue(KeyNames.PurchaseUrlKey); }
        }

        public bool LicenseManagerSilentInstall
        {
            // Read through GetFlag, so an absent entry means false.
            get { return this.GetFlag(KeyNames.SilentInstallKey); }
        }

        #endregion // Misc / not-(only)-provisioning-specific configurations

        #endregion // Accessors
    }
}
