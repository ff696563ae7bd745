/*
 * Holds the fields of one update-service XML response. Load reads each value by a fixed path below
 * avupdate/product. The sizes and file names stay as strings, and UpdateController converts the
 * sizes when it checks disk space and builds prompts. The operator settings under sdconf are
 * optional and fall back to sentinel values. Any parse failure is rethrown as error code 2002.
 * Before Load runs, the strings are empty, the numbers are 0 and the URIs are null.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
    using Common;
    using System;

    public class UpdateInfo
    {
        private int deviceChanged;
        private int serviceState;
        private string licenseKey = "";
        private string databaseFileName = "";
        private string softwareFileName = "";
        /// <summary>
        /// Kept as text and converted by the caller with Convert.ToUInt64 or Convert.ToInt32. An
        /// empty or non-numeric value only fails at that conversion.
        /// </summary>
        private string databaseSize = "";
        private string softwareSize = "";
        /// <summary>
        /// True whenever the software/forced element parses to any non-zero integer.
        /// </summary>
        private bool softwareForced;
        private string lastSignatureId = "";
        private string softwareVersionRequired = "";
        private string softwareVersion = "";
        private int serviceWarningNotification;
        private int serviceCriticalWarningNotification;
        private int updateWarningNotification;
        private int updateCriticalWarningNotification;
        private string subscriptionExpires = "";
        private string ticketNumber = "";
        /// <summary>
        /// The activation number is what UpdateController passes to ActivationChecker.ReportStatus
        /// when a registration is sent.
        /// </summary>
        private int smsActivation;
        private string activationNumber = "";
        private int purchaseMode;
        private Uri purchaseUrl;
        private int operatorId;
        /// <summary>
        /// Stored as an int, with 0 when the sdconf section is absent. UpdateController receives
        /// its own new-operator flag from the check module rather than reading this field.
        /// </summary>
        private int newOperator;
        private int operatorConfigVersion;
        /// <summary>
        /// Null when the response has no op_id element. The proxy request builders call ToString on
        /// it, so those requests need the sdconf section.
        /// </summary>
        private Uri operatorConfigUrl;
        private string operatorSoftwareVersionRequired;

        public UpdateInfo()
        {
        }

        public string TicketNumber
        {
            get
            {
                return this.ticketNumber;
            }
        }

        public int DeviceChanged
        {
            get
            {
                return this.deviceChanged;
            }
        }

        public int ServiceState
        {
            get
            {
                return this.serviceState;
            }
        }

        public string SubscriptionExpires
        {
            get
            {
                return this.subscriptionExpires;
            }
        }

        public int UpdateCriticalWarningNotification
        {
            get
            {
                return this.updateCriticalWarningNotification;
            }
        }

        public int UpdateWarningNotification
        {
            get
            {
                return this.updateWarningNotification;
            }
        }

        public int ServiceCriticalWarningNotification
        {
            get
            {
                return this.serviceCriticalWarningNotification;
            }
        }

        public int ServiceWarningNotification
        {
            get
            {
                return this.serviceWarningNotification;
            }
        }

        public string SoftwareVersion
        {
            get
            {
                return this.softwareVersion;
            }
        }

        public string SoftwareVersionRequired
        {
            get
            {
                return this.softwareVersionRequired;
            }
        }

        public string LastSignatureId
        {
            get
            {
                return this.lastSignatureId;
            }
        }

        public string LicenseKey
        {
            get
            {
                return this.licenseKey;
            }
        }

        public string DatabaseFileName
        {
            get
            {
                return this.databaseFileName;
            }
        }

        public string SoftwareFileName
        {
            get
            {
                return this.softwareFileName;
            }
        }

        public bool SoftwareForced
        {
            get
            {
                return this.softwareForced;
            }
        }

        public string SoftwareSize
        {
            get
            {
                return this.softwareSize;
            }
        }

        public string DatabaseSize
        {
            get
            {
                return this.databaseSize;
            }
        }

        /// <summary>
        /// Assigns fields one after another without rolling back, so values read before a failure
        /// keep their new contents. A failure is wrapped in ErrorCodeException 2002, which
        /// CheckForUpdates shows as an internal error with that number.
        /// </summary>
        public void Load(string xml)
        {
            try
            {
                XmlPathReader reader = new XmlPathReader();
                reader.XmlText = xml;
                this.deviceChanged = reader.GetInt("avupdate/product/license_information/devicechanged");
                this.ticketNumber = reader.GetValue("avupdate/product/license_information/ticketnumber");
                this.serviceState = reader.GetInt("avupdate/product/license_information/servicestate");
                this.softwareVersion = reader.GetValue("avupdate/product/software/version");
                this.softwareSize = reader.GetValue("avupdate/product/software/size");
                this.softwareFileName = reader.GetValue("avupdate/product/software/filename");
                this.softwareForced = reader.GetInt("avupdate/product/software/forced") != 0;
                this.lastSignatureId = reader.GetValue("avupdate/product/database/lastsignatureid");
                this.softwareVersionRequired = reader.GetValue("avupdate/product/database/softwareversionrequired");
                this.databaseSize = reader.GetValue("avupdate/product/database/size");
                this.databaseFileName = reader.GetValue("avupdate/product/database/filename");
                this.licenseKey = reader.GetValue("avupdate/product/license_information/key");
                this.serviceWarningNotification = reader.GetInt("avupdate/product/license_information/servicewarningnotification");
                this.serviceCriticalWarningNotification = reader.GetInt("avupdate/product/license_information/servicecriticalwarningnotification");
                this.updateWarningNotification = reader.GetInt("avupdate/product/license_information/updatewarningnotification");
                this.updateCriticalWarningNotification = reader.GetInt("avupdate/product/license_information/updatecriticalwarningnotification");
                this.subscriptionExpires = reader.GetValue("avupdate/product/subscriptionexpires");
                this.smsActivation = reader.GetInt("avupdate/product/license_information/smsact");
                this.activationNumber = reader.GetValue("avupdate/product/license_information/actnbr");
                this.purchaseMode = reader.GetInt("avupdate/product/license_information/purchasemode");
                // The purchase URL must be an absolute URI. An empty or malformed value makes the
                // Uri constructor throw, which ends in error 2002.
                this.purchaseUrl = new Uri(reader.GetValue("avupdate/product/license_information/purchaseurl"));
                // Only the presence of op_id decides whether the sdconf section is read. When it
                // is present, the other four elements are read as well, including a confurl that
                // must be a valid URI.
                if (!reader.HasMatch("avupdate/product/sdconf/op_id"))
                {
                    // With no operator section, the ID and config version become -1, the
                    // new-operator flag 0, and the URL and required version null.
                    this.operatorId = -1;
                    this.newOperator = 0;
                    this.operatorConfigVersion = -1;
                    this.operatorConfigUrl = null;
                    this.operatorSoftwareVersionRequired = null;
                }
                else
                {
                    this.operatorId = reader.GetInt("avupdate/product/sdconf/op_id");
                    this.newOperator = reader.GetInt("avupdate/product/sdconf/new_op");
                    this.operatorConfigVersion = reader.GetInt("avupdate/product/sdconf/ver");
                    this.operatorConfigUrl = new Uri(reader.GetValue("avupdate/product/sdconf/confurl"));
                    this.operatorSoftwareVersionRequired = reader.GetValue("avupdate/product/sdconf/swverreq");
                }
            }
            catch (Exception exception)
            {
                throw new ErrorCodeException(2002, exception);
            }
        }

        public int SmsActivation
        {
            get
            {
                return this.smsActivation;
            }
        }

        public string ActivationNumber
        {
            get
            {
                return this.activationNumber;
            }
        }

        public int PurchaseMode
        {
            get
            {
                return this.purchaseMode;
            }
        }

        public Uri PurchaseUrl
        {
            get
            {
                return this.purchaseUrl;
            }
        }

        public int OperatorId
        {
            get
            {
                return this.operatorId;
            }
        }

        public int NewOperator
        {
            get
            {
                return this.newOperator;
            }
        }

        public int OperatorConfigVersion
        {
            get
            {
                return this.operatorConfigVersion;
            }
        }

        public Uri OperatorConfigUrl
        {
            get
            {
                return this.operatorConfigUrl;
            }
        }

        public string OperatorSoftwareVersionRequired
        {
            get
            {
                return this.operatorSoftwareVersionRequired;
            }
        }
    }
}
