using System;
using System.Drawing;

namespace App.Rendering.Flags
{
    /// <summary>
    /// Scales 96 dpi layout sizes to the screen, converts colours for GDI and fits text to a width.
    /// </summary>
    public sealed class DpiHelper
    {
        private static int dpiX;
        private static int dpiY;

        private DpiHelper()
        {
        }

        /// <summary>
        /// Horizontal dots per inch of the screen.
        /// </summary>
        public static int GetDpi()
        {
            if (dpiX == 0)
            {
                IntPtr hdc = DeviceState.NativeMethods.GetDC(IntPtr.Zero);
                dpiX = DeviceState.NativeMethods.GetDeviceCaps(hdc, DeviceState.NativeMethods.LogPixelsX);
                dpiY = DeviceState.NativeMethods.GetDeviceCaps(hdc, DeviceState.NativeMethods.LogPixelsY);
                DeviceState.NativeMethods.ReleaseDC(IntPtr.Zero, hdc);
            }
            return dpiX;
        }

        public static int ScaleX(int value)
        {
            return value * GetDpi() / 96;
        }

        public static int ScaleY(int value)
        {
            GetDpi();
            return value * dpiY / 96;
        }

        /// <summary>
        /// The colour as a GDI COLORREF (0x00BBGGRR).
        /// </summary>
        public static uint ToColorRef(Color color)
        {
            return (uint)(color.R | (color.G << 8) | (color.B << 16));
        }

        /// <summary>
        /// The text, cut and ended with "..." where it is wider than width.
        /// </summary>
        public static string GetText(Graphics g, string text, Font font, int width)
        {
            if (g.MeasureString(text, font).Width <= width)
            {
                return text;
            }
            int length = text.Length;
            while (length > 0 && g.MeasureString(text.Substring(0, length) + "...", font).Width > width)
            {
                length--;
            }
            return text.Substring(0, length) + "...";
        }

        /// <summary>
        /// The text with a line break before each word that would pass width.
        /// </summary>
        public static string WordWrap(Graphics g, string text, Font font, int width)
        {
            string wrapped = string.Empty;
            string line = string.Empty;
            foreach (string word in text.Split(' '))
            {
                string longer = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && g.MeasureString(longer, font).Width > width)
                {
                    wrapped += line + "\r\n";
                    line = word;
                }
                else
                {
                    line = longer;
                }
            }
            return wrapped + line;
        }
    }
}
