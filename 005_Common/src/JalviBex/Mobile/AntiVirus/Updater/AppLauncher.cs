/*
 * Entry point that creates the updater application and runs it with retry. If any exception
 * escapes, one message box is shown, captioned with the localized short name, or with the
 * executable's folder and name when that lookup throws. The application is disposed on exit
 * whenever it was constructed.
 */
using System;
using System.Windows.Forms;
using Common;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	public sealed class AppLauncher
	{
		private static void Main()
		{
			UpdaterApplication updaterBase = null;
			try
			{
				try
				{
					updaterBase = new UpdaterApplication();
					updaterBase.RunWithRetry();
				}
				catch (Exception)
				{
					string caption;
					try
					{
						caption = updaterBase.StringResource.Localize("ShortApplicationName");
					}
					catch
					{
						caption = string.Concat(AppPaths.GetExecutableFolder(), "\\", AppPaths.GetExecutableName());
					}
					MessageBox.Show("Application terminated abnormally", caption);
				}
			}
			finally
			{
				if (updaterBase != null)
				{
					updaterBase.Dispose();
					updaterBase = null;
				}
			}
		}

		/// <summary>
		/// The private constructor keeps this static entry class from being instantiated.
		/// </summary>
		private AppLauncher()
		{
		}
	}
}
