namespace FileCleanup
{
    internal static class ProviderFactory
    {
        public static E.IMetricsProvider GetProvider(string typeName)
        {
            switch (typeName)
            {
                case "ElviRex":
                    return new global::b.ElviRexProvider();
                case "Lorrolia":
                    return new Plugins.LorroliaProvider();
            }

            return new global::b.ElviRexProvider();
        }
    }
}
