using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JalviBex.Controls;
using JalviBex.Controls.Drawing;
using JalviBex.Controls.MobileSecurity;
using Xunit;

namespace Security.Tests.Controls
{
    public class PanelTests
    {
        [Fact]
        public void MainPanelDrawsItsStatusImageAndItsLines()
        {
            using (Form form = new Form())
            using (MainProtectionStatusPanel panel = new MainProtectionStatusPanel())
            using (Bitmap status = Pixels.Solid(Color.Lime, 32, 32))
            {
                form.Controls.Add(panel);
                panel.Bounds = new Rectangle(0, 0, 240, 120);
                panel.ParentControlBackgroundImage = Pixels.Solid(Color.White, 240, 120);
                panel.StatusImage = new AlphaBitmap(Pixels.Png(status));
                panel.ForeColor = Color.Blue;
                panel.Title = "MMMM";
                panel.ProtectionStatusLine = "MMMM";
                panel.ProtectionStatusLineColor = Color.Red;

                using (Bitmap shot = Pixels.Paint(panel))
                {
                    Assert.True(Pixels.Has(shot, new Rectangle(0, 0, 60, 60), Color.Lime));
                    Assert.True(Pixels.Has(shot, new Rectangle(40, 0, 200, 120), Color.Blue));
                    Assert.True(Pixels.Has(shot, new Rectangle(40, 0, 200, 120), Color.Red));
                }
            }
        }

        private sealed class KeyedStatusPanel : StatusPanel
        {
            public void Press(Keys key)
            {
                OnKeyDown(new KeyEventArgs(key));
            }
        }

        /// <summary>The blue lines the panel draws after the keys are pressed.</summary>
        private static int StatusLines(int height, params Keys[] keys)
        {
            using (Form form = new Form())
            using (KeyedStatusPanel panel = new KeyedStatusPanel())
            {
                form.Controls.Add(panel);
                panel.ParentBackgroundImage = Pixels.Solid(Color.White, 240, 100);
                panel.Bounds = new Rectangle(0, 0, 240, height);
                panel.Font = new Font(FontFamily.GenericSansSerif, 9f);
                panel.ForeColor = Color.Blue;
                panel.SetStatusItems(new List<StatusPanelItem> { new StatusPanelItem("MMMM", "MMMM"), new StatusPanelItem("MMMM", "MMMM") });
                foreach (Keys key in keys)
                {
                    panel.Press(key);
                }

                int lines = 0;
                bool inLine = false;
                using (Bitmap shot = Pixels.Paint(panel))
                {
                    for (int y = 0; y < shot.Height; y++)
                    {
                        bool blue = Pixels.Has(shot, new Rectangle(0, y, 240, 1), Color.Blue);
                        lines += blue && !inLine ? 1 : 0;
                        inLine = blue;
                    }
                }
                return lines;
            }
        }

        [Fact]
        public void StatusPanelDrawsEachNameAndValueAndWhatFitsWhenTheyOverflow()
        {
            Assert.Equal(4, StatusLines(100));
            Assert.True(StatusLines(60) >= 2);
            // Scrolling stops at either end of the content.
            Assert.True(StatusLines(60, Keys.Up, Keys.Prior, Keys.End, Keys.Down, Keys.Next) >= 2);
        }

        [Fact]
        public void LabelDrawsItsTextOverTheParentBackground()
        {
            using (Form form = new Form())
            using (TransparentLabel label = new TransparentLabel())
            {
                form.Controls.Add(label);
                label.Bounds = new Rectangle(0, 0, 120, 30);
                label.ParentBackgroundImage = Pixels.Solid(Color.White, 120, 30);
                label.ForeColor = Color.Blue;
                label.Opacity = 100;
                label.Text = "MMMM";

                using (Bitmap shot = Pixels.Paint(label))
                {
                    Assert.True(Pixels.Has(shot, new Rectangle(0, 0, 120, 30), Color.Blue));
                }
            }
        }
    }
}
