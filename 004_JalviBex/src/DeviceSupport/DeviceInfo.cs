using System;
using System.Text;

namespace DeviceSupport
{
    /// <summary>
    /// The kind of device the plug-in runs on.
    /// </summary>
    internal static class DeviceInfo
    {
        private const uint PlatformTypeParameter = 257;

        /// <summary>
        /// The platform type the device reports, "PocketPC" or "SmartPhone".
        /// </summary>
        public static string GetPlatformName()
        {
            StringBuilder name = new StringBuilder(64);
            DeviceState.NativeMethods.SystemParametersInfo(PlatformTypeParameter, (uint)name.Capacity, name, 0);
            return name.ToString();
        }

        public static bool IsSmartphone()
        {
            return string.Equals(GetPlatformName(), "SmartPhone", StringComparison.OrdinalIgnoreCase);
        }
    }
}
