/*
 * Starts peghelp.exe with the application's help file, passed as a "file:" argument.
 */
using System;
using System.Windows.Forms;
using Common;
using DeviceState;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	internal class PegHelperLauncher
	{
		public static void RunPegHelper()
		{
		  try
		  {
			String appName = "file:" + AppPaths.HelpFile();
			Kernel.ProcessInformation processInformation;
			// A non-zero result from CreateProcess means success, and only then are the process
			// and thread handles closed. Any exception is swallowed, so a failed launch is silent
			// to the caller.
			int i = Kernel.CreateProcess("peghelp.exe", appName, IntPtr.Zero, IntPtr.Zero, 0, 0U, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out processInformation);
			if (i != 0)
			{
			  Kernel.CloseHandle(processInformation.ProcessHandle);
			  Kernel.CloseHandle(processInformation.ThreadHandle);
			}
		  }
		  catch
		  {
		  }
		}

		private PegHelperLauncher()
		{
		}
	}
}
