/*
 * Moves an update package through three folders. StageDownloadedUpdate moves the downloaded file
 * into the pending-update folder. ApplyPendingUpdate hands that file to the scanner service to
 * install and then removes the pending folder. ArchiveOldUpdates moves matching package files from
 * the update folder into the archive folder. The scanner service is suspended around the file
 * operations and resumed in finally blocks, even when the file work fails.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Common;
using Devices;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	internal class UpdateFiles
	{
		public static Boolean ApplyPendingUpdate()
		{
		  bool result = false;
		  if (File.Exists(AppPaths.PendingUpdateFile()))
		  {
			SettingsStore settings = SettingsStore.GetInstance();
			result = InstallPackage(AppPaths.PendingUpdateFile(), settings.ProxyHost, settings.ApiKey);
		  }
		  // The pending folder is deleted whether or not installation succeeded, so a staged
		  // package is attempted only once.
		  if (Directory.Exists(AppPaths.PendingUpdateFolder()))
		  {
			DeletePendingUpdateFolder();
		  }
		  return result;
		}

		public static Boolean StageDownloadedUpdate()
		{
		  bool audtimeResult = false;
		  if (ScannerService.IsAvailable())
		  {
			ScannerService.Instance().Suspend();
		  }
		  try
		  {
			if (File.Exists(AppPaths.DownloadedUpdateFile()))
			{
			  // A missing folder is created. In an existing folder, an older pending file is
			  // deleted first, because File.Move throws when the destination already exists.
			  if (!Directory.Exists(AppPaths.PendingUpdateFolder()))
			  {
				Directory.CreateDirectory(AppPaths.PendingUpdateFolder());
			  }
			  else if (File.Exists(AppPaths.PendingUpdateFile()))
			  {
				FileHelper.DeleteFile(AppPaths.PendingUpdateFile(), true);
			  }
			  File.Move(AppPaths.DownloadedUpdateFile(), AppPaths.PendingUpdateFile());
			  // Any exception before this point is swallowed, and the method then returns false.
			  audtimeResult = true;
			}
		  }
		  catch (Exception) { }
		  catch { }
		  finally
		  {
			if (ScannerService.IsAvailable())
			{
			  ScannerService.Instance().Resume();
			}
		  }
		  return audtimeResult;
		}

		public static void ArchiveOldUpdates()
		{
		  if (Directory.Exists(AppPaths.UpdateFolder()))
		  {
			bool allArchived = true;
			if (ScannerService.IsAvailable())
			{
			  ScannerService.Instance().Suspend();
			}
			try
			{
			  // The file name is split around a wildcard: an update file name of "name.ext" gives
			  // the pattern "name*.ext".
			  String[] files = Directory.GetFiles(AppPaths.UpdateFolder(), Path.GetFileNameWithoutExtension(AppPaths.UpdateFileName()) + "*" + Path.GetExtension(AppPaths.UpdateFileName()));
			  if (files.Length > 0)
			  {
				if (!Directory.Exists(AppPaths.ArchiveFolder()))
				{
				  Directory.CreateDirectory(AppPaths.ArchiveFolder());
				}
				foreach (String file in files)
				{
				  try
				  {
					File.Move(file, AppPaths.ArchiveFolder() + "\\" + Path.GetFileName(file));
				  }
				  catch { allArchived = false; }
				}
			  }
			}
			finally
			{
			  if (ScannerService.IsAvailable())
			  {
				ScannerService.Instance().Resume();
			  }
			}
			// The update folder is deleted only when every matched file was moved, or when none
			// matched.
			if (allArchived)
			{
			  FileHelper.DeleteDirectory(AppPaths.UpdateFolder(), true);
			}
		  }
		}

		private UpdateFiles()
		{
		}

		/// <summary>
		/// Returns true only when the scanner service is available and InstallUpdate reports
		/// success; every exception gives false.
		/// </summary>
		private static bool InstallPackage(String path, String batchSize, String apiKey)
		{
			bool result = false;
			try
			{
				if (ScannerService.IsAvailable() && ScannerService.Instance().InstallUpdate(path, true, batchSize, apiKey))
				{
					result = true;
				}
			}
			catch (System.Exception)
			{
			}
			catch
			{
			}
			return result;
		}

		private static void DeletePendingUpdateFolder()
		{
			if (ScannerService.IsAvailable())
			{
				ScannerService.Instance().Suspend();
			}
			try
			{
				try
				{
					FileHelper.DeleteDirectory(AppPaths.PendingUpdateFolder(), true);
				}
				catch
				{
				}
			}
			finally
			{
				if (ScannerService.IsAvailable())
				{
					ScannerService.Instance().Resume();
				}
			}
		}
	}
}
