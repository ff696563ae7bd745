using System.Drawing;
using System.Windows.Forms;
using JalviBex.Controls;
using Xunit;

namespace Security.Tests.Controls
{
    public class TextControlTests
    {
        [Fact]
        public void TextBoxOnAFormFitsItsHeightToItsFont()
        {
            using (Form form = new Form())
            using (CustomTextBox box = new CustomTextBox())
            using (Font font = new Font(FontFamily.GenericSansSerif, 20f))
            {
                form.Controls.Add(box);
                Font before = box.Font;
                box.Font = font;

                Assert.NotNull(before);
                Assert.Same(font, box.Font);
                Assert.True(box.Height > font.Height);
            }
        }

        [Fact]
        public void LabelWrapsItsTextWithinTheWidthItIsGiven()
        {
            using (TransparentLabel label = new TransparentLabel())
            {
                label.Text = "Virus protection is turned on for all files";
                label.ResizeToTextSize(1000);
                Size oneLine = label.Size;
                label.ResizeToTextSize(80);

                Assert.True(oneLine.Width < 1000);
                Assert.True(label.Width <= 80);
                Assert.True(label.Height >= 2 * (oneLine.Height - 4));
            }
        }
    }
}
