using System;
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using LayoutMetrics;
using Licensing;
using UiResources;
using Localizer = Common.LocalizedText;

namespace Activation
{
    /// <summary>
    /// Activation with a subscription number: the number (three groups of four) is checked here, then
    /// sent to the licence server, whose answer decides. A pre-activation, which the operator
    /// prepares, goes to the server at once with the number given.
    /// </summary>
    public class ActivationRequest : RequestView
    {
        private readonly JalviBex.Controls.KeyCodeEditor m_number;
        private readonly bool m_preActivation;
        private bool m_succeeded;

        public ActivationRequest(IResourceProvider resources, IImageProvider images, IThemeProvider theme, IMetricsProvider metrics,
            string subscriptionNumber, bool preActivation)
            : this(resources, images, theme, metrics, new JalviBex.Controls.KeyCodeEditor(), subscriptionNumber, preActivation)
        {
        }

        private ActivationRequest(IResourceProvider resources, IImageProvider images, IThemeProvider theme, IMetricsProvider metrics,
            JalviBex.Controls.KeyCodeEditor number, string subscriptionNumber, bool preActivation)
            : base(resources, images, theme, metrics, resources.GetString("F.Activation.Title"),
                Localizer.GetText("F.About.SubscriptionNumber"), number, Localizer.GetText("C.Next"))
        {
            m_number = number;
            m_number.Name = "subscriptionNumber";
            m_number.Text = subscriptionNumber ?? string.Empty;
            m_preActivation = preActivation;
        }

        public bool GetSucceeded()
        {
            return m_succeeded;
        }

        public string GetSubscriptionNumber()
        {
            return m_succeeded ? m_number.Text : null;
        }

        public void StartPreActivation()
        {
            Show();
            OnAction();
        }

        protected override void OnAction()
        {
            string number = m_number.Text;
            if (!m_preActivation && !LicenseKeyValidator.IsValidKey(number))
            {
                ShowAnswer("M.Error.CannotAuthenticate");
                return;
            }
            int status = ServerRequest.Send(ServiceLocator.Instance.ServerAddress, "KEY=" + Uri.EscapeDataString(number));
            if (status != 200)
            {
                ShowAnswer(ServerRequest.MessageKey(status));
                return;
            }
            m_succeeded = true;
            Close();
        }
    }
}
