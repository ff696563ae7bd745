/*
 * Installs a CAB package by launching wceload.exe through ShellExecuteEx and waiting on its
 * process handle. It uninstalls an application by sending an UnInstall provisioning document to
 * the configuration manager. Before a new install starts, Install looks for a running installer by
 * its window class and waits for it, then terminates it if it outlasts the given timeout. Both
 * operations are static, and the private constructor prevents instances.
 */
using Plugins;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace c
{
	internal class CabInstaller
	{
		/// <summary>
		/// Window class used to find an installer that is already running; Install passes the same
		/// text as a literal.
		/// </summary>
		private const string InstallerWindowClass = "MSWCELOAD";

		/// <summary>
		/// Program started by StartInstaller, which also uses this name as a literal.
		/// </summary>
		private const string InstallerExecutable = "wceload.exe";

		private const string NoUiSwitch = "/noui";

		private const string UnloadExecutable = "\\Windows\\unload.exe";

		/// <summary>
		/// Returns true when the new installer exits within installTimeout and false when the wait
		/// runs out; this method does not terminate the installer in that case. A missing cabPath
		/// throws ArgumentException before anything is launched.
		/// </summary>
		public static bool Install(string cabPath, long previousInstallTimeout, long installTimeout, bool silent)
		{
			if (!File.Exists(cabPath))
			{
				throw new ArgumentException();
			}
			// A null result means no window of that class was found, so the wait is skipped.
			NativeProcess previousInstall = global::Plugins.NativeProcess.FromWindow("MSWCELOAD", null);
			if (previousInstall != null)
			{
				NativeProcess previous = previousInstall;
				using (previous)
				{
					// An earlier installer that does not exit within previousInstallTimeout is
					// terminated with exit code 1 before the new one starts.
					if (!previousInstall.WaitForExit(previousInstallTimeout))
					{
						int exitCode = 1;
						previousInstall.Terminate(exitCode);
					}
				}
			}
			IntPtr processHandle;
			StartInstaller(cabPath, out processHandle, silent);
			// StartInstaller requests SeeMaskNoCloseProcess, so ShellExecuteEx hands back this
			// handle; the wrapper is disposed after the wait.
			NativeProcess installer = new NativeProcess(processHandle);
			using (installer)
			{
				if (!installer.WaitForExit(installTimeout))
				{
					return false;
				}
			}
			return true;
		}

		public static void Uninstall(string appName)
		{
			// Escapes the name for an XML attribute value, replacing & first so the entities added
			// afterwards are not escaped twice. For example, A&B becomes A&amp;B, and a null name
			// becomes an empty string.
			string escapedName = (appName ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
			string configXml = "<wap-provisioningdoc><characteristic type=\"UnInstall\"><characteristic type=\"" + escapedName + "\"><parm name=\"uninstall\" value=\"1\"/></characteristic></characteristic></wap-provisioningdoc>";
			IntPtr result = IntPtr.Zero;
			long status;
			try
			{
				// Any result buffer is freed in the finally block, even if this call throws; after
				// that, a nonzero status raises ArgumentException.
				status = global::b.ConfigManager.ProcessConfigXml(configXml, 1u, out result);
			}
			finally
			{
				if (result != IntPtr.Zero)
				{
					global::Licensing.NativeMethods.FreeBuffer(result);
				}
			}
			if (status != 0L)
			{
				throw new ArgumentException();
			}
		}

		private CabInstaller()
		{
		}

		/// <summary>
		/// Launches wceload.exe with the quoted CAB path, prefixed by /noui when silent, and
		/// returns the new process handle. For example, silent with \Temp\a.cab gives the
		/// parameters /noui "\Temp\a.cab".
		/// </summary>
		private static unsafe void StartInstaller(string cabPath, out IntPtr processHandle, bool silent)
		{
			bool started = false;
			string arguments = "";
			if (silent)
			{
				arguments += "/noui ";
			}
			arguments = arguments + "\"" + cabPath + "\"";
			global::Plugins.ShellNative.ShellExecuteInfo info;
			// The strings are copied into NUL-terminated char arrays and pinned, because the
			// struct holds raw pointers that stay valid only inside these fixed blocks, so
			// ShellExecuteEx must be called within them.
			fixed (char* argumentsPointer = &(arguments + "\0").ToCharArray()[0])
			{
				fixed (char* filePointer = &("wceload.exe" + '\0').ToCharArray()[0])
				{
					info = default(global::Plugins.ShellNative.ShellExecuteInfo);
					info.Size = (uint)Marshal.SizeOf(info);
					// 64 is SeeMaskNoCloseProcess, which makes ShellExecuteEx fill info.Process
					// with the launched process handle; the 5 below is SwShow.
					info.Mask = 64u;
					info.InstanceApp = IntPtr.Zero;
					info.Process = IntPtr.Zero;
					info.Directory = IntPtr.Zero;
					info.Parameters = (IntPtr)argumentsPointer;
					info.Verb = IntPtr.Zero;
					info.Show = 5;
					info.File = (IntPtr)filePointer;
					if (global::Plugins.ShellNative.ShellExecuteEx(ref info) != 0)
					{
						started = true;
					}
				}
			}
			// A zero return from ShellExecuteEx throws Win32Exception instead of returning a
			// handle.
			if (!started)
			{
				throw new Win32Exception();
			}
			processHandle = info.Process;
		}
	}
}
