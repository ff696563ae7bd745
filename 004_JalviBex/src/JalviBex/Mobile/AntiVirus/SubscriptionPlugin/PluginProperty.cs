namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// Ids of the plug-in properties the hosts and the plug-in share (Get/Set*Property take them as int).
    /// </summary>
    internal static class PluginProperty
    {
        /// <summary>Address of the licence server (host: ServerAddress).</summary>
        public const int ServerAddress = 2;

        /// <summary>Set to false by every result that is not an evaluation.</summary>
        public const int F_IAP = 18;
    }

    internal enum SubscriptionPluginProperty
    {
        /// <summary>Whether the host opens its protection status after the operation (host: g).</summary>
        BringUpProtectionStatusUI = 11
    }

    internal enum GeneralAvailabilitySubscriptionPluginProperty
    {
        IsPreActivation = 17
    }

    /// <summary>
    /// Purchase types, stored as numbers in the configuration.
    /// </summary>
    internal enum PurchaseType
    {
    }
}
