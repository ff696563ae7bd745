/*
 * Declares two three-value enums; IOptionsProvider.ReadTimestamps also reports a Theme.
 */
namespace Devices
{
    internal enum Layout
    {
        Layout0 = 0,
        Layout1 = 1,
        Layout2 = 2,
    }

    public enum Theme
    {
        Theme0 = 0,
        Theme1 = 1,
        Theme2 = 2,
    }
}
