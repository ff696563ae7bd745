/*
 * Declares the connection type passed to ISessionEvents.SetPriority and the Encoding2 status
 * returned by IDeviceProfile.GetStatus. It also declares a system-info contract whose members all
 * return bool, with any further results passed back through out parameters.
 */
namespace FirewallInterop
{
    internal enum ConnectionType
    {
        Type0 = 0,
        Type1 = 1,
        Type2 = 2,
    }

    internal interface ISystemInfo
    {
        bool IsEnabled();

        bool DeleteRule(string name);

        bool LoadRules(string path, byte kind);

        bool SaveRules(string path, byte kind);

        bool GetCounters(out uint first, out uint second, out uint third);

        /// <summary>
        /// Returns eight separate uints through out parameters rather than one structure, so
        /// callers must bind them in exactly this order.
        /// </summary>
        bool GetSettings(out uint value1, out uint value2, out uint value3, out uint value4, out uint value5, out uint value6, out uint value7, out uint value8);

        bool Refresh();

        bool SetEnabled(bool enabled);

        bool TryGetEnabled(out bool enabled);
    }

    public enum Encoding2
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
    }
}
