namespace App.Platform
{
    using System;
    using Kernel = global::DeviceState.Kernel;
    using NativeMethods = global::DeviceState.NativeMethods;

    /// <summary>
    /// A handle to a running process: waits for it to end or ends it.
    /// </summary>
    internal sealed class SystemStateRegistryKey : IDisposable
    {
        private const uint SynchronizeAndTerminate = 0x00100001;
        private IntPtr process;

        public SystemStateRegistryKey(IntPtr process)
        {
            this.process = process;
        }

        /// <returns>The process owning the window with that class and name, or null when none runs.</returns>
        public static SystemStateRegistryKey OpenCommandLineKey(string className, string windowName)
        {
            IntPtr hwnd = NativeMethods.FindWindow(className, windowName);
            if (hwnd == IntPtr.Zero)
            {
                return null;
            }
            uint processId = 0;
            NativeMethods.GetWindowThreadProcessId(hwnd, ref processId);
            IntPtr process = Kernel.OpenProcess(SynchronizeAndTerminate, false, processId);
            return process == IntPtr.Zero ? null : new SystemStateRegistryKey(process);
        }

        /// <returns>True when the process ended within the time in milliseconds.</returns>
        public bool SetValue(long milliseconds)
        {
            return Kernel.WaitForSingleObject(this.process, (uint)milliseconds) == Kernel.WaitObject0;
        }

        /// <summary>
        /// Ends the process with the exit code.
        /// </summary>
        public void SetFlags(int exitCode)
        {
            Kernel.TerminateProcess(this.process, (uint)exitCode);
        }

        public void Dispose()
        {
            if (this.process != IntPtr.Zero)
            {
                Kernel.CloseHandle(this.process);
                this.process = IntPtr.Zero;
            }
        }
    }
}
