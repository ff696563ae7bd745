using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests.Controls
{
    public class ListViewTests
    {
        private sealed class List : JalviBex.Controls.MobileSecurity.ListView
        {
            public void Press(Keys key)
            {
                OnKeyUp(new KeyEventArgs(key));
            }

            public void Tap(int y)
            {
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 10, y, 0);
                OnMouseDown(e);
                OnMouseUp(e);
            }
        }

        private static List Filled(Form form, int height)
        {
            List list = new List();
            form.Controls.Add(list);
            list.Bounds = new Rectangle(0, 0, 200, height);
            list.ParentBackgroundImage = Pixels.Solid(Color.White, 200, 300);
            list.ItemHeight = 40;
            list.UnselectedItemTextColor = Color.Blue;
            list.SelectedItemTextColor = Color.Blue;
            for (int i = 0; i < 5; i++)
            {
                list.Items.Add(new JalviBex.Controls.ListViewItem(i, null, "MMMM", ""));
            }
            return list;
        }

        [Fact]
        public void TapOrEnterClicksAnItemAndArrowsWrapAroundTheList()
        {
            using (Form form = new Form())
            using (List list = Filled(form, 300))
            {
                List<int> clicked = new List<int>();
                list.ItemClicked += (sender, index) => clicked.Add(index);

                // Nothing is focused yet, so Enter clicks nothing.
                list.Press(Keys.Return);
                list.Tap(4 + 44 + 10);
                list.Press(Keys.Down);
                list.Press(Keys.End);
                list.Press(Keys.Down);
                list.Press(Keys.Return);
                // Less than a page below the top, Page Up goes to the first item.
                list.Press(Keys.Down);
                list.Press(Keys.Prior);
                list.Press(Keys.Return);

                Assert.Equal(new int[] { 1, 0, 0 }, clicked.ToArray());
            }
        }

        [Fact]
        public void ItemsAreDrawnDownToThePartlyVisibleLastRow()
        {
            using (Form form = new Form())
            using (List list = Filled(form, 110))
            using (Bitmap shot = Pixels.Paint(list))
            {
                // Rows start at 4, 48 and 92; the third shows only its top 18 pixels.
                Assert.True(Pixels.Has(shot, new Rectangle(0, 92, 150, 18), Color.Blue));
                Assert.True(Pixels.Has(shot, new Rectangle(0, 4, 150, 40), Color.Blue));
            }
        }
    }
}
