namespace App.Rendering.Com
{
    /// <summary>
    /// Platform traits that change layout and key handling. The device is a touch-screen
    /// Pocket PC: no smartphone layout and no navigation between controls with the arrow keys.
    /// </summary>
    public sealed class DpiScaling
    {
        private DpiScaling()
        {
        }

        public static bool IsMobile()
        {
            return false;
        }

        public static bool UsesKeyNavigation()
        {
            return false;
        }

        public static bool IsPocketPC2003Se()
        {
            return false;
        }
    }
}
