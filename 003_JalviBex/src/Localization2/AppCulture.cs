using System;
using System.Globalization;
using System.IO;

using Localization;
using PluginLayout;
using Win32 = Common.RegistryHelper;

namespace Localization2
{
	public class AppCulture : CultureInfo
	{
		private static AppCulture current;

		public static AppCulture Current()
		{
			if (current == null)
			{
				string forceCultureName;
				bool forceCulture;
				ReadCulture(out forceCulture, out forceCultureName);
				if (forceCultureName == null)
				{
					forceCultureName = System.Globalization.CultureInfo.CurrentUICulture.Name;
				}

				string languageToUse = UseThisCulture(forceCultureName);
				current = new AppCulture(languageToUse);
			}

			return current;
		}

		/// <summary>
		/// Call this after the user has made a new choice of language, but before
		/// the current culture has been queried.
		/// </summary>
		public static void ApplyForcedCulture()
		{
			bool forceCulture;
			string forceCultureName;
			ReadCulture(out forceCulture, out forceCultureName);
			if (!forceCulture)
			{
				SaveForceCulture();
			}
		}

		/// <summary>
		/// Call this after the user has made a new choice of language - it will persist
		/// the localisation for future runs of the programme.
		/// </summary>
		public void PersistCulture()
		{
			bool forceCulture;
			string forceCultureName;
			ReadCulture(out forceCulture, out forceCultureName);
			if (!forceCulture)
			{
				SaveForceCulture();

				if (Name.Length > 0)
				{
					Win32.SetStringValue(
						Win32.DefaultRootKey,
						RegistryKeys.RootKey(),
						RegistryKeys.CultureNameValue(),
						Name);
				}
			}
		}

		private AppCulture(string cultureName) :
			base(cultureName)
		{ 
		}

		private static string UseThisCulture(string cultureName)
		{
			string toUse = cultureName;
			if (toUse.Length != 0)
			{ // Check if localised directory exists for specified culture.
				string testFilename = String.Concat(AppPaths.AppDataFolder(),
					"\\", cultureName, "\\", AppPaths.ResourcesDllName());
				if (!File.Exists(testFilename))
				{ // Specified culture is unavailable, use parent culture.
					CultureInfo culture;
					culture = new CultureInfo(cultureName);
					toUse = UseThisCulture(culture.Parent.Name);
				}
			}

			if (toUse.Length == 0)
			{ // No matching culture found: default to UK English.
				toUse = "en-GB";
			}

			return toUse;
		}

		private static void ReadCulture(out bool forceCulture, out string forceCultureName)
		{
			forceCulture = false;
			forceCultureName = null;
			// See if the machine has a root registry culture setting.
			string key = RegistryKeys.RootKey();

			// read forceculture entry
			uint lforceCulture = 0;
			if (Win32.GetDwordValue(Win32.DefaultRootKey, key, RegistryKeys.ForceCultureValue(), ref lforceCulture))
			{
				forceCulture = (lforceCulture == 1);
				if (forceCulture)
				{
					string cultureName = "";
					if (Win32.GetStringValue(
						Win32.DefaultRootKey,
						key,
						RegistryKeys.CultureNameValue(),
						ref cultureName) && cultureName.Length != 0)
					{ // Found a culture name in the registry
						forceCultureName = cultureName.Trim('\0');
					}
				}			
			}
		}

		private static bool SaveForceCulture()
		{
			// write registry value
			bool status = true;
			string key = RegistryKeys.RootKey();
			if (!Win32.DeleteValue(
				Win32.DefaultRootKey,
				key,
				RegistryKeys.CultureNameValue()))
			{
				status = false; 
			}

			if (!Win32.DeleteValue(
				Win32.DefaultRootKey,
				key,
				RegistryKeys.ForceCultureValue()))
			{
				status = false;
			}

			return status;
		}
	}
}
