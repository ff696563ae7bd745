using System.Drawing;
using App.Rendering.Flags;
using LayoutMetrics;

namespace b
{
    /// <summary>
    /// Fonts and sizes of the plug-in's screens (the default layout), scaled from 96 dpi to the screen.
    /// </summary>
    internal sealed class ElviRexProvider : IMetricsProvider
    {
        private readonly Font normalFont = new Font("Tahoma", 9f, FontStyle.Regular);
        private readonly Font boldFont = new Font("Tahoma", 9f, FontStyle.Bold);

        public Font NormalFont
        {
            get { return normalFont; }
        }

        public Font BoldFont
        {
            get { return boldFont; }
        }

        public int ComboBoxPadding
        {
            get { return DpiHelper.ScaleX(30); }
        }

        public int HeaderHeight
        {
            get { return DpiHelper.ScaleY(50); }
        }

        public int Margin
        {
            get { return DpiHelper.ScaleX(13); }
        }

        public int Spacing
        {
            get { return DpiHelper.ScaleY(6); }
        }

        /// <summary>
        /// The header text sits at the left margin, centred in the header's height.
        /// </summary>
        public Point? GetHeaderTextPosition(string text, Font font)
        {
            return new Point(Margin, (HeaderHeight - TextMetrics.TextSize(text, font).Height) / 2);
        }
    }
}
