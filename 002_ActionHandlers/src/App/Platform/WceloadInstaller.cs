/*
 * Installs a package by launching wceload.exe on a file, and uninstalls provisioned items by
 * submitting a generated WAP provisioning document. InstallCab writes subSubStream through a
 * command-line state key, starts the installer, then writes subSubPrefix through a state key built
 * on the returned process handle.
 */
namespace App.Platform
{
  using HandleNative = global::DeviceState.Kernel;
  using System;
  using System.Runtime.InteropServices;
  using System.Security;

  using Commands;
  using App.Shell;

  internal class WceloadInstaller
  {
    private const string commandline = "MSWCELOAD";
    private const string executable = "wceload.exe";
    private const string noUIParam = "/noui";
    private const string unloadEXE = "\\Windows\\unload.exe";

    private const uint SeeMaskNoCloseProcess = 64;
    private const int SwShow = 5;

    private WceloadInstaller()
    {
    }

    public static bool InstallCab(string xmlfile, long subSubStream, long subSubPrefix, bool noUI)
    {
      // A missing file throws ArgumentException before any state is written or any process is
      // started.
      if (!System.IO.File.Exists(xmlfile))
      {
        throw new System.ArgumentException();
      }

      using (SystemStateRegistryKey stk = SystemStateRegistryKey.OpenCommandLineKey(commandline, null))
      {
        if (stk != null)
        {
          // When the key exists but SetValue reports failure, flag value 1 is set on it; a null
          // key skips this step.
          if (!stk.SetValue(subSubStream))
          {
            int flags = 1;
            stk.SetFlags(flags);
          }
        }
      }

      IntPtr p;
      // RunProcess throws Win32Exception if the shell cannot start the program, so false is
      // returned only when writing subSubPrefix fails.
      RunProcess(xmlfile, out p, noUI);
      using (SystemStateRegistryKey stk = new SystemStateRegistryKey(p))
      {
        {
          if (!stk.SetValue(subSubPrefix))
          {
            return false;
          }
        }
      }

      return true;
    }

    public static void UninstallProvisioning(String characteristicType)
    {
      // characteristicType is XML-escaped so quotes or angle brackets cannot break the attribute;
      // e.g. a&b becomes a&amp;b.
      string removedoc = "<wap-provisioningdoc>"
          + "<characteristic type=\"UnInstall\">"
          + "<characteristic type=\"" + SecurityElement.Escape(characteristicType) + "\">"
          + "<parm name=\"uninstall\" value=\"1\"/>"
          + "</characteristic>"
          + "</characteristic>"
          + "</wap-provisioningdoc>";

      uint dwFlags = 1;
      IntPtr ppResults = IntPtr.Zero;

      long hr;
      try
      {
        hr = ShellApi.ProcessConfigXml(removedoc, dwFlags, out ppResults);
      }
      finally
      {
        // The result buffer is freed even if ProcessConfigXml throws; any nonzero result then
        // becomes an ArgumentException.
        if (ppResults != IntPtr.Zero)
          HandleNative.LocalFree(ppResults);
      }

      if (hr != 0)
      {
        throw new System.ArgumentException();
      }
    }

    private static unsafe void RunProcess(string xmlfile, out IntPtr process, bool noUI)
    {
      bool success = false;

      string param = "";
      if (noUI)
      {
        // Arguments are an optional /noui followed by the quoted path, e.g. /noui "\Temp\pkg.cab".
        param += "/noui ";
      }
      param += "\"" + xmlfile + "\"";

      ShellFileApi.ShellExecuteInfo info = new ShellFileApi.ShellExecuteInfo();
      fixed (char* pParam = (param + '\0').ToCharArray(), pProg = (executable + '\0').ToCharArray())
      {
        info.ExecuteSize = (uint)Marshal.SizeOf(info);
        // Asking the shell not to close the process makes it fill ExecuteProcess, which is read
        // after the fixed block and handed to the caller.
        info.ExecuteMask = SeeMaskNoCloseProcess;
        info.ExecuteInstance = IntPtr.Zero;
        info.ExecuteProcess = IntPtr.Zero;
        info.ExecuteVerb = IntPtr.Zero;
        info.ExecuteFile = (System.IntPtr)pProg;
        info.ExecuteParameters = (System.IntPtr)pParam;
        info.ExecuteDirectory = IntPtr.Zero;
        info.ExecuteShowCmd = SwShow;
        if (ShellFileApi.ExecuteShell(ref info) != 0)
          success = true;
      }
      if (!success)
      {
        throw new System.ComponentModel.Win32Exception();
      }
      process = info.ExecuteProcess;
    }
  }
}
