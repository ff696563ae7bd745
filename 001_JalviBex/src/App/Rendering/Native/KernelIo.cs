using System.Runtime.InteropServices;

namespace App.Rendering.Native
{
    internal sealed class KernelIo
    {
        public const int BufferCode = 0x00000101;
        public const int ZeroValue = 0;
        public const int ZeroFlag = 0;
        public const uint IoctlCode = 0x01010054;
        public const int NegativeCode = 0x0101003C;

        [DllImport("coredll", EntryPoint = "KernelIoControl", SetLastError = true)]
        public static extern bool KernelIoControl(uint dwIoControlCode, uint lpInBuf, uint nInBufSize,
                                [In][Out] byte[] lpOutBuf, uint nOutBufSize,
                                out uint pBytesReturned);

        private KernelIo()
        {
        }
    }
}
