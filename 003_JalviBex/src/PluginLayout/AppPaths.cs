/*
 * Resolves the install, data and temporary locations the application uses, together with the fixed
 * file names inside them. Base folders come from the registry, the shell's special folders and the
 * system temp path, and each is read once into a static field when the type is first used. The
 * public methods join those bases to fixed names with backslashes, so every base is stored without
 * a trailing separator. Culture-dependent paths call AppCulture.Current, which in turn calls
 * AppDataFolder to test for localised resources, so appDir is in use before any culture is chosen.
 */
using System;
using System.IO;
using System.Text;

using Localization;
using Localization2;
using Win32 = Common.RegistryHelper;

namespace PluginLayout
{
	public sealed class AppPaths
	{
		/// <summary>
		/// Private constructor: the class exposes only static members.
		/// </summary>
		private AppPaths()
		{}

		public static string CommonAppDataFolder()
		{
			return commonAppDataDir;
		}

		/// <summary>
		/// Returns the system temp folder with its trailing backslash removed, not a registry
		/// value.
		/// </summary>
		public static string RegistryNative()
		{
			return tempDir;
		}

		public static string ProgramFilesFolder()
		{
			return programFilesDir;
		}

		public static string DocumentsFolder()
		{
			return documentsDir;
		}

		public static string AppDataFolder()
		{
			return appDir;
		}

		public static string CultureFolder()
		{
			// With appDir "\\JalviBex\\Mobile Security" and culture en-GB this gives
			// "\\JalviBex\\Mobile Security\\en-GB", the folder in which AppCulture looks for the
			// resources DLL.
			AppCulture culture = AppCulture.Current();
			string cultureName = culture.Name;
			return AppPaths.AppDataFolder() + "\\" + cultureName;
		}

		public static string TempWorkFolder()
		{
			return tempWorkDir;
		}

		public static string CalberenExePath()
		{
			return AppPaths.AppDataFolder() + "\\Calberen.exe";
		}

		public static string GraphicsDllName()
		{
			return "FsGrDll.dll";
		}

		public static string GraphicsDllTempName()
		{
			return "FsGrDllTemp.dll";
		}

		public static string ResourcesDllName()
		{
			return "Calberen.resources.dll";
		}

		public static string ResourceDllTempName()
		{
			return "FsResourceDllTemp.dll";
		}

		public static string UpdaterResourcesDllName()
		{
			return "Updater.resources.dll";
		}

		public static string UpdaterExeName()
		{
			return "Updater.exe";
		}

		public static string UpdaterTempExeName()
		{
			return "UpdaterTemp.exe";
		}

		public static string LicenceFileName()
		{
			return "licence.xml";
		}

		public static string IniFileName()
		{
			return "jalleto.ini";
		}

		public static string CommonIniPath()
		{
			// Built on the shell common data folder, not on appDir.
			return commonAppDataDir + "\\" + AppPaths.IniFileName();
		}

		public static string TempWorkIniPath()
		{
			return AppPaths.TempWorkFolder() + "\\" + AppPaths.IniFileName();
		}

		public static string ConfigFilePath()
		{
			return AppPaths.AppDataFolder() + "\\calberen.cfg";
		}

		public static string KeyFilePath()
		{
			return AppPaths.AppDataFolder() + "\\fsavkey.bin";
		}

		public static string AdminKeyPath()
		{
			return AppPaths.AppDataFolder() + "\\admin.pub";
		}

		public static string CoreDllPath()
		{
			return AppPaths.AppDataFolder() + "\\fscoredll.dll";
		}
		
		public static string TempDatabasePath()
		{
			// This name differs from DatabasePath's file, while UpdateDatabasePath keeps the same
			// file name under the Update folder.
			return AppPaths.TempWorkFolder() + "\\fsavwce_new.dat";
		}

		public static string UpdateFolder()
		{
			return AppPaths.AppDataFolder() + "\\Update";		 
		}

		public static string UpdateIncFolder()
		{
			string str = AppPaths.AppDataFolder() + "\\UpdateInc";
			return str;
		}

		public static string DatabasePath()
		{
			return AppPaths.AppDataFolder() + "\\fsavwce.dat";
		}

		public static string ReportPath()
		{
			return AppPaths.AppDataFolder() + "\\HYDRAREP.$$$";
		}

		public static string UpdateDatabasePath()
		{
			return AppPaths.UpdateFolder() + "\\fsavwce.dat";
		}

		public static string IdbFolder()
		{
			return AppPaths.tempDir + "\\fsavidb";
		}

		public static string DatabaseFileName()
		{
			return "fsavwce.dat";
		}

		public static string CabPath()
		{
			return tempWorkDir + "\\calberen.cab";
		}

		public static string SplDllName()
		{
			return "fsmsspl.dll";
		}

		public static string SplDllPath()
		{
			return AppPaths.AppDataFolder() + "\\" + AppPaths.SplDllName();
		}

		public static string SplIniPath()
		{
			return AppPaths.AppDataFolder() + "\\fsmsspl.ini";
		}

		public static string CplDllName()
		{
			return "prinelia.dll";
		}

