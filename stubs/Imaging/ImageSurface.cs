// Stand-in for the images of the device's imaging factory: a decoded or scaled image that draws
// itself with its alpha channel onto a device context from Graphics.GetHdc.
using System;
using System.Drawing;
using App.Rendering.Flags;
using App.Rendering.Interop;
using App.Rendering.Native;
using App.Rendering.Scaling;

namespace Imaging
{
    public class ImageSurface : IScreenSurface, IBitmapSurface
    {
        private readonly Bitmap bitmap;

        public ImageSurface(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        internal Bitmap Bitmap
        {
            get { return bitmap; }
        }

        public void GetInfo(out ImageInfo info)
        {
            info = new ImageInfo((uint)bitmap.Width, (uint)bitmap.Height);
        }

        public void Draw(IntPtr hdc, ref DeviceState.Geometry.Quad destination, IntPtr source)
        {
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                g.DrawImage(bitmap, new Rectangle(destination.Left, destination.Top,
                    destination.Right - destination.Left, destination.Bottom - destination.Top));
            }
        }

        public void GetSize(out Size size) { throw new NotSupportedException(); }
        public void SetFlags(uint flags) { throw new NotSupportedException(); }
        public void GetThumbnail(uint width, uint height, out IScreenSurface thumbnail) { throw new NotSupportedException(); }
        public void GetFormat(out LayoutFlags format) { throw new NotSupportedException(); }
        public void LockBits(ref DeviceState.Geometry.Quad rect, uint flags, LayoutFlags format, out BitmapData lockedData) { throw new NotSupportedException(); }
        public void UnlockBits(ref BitmapData lockedData) { throw new NotSupportedException(); }
        public void Reserved4() { throw new NotSupportedException(); }
        public void Reserved5() { throw new NotSupportedException(); }
    }
}
