/*
 * Declares a device profile contract that reports an update phase, its availability and a status
 * with its timestamp, plus a four-value device kind.
 */
namespace Catalog
{
    using System;

    internal interface IDeviceProfile
    {
        Common.UpdatePhase Phase { get; }

        bool IsAvailable();

        FirewallInterop.Encoding2 GetStatus(out DateTime timestamp);
    }

    public enum DeviceKind
    {
        Scanning = 0,
        Clean = 1,
        Infected = 2,
        Error = 3,
    }
}
