namespace Common
{
	/// <summary>
	/// Registry keys and value names of Mobile Security.
	/// </summary>
	internal sealed class RegistryValues
	{
		private RegistryValues()
		{
		}

		public static string SettingsKey()
		{
			return "Software\\JalviBex\\Mobile Security";
		}

		public static string GetUpdaterKeyPath()
		{
			return SettingsKey();
		}

		public static string GetEulaKey()
		{
			return SettingsKey();
		}

		public static string GetAppsKey()
		{
			return "Software\\JalviBex\\Applications\\0";
		}

		public static string GetSuiteIdValueName()
		{
			return "Provider";
		}

		public static string GetAppIdValueName()
		{
			return "AppName";
		}

		public static string LastUpdate()
		{
			return "LastUpdateDate";
		}

		public static string GetRestartPendingValue()
		{
			return "Reboot";
		}

		public static string PendingInstall()
		{
			return "SelfUpdate";
		}

		public static string GetEulaValueName()
		{
			return "Disclaimer";
		}
	}
}
