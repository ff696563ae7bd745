/*
 * COM surface interface imported by GUID. Callers read its Size and ImageInfo, set flags, draw it
 * onto a device context handle within a destination Quad, and request a thumbnail surface of a
 * given width and height.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using App.Rendering.Com;
using App.Rendering.Scaling;

namespace App.Rendering.Interop
{
    [ComImport]
    [Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IScreenSurface
    {
        void GetSize(out Size size);
        void GetInfo(out ImageInfo info);
        void SetFlags(uint flags);
        void Draw(IntPtr hdc, ref DeviceState.Geometry.Quad destination, IntPtr source);
        void Reserved4();
        void GetThumbnail(uint width, uint height, out IScreenSurface thumbnail);
    }
}
