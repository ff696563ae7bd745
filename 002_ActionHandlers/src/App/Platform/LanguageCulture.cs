namespace App.Platform
{
	using RegistryHelper = global::Common.RegistryHelper;
	using System;
	using System.Globalization;
	using System.IO;

	/// <summary>
	/// Represents the language of the user and provides methods to work with that language.
	/// </summary>
	public class LanguageCulture : CultureInfo
	{
		/// <summary>
		/// Contains the singleton instance of the object.
		/// </summary>
		private static LanguageCulture instance = null;

		/// <summary>
		/// Returns the culture info object for the user's language.
		/// </summary>
		/// <returns>The user's culture info object.</returns>
		/// <exception cref="ArgumentException">
		/// Thrown if the configured language is an invalid culture info name.
		/// </exception>
		public static LanguageCulture GetCurrent()
		{
			// If singleton instance not created, create
			if (LanguageCulture.instance == null)
			{
				bool isForced;
				string cultureName;

				// If language setting set by user
				LanguageCulture.ReadLanguageSetting(out isForced, out cultureName);

				if (cultureName == null)
				{
					cultureName = CultureInfo.CurrentUICulture.Name;
				}

				// Validate
				string resolvedName;
				resolvedName = LanguageCulture.ResolveCulture(cultureName);

				// Create singleton instance
				LanguageCulture.instance = new LanguageCulture(resolvedName);
			}

			return (LanguageCulture.instance);
		}

		/// <summary>
		/// Sets the registry entries that determine which language to use to their default
		/// states if no language has been set.
		/// </summary>
		public static void InitializeLanguage()
		{
			bool isForced;
			string cultureName;

			LanguageCulture.ReadLanguageSetting(out isForced, out cultureName);

			// If language setting does not exist, set the defaults
			if (!isForced)
			{
				LanguageCulture.ResetLanguageSettings();
			}
		}

		/// <summary>
		/// Sets the registry entries that determine which language to use to their default
		/// states if no language has been set, and saves the name of this language.
		/// </summary>
		public void PersistLanguage()
		{
			bool isForced;
			string cultureName;

			LanguageCulture.ReadLanguageSetting(out isForced, out cultureName);

			// If language setting does not exist, set the defaults
			if (!isForced)
			{
				LanguageCulture.ResetLanguageSettings();

				// Save entries
				if (this.Name.Length != 0)
				{
					RegistryHelper.SetStringValue(RegistryHelper.DefaultRootKey, RegistrySettings.RootKey(), RegistrySettings.CultureName(), this.Name);
				}
			}
		}

		#region Construction

		/// <summary>
		/// Creates a new instance of <c>LanguageCulture</c>.
		/// </summary>
		/// <param name="cultureName">The language to use.</param>
		/// <exception cref="ArgumentException">
		/// Thrown if <paramref name="cultureName"/> is an invalid culture ID.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="cultureName"/> is null.
		/// </exception>
		private LanguageCulture(string cultureName) : base(cultureName)
		{
		}

		#endregion

		/// <summary>
		/// Verifies that a resource bundle exists for the provided language and
		/// returns another language if the bundle does not exist.
		/// </summary>
		/// <param name="cultureName">The language to verify.</param>
		/// <returns>
		/// The provided language if the bundle exists, otherwise a parent language with
		/// an existing bundle, or the default language.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// Thrown if <paramref name="cultureName"/> is an invalid culture ID.
		/// </exception>
		private static string ResolveCulture(string cultureName)
		{
			string result = cultureName;

			// If origin is not empty
			if (result.Length != 0)
			{
				string resourcePath;
				CultureInfo culture;

				// Build resource file path
				resourcePath = AppPaths.InstallFolder() + "\\" + cultureName + "\\" +
					AppPaths.ResourcesDllName();

				// If file does not exist
				if (!File.Exists(resourcePath))
				{
					// Try the parent language
					culture = new CultureInfo(cultureName);
					result = LanguageCulture.ResolveCulture(culture.Parent.Name);
				}
			}

			// If no language found instead, use the default language					
			if (result.Length == 0)
			{
				result = "en-GB";
			}

			return (result);
		}

		/// <summary>
		/// Reads the language settings stored in the registry.
		/// </summary>
		/// <param name="isForced">
		/// On exit, whether a language has been set.
		/// </param>
		/// <param name="cultureName">
		/// On exit, the stored culture name in the format "en-GB", or null if none is set.
		/// </param>
		private static void ReadLanguageSetting(out bool isForced, out string cultureName)
		{
			isForced = false;
			cultureName = null;

			string rootKey = RegistrySettings.RootKey();

			uint forceValue = 0;

			// If language configured
			if (RegistryHelper.GetDwordValue(RegistryHelper.DefaultRootKey, rootKey, RegistrySettings.ForceCulture(), ref forceValue))
			{
				isForced = forceValue == 1 ? true : false;

				// If language set
				if (isForced)
				{
					string storedName = "";
					// Store language
					if (RegistryHelper.GetStringValue(RegistryHelper.DefaultRootKey, rootKey, RegistrySettings.CultureName(), ref storedName))
					{
						// Only if set
						if (storedName.Length != 0)
						{
							// Trim end character
							char[] trimChars = new char[1];
							cultureName = storedName.Trim(trimChars);
						}
					}
				}
			}
		}

		/// <summary>
		/// Resets the registry entries that determine which language to use.
		/// </summary>
		/// <returns>True if the language settings were reset, false otherwise.</returns>
		private static bool ResetLanguageSettings()
		{
			bool success = true;
			string rootKey = RegistrySettings.RootKey();

			if (!RegistryHelper.DeleteValue(RegistryHelper.DefaultRootKey, rootKey, RegistrySettings.CultureName()))
			{
				success = false;
			}

			if (!RegistryHelper.DeleteValue(RegistryHelper.DefaultRootKey, rootKey, RegistrySettings.ForceCulture()))
			{
				success = false;
			}

			return (success);
		}
	}
}
