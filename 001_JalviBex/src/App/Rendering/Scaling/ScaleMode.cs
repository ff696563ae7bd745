/*
 * Five scale-mode codes, 0 to 4, taken by IDeviceContext.CreateBitmapFromSurface.
 */
namespace App.Rendering.Scaling
{
    public enum ScaleMode
    {
        Standard = 0,
        Fast = 1,
        Balanced = 2,
        HighQuality = 3,
        Exact = 4,
    }
}
