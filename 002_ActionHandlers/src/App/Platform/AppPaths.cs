namespace App.Platform
{
	using RegistryHelper = global::Common.RegistryHelper;
	using System;
	using System.IO;
	using System.Text;
	using App.Shell;

	/// <summary>
	/// Provides access to paths to all files and folders in Mobile Security.
	/// </summary>
	public sealed class AppPaths
	{
		/// <summary>
		/// Returns the Windows folder.
		/// </summary>
		/// <returns>The Windows folder.</returns>
		public static string WindowsFolder()
		{
			return AppPaths.windowsFolder;
		}

		/// <summary>
		/// Returns the system TEMP folder.
		/// </summary>
		/// <returns>The system TEMP folder.</returns>
		public static string TempFolder()
		{
			return AppPaths.tempFolder;
		}

		/// <summary>
		/// Retrieves the Program Files directory.
		/// </summary>
		/// <returns>The Program Files directory.</returns>
		public static string ProgramFilesFolder()
		{
			return AppPaths.programFilesFolder;
		}

		/// <summary>
		/// Returns the user's documents folder, i.e. "My Documents".
		/// </summary>
		/// <returns>The documents folder path.</returns>
		public static string DocumentsFolder()
		{
			return AppPaths.documentsFolder;
		}

		/// <summary>
		/// The Windows directory.
		/// </summary>
		private static readonly string windowsFolder = GetSpecialFolder(36);

		/// <summary>
		/// The system TEMP directory.
		/// </summary>				
		private static readonly string tempFolder = GetSystemTempFolder();

		/// <summary>
		/// The Program Files directory.
		/// </summary>		
		private static readonly string programFilesFolder = GetSpecialFolder(38);

		/// <summary>
		/// The application specific directory in the system TEMP folder.
		/// </summary>
		private static readonly string tempAppFolder = GetTempAppFolder();

		/// <summary>
		/// The user's documents directory.
		/// </summary>
		private static readonly string documentsFolder = GetSpecialFolder(5);

		/// <summary>
		/// The folder where the program is installed.
		/// </summary>                           
		private static string installFolder = ReadInstallFolder();

		/// <summary>
		/// The application name, i.e. "JalviBex Mobile Security".
		/// </summary>
		private static string applicationName = ReadApplicationName();

		/// <summary>
		/// Returns the folder where the program is installed.
		/// </summary>
		/// <returns>The install folder.</returns>
		public static string InstallFolder()
		{
			return (installFolder);
		}

		/// <summary>
		/// Returns the folder of the current language inside the install folder.
		/// </summary>
		/// <returns>The language folder path.</returns>
		public static string CultureFolder()
		{
			LanguageCulture culture = LanguageCulture.GetCurrent();
			string cultureName = culture.Name;

			return (AppPaths.InstallFolder() + "\\" + cultureName);
		}

		/// <summary>
		/// Returns the application specific folder in the system TEMP folder.
		/// </summary>
		/// <returns>The application specific temporary folder path.</returns>
		public static string TempAppFolder()
		{
			return (AppPaths.tempAppFolder);
		}

		/// <summary>
		/// Returns Mobile Security's executable file path, i.e.
		/// \Program Files\JalviBex\Mobile Security\Calberen.exe.
		/// </summary>
		/// <returns>Mobile Security's executable file path.</returns>
		public static string MainExecutablePath()
		{
			return (AppPaths.InstallFolder() + "\\Calberen.exe");
		}

		/// <summary>
		/// Returns the file name for the graphics dll.
		/// </summary>		
		/// <returns>The file name for the graphics dll.</returns>
		public static string GraphicsDllName()
		{
			return ("FsGrDll.dll");
		}

		/// <summary>
		/// Returns the file name for the temporary graphics dll.
		/// </summary>		
		/// <returns>The file name for the temporary graphics dll.</returns>
		public static string GraphicsDllTempName()
		{
			return ("FsGrDllTemp.dll");
		}

		/// <summary>
		/// Returns the file name for the UI resources dll.
		/// </summary>		
		/// <returns>The file name for the UI resources dll.</returns>
		public static string ResourcesDllName()
		{
			return ("Calberen.resources.dll");
		}

		/// <summary>
		/// Returns the file name for the temporary UI resources dll.
		/// </summary>		
		/// <returns>The file name for the temporary UI resources dll.</returns>
		public static string ResourcesDllTempName()
		{
			return ("FsResourceDllTemp.dll");
		}

		/// <summary>
		/// Returns the file name for the updater resources dll.
		/// </summary>		
		/// <returns>The file name for the updater resources.</returns>
		public static string UpdaterResourcesDllName()
		{
			return ("Updater.resources.dll");
		}

		/// <summary>
		/// Returns the file name for the updater component.
		/// </summary>		
		/// <returns>The file name for the updater.</returns>
		public static string UpdaterExeName()
		{
			return ("Updater.exe");
		}

		/// <summary>
		/// Returns the file name for the temporary updater component.
		/// </summary>		
		/// <returns>The file name for the temporary updater.</returns>
		public static string UpdaterTempExeName()
		{
			return ("UpdaterTemp.exe");
		}

		/// <summary>
		/// Returns the licence file name.
		/// </summary>
		/// <returns>The licence file name.</returns>
		public static string LicenceFileName()
		{
			return ("licence.xml");
		}

		/// <summary>
		/// Returns the ini file name.
		/// </summary>		
		/// <returns>The ini file name.</returns>
		public static string IniFileName()
		{
			return ("jalleto.ini");
		}

		/// <summary>
		/// Returns the full path to the ini file in the Windows folder.
		/// </summary>
		/// <returns>The full path to the ini file.</returns>
		public static string WindowsIniPath()
		{
			return AppPaths.windowsFolder + "\\" + AppPaths.IniFileName();
		}

		/// <summary>
		/// Returns the path to the ini file in the temporary application folder.
		/// </summary>
		/// <returns>The temporary ini file path.</returns>
		public static string TempIniPath()
		{
			return AppPaths.TempAppFolder() + "\\" + AppPaths.IniFileName();
		}

		/// <summary>
		/// Returns the configuration file path.
		/// </summary>		
		/// <returns>The configuration file path.</returns>
		public static string ConfigFilePath()
		{
			return AppPaths.InstallFolder() + "\\calberen.cfg";
		}

		/// <summary>
		/// Returns the key file path.
		/// </summary>
		/// <returns>The key file path.</returns>
		public static string KeyFilePath()
		{
			return AppPaths.InstallFolder() + "\\fsavkey.bin";
		}

		/// <summary>
		/// Returns the admin public key file path.
		/// </summary>
		/// <returns>The admin public key file path.</returns>
		public static string PublicKeyPath()
		{
			return AppPaths.InstallFolder() + "\\admin.pub";
		}

		/// <summary>
		/// Returns the core dll file path.
		/// </summary>
		/// <returns>The core dll file path.</returns>
		public static string CoreDllPath()
		{
			return AppPaths.InstallFolder() + "\\fscoredll.dll";
		}

		/// <summary>
		/// Returns the new database file path.
		/// </summary>
		/// <returns>The new database file path.</returns>
		public static string NewDatabasePath()
		{
			return AppPaths.TempAppFolder() + "\\fsavwce_new.dat";
		}

		/// <summary>
		/// Returns the update folder path.
		/// </summary>
		/// <returns>The update folder path.</returns>
		public static string UpdateFolder()
		{
			return AppPaths.InstallFolder() + "\\Update";
		}

		/// <summary>
		/// Returns the incoming update folder path.
		/// </summary>
		/// <returns>The incoming update folder path.</returns>
		public static string IncomingUpdateFolder()
		{
			string path = AppPaths.InstallFolder() + "\\UpdateInc";
			return (path);
		}

		/// <summary>
		/// Returns the virus database file path.
		/// </summary>
		/// <returns>The virus database file path.</returns>
		public static string DatabasePath()
		{
			return AppPaths.InstallFolder() + "\\fsavwce.dat";
		}

		/// <summary>
		/// Returns the path to the report file.
		/// </summary>		
		/// <returns>The report file path.</returns>
		public static string ReportFilePath()
		{
			return AppPaths.InstallFolder() + "\\HYDRAREP.$$$";
		}

		/// <summary>
		/// Returns the virus database file path in the update folder.
		/// </summary>
		/// <returns>The virus database file path in the update folder.</returns>
		public static string UpdateDatabasePath()
		{
			return (AppPaths.UpdateFolder() + "\\fsavwce.dat");
		}

		/// <summary>
		/// Returns the temporary virus database folder.
		/// </summary>
		/// <returns>The temporary virus database folder.</returns>
		public static string TempDatabaseFolder()
		{
			return (AppPaths.tempFolder + "\\fsavidb");
		}

		/// <summary>
		/// Returns the virus database file name.
		/// </summary>
		/// <returns>The virus database file name.</returns>
		public static string DatabaseFileName()
		{
			return ("fsavwce.dat");
		}

		/// <summary>
		/// Returns the application install package path in the temporary folder.
		/// </summary>
		/// <returns>The application install package path.</returns>
		public static string TempCabPath()
		{
			return AppPaths.TempAppFolder() + "\\calberen.cab";
		}

		/// <summary>
		/// Returns the file name of the splash dll.
		/// </summary>
		/// <returns>The file name of the splash dll.</returns>
		public static string SplashDllName()
		{
			return ("fsmsspl.dll");
		}

		/// <summary>
		/// Returns the file path of the splash dll.
		/// </summary>
		/// <returns>The file path of the splash dll.</returns>
		public static string SplashDllPath()
		{
			return AppPaths.InstallFolder() + "\\" + AppPaths.SplashDllName();
		}

		/// <summary>
		/// Returns the file path of the splash configuration file.
		/// </summary>
		/// <returns>The file path of the splash configuration file.</returns>
		public static string SplashIniPath()
		{
			return (AppPaths.InstallFolder() + "\\fsmsspl.ini");
		}

		/// <summary>
		/// Returns the file name of the control panel dll.
		/// </summary>
		/// <returns>The file name of the control panel dll.</returns>
		public static string ControlPanelDllName()
		{
			return ("fsmscpl.dll");
		}

		/// <summary>
		/// Returns the file name of the temporary control panel dll.
		/// </summary>
		/// <returns>The file name of the temporary control panel dll.</returns>
		public static string ControlPanelTempDllName()
		{
			return ("fsmscplTemp.dll");
		}

		/// <summary>
		/// Returns the file path of the control panel dll.
		/// </summary>
		/// <returns>The file path of the control panel dll.</returns>
		public static string ControlPanelDllPath()
		{
			return Path.Combine(Path.GetDirectoryName(new Uri(typeof(AppPaths).Assembly.CodeBase).LocalPath), AppPaths.ControlPanelDllName());
		}

		/// <summary>
		/// Returns the help file name for the current language.
		/// </summary>
		/// <returns>The help file name.</returns>
		public static string HelpPageFileName()
		{
			string cultureName = LanguageCulture.GetCurrent().Name;
			string fileName = "jalleto-" + cultureName + ".htm";
			if (!File.Exists(AppPaths.WindowsFolder() + "\\" +
				fileName))
			{
				// No, replace with english help
				fileName = "jalleto.htm";
			}

			return (fileName);
		}

		/// <summary>
		/// Returns the path to the help shortcut.
		/// </summary>
		/// <returns>The path to the help shortcut.</returns>
		public static string HelpShortcutPath()
		{
			return AppPaths.WindowsFolder() + "\\Help\\" + AppPaths.applicationName + ".lnk";
		}

		/// <summary>
		/// Returns the license terms file name.
		/// </summary>
		/// <returns>The license terms file name.</returns>
		public static string DisclaimerFileName()
		{
			return ("Disclaimer.txt");
		}

		/// <summary>
		/// Returns the file name of the Infrared component.
		/// </summary>
		/// <returns>The file name of the Infrared component.</returns>
		public static string IrDllName()
		{
			return ("fsirdll.dll");
		}

		/// <summary>
		/// Returns the path to LicenseManager.
		/// </summary>
		/// <returns>The path to LicenseManager.</returns>
		public static string LicenseManagerExePath()
		{
			return AppPaths.ProgramFilesFolder() + "\\Pelvatia\\LicenseManager\\LMProCore.exe";
		}

		/// <summary>
		/// Returns the file name for the License Manager Professional cab file.
		/// </summary>
		/// <returns>The file name for the License Manager Professional cab file.</returns>
		public static string LicenseManagerCabName()
		{
			return ("LMPro.cab");
		}

		/// <summary>
		/// Returns the file path for the License Manager Professional cab file.
		/// </summary>
		/// <returns>The file path for the License Manager Professional cab file.</returns>
		public static string LicenseManagerCabPath()
		{
			return AppPaths.InstallFolder() + "\\" + AppPaths.LicenseManagerCabName();
		}

		/// <summary>
		/// Returns the file path for CalberenLauncher.
		/// </summary>
		/// <returns>The file path for CalberenLauncher.</returns>
		public static string LauncherExePath()
		{
			return AppPaths.ProgramFilesFolder() +
				"\\JalviBex\\Mobile Security Launcher\\CalberenLauncher.exe";
		}

		/// <summary>
		/// Returns the path to the files where the program is installed, i.e.
		/// \Program Files\JalviBex\Mobile Security.
		/// </summary>
		/// <returns>The application folder path.</returns>
		private static string ReadInstallFolder()
		{
			string path = "\\JalviBex\\Mobile Security";

			RegistryHelper.GetStringValue(RegistryHelper.DefaultRootKey, RegistrySettings.ApplicationsKeyPath(), RegistrySettings.AppPath(), ref path);

			string storedPath = path;
			char[] trimChars = new char[1];
			return storedPath.Trim(trimChars);
		}

		/// <summary>
		/// Returns the application name, i.e. "JalviBex Mobile Security".
		/// </summary>
		/// <returns>The application name.</returns>
		private static string ReadApplicationName()
		{
			string provider = "JalviBex";
			string name = "Mobile Security";

			RegistryHelper.GetStringValue(RegistryHelper.DefaultRootKey, RegistrySettings.ApplicationsKeyPath(), RegistrySettings.Provider(), ref provider);
			RegistryHelper.GetStringValue(RegistryHelper.DefaultRootKey, RegistrySettings.ApplicationsKeyPath(), RegistrySettings.AppName(), ref name);

			string storedProvider = provider;
			char[] providerTrimChars = new char[1];
			string trimmedProvider = storedProvider.Trim(providerTrimChars);
			string space = " ";
			string storedName = name;
			char[] nameTrimChars = new char[1];
			return (trimmedProvider + space + storedName.Trim(nameTrimChars));
		}

		/// <summary>
		/// Returns the path of a special device folder.
		/// </summary>
		/// <param name="folderId">The CSIDL value of the folder.</param>
		/// <returns>The folder path.</returns>
		private static string GetSpecialFolder(int folderId)
		{
			// Call method in Shell which takes the CSIDL integer and places the path into a buffer.
			StringBuilder path = new StringBuilder(260);
			ShellFileApi.GetSpecialFolderPath(IntPtr.Zero, path, folderId, false);
			return (path.ToString());
		}

		/// <summary>
		/// Returns the system TEMP directory.
		/// </summary>
		/// <returns>The system TEMP directory.</returns>
		private static string GetSystemTempFolder()
		{
			string path = System.IO.Path.GetTempPath();
			if (path.EndsWith("\\", System.StringComparison.Ordinal))
			{
				path = path.Substring(0, path.Length - 1);
			}

			return path;
		}

		/// <summary>
		/// Returns the application specific directory in the system TEMP folder.
		/// </summary>
		/// <returns>The application specific directory in the system TEMP folder.</returns>
		private static string GetTempAppFolder()
		{
			return AppPaths.tempFolder + "\\calberen";
		}

		/// <summary>
		/// Cannot instantiate this class.
		/// </summary>
		private AppPaths()
		{
		}
	}
}
