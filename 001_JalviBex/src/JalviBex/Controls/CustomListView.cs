using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.ObjectModel;
using App.Rendering.Flags;
using App.Rendering.Interop;
using App.Rendering.Scaling;
using Shell;

namespace JalviBex.Controls
{
   /// <summary>
   /// This is custom control for rendering list view items.
   /// </summary>
   public abstract class CustomListView : Control
   {

      private RetrieveVirtualItemEventHandler m_retrieveVirtualItem;
      private EventHandler m_focusedItemIndexChanged;
      private ItemClickedEventHandler m_itemClicked;

      /// <summary>
      /// Fired when virtual item must be retrieved.
      /// </summary>
      public event RetrieveVirtualItemEventHandler RetrieveVirtualItem
      {
         add
         {
            m_retrieveVirtualItem += value;
         }
         remove
         {
            m_retrieveVirtualItem -= value;
         }
      }

      /// <summary>
      /// Fired when focused item has changed.
      /// </summary>
      public event EventHandler FocusedItemIndexChanged
      {
         add
         {
            m_focusedItemIndexChanged += value;
         }
         remove
         {
            m_focusedItemIndexChanged -= value;
         }
      }


      /// <summary>
      /// Fired when an item is clicked.
      /// </summary>
      public event ItemClickedEventHandler ItemClicked
      {
         add
         {
            m_itemClicked += value;
         }
         remove
         {
            m_itemClicked -= value;
         }
      }


      private bool m_disposed = false;
      private bool m_updating = false;
      private Size m_lastSize;
      private int m_virtualListSize;
      private int m_itemHeight;
      private int m_focusedItemIndex;
      private IList<int> m_selectSnapshot;
      private bool m_dragged;
      private bool m_virtualMode;
      private ItemType m_type;
      private int m_mousedown_item;
      private int m_mousedown_y;
      private IList<ListViewItem> m_items;
      private IList<int> m_selectedItems;
      private ScrollBar m_scrollbar;
      private int m_firstClickedItem;
      private ContextMenu m_contextMenu;

      private const int DEFAULT_MARGIN = 4;
      private const int DEFAULT_SCROLLBAR_WIDTH = 13;


      /// <summary>
      /// Draws the items to the given bitmap.
      /// </summary>
      /// <param name="bitmap">Bitmap to draw to.</param>
      protected abstract void RenderToBitmap(Bitmap bitmap);


      /// <summary>
      /// Whether virtual mode is on. If set to false VirtualListSize is ignored.
      /// </summary>
      public bool VirtualMode
      {
         get
         {
            return m_virtualMode;
         }
         set
         {
            m_virtualMode = value;
         }
      }


      /// <summary>
      /// How many items the virtual list contains.
      /// Sets the value that the VirtualListItem event returns in an Items collection.
      /// </summary>
      public int VirtualListSize
      {
         get
         {
            return m_virtualListSize;
         }
         set
         {
            if (value != m_virtualListSize)
            {
               m_virtualListSize = value;
            }
            if (VirtualMode) UpdateScrollbar();
         }
      }


      /// <summary>
      /// Specifies the type of the items.
      /// </summary>
      public ItemType ItemType
      {
         get
         {
            return m_type;
         }
         set
         {
            this.m_type = value;
         }
      }


      /// <summary>
      /// Item selectability.
      /// </summary>
      public bool Selectable
      {
         get
         {
            return m_selectable;
         }
         set
         {
            m_selectable = value;
            if (!this.m_selectable)
            {
               SelectedItems.Clear();
               UpdateAccessibleText();
            }
            Invalidate();
         }
      }//Selectable

      private bool m_selectable = false;

