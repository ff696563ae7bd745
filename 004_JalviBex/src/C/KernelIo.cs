/*
 * Declares the coredll KernelIoControl binding together with the control codes and constants
 * passed to it.
 */
using System.Runtime.InteropServices;

namespace c
{
	internal sealed class KernelIo
	{
		public const int SpiGetPlatformType = 257;

		public const int MethodBuffered = 0;

		public const int FileAnyAccess = 0;

		public const uint IoctlHalGetDeviceId = 16842836u;

		public const int IoctlHalQuery = 16842812;

		/// <summary>
		/// outBuffer is marshalled in both directions, and bytesReturned reports how many bytes the
		/// kernel wrote; SetLastError keeps the failure code for Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("coredll", EntryPoint = "KernelIoControl", SetLastError = true)]
		public static extern bool KernelIoControl(uint ioControlCode, uint inBuffer, uint inBufferSize, [In][Out] byte[] outBuffer, uint outBufferSize, out uint bytesReturned);

		private KernelIo()
		{
		}
	}
}
