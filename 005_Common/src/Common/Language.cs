namespace Common
{
	using System.Globalization;

	/// <summary>
	/// The user's language: the one forced in the registry, else the device's.
	/// </summary>
	internal sealed class Language
	{
		private Language()
		{
		}

		public static CultureInfo GetCurrentLanguage()
		{
			uint forced = 0;
			string name = "";
			if (RegistryHelper.GetDwordValue(RegistryHelper.DefaultRootKey, RegistryValues.SettingsKey(), "ForceCulture", ref forced) && forced == 1
				&& RegistryHelper.GetStringValue(RegistryHelper.DefaultRootKey, RegistryValues.SettingsKey(), "CultureName", ref name) && name.Trim('\0').Length != 0)
			{
				return new CultureInfo(name.Trim('\0'));
			}
			return CultureInfo.CurrentUICulture;
		}
	}
}
