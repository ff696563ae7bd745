namespace App.Platform
{
    using System;

    /// <summary>
    /// What the program runs on: a device or a desktop, and the phone's identity from its line.
    /// </summary>
    internal sealed class DeviceEnvironment
    {
        private DeviceEnvironment()
        {
        }

        public static bool IsDevice()
        {
            return Environment.OSVersion.Platform == PlatformID.WinCE;
        }

        public static bool IsDesktop()
        {
            return !IsDevice();
        }

        /// <summary>
        /// True where the engine forwards incoming service messages to the program.
        /// </summary>
        public static bool IsReaderSupported()
        {
            return IsDevice();
        }

        public static string GetSimImsi()
        {
            return Common.SystemIdentity.GetImsi();
        }

        public static string GetHardwareId()
        {
            return Common.SystemIdentity.GetDeviceId();
        }
    }
}
