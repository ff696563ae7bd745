using System.Drawing;
using System.Drawing.Imaging;
using JalviBex.Controls.Drawing;
using JalviBex.Controls.MobileSecurity;
using Xunit;

namespace Security.Tests.Controls
{
    public class FormHeaderTests
    {
        [Fact]
        public void HeaderDrawsItsBackgroundTheLogoWithItsAlphaAndTheText()
        {
            using (Bitmap background = new Bitmap(120, 40))
            using (Bitmap logoImage = new Bitmap(20, 20, PixelFormat.Format32bppArgb))
            using (FormHeader header = new FormHeader())
            using (Bitmap shot = new Bitmap(120, 40))
            {
                using (Graphics g = Graphics.FromImage(background))
                {
                    g.Clear(Color.Blue);
                }
                using (Graphics g = Graphics.FromImage(logoImage))
                {
                    g.Clear(Color.Transparent);
                    g.FillRectangle(Brushes.Red, 0, 0, 10, 20);
                }

                header.Size = new Size(120, 40);
                header.BackgroundImage = background;
                header.Logo = new AlphaBitmap(Pixels.Png(logoImage));
                header.LogoPosition = new Point(10, 10);
                header.ForeColor = Color.White;
                header.Text = "WWWW";
                header.TextPosition = new Point(50, 5);
                header.DrawToBitmap(shot, new Rectangle(0, 0, 120, 40));

                Assert.Equal(new Size(20, 20), header.Logo.Size);
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(15, 20).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), shot.GetPixel(25, 20).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), shot.GetPixel(5, 5).ToArgb());
                bool textDrawn = false;
                for (int x = 50; x < 120; x++)
                {
                    for (int y = 5; y < 30; y++)
                    {
                        textDrawn |= shot.GetPixel(x, y).R > 128;
                    }
                }
                Assert.True(textDrawn);
            }
        }
    }
}
