using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using App.Rendering.Flags;

namespace JalviBex.Controls
{
    /// <summary>
    /// Menu of icons in a ring: the selected item stands in the middle, a third of the width
    /// wide, and the items around it repeat to both edges. Left and right turn the ring, Enter or
    /// a tap on the middle item clicks it, a tap on another item selects it.
    /// </summary>
    public class CarouselMenu : Control
    {
        private const int ITEM_SPACING = 4;

        private readonly ItemCollection carouselItems;
        private readonly CarouselPainter painter;
        private int selectedItemIndex;

        public CarouselMenu()
        {
            carouselItems = new ItemCollection(this);
            painter = new CarouselPainter(this);
            painter.Font = Font;
        }

        #region Properties

        public IList<CarouselItem> CarouselItems
        {
            get { return carouselItems; }
        }

        /// <summary>
        /// Index of the selected item; a value past either end wraps around the ring.
        /// </summary>
        public int SelectedItemIndex
        {
            get { return selectedItemIndex; }
            set { selectedItemIndex = NextItemIndex(value, 0); Invalidate(); }
        }

        /// <summary>
        /// Selects the item; one that is not in the menu leaves the selection as it is.
        /// </summary>
        public CarouselItem SelectedItem
        {
            set
            {
                int index = carouselItems.IndexOf(value);
                if (index >= 0)
                {
                    SelectedItemIndex = index;
                }
            }
        }

        public Image ParentControlBackgroundImage
        {
            get { return painter.ParentControlBackgroundImage; }
            set { painter.ParentControlBackgroundImage = value; Invalidate(); }
        }

        public int Opacity
        {
            get { return painter.Opacity; }
            set { painter.Opacity = value; Invalidate(); }
        }

        public int DisabledItemBrightness
        {
            get { return painter.DisabledItemBrightness; }
            set { painter.DisabledItemBrightness = value; Invalidate(); }
        }

        public int SelectedItemBorderWidth
        {
            get { return painter.SelectedItemBorderWidth; }
            set { painter.SelectedItemBorderWidth = value; Invalidate(); }
        }

        public int UnselectedItemBorderWidth
        {
            get { return painter.UnselectedItemBorderWidth; }
            set { painter.UnselectedItemBorderWidth = value; Invalidate(); }
        }

        public Color SelectedItemBackgroundColor
        {
            get { return painter.SelectedItemBackgroundColor; }
            set { painter.SelectedItemBackgroundColor = value; Invalidate(); }
        }

        public Color SelectedItemBorderColor
        {
            get { return painter.SelectedItemBorderColor; }
            set { painter.SelectedItemBorderColor = value; Invalidate(); }
        }

        public Color SelectedItemTextColor
        {
            get { return painter.SelectedItemTextColor; }
            set { painter.SelectedItemTextColor = value; Invalidate(); }
        }

        public Color UnselectedItemBackgroundColor
        {
            get { return painter.UnselectedItemBackgroundColor; }
            set { painter.UnselectedItemBackgroundColor = value; Invalidate(); }
        }

        public Color UnselectedItemBorderColor
        {
            get { return painter.UnselectedItemBorderColor; }
            set { painter.UnselectedItemBorderColor = value; Invalidate(); }
        }

        public Color UnselectedItemTextColor
        {
            get { return painter.UnselectedItemTextColor; }
            set { painter.UnselectedItemTextColor = value; Invalidate(); }
        }

        public Color DimmedSelectedItemTextColor
        {
            get { return painter.DimmedSelectedItemTextColor; }
            set { painter.DimmedSelectedItemTextColor = value; Invalidate(); }
        }

        public Color DimmedUnselectedItemTextColor
        {
            get { return painter.DimmedUnselectedItemTextColor; }
            set { painter.DimmedUnselectedItemTextColor = value; Invalidate(); }
        }

        private int ItemSpacing
        {
            get { return DpiHelper.ScaleX(ITEM_SPACING); }
        }

        private int SlotWidth
        {
            get { return Width / 3; }
        }

        /// <summary>
        /// Left edge of the middle slot.
        /// </summary>
        private int SelectedItemX
        {
            get { return (Width - SlotWidth) / 2; }
        }

        #endregion

        /// <summary>
        /// Index of the item steps places from current, around the ring.
        /// </summary>
        public int NextItemIndex(int current, int steps)
        {
            int count = carouselItems.Count;
            if (count == 0)
            {
                return 0;
            }
            return ((current + steps) % count + count) % count;
        }

        #region Overrides

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Bitmap buffer = new Bitmap(Width, Height))
            {
                painter.DrawCarousel(buffer, Focused, selectedItemIndex, SelectedItemX);
                e.Graphics.DrawImage(buffer, 0, 0);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // OnPaint covers the whole control.
        }

        protected override void OnResize(EventArgs e)
        {
            painter.SetItemSize(ItemSpacing, new Size(SlotWidth - ItemSpacing, Height));
            Invalidate();
            base.OnResize(e);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            painter.Font = Font;
            Invalidate();
            base.OnFontChanged(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            Invalidate();
            base.OnLostFocus(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Left || keyData == Keys.Right || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Left)
            {
                SelectedItemIndex -= 1;
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Right)
            {
                SelectedItemIndex += 1;
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Enter clicks the selected item as the key comes up, as the lists of the screens it opens take
        /// Return: the key's release then stays here and does not act on the next screen's list as well.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && carouselItems.Count > 0)
            {
                carouselItems[selectedItemIndex].PerformClick();
                e.Handled = true;
            }
            base.OnKeyUp(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (carouselItems.Count > 0 && SlotWidth > 0)
            {
                int steps = (int)Math.Floor((double)(e.X - SelectedItemX) / SlotWidth);
                if (steps == 0)
                {
                    carouselItems[selectedItemIndex].PerformClick();
                }
                else
                {
                    SelectedItemIndex += steps;
                }
            }
            base.OnMouseUp(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                painter.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Item list that repaints the menu when it or one of its items changes.
        /// </summary>
        private sealed class ItemCollection : Collection<CarouselItem>
        {
            private readonly CarouselMenu menu;

            public ItemCollection(CarouselMenu menu)
            {
                this.menu = menu;
            }

            protected override void InsertItem(int index, CarouselItem item)
            {
                base.InsertItem(index, item);
                item.Owner = menu;
                menu.Invalidate();
            }

            protected override void RemoveItem(int index)
            {
                this[index].Owner = null;
                base.RemoveItem(index);
                menu.Invalidate();
            }

            protected override void ClearItems()
            {
                foreach (CarouselItem item in this)
                {
                    item.Owner = null;
                }
                base.ClearItems();
                menu.Invalidate();
            }
        }
    }
}
