using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DeviceState;
using FirewallInterop;

namespace Common
{
    public sealed class MemoryHelper
    {
        static MemoryHelper()
        {
        }

		public static void CollectGarbage()
		{
			GC.Collect();
		}

		/// <summary>
        /// checks wether still enough memory is available for runtime execution of Updater,
        /// closing other applications to free memory if needed
        /// </summary>
        public static bool HasEnoughMemory()
        {
            Kernel.MemoryStatus v_mem = new Kernel.MemoryStatus();
            v_mem.Length = (uint)Marshal.SizeOf(v_mem);

            Kernel.GlobalMemoryStatus(ref v_mem);

            if ((v_mem.AvailablePhysical < 2097152) && (!ProvisioningNative.CloseApps(2097152)))
            {
                return false;
            }
            return true;
        }

        [Conditional("DEBUG")]
        public static void DumpMemoryStatus()
		{
			Kernel.MemoryStatus v_mem = new Kernel.MemoryStatus();
            v_mem.Length = (uint)Marshal.SizeOf(v_mem);
            Kernel.GlobalMemoryStatus(ref v_mem);
		}

        private MemoryHelper()
        {
        }
	}
}
