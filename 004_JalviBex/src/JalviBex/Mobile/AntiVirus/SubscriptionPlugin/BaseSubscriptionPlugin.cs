using System;
using System.Collections;
using System.Windows.Forms;
using Activation;
using b;
using FileCleanup;
using Flags;
using LayoutMetrics;
using Plugins;
using UiResources;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// What every subscription plug-in gives the hosts that load it by reflection (the main program's
    /// SubscriptionPluginHost, the Updater's SubscriptionHost): the outcome of the last operation,
    /// raised by OperationCompleted; the properties the hosts set and read by number; the operator
    /// SIM check; and for the plug-in's screens, their resources and the window of the current flow.
    /// </summary>
    public abstract class BaseSubscriptionPlugin : IDisposable
    {
        private readonly Hashtable properties = new Hashtable();
        private PluginHost resources;
        private IThemeProvider theme;
        private IMetricsProvider metrics;

        protected BaseSubscriptionPlugin(string pluginName)
        {
        }

        public event EventHandler OperationCompleted;

        protected bool OperationSuccessful { get; set; }

        protected string SubscriptionNumber { get; set; }

        /// <summary>
        /// Window of the flow on screen, which BringUIToFront brings to the front.
        /// </summary>
        protected IntPtr UIContainer { get; set; }

        protected ActivationRequest ActivationRequestUI { get; set; }

        protected IFormView ActivationTypeSelectionUI { get; set; }

        protected PurchaseRequest PurchaseRequestUI { get; set; }

        /// <summary>
        /// Texts and images of the operator, from the customization plug-in.
        /// </summary>
        protected IResourceProvider ResourceProvider
        {
            get
            {
                if (resources == null)
                {
                    resources = new PluginHost();
                }
                return resources;
            }
        }

        protected IImageProvider ImageProvider
        {
            get { return ResourceProvider; }
        }

        protected IThemeProvider ThemeProvider
        {
            get
            {
                if (theme == null)
                {
                    theme = new DefaultThemeProvider();
                }
                return theme;
            }
        }

        protected IMetricsProvider MetricsProvider
        {
            get
            {
                if (metrics == null)
                {
                    metrics = new ElviRexProvider();
                }
                return metrics;
            }
        }

        public int GetInterfaceVersion()
        {
            return 1;
        }

        /// <summary>
        /// Registration goes through this plug-in's own screens.
        /// </summary>
        public int GetFlags()
        {
            return LicenseFlags.FlagSixteen;
        }

        public abstract void StartPrepareActivation();

        public abstract void StartChangeSubscriptionNumber(string subscriptionNumber);

        public abstract void StartPurchase(string subscriptionNumber, int state, DateTime expiryDate, string version);

        /// <summary>
        /// Asks the licence server to cancel the subscription; its answer is the outcome.
        /// </summary>
        public virtual void StartCancelSubscription(string subscriptionNumber, string version)
        {
            int status = ServerRequest.Send(ServiceLocator.Instance.ServerAddress,
                "CANCEL=" + Uri.EscapeDataString(subscriptionNumber ?? string.Empty) + "&AV_VER=" + Uri.EscapeDataString(version ?? string.Empty));
            OperationSuccessful = status == 200;
            NotifyOperationCompleted();
        }

        public bool WasLastOperationSuccessful()
        {
            return OperationSuccessful;
        }

        public string GetSubscriptionNumber()
        {
            return SubscriptionNumber;
        }

        public virtual void BringUIToFront()
        {
            Form form = Control.FromHandle(UIContainer) as Form;
            if (form != null)
            {
                // The flow's window fills the screen, as a window does on the device.
                form.Bounds = Screen.PrimaryScreen.WorkingArea;
                form.Activate();
            }
        }

        public virtual bool FilterMessage(ref Microsoft.WindowsCE.Forms.Message m)
        {
            return false;
        }

        /// <summary>
        /// Whether the SIM belongs to the operator: the configured range lists IMSI prefixes or
        /// prefix ranges ("low-high"), separated by commas; with no range every IMSI is in range.
        /// </summary>
        public bool IsImsiInRange(string imsi)
        {
            string range = SubscriptionState.GetInstance().ServiceProviderImsiRange;
            if (range.Length == 0)
            {
                return true;
            }
            foreach (string entry in range.Split(','))
            {
                string[] bounds = entry.Split('-');
                string low = bounds[0].Trim();
                string high = bounds[bounds.Length - 1].Trim();
                if (imsi.Length >= low.Length)
                {
                    string prefix = imsi.Substring(0, low.Length);
                    if (string.CompareOrdinal(prefix, low) >= 0 && string.CompareOrdinal(prefix, high) <= 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual string GetStringProperty(int propertyId)
        {
            return (string)properties[propertyId];
        }

        public virtual void SetStringProperty(int propertyId, string value)
        {
            properties[propertyId] = value;
            if (propertyId == PluginProperty.ServerAddress)
            {
                ServiceLocator.Instance.ServerAddress = value;
            }
        }

        public virtual int GetIntegerProperty(int propertyId)
        {
            object value = properties[propertyId];
            return value == null ? 0 : (int)value;
        }

        public virtual void SetIntegerProperty(int propertyId, int value)
        {
            properties[propertyId] = value;
        }

        public virtual bool GetBooleanProperty(int propertyId)
        {
            object value = properties[propertyId];
            return value != null && (bool)value;
        }

        public virtual void SetBooleanProperty(int propertyId, bool value)
        {
            properties[propertyId] = value;
        }

        /// <summary>
        /// The operator's preconfigured settings changed: read the configuration again.
        /// </summary>
        public void ResetSosdemConfiguration()
        {
            SubscriptionState.ResetInstance();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && resources != null)
            {
                resources.Dispose();
                resources = null;
            }
        }

        protected void NotifyOperationCompleted()
        {
            if (OperationCompleted != null)
            {
                OperationCompleted(this, EventArgs.Empty);
            }
        }
    }
}
