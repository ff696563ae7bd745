// Stand-in for the device's COM imaging factory (CLSID 327ABDA8-072B-11D3-9D7B-0000F81EF32E in
// imaging.dll), which Mono cannot activate. AlphaBitmap creates it by type name; it decodes and
// scales images with System.Drawing. Only the members AlphaBitmap calls do work.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using App.Rendering.Flags;
using App.Rendering.Interop;
using App.Rendering.Native;
using App.Rendering.Scaling;

namespace Imaging
{
    public class ImagingFactory : App.Rendering.Com.IDeviceContext
    {
        public void CreateFromBuffer(byte[] buffer, uint size, BitmapFormat format, out IScreenSurface surface)
        {
            using (Stream stream = new MemoryStream(buffer, 0, (int)size))
            {
                surface = new ImageSurface(new Bitmap(stream));
            }
        }

        public void CreateBitmapFromSurface(IScreenSurface surface, uint width, uint height, LayoutFlags format, ScaleMode scaleMode, out IBitmapSurface bitmap)
        {
            Bitmap scaled = new Bitmap((int)width, (int)height);
            using (Graphics g = Graphics.FromImage(scaled))
            {
                g.InterpolationMode = scaleMode == ScaleMode.HighQuality ? InterpolationMode.HighQualityBicubic : InterpolationMode.Bilinear;
                g.DrawImage(((ImageSurface)surface).Bitmap, 0, 0, (int)width, (int)height);
            }
            bitmap = new ImageSurface(scaled);
        }

        public void CreateFromFile(string fileName, out IScreenSurface surface) { throw new NotSupportedException(); }
        public void CreateBitmap(uint width, uint height, LayoutFlags format, out IBitmapSurface bitmap) { throw new NotSupportedException(); }
        public void Reserved0() { throw new NotSupportedException(); }
        public void Reserved5() { throw new NotSupportedException(); }
        public void Reserved6() { throw new NotSupportedException(); }
        public void Reserved7() { throw new NotSupportedException(); }
        public void Reserved8() { throw new NotSupportedException(); }
        public void Reserved9() { throw new NotSupportedException(); }
        public void Reserved10() { throw new NotSupportedException(); }
        public void Reserved11() { throw new NotSupportedException(); }
        public void Reserved12() { throw new NotSupportedException(); }
    }
}
