/*
 * COM bitmap interface. GetSize and GetFormat report dimensions and LayoutFlags. LockBits fills a
 * BitmapData for a Quad region, and that same BitmapData is later handed back to UnlockBits by
 * reference.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using App.Rendering.Flags;
using App.Rendering.Scaling;

namespace App.Rendering.Native
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    [Guid("327ABDAA-072B-11D3-9D7B-0000F81EF32E")]
    public interface IBitmapSurface
    {
        void GetSize(out Size size);
        void GetFormat(out LayoutFlags format);
        void LockBits(ref DeviceState.Geometry.Quad rect, uint flags, LayoutFlags format, out BitmapData lockedData);
        void UnlockBits(ref BitmapData lockedData);
        void Reserved4();
        void Reserved5();
    }
}