      /// <summary>
      /// Height of item.
      /// </summary>
      public virtual int ItemHeight
      {
         get
         {
            return m_itemHeight;
         }
         set
         {
            if (value != m_itemHeight)
            {
               m_itemHeight = value;

               // Update scroll bar value
               m_scrollbar.Visible = this.ItemCount > this.VisibleRows;
               m_scrollbar.LargeChange = this.VisibleRows;
               if (!m_scrollbar.Visible)
               {
                  this.SetScrollOffset(0);
               }
               else
               {
                  if (this.ScrollOffset > (this.ItemCount - this.VisibleRows))
                  {
                     SetScrollOffset(this.ItemCount - this.VisibleRows);
                  }
               }
               Invalidate();
            }
         }
      }

      /// <summary>
      /// Which item is currently focused.
      /// </summary>
      public int FocusedItemIndex
      {
         get
         {
            return m_focusedItemIndex;
         }
         set
         {
            if (value != m_focusedItemIndex)
            {
               SetFocusedItemIndex(value);
               RaiseFocusedItemIndexChanged();
               UpdateAccessibleText();
            }
         }
      }


      /// <summary>
      /// Item index of item under cursor.
      /// -1 if cursor is not over any item.
      /// </summary>
      public int MouseItemIndex
      {
         get
         {
            Point[] p = new Point[1];
            uint count = 0;

            // Get cursor location
            if (DeviceState.NativeMethods.GetMouseMovePoints(p, 1, ref count) && count > 0)
            {
               p[0].Y /= 4;
               p[0].X /= 4;
               Point p_in_client = this.PointToClient(p[0]);
               int y = GetItemIndexAt(p_in_client.Y);

               if (y >= 0)
               {
                  return y;
               }
            }
            return -1;
         }
      }

      /// <summary>
      /// Collection of items. Used for storing data.
      /// </summary>
      public IList<ListViewItem> Items
      {
         get
         {
            return m_items;
         }
         private set
         {
            m_items = value;
         }
      }


      /// <summary>
      /// Indices of selected items.
      /// </summary>
      public IList<int> SelectedItems
      {
         get
         {
            return m_selectedItems;
         }
         private set
         {
            m_selectedItems = value;
         }
      }


      /// <summary>
      /// Context menu of this control.
      /// </summary>
      public override ContextMenu ContextMenu
      {
         get
         {
            return m_contextMenu;
         }
         set
         {
            m_contextMenu = value;
         }
      }


      /// <summary>
      /// Selects all items.
      /// </summary>
      public void SelectAllItems()
      {
         SelectedItems.Clear();
         for (int i = 0; i < ItemCount; i++)
         {
            SelectedItems.Add(i);
         }
         UpdateAccessibleText();
         Invalidate();
      }


      /// <summary>
      /// Unselects all items.
      /// </summary>
      public void UnselectAllItems()
      {
         if (SelectedItems.Count > 0)
         {
            SelectedItems.Clear();
            UpdateAccessibleText();
            Invalidate();
         }
      }

      /// <summary>
      /// Hides control to improve performance when updating items.
      /// </summary>
      public void BeginUpdate()
      {
         m_updating = true;
      }

      /// <summary>
      /// Shows control and calls invalidate.
      /// </summary>
      public void EndUpdate()
      {
         m_updating = false;
         Invalidate();
      }


      /// <summary>
      /// How many items are shown on the screen.
      /// </summary>
      protected int VisibleRows
      {
         get
         {
            return this.Height / (ScaledPadding + this.ItemHeight);
         }
      }


      protected int ChildControlVisibleRows
      {
         get
         {
            return (int)Math.Ceiling((double)this.Height / (double)(ScaledPadding + this.ItemHeight));
         }
      }


      /// <summary>
      /// How many items there are.
      /// </summary>
      protected int ItemCount
      {
         get
         {
            if (VirtualMode)
            {
               return VirtualListSize;
            }
            return Items.Count;
         }
      }

      /// <summary>
      /// Index of the first displayed row.
      /// </summary>
      protected int ScrollOffset
      {
         get
         {
            return m_scrollbar.Value;
         }
      }

