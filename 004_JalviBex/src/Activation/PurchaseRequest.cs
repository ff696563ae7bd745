using DeviceSupport;
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using LayoutMetrics;
using UiResources;
using Localizer = Common.LocalizedText;

namespace Activation
{
    /// <summary>
    /// Buying or renewing the subscription: Buy sends the purchase to the billing server, whose
    /// answer decides whether it was paid.
    /// </summary>
    public class PurchaseRequest : RequestView
    {
        private readonly string m_subscriptionNumber;
        private bool m_paid;

        public PurchaseRequest(IResourceProvider resources, IImageProvider images, IThemeProvider theme, IMetricsProvider metrics,
            string subscriptionNumber)
            : base(resources, images, theme, metrics, Localizer.GetText("F.Main.Carousel.Buy"),
                Localizer.GetText("F.About.SubscriptionNumber") + " " + subscriptionNumber, null, Localizer.GetText("B.Buy"))
        {
            m_subscriptionNumber = subscriptionNumber;
        }

        public bool GetPaid()
        {
            return m_paid;
        }

        public void StartPurchase()
        {
            Show();
        }

        protected override void OnAction()
        {
            ServiceLocator settings = ServiceLocator.Instance;
            if (!SubscriptionPluginConstants.StartPurchase(settings.ProductCode, m_subscriptionNumber, DeviceInfo.GetPlatformName(), DeviceInfo.IsSmartphone(),
                settings.GaspProductId, Localizer.GetCulture().Name, settings.ProductVersion))
            {
                ShowAnswer("M.Error.SubscriptionExpired");
                return;
            }
            m_paid = true;
            Close();
        }
    }
}
