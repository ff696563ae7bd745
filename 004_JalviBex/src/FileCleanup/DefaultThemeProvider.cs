using System.Drawing;
using UiResources;

namespace FileCleanup
{
    /// <summary>
    /// Colours of the plug-in's screens when no operator gives its own.
    /// </summary>
    internal sealed class DefaultThemeProvider : IThemeProvider
    {
        public Color HeaderTextColor
        {
            get { return SystemColors.Window; }
        }

        public Color BackgroundColor
        {
            get { return Color.White; }
        }

        public int Opacity
        {
            get { return 150; }
        }

        public Color TextColor
        {
            get { return Color.Black; }
        }
    }
}
