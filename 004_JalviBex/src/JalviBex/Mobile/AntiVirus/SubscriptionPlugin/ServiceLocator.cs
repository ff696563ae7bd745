namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// Settings of the general-availability plug-in, read from its configuration, and the address of
    /// the licence server the host gave the plug-in.
    /// </summary>
    internal sealed class ServiceLocator
    {
        public static readonly ServiceLocator Instance = new ServiceLocator();

        private ServiceLocator()
        {
        }

        /// <summary>Activation with a subscription number is offered beside the free evaluation.</summary>
        public bool ServiceMode
        {
            get { return SubscriptionState.GetInstance().ActivationWithPhoneNumber; }
        }

        /// <summary>The operator prepares the activation.</summary>
        public bool Preactivation
        {
            get { return SubscriptionState.GetInstance().ServiceProviderIsPreparingActivationNeeded; }
        }

        /// <summary>The subscription is expiring; nothing in the configuration or the hosts' calls sets it.</summary>
        public bool SecondRun { get; set; }

        /// <summary>The subscription has expired; nothing in the configuration or the hosts' calls sets it.</summary>
        public bool IgnoreExpired { get; set; }

        public string ProductCode
        {
            get { return SubscriptionState.GetInstance().ServiceProviderArticleId; }
        }

        public string GaspProductId
        {
            get { return SubscriptionState.GetInstance().ServiceProviderCustomizationId; }
        }

        public string ProductVersion
        {
            get { return typeof(ServiceLocator).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>Licence server address, set by the plug-in from the host's property.</summary>
        public string ServerAddress { get; set; }
    }
}
