/*
 * Starts the activation and purchase flows for a subscription plugin, and defines the event
 * arguments that carry a flow's outcome. Each Start method in TrialSubscriptionPlugin first clears
 * OperationSuccessful and SubscriptionNumber. It then either opens a window-based flow,
 * subscribing a closed handler, storing the window handle in UIContainer and calling
 * BringUIToFront, or it calls StartPurchase directly and reports completion at once.
 * SubscriptionPlugin forwards every override to its base, and its static Initialize passes through
 * InitializeTrial to the base plugin's Initialize.
 */
using System;
using Activation;
using DeviceSupport;
using Flags;
using Localizer = Common.LocalizedText;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// Subscription plugin event arguments.
    /// </summary>
    public class SubscriptionResultEventArgs : EventArgs
    {
        private bool m_success;
        private string m_message;
        private bool m_isEvaluation;

        public bool GetSuccess()
        {
            return m_success;
        }

        public string GetSubscriptionNumber()
        {
            // Returns the message given to the constructor; the getter name calls it the
            // subscription number.
            return m_message;
        }

        public bool GetIsEvaluation()
        {
            return m_isEvaluation;
        }

        /// <summary>
        /// The two-argument form marks the result as an evaluation.
        /// </summary>
        public SubscriptionResultEventArgs(bool success, string message)
        {
            m_success = success;
            m_message = message;
            m_isEvaluation = true;
        }

        public SubscriptionResultEventArgs(bool success, string message, bool isEvaluation)
        {
            m_success = success;
            m_message = message;
            m_isEvaluation = isEvaluation;
        }
    }

    /// <summary>
    /// Trial subscription plugin.
    /// </summary>
    public class TrialSubscriptionPlugin : GeneralAvailabilitySubscriptionPlugin
    {
        public TrialSubscriptionPlugin()
            : base("Trial")
        {
        }

        /// <summary>
        /// Lets the subscription plugin handle window messages.
        /// </summary>
        /// <param name="m">Received message.</param>
        /// <returns>True if handled and no further processing is needed.</returns>
        public override bool FilterMessage(ref Microsoft.WindowsCE.Forms.Message m)
        {
            return base.FilterMessage(ref m);
        }

        /// <summary>
        /// Asks this plugin to start the activation UI flow.
        /// In this flow the user is asked to enter an activation method.
        /// </summary>
        public override void StartPrepareActivation()
        {
            OperationSuccessful = false;
            SubscriptionNumber = null;

            // Pre-activation here comes from a plugin property and leads to ActivationRequest
            // instead of the type-selection view.
            bool isPreActivation = GetBooleanProperty((int)GeneralAvailabilitySubscriptionPluginProperty.IsPreActivation);

            if (isPreActivation)
            {
                // SubscriptionNumber was set to null just above, so the request starts without a
                // number.
                ActivationRequestUI = new ActivationRequest(ResourceProvider, ImageProvider, ThemeProvider, MetricsProvider, SubscriptionNumber, true);
                ActivationRequestUI.AddOnClosed(new EventHandler(OnActivationFlowClosed));
                ActivationRequestUI.StartPreActivation();
                UIContainer = ActivationRequestUI.GetFlowWindowHandle();
                BringUIToFront();
            }
            else
            {
                // ServiceMode becomes typeSelectionEnabled. When it is false, the view locks its
                // choice to evaluation.
                ActivationTypeSelectionUI = new ActivationTypeSelectionView(ResourceProvider, ImageProvider, ThemeProvider, MetricsProvider, ServiceLocator.Instance.ServiceMode);
                ActivationTypeSelectionUI.AddOnClosed(new EventHandler(OnActivationTypeSelectionFlowClosed));
                ActivationTypeSelectionUI.ShowMessage();
                UIContainer = ActivationTypeSelectionUI.GetFlowWindowHandle();
                BringUIToFront();
            }
        }

        /// <summary>
        /// Asks this plugin to start the purchase UI flow.
        /// </summary>
        public override void StartPurchase(string HwProductCode, int RevisionNumber, DateTime LaunchTime, string SatelliteVendorCode)
        {
            OperationSuccessful = false;
            SubscriptionNumber = null;

            ServiceLocator gaspSettings = ServiceLocator.Instance;
            // Pre-activation in a purchase needs both ServiceMode and Preactivation, unlike
            // StartPrepareActivation, which reads a plugin property.
            bool isPreActivation = gaspSettings.ServiceMode && gaspSettings.Preactivation;
            bool isExpiring = gaspSettings.SecondRun;
            bool isExpired = gaspSettings.IgnoreExpired;

            // Any one of the three states opens the PurchaseRequest window. Completion of that
            // path is left to OnPurchaseFlowClosed instead of being reported here.
            if (isPreActivation || isExpiring || isExpired)
            {
                PurchaseRequestUI = new PurchaseRequest(ResourceProvider, ImageProvider, ThemeProvider, MetricsProvider, HwProductCode);
                PurchaseRequestUI.AddOnClosed(new EventHandler(OnPurchaseFlowClosed));
                PurchaseRequestUI.StartPurchase();
                UIContainer = PurchaseRequestUI.GetFlowWindowHandle();
                BringUIToFront();
            }
            else
            {
                // Otherwise the purchase starts without a window, and the result is reported
                // synchronously through NotifyOperationCompleted below.
                if (SubscriptionPluginConstants.StartPurchase(ServiceLocator.Instance.ProductCode, HwProductCode, DeviceInfo.GetPlatformName(), DeviceInfo.IsSmartphone(),
                    ServiceLocator.Instance.GaspProductId, Localizer.GetCulture().Name, ServiceLocator.Instance.ProductVersion))
                {
                    OperationSuccessful = true;
                    // On success, BringUpProtectionStatusUI is set to false.
                    SetBooleanProperty((int)SubscriptionPluginProperty.BringUpProtectionStatusUI, false);
                }
                else
                {
                    OperationSuccessful = false;
                }
                NotifyOperationCompleted();
            }
        }

        /// <summary>
        /// Static entry point that forwards the flag to the base plugin's Initialize.
        /// </summary>
        public static void InitializeTrial(bool value)
        {
            GeneralAvailabilitySubscriptionPlugin.Initialize(value);
        }
    }

	/// <summary>
	/// Subscription plugin.
	/// </summary>
	public class SubscriptionPlugin : TrialSubscriptionPlugin
	{
		public SubscriptionPlugin()
		{
		}

        /// <summary>
        /// Like the other overrides in this class, this calls the base with the same arguments, so
        /// behaviour matches TrialSubscriptionPlugin.
        /// </summary>
        public override bool FilterMessage(ref Microsoft.WindowsCE.Forms.Message m)
        {
            return base.FilterMessage(ref m);
        }

        public override void StartPrepareActivation()
        {
            base.StartPrepareActivation();
        }

		public override void StartPurchase(string HwProductCode, int RevisionNumber, DateTime LaunchTime, string SatelliteVendorCode)
		{
            base.StartPurchase(HwProductCode, RevisionNumber, LaunchTime, SatelliteVendorCode);
		}

        public override void BringUIToFront()
        {
            base.BringUIToFront();
        }

        public override string GetStringProperty(int propertyId)
        {
            return base.GetStringProperty(propertyId);
        }

        public override void SetStringProperty(int propertyId, string value)
        {
            base.SetStringProperty(propertyId, value);
        }

        public override int GetIntegerProperty(int propertyId)
        {
            return base.GetIntegerProperty(propertyId);
        }

        public override void SetIntegerProperty(int propertyId, int value)
        {
            base.SetIntegerProperty(propertyId, value);
        }

        /// <summary>
        /// Goes through TrialSubscriptionPlugin.InitializeTrial, which in turn calls
        /// GeneralAvailabilitySubscriptionPlugin.Initialize.
        /// </summary>
        public static void Initialize(bool value)
        {
            TrialSubscriptionPlugin.InitializeTrial(value);
        }
    }
}
