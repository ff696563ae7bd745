/*
 * Reads a registry DWORD once, when the class is first used, and caches whether it is nonzero;
 * IsAvailable only returns that cached flag.
 */
namespace App.Platform
{
    using RegistryHelper = global::Common.RegistryHelper;
    using System;

    internal static class StatusProbe
    {
        static bool available = ReadAvailability();

        [System.Runtime.CompilerServices.SpecialName]
        public static bool IsAvailable()
        {
            return available;
        }

        private static bool ReadAvailability()
        {
            bool result = false;
            UInt32 value = 0;

            // If the read reports failure, the result stays false, as it does for a zero value.
            if (RegistryHelper.GetDwordValue(RegistryHelper.DefaultRootKey, RegistrySettings.RootKey(), RegistrySettings.AutsEnabled(), ref value))
            {
                if (value != 0)
                {
                    result = true;
                }
            }

            return result;
        }
    }
}
