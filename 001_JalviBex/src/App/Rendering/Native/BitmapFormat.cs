/*
 * Four buffer format codes, 0 to 3, passed to IDeviceContext.CreateFromBuffer.
 */
namespace App.Rendering.Native
{
    public enum BitmapFormat
    {
        Unspecified = 0,
        Indexed = 1,
        Rgb = 2,
        Argb = 3,
    }
}
