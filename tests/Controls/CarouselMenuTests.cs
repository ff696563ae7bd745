using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JalviBex.Controls;
using Xunit;

namespace Security.Tests.Controls
{
    public class CarouselMenuTests
    {
        private sealed class Menu : CarouselMenu
        {
            public void Press(Keys key)
            {
                OnKeyDown(new KeyEventArgs(key));
                OnKeyUp(new KeyEventArgs(key));
            }

            public void Tap(int x)
            {
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, Height / 2, 0);
                OnMouseDown(e);
                OnMouseUp(e);
            }
        }

        private static CarouselItem Item(Menu menu, string text)
        {
            CarouselItem item = new CarouselItem();
            item.Text = text;
            menu.CarouselItems.Add(item);
            return item;
        }

        [Fact]
        public void ArrowsTurnTheRingAndEnterClicksTheMiddleItem()
        {
            using (Menu menu = new Menu())
            {
                Item(menu, "a");
                CarouselItem b = Item(menu, "b");
                Item(menu, "c");
                List<object> clicked = new List<object>();
                b.Click += (sender, e) => clicked.Add(sender);

                menu.Press(Keys.Left);
                Assert.Equal(2, menu.SelectedItemIndex);
                menu.Press(Keys.Right);
                menu.Press(Keys.Right);
                menu.Press(Keys.Enter);

                Assert.Equal(1, menu.SelectedItemIndex);
                Assert.Equal(new object[] { b }, clicked.ToArray());
            }
        }

        [Fact]
        public void SelectionFollowsTheItemsAsTheMainScreenEditsThem()
        {
            using (Menu menu = new Menu())
            {
                CarouselItem a = Item(menu, "a");
                Item(menu, "b");
                CarouselItem c = Item(menu, "c");

                // The main screen removes the selected first item, then steps the selection back.
                menu.CarouselItems.Remove(a);
                menu.SelectedItemIndex -= 1;
                Assert.Same(c, menu.CarouselItems[menu.SelectedItemIndex]);

                // An item that is no longer shown leaves the selection where it is.
                menu.SelectedItem = a;
                Assert.Same(c, menu.CarouselItems[menu.SelectedItemIndex]);

                menu.CarouselItems.Insert(0, a);
                menu.SelectedItemIndex += 1;
                Assert.Same(c, menu.CarouselItems[menu.SelectedItemIndex]);

                menu.SelectedItem = a;
                Assert.Equal(0, menu.SelectedItemIndex);
                Assert.Equal(2, menu.NextItemIndex(0, -1));
            }
        }

        [Fact]
        public void TapOnASideItemSelectsItAndATapOnTheMiddleItemClicksIt()
        {
            using (Menu menu = new Menu())
            {
                menu.Size = new Size(240, 90);
                Item(menu, "a");
                Item(menu, "b");
                CarouselItem c = Item(menu, "c");
                List<object> clicked = new List<object>();
                c.Click += (sender, e) => clicked.Add(sender);

                menu.Tap(10);
                Assert.Equal(2, menu.SelectedItemIndex);
                menu.Tap(120);

                Assert.Equal(new object[] { c }, clicked.ToArray());
            }
        }

        [Fact]
        public void RingIsPaintedAroundTheSelectedItemOverTheParentBackground()
        {
            using (Form form = new Form())
            using (Bitmap background = Pixels.Solid(Color.White, 240, 90))
            using (Menu menu = new Menu())
            {
                form.Controls.Add(menu);
                menu.Bounds = new Rectangle(0, 0, 240, 90);
                menu.ParentControlBackgroundImage = background;
                menu.Font = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
                menu.Opacity = 128;
                menu.UnselectedItemTextColor = Color.Blue;
                menu.DimmedUnselectedItemTextColor = Color.Red;
                foreach (string text in new string[] { "MMM", "MMM", "MMM" })
                {
                    Item(menu, text).Image = Pixels.Solid(Color.White, 16, 16);
                }
                menu.CarouselItems[2].Enabled = false;

                using (Bitmap shot = Pixels.Paint(menu))
                {
                    Assert.True(Pixels.Has(shot, new Rectangle(0, 0, 80, 90), Color.Red));
                    Assert.False(Pixels.Has(shot, new Rectangle(0, 0, 80, 90), Color.Blue));
                    Assert.True(Pixels.Has(shot, new Rectangle(80, 0, 80, 90), Color.Blue));
                    Assert.True(Pixels.Has(shot, new Rectangle(160, 0, 80, 90), Color.Blue));
                }
            }
        }

        [Fact]
        public void DisabledSelectedItemIsPaintedDarkenedAtAnyOpacity()
        {
            using (Form form = new Form())
            using (Bitmap background = Pixels.Solid(Color.White, 240, 90))
            using (Menu menu = new Menu())
            {
                form.Controls.Add(menu);
                menu.Bounds = new Rectangle(0, 0, 240, 90);
                menu.ParentControlBackgroundImage = background;
                menu.SelectedItemBackgroundColor = Color.Lime;
                form.Show();
                menu.Focus();
                Assert.True(menu.Focused);
                foreach (string text in new string[] { "a", "b", "c" })
                {
                    Item(menu, text).Image = Pixels.Solid(Color.White, 16, 16);
                }
                menu.CarouselItems[0].Enabled = false;
                foreach (int opacity in new int[] { 128, 255 })
                {
                    menu.Opacity = opacity;
                    menu.DisabledItemBrightness = 50;
                    using (Bitmap shot = Pixels.Paint(menu))
                    {
                        Assert.True(Pixels.Has(shot, new Rectangle(80, 0, 80, 90), Color.FromArgb(0, 128, 0)));
                        Assert.False(Pixels.Has(shot, new Rectangle(80, 0, 80, 90), Color.Lime));
                    }
                }
            }
        }

        [Fact]
        public void DisabledItemShowsItsIconDimmed()
        {
            using (Bitmap icon = new Bitmap(4, 4))
            using (CarouselItem item = new CarouselItem())
            {
                using (Graphics g = Graphics.FromImage(icon))
                {
                    g.Clear(Color.FromArgb(200, 100, 50));
                }
                item.Image = icon;
                item.DisabledItemImageBrightness = 80;

                item.Enabled = false;
                Color dimmed = ((Bitmap)item.Image).GetPixel(1, 1);
                item.Enabled = true;

                Assert.Equal(Color.FromArgb(149, 49, 0).ToArgb(), dimmed.ToArgb());
                Assert.Same(icon, item.Image);
            }
        }
    }
}
