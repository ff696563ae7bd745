using System.IO;

namespace E
{
    /// <summary>
    /// The plug-in's configuration file (Common.ConfigStore) under the names SubscriptionState uses.
    /// A file not yet written reads as empty.
    /// </summary>
    internal sealed class ConfigurationStore : Common.ConfigStore
    {
        private readonly string path;

        public ConfigurationStore(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                Load(path);
            }
        }

        public object Value(string key)
        {
            return GetValue(key);
        }

        public void WriteValue(string key, string value)
        {
            SetValue(key, value);
            SaveAs(path);
        }

        public void Reload()
        {
            Load(path);
        }
    }
}
