/*
 * Key paths and value names are gathered here so that AppCulture, AppPaths and other callers share
 * one spelling for each registry entry. Per-application settings sit under RootKey. AppsKeyPath is
 * a separate key from which AppPaths reads the install path, provider and product name. Each name
 * is returned as a fixed string.
 */
namespace PluginLayout
{
	public sealed class RegistryKeys
	{
		/// <summary>
		/// Root key for values such as the culture name and the force-culture flag, which
		/// AppCulture reads, writes and deletes.
		/// </summary>
		private const string KeyBase = "Software\\JalviBex\\Mobile Security";

		public static string RootKey()
		{
			return KeyBase;
		}

		#region Value names
		public static string CultureNameValue()
		{
			return "CultureName";
		}

		public static string ForceCultureValue()
		{
			return "ForceCulture";
		}

		public static string HighResIconsValue()
		{
			return "HighResIcons";
		}

		public static string DisclaimerValue()
		{
			return "Disclaimer";
		}

		public static string UserInitiatedRestartValue()
		{
			return "UserInitiatedRestart";
		}

		public static string DmBuildValue()
		{
			return "DmBuild";
		}

		public static string RebootValue()
		{
			return "Reboot";
		}

		public static string SelfUpdateValue()
		{
			return "SelfUpdate";
		}

		public static string ActivationDoneValue()
		{
			return "ActivationDone";
		}

		public static string LastUpdateDateValue()
		{
			return "LastUpdateDate";
		}

		public static string TitleValue()
		{
			return "Title";
		}

		public static string AppVerMajorValue()
		{
			return "AppVerMajor";
		}

		public static string AppVerMinorValue()
		{
			return "AppVerMinor";
		}

		public static string AppVerBuildValue()
		{
			return "AppVerBuild";
		}

		public static string AppCustNameValue()
		{
			return "AppCustName";
		}

		public static string AppsKeyPath()
		{
			return "Software\\JalviBex\\Applications\\0";
		}

		public static string AppPathValue()
		{
			return "AppPath";
		}

		public static string AppNameValue()
		{
			return "AppName";
		}

		public static string ProviderValue()
		{
			return "Provider";
		}

		public static string LogFileFolderValue()
		{
			return "LogFileFolder";
		}

		public static string AutsEnabledValue()
		{
			return "AutsEnabled";
		}
		#endregion Value names

		/// <summary>
		/// Private constructor: the class is only a set of static lookups.
		/// </summary>
		private RegistryKeys()
		{ }
	}
}
