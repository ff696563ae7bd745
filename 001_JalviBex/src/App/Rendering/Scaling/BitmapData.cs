using System;

namespace App.Rendering.Scaling
{
    /// <summary>
    /// Pixels of a locked area of an IBitmapSurface.
    /// </summary>
    public struct BitmapData
    {
        public uint Width;
        public uint Height;
        public int Stride;
        public IntPtr Scan0;
    }
}
