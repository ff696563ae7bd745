using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests.Controls
{
    public class CheckBoxTests
    {
        private sealed class Box : JalviBex.Controls.CheckBox
        {
            public void Tap()
            {
                OnClick(EventArgs.Empty);
            }

            public void Type(char key)
            {
                OnKeyPress(new KeyPressEventArgs(key));
            }
        }

        [Fact]
        public void TapSpaceAndEnterEachToggleTheBoxAndOtherKeysDoNot()
        {
            using (Box box = new Box())
            {
                box.Tap();
                Assert.True(box.Checked);
                box.Type(' ');
                Assert.False(box.Checked);
                box.Type('x');
                Assert.False(box.Checked);
                box.Type('\r');
                Assert.True(box.Checked);
            }
        }

        [Fact]
        public void TheDeviceDrawsTheBoxWithItsTickOnlyWhenChecked()
        {
            foreach (bool check in new[] { true, false })
            {
                using (Box box = new Box())
                {
                    box.Size = new Size(120, 24);
                    box.BackColor = Color.Blue;
                    box.Checked = check;
                    using (Bitmap shot = Pixels.Paint(box))
                    {
                        // Inside the frame of the box at the top left: white, with the tick's black when checked.
                        Rectangle inside = new Rectangle(3, 5, 10, 10);
                        Assert.True(Pixels.Has(shot, inside, Color.White));
                        Assert.Equal(check, Pixels.Has(shot, inside, Color.Black));
                    }
                }
            }
        }
    }
}