      /// <summary>
      /// Changes the first displayed row.
      /// </summary>
      protected void SetScrollOffset(int val)
      {
         if (val != this.m_scrollbar.Value)
         {
            if (this.ItemCount <= this.VisibleRows ||
               val < 0)
            {
               this.m_scrollbar.Value = 0;
            }
            else if (val > (this.ItemCount - this.VisibleRows))
            {
               this.m_scrollbar.Value = this.ItemCount - this.VisibleRows;
            }
            else
            {
               this.m_scrollbar.Value = val;
            }
            Invalidate();
         }
      }

      protected int LastVisibleIndex
      {
         get
         {
            return Math.Min(ScrollOffset + ChildControlVisibleRows - 1, ItemCount - 1);
         }
      }


      /// <summary>
      /// Size of the margin between items.
      /// </summary>
      protected int ScaledPadding
      {
         get
         {
            return ScaleToDevice(CustomListView.DEFAULT_MARGIN);
         }
      }

      /// <summary>
      /// Returns vertical scrollbar.
      /// </summary>
      protected ScrollBar VScrollBar
      {
         get
         {
            return m_scrollbar;
         }
         private set
         {
            m_scrollbar = value;
         }
      }

      /// <summary>
      /// Width of the list.
      /// </summary>
      protected int ContentWidth
      {
         get
         {
            if (VScrollBar.Visible)
            {
               return Width - 2 * ScaledPadding - VScrollBar.Width;
            }
            else
            {
               return Width - 2 * ScaledPadding;
            }
         }
      }

      /// <summary>
      /// Whether design mode is on.
      /// </summary>
      protected bool IsDesignerModeOn
      {
         get
         {
            for (Control c = this; c != null; c = c.Parent)
            {
               if (c.Site == null)
                  return false;
               if (c.Site.DesignMode == true)
                  return true;
            }
            return false;
         }
      }

      protected CustomListView()
      {
         m_lastSize = new Size(0, 0);
         m_focusedItemIndex = -1;
         m_selectSnapshot = new List<int>();
         m_firstClickedItem = -1;

         this.Items = new ListViewItemList();
         this.SelectedItems = new List<int>();

         // add scrollbar
         VScrollBar = new VScrollBar();
         VScrollBar.Dock = DockStyle.Right;
         VScrollBar.Visible = false;
         VScrollBar.ValueChanged += new EventHandler(VScrollBar_ValueChanged);
         VScrollBar.Value = 0;
         this.Controls.Add(VScrollBar);

         // set parameters to correspond to current DPI

         try
         {
            this.VScrollBar.Width = ScaleToDevice(CustomListView.DEFAULT_SCROLLBAR_WIDTH);
            this.m_itemHeight = ScaleToDevice(40);
         }
         catch
         {
            this.VScrollBar.Width = CustomListView.DEFAULT_SCROLLBAR_WIDTH;
            this.m_itemHeight = 40;
         }

         // This is rather naive way of implementing it, but it'll do
         ((ListViewItemList)Items).ListChanged += new EventHandler<NotifyListChangedEventArgs>(CustomListView_ListChanged);

      }

      /// <summary>
      /// Focuses the clicked item and raises the ItemClicked event.
      /// </summary>
      /// <param name="item">The item.</param>
      protected void ActivateItem(int item)
      {
         if (item != this.FocusedItemIndex)
         {
            this.FocusedItemIndex = item;
         }

         if (this.Selectable == true)
         {
            //Remove currently selected items and set the selected item
            this.SelectedItems.Clear();
            this.SelectedItems.Add(item);
         }

         UpdateAccessibleText();

         Refresh();

         if (m_itemClicked != null)
         {
            m_itemClicked(this, item);
         }

      }

