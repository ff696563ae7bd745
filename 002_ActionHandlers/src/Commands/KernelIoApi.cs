using System.Runtime.InteropServices;

namespace Commands
{
	internal sealed class KernelIoApi
	{
		public const uint IoctlCode = 16842836u;

		public const int KernelIoControlCode = 257;

		public const int KernelIoZero = 0;

		public const int KernelIoZeroAlt = 0;

		public const int IoctlAltCode = 16842812;

		[DllImport("coredll", EntryPoint = "KernelIoControl", SetLastError = true)]
		public static extern bool IoControl(uint ioControlCode, uint inBuffer, uint inBufferSize, [In, Out] byte[] outBuffer, uint outBufferSize, out uint bytesReturned);

		private KernelIoApi()
		{
		}
	}
}
