using CoreDll = DeviceState.Kernel;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using App.Crypto;
using App.Platform;

namespace JalviBex.Mobile.AntiVirus
{
    public sealed class FileMarker
    {
        public static void WriteStateFile()
        {
            bool flag = false;
            FileInfo fileInfo = null;
            FileAttributes fileAttributes = FileAttributes.Normal;
            try
            {
                fileInfo = new FileInfo(AppPaths.HelpShortcutPath());
                fileAttributes = fileInfo.Attributes;
                fileInfo.Attributes &= ~FileAttributes.ReadOnly;
                flag = true;
            }
            catch
            {
            }
            // The device's help folder, which the device has; created when a device lacks it.
            Directory.CreateDirectory(Path.GetDirectoryName(AppPaths.HelpShortcutPath()));
            using (FileStream fs = new FileStream(AppPaths.HelpShortcutPath(), FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter streamWriter = new StreamWriter(fs, Encoding.ASCII))
                {
                    string value = AppPaths.WindowsFolder() + "\\" + AppPaths.HelpPageFileName();
                    streamWriter.Write(value.Length.ToString(CultureInfo.InvariantCulture) + "#" + value);
                }
            }
            if (flag)
            {
                try
                {
                    fileInfo.Attributes = fileAttributes;
                    fileInfo.Refresh();
                }
                catch
                {
                }
            }
        }

        public static void LaunchHelper()
        {
            try
            {
                string cmdline = "file:" + AppPaths.HelpPageFileName();
                CoreDll.ProcessInformation info;
                if (CoreDll.CreateProcess("peghelp.exe", cmdline, IntPtr.Zero, IntPtr.Zero, 0, 0U, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out info) != 0)
                {
                    CoreDll.CloseHandle(info.ProcessHandle);
                    CoreDll.CloseHandle(info.ThreadHandle);
                }
            }
            catch
            {
            }
        }

        private FileMarker()
        {
        }
    }
}