      /// <summary>
      /// Get a list item from either the normal collection or 
      /// the virtual one by raising a RetrieveVirtualItem event.
      /// </summary>
      /// <param name="index">index number</param>
      /// <param name="item">The retrieved item.</param>
      /// <returns>Whether the item was retrieved.</returns>
      protected bool TryGetItem(int index, out ListViewItem item)
      {
         if (!VirtualMode)
         {
            if (index >= Items.Count)
            {
               item = null;
               return false;
            }
            item = Items[index] as ListViewItem;
         }
         else
         {
            if (m_retrieveVirtualItem != null)
            {
               m_retrieveVirtualItem(index, out item);
            }
            else
            {
               item = null;
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// Makes proper cleanup on Dispose()
      /// </summary>
      /// <param name="disposing">True if call originates from Dispose</param>
      protected override void Dispose(bool disposing)
      {
         if (!this.m_disposed)
         {
            try
            {
               if (disposing)
               {
                  if (VScrollBar != null)
                  {
                     VScrollBar.Dispose();
                     VScrollBar = null;
                  }
               }
               this.m_disposed = true;
            }
            finally
            {
               base.Dispose(disposing);
            }
         }
         GC.KeepAlive(this);
      }

      /// <summary>
      /// If size changes, calculate items to be shown. Also calls invalidate.
      /// </summary>
      /// <param name="e">Event arguments.</param>
      protected override void OnResize(EventArgs e)
      {
         base.OnResize(e);
         // scroll bar is shown event when it's not necessary
         if (this.Size == m_lastSize)
         {
            return;
         }
         m_lastSize = this.Size;

         this.VScrollBar.LargeChange = this.VisibleRows;
         this.VScrollBar.Visible = this.ItemCount > this.VisibleRows;
         if (!this.VScrollBar.Visible)
         {
            this.SetScrollOffset(0);
         }
         else
         {
            if (this.ScrollOffset > (this.ItemCount - this.VisibleRows))
            {
               this.SetScrollOffset(this.ItemCount - this.VisibleRows);
            }
         }
      }


      /// <summary>
      /// OnPaintBackground, if design mode is not on, do nothing.
      /// </summary>
      /// <param name="e">Event arguments.</param>
      protected override void OnPaintBackground(PaintEventArgs e)
      {
         if (this.IsDesignerModeOn)
         {
            base.OnPaintBackground(e);
         }
      }

      /// <summary>
      /// Uses double buffering for painting contents.
      /// </summary>
      /// <param name="e">Event arguments.</param>
      protected override void OnPaint(PaintEventArgs e)
      {
         if (!this.IsDesignerModeOn && !m_updating)
         {
            using (Bitmap buffer = new Bitmap(Width, Height))
            {
               RenderToBitmap(buffer);
               e.Graphics.DrawImage(buffer, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
            }
         }
         else
         {
            base.OnPaint(e);
         }
      }


      protected virtual void RaiseFocusedItemIndexChanged()
      {
         if (m_focusedItemIndexChanged != null)
         {
            m_focusedItemIndexChanged(this, EventArgs.Empty);
         }
      }


      /// <summary>
      /// Handles mouse down.
      /// </summary>
      /// <param name="e">Mouse event arguments.</param>
      protected override void OnMouseDown(MouseEventArgs e)
      {
         try
         {
            if (!this.Focused)
               this.Focus();

            if (e.Button != MouseButtons.Left)
               return;

            m_firstClickedItem = -1;
            m_dragged = false;

            bool ctrlKey = IsCtrlPressed();

            // Find item below cursor
            m_mousedown_y = ScrollOffset * (this.ItemHeight + ScaledPadding) + e.Y;
            m_mousedown_item = GetItemIndexAt(e.Y);

            if (m_mousedown_item >= 0)
            {
               if (this.Selectable)
               {
                  // If clicked on unselected items unless control key is pressed
                  if ((!SelectedItems.Contains(m_mousedown_item) || !ShowContextMenu(e.X, e.Y)) && !ctrlKey)
                  {
                     FocusedItemIndex = m_mousedown_item;
                     SelectedItems.Clear();
                     SelectedItems.Add(m_mousedown_item);
                     this.Invalidate();
                     ShowContextMenu(e.X, e.Y);
                  }
               }
               else
               {
                  FocusedItemIndex = m_mousedown_item;
               }
            }
         }
         finally
         {
            base.OnMouseDown(e);
         }
      }

      /// <summary>
      /// Handles mouse up.
      /// </summary>
      /// <param name="e">Mouse event arguments.</param>
      protected override void OnMouseUp(MouseEventArgs e)
      {
         if (!this.Focused)
            this.Focus();

         if (e.Button != MouseButtons.Left || m_dragged)
         {
            base.OnMouseUp(e);
            return;
         }

         int p = GetItemIndexAt(e.Y);
         // Is there an item under cursor?
         if (p >= 0)
         {
            // Are we selecting items?
            if (this.Selectable && IsCtrlPressed())
            {
               if (SelectedItems.Contains(p))
               {
                  SelectedItems.Remove(p);
               }
               else
               {
                  SelectedItems.Add(p);
               }
               FocusedItemIndex = p;

               Invalidate();
            }
            else if (p == m_mousedown_item)
            {
               ActivateItem(p);
            }
         }

         base.OnMouseUp(e);
      }

      /// <summary>
      /// Scrolling and highlighting items if needed.
      /// </summary>
      /// <param name="e">MouseEventArgs</param>
      protected override void OnMouseMove(MouseEventArgs e)
      {
         try
         {
            // Cannot do anything unless selection is enabled or left mouse button is pressed
            if (!this.Selectable || e.Button != MouseButtons.Left)
               return;

            Point p = new System.Drawing.Point(0, e.Y);

            if (p.Y > this.Height)
            {
               this.SetScrollOffset(this.ScrollOffset + 1);
               p.Y = this.Height;
            }
            else if (p.Y < 0)
            {
               this.SetScrollOffset(this.ScrollOffset - 1);
               p.Y = 0;
            }

            Collection<int> new_selected = new Collection<int>();

            // Calculate new selection
            int y1 = m_mousedown_y;
            int y2 = ScrollOffset * (this.ItemHeight + ScaledPadding) + p.Y;

            if (y2 < m_mousedown_y)
            {
               y1 = y2;
               y2 = m_mousedown_y;
            }

            int start_item = (y1 / (ItemHeight + ScaledPadding));

            for (int i = start_item; i < ItemCount; i++)
            {
               int item_top = i * (ItemHeight + ScaledPadding) + ScaledPadding;
               if  (
                        (y1 >= item_top && y1 <= (item_top + ItemHeight)) || 
                        (y1 < item_top && y2 >= item_top)
                  )
               {
                  new_selected.Add(i);
               }
               if (y2 < ((item_top + ItemHeight + ScaledPadding)))
               {
                  break;
               }
            }

            // After (m_dragged) just change selection, otherwise remember all other selected items
            if (m_dragged || new_selected.Count > 1)
            {
               if (!m_dragged)
               {
                  m_selectSnapshot.Clear();
                  foreach (int i in this.SelectedItems)
                  {
                     m_selectSnapshot.Add(i);
                  }
                  m_dragged = true;
               }
               if (IsCtrlPressed())
               {
                  this.SelectedItems.Clear();
                  foreach (int i in m_selectSnapshot)
                  {
                     this.SelectedItems.Add(i);
                  }
                  foreach (int i in new_selected)
                  {
                     if (SelectedItems.Contains(i))
                     {
                        this.SelectedItems.Remove(i);
                     }
                     else
                     {
                        this.SelectedItems.Add(i);
                     }
                  }
               }
               else
               {
                  this.SelectedItems.Clear();
                  foreach (int i in new_selected)
                  {
                     this.SelectedItems.Add(i);
                  }
               }
               Invalidate();
            }
         }
         finally
         {
            base.OnMouseMove(e);
         }
      }

      /// <summary>
      /// The keys OnKeyUp handles reach the list instead of moving the focus to the next control.
      /// </summary>
      protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
      {
         switch (keyData)
         {
            case System.Windows.Forms.Keys.Up:
            case System.Windows.Forms.Keys.Down:
            case System.Windows.Forms.Keys.Next:
            case System.Windows.Forms.Keys.Prior:
            case System.Windows.Forms.Keys.Home:
            case System.Windows.Forms.Keys.End:
            case System.Windows.Forms.Keys.Return:
               return true;
            default:
               return base.IsInputKey(keyData);
         }
      }

      /// <summary>
      /// Handles following keystokes:
      /// Keys.Up
      /// Keys.Down
      /// Keys.Next
      /// Keys.Prior
      /// Keys.Home
      /// Keys.End
      /// Keys.Return
      /// </summary>
      /// <param name="e">Key event arguments.</param>
      protected override void OnKeyUp(KeyEventArgs e)
      {
         try
         {
            switch (e.KeyCode)
            {
               case System.Windows.Forms.Keys.Down:
                  if (!IsShiftPressed() || !this.Selectable)
                  {
                     SelectItem(FocusedItemIndex == (ItemCount - 1) ? 0 : FocusedItemIndex + 1);
                  }
                  else
                  {
                     SelectAreaItem(FocusedItemIndex == (ItemCount - 1) ? (ItemCount - 1) : FocusedItemIndex + 1);
                  }
                  EnsureItemVisible(FocusedItemIndex);
                  e.Handled = true;
                  break;
               case System.Windows.Forms.Keys.Up:
                  if (!IsShiftPressed() || !this.Selectable)
                  {
                     SelectItem(FocusedItemIndex == 0 ? (ItemCount - 1) : FocusedItemIndex - 1);
                  }
                  else
                  {
                     SelectAreaItem(FocusedItemIndex == 0 ? 0 : FocusedItemIndex - 1);
                  }
                  EnsureItemVisible(FocusedItemIndex);
                  e.Handled = true;
                  break;
               case System.Windows.Forms.Keys.Next:
                  if (!IsShiftPressed() || !this.Selectable)
                  {
                     SelectItem(FocusedItemIndex == (ItemCount - 1) ? 0 : FocusedItemIndex + VisibleRows);
                  }
                  else
                  {
                     SelectAreaItem(FocusedItemIndex == (ItemCount - 1) ? (ItemCount - 1) : FocusedItemIndex + VisibleRows);
                  }
                  EnsureItemVisible(FocusedItemIndex);
                  e.Handled = true;
                  break;
               case System.Windows.Forms.Keys.Prior:
                  if (!IsShiftPressed() || !this.Selectable)
                  {
                     SelectItem(FocusedItemIndex == 0 ? (ItemCount - 1) : Math.Max(0, FocusedItemIndex - VisibleRows));
                  }
                  else
                  {
                     SelectAreaItem(FocusedItemIndex == 0 ? 0 : FocusedItemIndex - VisibleRows);
                  }
                  EnsureItemVisible(FocusedItemIndex);
                  e.Handled = true;
                  break;
               case System.Windows.Forms.Keys.Home:
                  if (!IsShiftPressed() || !this.Selectable)
                  {
                     SelectItem(0);
                  }
                  else
                  {
                     SelectAreaItem(0);
                  }
                  EnsureItemVisible(FocusedItemIndex);
                  e.Handled = true;
                  break;
               case System.Windows.Forms.Keys.End:
                  if (!IsShiftPressed() || !this.Selectable)
                  {
                     SelectItem(ItemCount - 1);
                  }
                  else
                  {
                     SelectAreaItem(ItemCount - 1);
                  }
                  EnsureItemVisible(FocusedItemIndex);
                  e.Handled = true;
                  break;
               case System.Windows.Forms.Keys.Return:
                  if (FocusedItemIndex >= 0)
                     ActivateItem(FocusedItemIndex);
                  e.Handled = true;
                  break;
               default:
                  break;
            }
         }
         finally
         {
            base.OnKeyUp(e);
         }
      }

      /// <summary>
      /// Sets one item as selected.
      /// </summary>
      /// <param name="index">Index of item to select.</param>
      private void SelectItem(int index)
      {
         SelectedItems.Clear();
         m_firstClickedItem = -1;
         FocusedItemIndex = index;
         if (this.Selectable)
         {
            SelectedItems.Add(FocusedItemIndex);
         }
      }

      /// <summary>
      /// Selects the range of items between the pivot item and the given item.
      /// </summary>
      /// <param name="index">Index of item to select.</param>
      private void SelectAreaItem(int index)
      {
         SelectedItems.Clear();

         if (index > (ItemCount - 1))
            index = (ItemCount -1);
         else if (index < 0)
            index = 0;

         // Set the pivot item
         if (m_firstClickedItem == -1)
         {
            m_firstClickedItem = FocusedItemIndex;
         }
         FocusedItemIndex = index;

         int startItem = m_firstClickedItem;
         int endItem = index;

         if (startItem > endItem)
         {
            startItem = index;
            endItem = m_firstClickedItem;
         }

         for (int i = startItem; i <= endItem; i++)
         {
            SelectedItems.Add(i);
         } 
      }

      /// <summary>
      /// Scrolls the list so that item with the index "index" is among visible items.
      /// </summary>
      /// <param name="index">Index to check.</param>
      protected void EnsureItemVisible(int index)
      {
         // Scroll down so that item given as parameter is visible
         if (index < 0 || index > (ItemCount - 1))
            return;

         if (index < ScrollOffset)
         {
            SetScrollOffset(index);
         }
         else if (index > (ScrollOffset + VisibleRows - 1))
         {
            SetScrollOffset(index - VisibleRows + 1);
         }
      }

      /// <summary>
      /// Calculates the index of item at the specified coordinate. Based on item height.
      /// -1 if no item found.
      /// </summary>
      /// <param name="y">Y coordinate.</param>
      /// <returns>Index of the item at y.</returns>
      protected int GetItemIndexAt(int y)
      {
         // Calculate item index from point. Takes height and margins into account.
         int num = y / (ItemHeight + ScaledPadding);
         int item_top = num * (ItemHeight + ScaledPadding) + ScaledPadding;

         if (y >= item_top && y <= item_top + ItemHeight && 
            ScrollOffset + num < ItemCount)
         {
            return ScrollOffset + num;
         }
         return -1;
      }

      protected void SetFocusedItemIndex(int item)
      {
         if (ItemCount != 0 && item >= 0)
         {
            if (item > (ItemCount - 1))
               m_focusedItemIndex = ItemCount - 1;
            else
               m_focusedItemIndex = item;
         }
         else
         {
            m_focusedItemIndex = -1;
         }

         // Update view ScrollOffset according to focus point
         if (m_focusedItemIndex < this.ScrollOffset)
         {
            this.SetScrollOffset(m_focusedItemIndex);
         }
         else if (m_focusedItemIndex > (this.ScrollOffset + this.ChildControlVisibleRows - 1))
         {
            this.SetScrollOffset(m_focusedItemIndex - VisibleRows + 1);
         }
         UpdateAccessibleText();

         this.Invalidate();

         if (!this.Focused)
            this.Focus();

      }

      /// <summary>
      /// Scales with respect to current DPI.
      /// </summary>
      /// <param name="original">Original size.</param>
      /// <returns>Scaled size.</returns>
      protected int ScaleToDevice(int original)
      {
         if (!this.IsDesignerModeOn)
            return DpiHelper.ScaleX(original);
         return original;
      }


      /// <summary>
      /// Updates the control text read by screen readers
      /// to describe the items, selection and focus.
      /// </summary>
      protected virtual void UpdateAccessibleText()
      {
         if (!AccessibilityHelper.IsEnabled())
            return;

         string focused_text = string.Empty;

         ListViewItem item;

         if (this.VirtualMode)
         {
            if (FocusedItemIndex >= 0 && this.TryGetItem(this.FocusedItemIndex, out item))
            {
               focused_text = "(Focused) " + item.Text1;
               if (item.Text2.Length > 0)
               {
                  focused_text = focused_text + "\t" + item.Text2 + "\r\n";
               }
            }

         }
         else
         {
            for (int i = 0; i < this.Items.Count; ++i)
            {
               if (this.SelectedItems.Contains(i))
               {
                  focused_text = focused_text + "(Selected) ";
               }
               
               if (i == this.FocusedItemIndex)
               {
                  focused_text = focused_text + "(Focused) ";
               }
               
               if (!this.TryGetItem(i, out item))
               {
                  break;
               }
               focused_text = focused_text + item.Text1;
               if (item.Text2.Length > 0)
               {
                  focused_text = focused_text + '\t' + item.Text2;
               }
               focused_text = focused_text + "\r\n";
            }
         }

         if (this.Text != focused_text)
         {
            this.Text = focused_text;
         }
      }


      /// <summary>
      /// Whether the control key is pressed.
      /// </summary>
      /// <returns>True if the control key is pressed.</returns>
      private static bool IsCtrlPressed() { return (DeviceState.NativeMethods.GetKeyState((int)System.Windows.Forms.Keys.ControlKey) & 0x800) > 0; }

      /// <summary>
      /// Whether the shift key is pressed.
      /// </summary>
      /// <returns>True if the shift key is pressed.</returns>
      private static bool IsShiftPressed() { return (DeviceState.NativeMethods.GetKeyState((int)System.Windows.Forms.Keys.ShiftKey) & 0x800) > 0; }
      /// <summary>
      /// Handles event when scrollbar value changes.
      /// </summary>
      /// <param name="sender">The Control that sent the event.</param>
      /// <param name="e">Event arguments.</param>
      private void VScrollBar_ValueChanged(object sender, EventArgs e)
      {
         Invalidate();
      }

      void CustomListView_ListChanged(object sender, NotifyListChangedEventArgs e)
      {
         if (e.Action != NotifyListChangedAction.Move &&
            e.Action != NotifyListChangedAction.Replace)
         {
            UpdateScrollbar();
         }
         Invalidate();
         UpdateAccessibleText();
      }


      private void UpdateScrollbar()
      {
         VScrollBar.Visible = this.ItemCount > this.VisibleRows;
         VScrollBar.LargeChange = this.VisibleRows;
         VScrollBar.Maximum = Math.Max(this.ItemCount - 1, 0);
         if (!VScrollBar.Visible)
         {
            this.SetScrollOffset(0);
         }
         else
         {
            if (this.ScrollOffset > (this.ItemCount - this.VisibleRows))
            {
               this.SetScrollOffset(this.ItemCount - this.VisibleRows);
            }
         }
         // Are you under the index?
         if (FocusedItemIndex > (ItemCount - 1))
            FocusedItemIndex = ItemCount - 1;

         // Make sure cursor down does not result in multiselection
         if (this.Selectable)
         {
            SelectedItems.Clear();
         }

         Invalidate();
      }

      private bool ShowContextMenu(int x, int y)
      {
         if (m_contextMenu == null)
         {
            return false;
         }

         ShellApi.AppInfo rghinfo = new ShellApi.AppInfo();

         // Check if mouse has stayed down
         rghinfo.Size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(rghinfo);
         rghinfo.Handle = this.Handle;
         rghinfo.X = x;
         rghinfo.Y = y;
         rghinfo.Flags = 1;

         if (ShellApi.RecognizeGesture(rghinfo) == 1000)
         {
            m_contextMenu.Show(this, new Point(x, y));
            return true;
         }
         return false;
      }
   }
}
