using System;
using System.Drawing;

namespace App.Rendering.Flags
{
    /// <summary>
    /// Measures text outside of painting.
    /// </summary>
    public sealed class TextMetrics
    {
        private TextMetrics()
        {
        }

        /// <summary>
        /// Size of the text wrapped at word breaks to width.
        /// </summary>
        public static Size MeasureString(string text, Font font, int width)
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                SizeF size = width > 0 ? g.MeasureString(text, font, width) : g.MeasureString(text, font);
                return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            }
        }

        /// <summary>
        /// Size of the text on one line.
        /// </summary>
        public static Size TextSize(string text, Font font)
        {
            return MeasureString(text, font, 0);
        }
    }
}
