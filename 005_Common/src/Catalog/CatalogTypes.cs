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
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3,
    }
}
