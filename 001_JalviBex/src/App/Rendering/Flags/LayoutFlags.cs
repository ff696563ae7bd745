/*
 * Format codes taken by IDeviceContext.CreateBitmap and IBitmapSurface.GetFormat and LockBits.
 * Bit16 to Bit21 are single bits, and None and Empty both equal zero.
 */
namespace App.Rendering.Flags
{
    public enum LayoutFlags
    {
        Bit16 = 65536,
        Bit17 = 131072,
        Bit18 = 262144,
        Bit19 = 524288,
        Bit20 = 1048576,
        Bit21 = 2097152,
        None = 0,
        Empty = 0,
        ExtendedOne = 196865,
        ExtendedTwo = 197634,
        ExtendedThree = 198659,
        ExtendedFour = 135173,
        ExtendedFive = 135174,
        ExtendedSix = 397319,
        ExtendedSeven = 137224,
        ExtendedEight = 139273,
        ExtendedNine = 2498570,
        ExtendedTen = 925707,
        ExtendedEleven = 1060876,
        ExtendedTwelve = 3424269,
        ExtendedThirteen = 1851406,
        AllBits = 15,
    }
}