		public static string CplDllTempName()
		{
			return "prineliaTemp.dll";
		}

		public static string CplDllPath()
		{
			return AppPaths.AppDataFolder() + "\\" + AppPaths.CplDllName();
		}

		public static string HelpPageName()		
		{
			// A culture-specific page such as "jalleto-en-GB.htm" is used if it exists in the
			// common data folder. Otherwise the name falls back to "jalleto.htm", which is not
			// itself checked.
			string strCultureName = AppCulture.Current().Name;
			string strHelpName = "jalleto-" + strCultureName + ".htm";
			if (!File.Exists(CommonAppDataFolder() + "\\" + strHelpName))
			{
				strHelpName = "jalleto.htm";
			}
			return strHelpName;
		}

		public static string HelpShortcutPath()
		{
			// The shortcut is named from the provider and product names read at start-up, giving
			// "JalviBex Mobile Security.lnk" with the defaults.
			return AppPaths.CommonAppDataFolder() + "\\Help\\" + mobileSecurityNameUsed + ".lnk";
		}

		public static string DisclaimerFileName()
		{
			return "Disclaimer.txt";
		}

		public static string IrDllName()
		{
			return "fsirdll.dll";
		}

		public static string LicenseManagerPath()
		{
			return ProgramFilesFolder() + "\\Openbit\\LicenseManager\\LMProCore.exe";
		}

		public static string LicenseCabName()
		{
			return "LMPro.cab";
		}

		public static string LicenseCabPath()
		{
			return AppPaths.AppDataFolder() + "\\" + AppPaths.LicenseCabName();
		}

		public static string LauncherPath()
		{
			return programFilesDir + "\\JalviBex\\Mobile Security Launcher\\CalberenLauncher.exe";
		}

		private static string GetAppDirectory()
		{
			// The preset value is passed by reference as the fallback for the registry read, and
			// the read's return value is ignored.
			string appPath = "\\JalviBex\\Mobile Security"; 
			Win32.GetStringValue(Win32.DefaultRootKey, RegistryKeys.AppsKeyPath(), 
				RegistryKeys.AppPathValue(), ref appPath);
			// Trailing null characters that a registry string can carry are stripped so they don't
			// end up inside joined paths.
			string strAppPath = appPath.Trim('\0');
			return strAppPath;
		}

		private static string WindowsProductName()
		{
			string providerName = "JalviBex";
			string productName = "Mobile Security";
			Win32.GetStringValue(Win32.DefaultRootKey, RegistryKeys.AppsKeyPath(), 
				RegistryKeys.ProviderValue(), ref providerName);
			Win32.GetStringValue(Win32.DefaultRootKey, RegistryKeys.AppsKeyPath(), 
				RegistryKeys.AppNameValue(), ref productName);
			// Provider and product are joined with one space after trailing nulls are stripped
			// from each.
			string strProductName = providerName.Trim('\0') + " " + productName.Trim('\0');
			return strProductName;
		}

		/// <summary>
		/// Retrieve the path of a special system folder.
		/// </summary>
		/// <param name="what">Identifier of the required folder</param>
		/// <returns>Path of the folder</returns>
		private static string GetWindowsFolderValue(int what)
		{
			// The builder is given the maximum path length as capacity for the shell call to fill.
			StringBuilder sb = new StringBuilder(DeviceState.Geometry.MaxPath);
			Catalog.ShellInterop.GetSpecialFolderPath(IntPtr.Zero, sb, what, false);
			return sb.ToString();
		}

		private static String GetTempDirectory()
		{
			string tempDir = Path.GetTempPath();

			// Path.GetTempPath ends with a separator, and removing it lets callers append
			// "\\name": "C:\\Temp\\" becomes "C:\\Temp".
			if (tempDir.EndsWith("\\", StringComparison.Ordinal))
			{
				tempDir = tempDir.Substring(0, tempDir.Length-1);
			}

			return tempDir;
		}

		private static String GetTempWorkDirectory()
		{
			return AppPaths.tempDir + "\\calberen";
		}

		/// <summary>
		/// Special-folder identifiers passed to GetWindowsFolderValue.
		/// </summary>
		private const int CommonAppDataFolderId = 36;
		private const int ProgramFilesFolderId = 38;
		private const int DocumentsFolderId = 5;

		/// <summary>
		/// Static initialisers run in the order written, so tempDir is set before tempWorkDir is
		/// built from it. If tempWorkDir were moved above tempDir, it would be built from null and
		/// end up as just "\\calberen".
		/// </summary>
		private static string appDir = GetAppDirectory();
		private static string mobileSecurityNameUsed = WindowsProductName();
		private static readonly string commonAppDataDir =
			GetWindowsFolderValue(CommonAppDataFolderId);
		private static readonly string programFilesDir =
			GetWindowsFolderValue(ProgramFilesFolderId);
		private static readonly string tempDir = GetTempDirectory();
		private static readonly string tempWorkDir = GetTempWorkDirectory();
		private static readonly string documentsDir =
			GetWindowsFolderValue(DocumentsFolderId);
	}
}
