using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Security.Tests.Controls
{
    /// <summary>
    /// Paints a control into a bitmap and looks for colours in it.
    /// </summary>
    internal static class Pixels
    {
        public static Bitmap Paint(Control control)
        {
            Bitmap shot = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(shot, new Rectangle(0, 0, control.Width, control.Height));
            return shot;
        }

        public static Bitmap Solid(Color color, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(color);
            }
            return bitmap;
        }

        public static Stream Png(Bitmap bitmap)
        {
            MemoryStream png = new MemoryStream();
            bitmap.Save(png, ImageFormat.Png);
            png.Position = 0;
            return png;
        }

        /// <summary>
        /// Whether some pixel in the area is closer to color than to any grey.
        /// </summary>
        public static bool Has(Bitmap shot, Rectangle area, Color color)
        {
            area.Intersect(new Rectangle(0, 0, shot.Width, shot.Height));
            for (int x = area.Left; x < area.Right; x++)
            {
                for (int y = area.Top; y < area.Bottom; y++)
                {
                    Color c = shot.GetPixel(x, y);
                    if (System.Math.Abs(c.R - color.R) + System.Math.Abs(c.G - color.G) + System.Math.Abs(c.B - color.B) < 120)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
