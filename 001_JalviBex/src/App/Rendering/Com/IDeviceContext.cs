/*
 * COM interface imported by GUID whose methods turn a file path or an in-memory byte buffer into
 * an IScreenSurface, create an empty IBitmapSurface, or build an IBitmapSurface from a surface at
 * a given size, LayoutFlags and ScaleMode. Each result comes back through an out parameter.
 */
using System.Runtime.InteropServices;
using App.Rendering.Flags;
using App.Rendering.Interop;
using App.Rendering.Native;
using App.Rendering.Scaling;

namespace App.Rendering.Com
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("327ABDA7-072B-11D3-9D7B-0000F81EF32E")]
    [ComVisible(true)]
    public interface IDeviceContext
    {
        /// <summary>
        /// Because the interface is IUnknown-based, slots follow declaration order, so the Reserved
        /// entries keep the named methods at their positions.
        /// </summary>
        void Reserved0();
        void CreateFromFile(string fileName, out IScreenSurface surface);
        void CreateFromBuffer([MarshalAs(UnmanagedType.LPArray)] byte[] buffer, uint size, BitmapFormat format, out IScreenSurface surface);
        void CreateBitmap(uint width, uint height, LayoutFlags format, out IBitmapSurface bitmap);
        void CreateBitmapFromSurface(IScreenSurface surface, uint width, uint height, LayoutFlags format, ScaleMode scaleMode, out IBitmapSurface bitmap);
        void Reserved5();
        void Reserved6();
        void Reserved7();
        void Reserved8();
        void Reserved9();
        void Reserved10();
        void Reserved11();
        void Reserved12();
    }
}
