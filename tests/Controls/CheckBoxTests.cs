using System;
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
    }
}
