/*
 * Declares KernelIoControl from coredll with related control codes; SetLastError lets a failed
 * call be examined through Marshal.GetLastWin32Error.
 */
using System.Runtime.InteropServices;

namespace Devices
{
  internal sealed class WindowApi
  {
    // CONSTANTS for KernelIoControl
    public const int SPI_GETPLATFORMTYPE = 257;
    /// <summary>
    /// lpInBuf and nInBufSize are declared as uint rather than a pointer, so these zeros are what a
    /// caller passes when there is no input buffer.
    /// </summary>
    public const int NoInputBuffer = 0;
    public const int NoInputSize = 0;
    public const uint IOCTL_HAL_GET_DEVICEID = 16842836;
    public const int IOCTL_HAL_GET_INFO = 16842812;
  
    // Kernel IOCtrl
    [DllImport("coredll", EntryPoint = "KernelIoControl", SetLastError=true)]
    public static extern bool KernelIoControl(
        uint	dwIoControlCode,
        uint	lpInBuf,
        uint	nInBufSize,
        [In,Out] byte[]	lpOutBuf,
        uint	nOutBufSize,
        out uint	lpBytesReturned);

    private WindowApi()
    {
    }
  }
}
