namespace Common
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using Catalog;

	/// <summary>
	/// Paths of the files and folders the Updater works with.
	/// </summary>
	internal sealed class AppPaths
	{
		private const int WindowsFolder = 0x24;
		private const int ProgramFilesFolder = 0x26;

		private AppPaths()
		{
		}

		private static string GetSpecialFolder(int folder)
		{
			StringBuilder path = new StringBuilder(260);
			ShellInterop.GetSpecialFolderPath(IntPtr.Zero, path, folder, false);
			return path.ToString();
		}

		/// <summary>
		/// The folder the Updater runs from, holding the files it deploys.
		/// </summary>
		public static string GetExecutableFolder()
		{
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		public static string GetExecutableName()
		{
			return "Updater.exe";
		}

		public static string GetApplicationDirectory()
		{
			return GetExecutableFolder();
		}

		/// <summary>
		/// The folder Mobile Security is installed in (registry AppPath).
		/// </summary>
		public static string InstallDirectory()
		{
			string path = Path.Combine(GetSpecialFolder(ProgramFilesFolder), "JalviBex\\Mobile Security");
			RegistryHelper.GetStringValue(RegistryHelper.DefaultRootKey, RegistryValues.GetAppsKey(), "AppPath", ref path);
			return path.Trim('\0');
		}

		public static string GetTargetDirectory()
		{
			return InstallDirectory();
		}

		public static string GetResourceFileName()
		{
			return "fsmscpl.dll";
		}

		public static string GetUpdaterResourcePath()
		{
			return GetApplicationDirectory() + "\\" + GetResourceFileName();
		}

		public static string GetPluginFileName()
		{
			return SubscriptionPluginFile();
		}

		public static string SubscriptionPluginFile()
		{
			return "fsmsspl.dll";
		}

		public static string GetSatelliteAssemblyName()
		{
			return "Common.resources.dll";
		}

		public static string GetUninstallSourceFileName()
		{
			return "uninstall.xml";
		}

		public static string GetUninstallFileName()
		{
			return "uninstall.xml";
		}

		public static string GetSyncComponentFileName()
		{
			return "Common.dll";
		}

		public static string GetSyncComponentPath()
		{
			return GetApplicationDirectory() + "\\" + GetSyncComponentFileName();
		}

		/// <summary>
		/// The device's Temp folder, beside its Windows folder.
		/// </summary>
		public static string GetTemporaryPath()
		{
			return Path.Combine(Path.GetDirectoryName(GetSpecialFolder(WindowsFolder)), "Temp");
		}

		public static string GetSoftwareUpdatePath()
		{
			return GetTemporaryPath() + "\\calberen.cab";
		}

		public static string DownloadedUpdateFile()
		{
			return GetTemporaryPath() + "\\fsavwce_new.dat";
		}

		public static string GetDatabaseTransferPath()
		{
			return DownloadedUpdateFile();
		}

		public static string UpdateFileName()
		{
			return "fsavwce.dat";
		}

		public static string PendingUpdateFolder()
		{
			return InstallDirectory() + "\\UpdateInc";
		}

		public static string PendingUpdateFile()
		{
			return PendingUpdateFolder() + "\\" + UpdateFileName();
		}

		public static string UpdateFolder()
		{
			return InstallDirectory() + "\\Update";
		}

		public static string ArchiveFolder()
		{
			return InstallDirectory() + "\\Archive";
		}

		public static string GetSipName()
		{
			return "FsGrDll.dll";
		}

		public static string GetSipFileName()
		{
			return "FsGrDllTemp.dll";
		}

		public static string HelpFile()
		{
			return "jalleto.htm";
		}
	}
}
