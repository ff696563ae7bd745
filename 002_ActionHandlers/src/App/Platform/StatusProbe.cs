namespace App.Platform
{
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

            if (L1.A(L1.tu, RegistrySettings.RootKey(), RegistrySettings.AutsEnabled(), ref value))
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
