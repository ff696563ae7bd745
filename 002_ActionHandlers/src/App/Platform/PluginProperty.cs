namespace App.Platform
{
    /// <summary>
    /// Ids of the subscription plug-in's properties; they cross to the plug-in as int.
    /// </summary>
    public enum PluginProperty
    {
        IsDevice = 0,
        Slot1 = 1,
        ServerAddress = 2,
        UseDefaultServer = 3,
        AgentGuid = 4,
        SubscriptionNumber = 5,
        SerialNumber = 6,
        Slot7 = 7,
        Configuration = 8,
        e = 9,
        Activated = 10,
        g = 11,
        Slot14 = 14,
        Slot15 = 15,
        Slot16 = 16
    }
}
