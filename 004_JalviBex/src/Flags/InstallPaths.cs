using System.IO;

namespace Flags
{
    /// <summary>
    /// Path of the plug-in's configuration file, in the install folder beside the plug-in.
    /// </summary>
    internal static class SettingsSource
    {
        public static string R()
        {
            return Path.Combine(Path.GetDirectoryName(typeof(SettingsSource).Assembly.Location), "fsmsspl.ini");
        }
    }

    /// <summary>
    /// Path of the customization plug-in, in the install folder beside this plug-in.
    /// </summary>
    internal static class PluginSettings
    {
        public static string s()
        {
            return Path.Combine(Path.GetDirectoryName(typeof(PluginSettings).Assembly.Location), "fsmscpl.dll");
        }
    }
}
