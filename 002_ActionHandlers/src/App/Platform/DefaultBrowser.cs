namespace App.Platform
{
    using System;
    using RegistryHelper = global::Common.RegistryHelper;

    /// <summary>
    /// Which browser the device opens web addresses with: the built-in one is what browsing
    /// protection guards.
    /// </summary>
    internal sealed class DefaultBrowser
    {
        private static readonly UIntPtr ClassesRoot = new UIntPtr(0x80000000u);
        private static readonly string[] Protocols = new string[] { "http", "https" };
        private const string Command = "\"\\Windows\\iexplore.exe\" %1";

        private DefaultBrowser()
        {
        }

        public static bool IsIExploreDefault()
        {
            foreach (string protocol in Protocols)
            {
                string command = "";
                if (!RegistryHelper.GetStringValue(ClassesRoot, protocol + "\\Shell\\Open\\Command", "", ref command) ||
                    command.IndexOf("iexplore.exe", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Makes the built-in browser open the web addresses again.
        /// </summary>
        public static bool ApplyAssociations()
        {
            bool success = true;
            foreach (string protocol in Protocols)
            {
                success &= RegistryHelper.SetStringValue(ClassesRoot, protocol + "\\Shell\\Open\\Command", "", Command);
            }
            return success;
        }
    }
}
