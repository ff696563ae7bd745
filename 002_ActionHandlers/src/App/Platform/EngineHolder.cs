namespace App.Platform
{
    using System;
    using System.Runtime.InteropServices;
    using App.Shell;
    using JalviBex.Mobile.AntiVirus;

    /// <summary>
    /// Base of the presenters: holds the running session they act on and opens web addresses.
    /// </summary>
    internal abstract class EngineHolder
    {
        private const int SwShow = 5;
        private static IScanSession engine;

        protected EngineHolder()
        {
        }

        public static IScanSession GetEngine()
        {
            return engine;
        }

        public static void SetEngine(IScanSession session)
        {
            engine = session;
        }

        /// <summary>
        /// Opens the address in the device's browser through the shell (or starts the program it names).
        /// </summary>
        /// <returns>False when the shell could not open it.</returns>
        protected static unsafe bool OpenLink(string url)
        {
            ShellFileApi.ShellExecuteInfo info = new ShellFileApi.ShellExecuteInfo();
            fixed (char* file = (url + '\0').ToCharArray())
            {
                info.ExecuteSize = (uint)Marshal.SizeOf(info);
                info.ExecuteFile = (IntPtr)file;
                info.ExecuteShowCmd = SwShow;
                return ShellFileApi.ExecuteShell(ref info) != 0;
            }
        }
    }
}
