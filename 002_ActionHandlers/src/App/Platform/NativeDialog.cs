/*
 * Draws an icon at (x, y) on a DC fetched for the given handle, releases the DC and returns
 * whether drawing succeeded.
 */
namespace App.Platform
{
  using GdiNative = global::DeviceState.NativeMethods;
  using System;


  public sealed class NativeDialog
  {
    private NativeDialog()
    {}

    public static bool RunDialog(IntPtr hicon, IntPtr hDC, int x, int y)
    {
      IntPtr hDCIn = GdiNative.GetDC(hDC);
      bool result = GdiNative.DrawIconEx(hDCIn, x, y, hicon, 0, 0, 0, 0, 3);
      GdiNative.ReleaseDC(hDC, hDCIn);
      return result;
    }
  }
}
