namespace App.Rendering.Flags
{
    /// <summary>
    /// Whether a screen reader or a UI test driver runs beside the program. The device has neither.
    /// </summary>
    public sealed class AccessibilityHelper
    {
        private AccessibilityHelper()
        {
        }

        public static bool IsEnabled()
        {
            return false;
        }

        public static bool ShowTextAsToolTip()
        {
            return false;
        }

        public static bool IsTestDriverActive()
        {
            return false;
        }
    }
}
