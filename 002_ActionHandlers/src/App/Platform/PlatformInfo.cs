namespace App.Platform
{
    using System;
    using System.Text;
    using NativeMethods = global::DeviceState.NativeMethods;
    using RegistryHelper = global::Common.RegistryHelper;

    /// <summary>
    /// The kind of device the screens adapt to: a touch screen Pocket PC or a Smartphone with keys
    /// only, its resolution, and its owner.
    /// </summary>
    internal sealed class PlatformInfo
    {
        private const uint GetPlatformType = 257;
        private static readonly UIntPtr CurrentUser = new UIntPtr(0x80000001u);

        private PlatformInfo()
        {
        }

        public static bool IsSmartphone()
        {
            StringBuilder type = new StringBuilder(64);
            return NativeMethods.SystemParametersInfo(GetPlatformType, (uint)type.Capacity, type, 0) &&
                string.Compare(type.ToString(), "SmartPhone", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// A device with a touch screen.
        /// </summary>
        public static bool IsPocketPC()
        {
            return !IsSmartphone();
        }

        public static bool IsHighResolution()
        {
            return DrawingHelper.GetLogicalDpiX() > 96;
        }

        public static string GetOwnerName()
        {
            string name = "";
            RegistryHelper.GetStringValue(CurrentUser, "ControlPanel\\Owner", "Name", ref name);
            return name;
        }
    }
}
