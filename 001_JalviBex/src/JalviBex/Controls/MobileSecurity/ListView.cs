/*
 * A list control that paints its items as translucent rounded panels over a copy of its parent's
 * background image. RenderToBitmap draws the text pass first and then the focus outline. The text
 * pass first paints each visible row's backdrop. A selected row gets a solid rounded rectangle.
 * Any other row copies its slice from one of two control-sized cached bitmaps: one for enabled
 * rows and one dimmed. Recreate builds these cached bitmaps lazily by blending rounded rectangles
 * onto the parent image. Setters that change anything baked into them call ClearCache, so the next
 * render rebuilds them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using App.Rendering.Com;
using App.Rendering.Flags;
using NativeGdi = Devices.Gdi32;

namespace JalviBex.Controls.MobileSecurity
{
    /// <summary>
    /// A custom ListView used by MobileSecurity
    /// </summary>
    public class ListView : CustomListView
    {
        // Constants
        private const byte DEFAULT_OPACITY = 30;
        /// <summary>
        /// ScaleToDevice turns this into CornerEllipseWidth, so it sets how round the item and
        /// focus corners are.
        /// </summary>
        private const int MARGIN = 10;
        /// <summary>
        /// ScaleToDevice turns this into CornerEllipseHeight, the vertical rounding of item
        /// corners. It is not used for row spacing, which comes from ScaledPadding.
        /// </summary>
        private const int DISTANCE_BETWEEN_ITEMS = 10;
        /// <summary>
        /// ScaleToDevice turns this into FocusPenWidth, the width of the pen that outlines the
        /// focused item.
        /// </summary>
        private const int GAP = 2;
        private const int MAXIMUN_IMAGE_CONTEINER_OFFSET = 5;
        /// <summary>
        /// Passed to GetStockObject in DrawFocusRectangle, so the focus RoundRect draws only its
        /// outline and leaves the row's fill visible.
        /// </summary>
        private const int NULL_BRUSH = 5;

        // State variables
        bool disposed;

        // Colors used to determine the appearance of the list view
        Color selectedItemColor = Color.Blue;
        /// <summary>
        /// Fill of rows that are not selected. It is baked into the enabled cached bitmap, and
        /// DimUnselectedItemColor derives the dimmed cached bitmap from it.
        /// </summary>
        Color unselectedItemColor = Color.White;
        Color selectedTextColor = Color.White;
        Color unselectedTextColor = Color.Black;
        /// <summary>
        /// The two dimmed text colors replace the normal ones whenever either the item or the whole
        /// control is disabled.
        /// </summary>
        Color dimmedSelectedItemTextColor = Color.FromArgb(153, 153, 153);
        Color dimmedUnselectedItemTextColor = Color.FromArgb(70, 62, 63); 
        /// <summary>
        /// DrawFocusRectangle picks between these two by whether the focused index is in
        /// SelectedItems.
        /// </summary>
        Color selectedItemFocusRectangleColor = Color.Black;
        Color unselectedItemFocusRectangleColor = Color.Black;
        /// <summary>
        /// A percentage. Dimming subtracts 255 - (int)(255 * value / 100) from each channel, so the
        /// default 80 subtracts 51 (255 - 204).
        /// </summary>
        int disabledItemBrightness = 80;
        
        // Member variabled which cache the appearance at the time when it is time consuming to create
        Bitmap selectedItemsWithBackgroundGradient;
        /// <summary>
        /// The first cache holds backgrounds for enabled rows and this one for dimmed rows. Each is
        /// as wide as the control minus any visible vertical scroll bar and as tall as the control.
        /// </summary>
        Bitmap selectedItemsWithoutBackgroundGradient;
        /// <summary>
        /// Below 255, Recreate blends the row rectangles onto the parent image using this value. At
        /// 255 the rectangles are drawn straight onto the cached bitmap with no blending.
        /// </summary>
        byte opacity = 150;            
        /// <summary>
        /// The source rectangle used with this image is always Bounds or an offset of it, so the
        /// image must be in the parent's coordinates. RenderToBitmap draws nothing while it is
        /// null.
        /// </summary>
        Image parentBackgroundImage;

        // The fonts used to draw the text
        private Font bigFont;
        /// <summary>
        /// Draws the first text of two-text rows and the single text of image rows without a second
        /// text. The shared fontHeight is also measured with it.
        /// </summary>
        private Font boldFont;
        private Font smallFont;
        /// <summary>
        /// Draws the second text, and both texts of image rows that show two texts.
        /// </summary>
        private Font font;

        /// <summary>
        /// Height of "W" in boldFont. Zero means not yet measured, and RenderToBitmap then measures
        /// it on the back buffer.
        /// </summary>
        int fontHeight;

        #region Properties
        /// <summary>
        /// The opacity of the list items with the range of 0-255, where the smaller the value, the more transparent the appearance of the item will be
        /// </summary>
        public byte Opacity
        {
            // Opacity is baked into the cached row bitmaps, so they are dropped before the
            // repaint.
            set {
                opacity = value;
                ClearCache();
                Invalidate();
            }

            get { return opacity; }
        }

        /// <summary>
        /// The background image of the parent control. The Rectangle of the image should be same as the rectangle of the parent control.
        /// This is used to create the ListView's transparency effect
        /// </summary>       
        public Image ParentBackgroundImage
        {
            // Both cached bitmaps are copies of this image, so changing it drops them.
            set {
                parentBackgroundImage = value;
                ClearCache();
                Invalidate();
            }

            get { return parentBackgroundImage; }
        }

        /// <summary>
        /// A color of an unselected item is calculated by reducing this much amount of brightness from the UnselectedItemColor.
        /// The default value is 80 (%)
        /// </summary>
        public int DisabledItemBrightness
        {
            // Only the dimmed colors depend on this value. The cache is dropped and a repaint
            // requested only while the control itself is disabled.
            set {
                disabledItemBrightness = value;
                if (!Enabled)
                {
                    ClearCache();
                    Invalidate();
                }
            }
            get { return disabledItemBrightness; }
        }

        /// <summary>
        /// Color of a selected item in Mobile Security ListView. 
        /// </summary>
        public Color SelectedItemColor
        {
            set
            {
                // No ClearCache here, because selected rows are painted fresh on every render by
                // DrawSelectedItem(Graphics, Rectangle) and never come from the cache.
                selectedItemColor = value;
                Invalidate();
            }
            get { return selectedItemColor; }
        }

        /// <summary>
        /// The color of the ListView's items which are not selected.
        /// </summary>
        public Color UnselectedItemColor
        {
            set
            {
                // This color is baked into both cached bitmaps, the dimmed one through
                // DimUnselectedItemColor, so both are dropped.
                unselectedItemColor = value;
                ClearCache();
                Invalidate();
            }
            get { return unselectedItemColor; }
        }

        /// <summary>
        /// The color of the selected item's focus rectangle
        /// </summary>
        public Color SelectedItemFocusRectangleColor
        {
            set
            {
                // Setting the same color again does nothing, so no redundant repaint is requested.
                if (value != selectedItemFocusRectangleColor)
                {
                    selectedItemFocusRectangleColor = value;
                    Invalidate();
                }
            }
            get { return selectedItemFocusRectangleColor; }
        }

        /// <summary>
        /// The color of the unselected item's focus rectangle
        /// </summary>       
        public Color UnselectedItemFocusRectangleColor
        {
            set
            {
                if (value != unselectedItemFocusRectangleColor)
                {
                    unselectedItemFocusRectangleColor = value;
                    Invalidate();
                }
            }
            get { return unselectedItemFocusRectangleColor; }
        }

        /// <summary>
        /// Text color of the items of the ListView. Used to determine the text color(s) of an enabled ListView
        /// </summary>
        public Color UnselectedItemTextColor
        {
            set
            {
                // Text brushes are created from these colors on every DrawText call, so a repaint
                // is enough and no cache is touched.
                if (value != unselectedTextColor)
                {
                    unselectedTextColor = value;
                    Invalidate();
                }
            }
            get { return unselectedTextColor; }
        }

        /// <summary>
        /// Text color of the selected item of the ListView. Used to determine the text color of the selected item of the enabled ListView.
        /// </summary>
        public Color SelectedItemTextColor
        {
            set
            {
                if (value != selectedTextColor)
                {
                    selectedTextColor = value;
                    Invalidate();
                }
            }
            get { return selectedTextColor; }
        }

        /// <summary>
        /// Text color of the disabled selected item
        /// </summary>
        public Color DimmedSelectedItemTextColor
        {
            set
            {
                // The repaint happens only while the control is disabled. DrawText also uses this
                // color for individually disabled items in an enabled list.
                dimmedSelectedItemTextColor = value;
                if (!Enabled)
                {
                    Invalidate();
                }
            }

            get { return dimmedSelectedItemTextColor; }
        }

        /// <summary>
        /// Text color of the disabled unselected item
        /// </summary>
        public Color DimmedUnselectedItemTextColor
        {
            set
            {
                dimmedUnselectedItemTextColor = value;
                if (!Enabled)
                {
                    Invalidate();
                }
            }

            get { return dimmedUnselectedItemTextColor; }
        }

        /// <summary>
        /// The used to draw the text of the first line
        /// </summary>
        public Font BoldFont
        {
            get { return boldFont; }
            set {
                // A null value is ignored. fontHeight is measured again right away because the
                // vertical layout in DrawTwoLineText and DrawOneLineText depends on it. The
                // control does not dispose a font assigned here. Dispose releases only the two
                // fonts made in the constructor.
                if (value != null && !value.Equals(boldFont))
                {
                    boldFont = value;
                    using (Graphics graphics = CreateGraphics())
                    {
                        fontHeight = (int)graphics.MeasureString("W", boldFont).Height;
                    }
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Font used to draw the second line text.
        /// </summary>
        public override Font Font
        {
            set {
                // This setter does not forward to base.Font and the getter returns only the field.
                // fontHeight stays as it is because it is measured from boldFont.
                if (value != null && !value.Equals(font))
                {
                    font = value;
                    Invalidate();
                }
            }

            get { return font; }
        }
        
        /// <summary>
        /// Whether the list view should be displayed as enabled or disabled
        /// </summary>
        public new bool Enabled
        {
            // This is declared with new, so code holding a base-type reference sets base.Enabled
            // directly. That path skips the cache flush and the repaint. Both cached bitmaps are
            // dropped here, and then focus is taken if the control lacks it.
            set
            {
                base.Enabled = value;                
                ClearCache();
                Invalidate();
                if (!Focused)
                {
                    Focus();
                }
            }
            get { return base.Enabled; }
        }

        /// <summary>
        /// Defines how many pixels tall each item is.
        /// </summary>
        public override int ItemHeight
        {
            // Row positions inside the cached bitmaps depend on ItemHeight, so they are rebuilt.
            set
            {
                base.ItemHeight = value;
                ClearCache();
                Invalidate();
            }
            get { return base.ItemHeight; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The item type is fixed to TwoTextOneLine. Both fonts are copies of base.Font as it is at
        /// construction: a regular one for the second text and a bold one for the first.
        /// </summary>
        public ListView()
        {
            // Use fixed text item because of transparency issues
            this.ItemType = ItemType.TwoTextOneLine;

            smallFont = new Font(base.Font.Name, base.Font.Size, FontStyle.Regular);
            font = smallFont;
            bigFont = new Font(base.Font.Name, base.Font.Size, FontStyle.Bold);
            boldFont = bigFont;
        }

        /// <summary>
        /// The disposed flag keeps the fonts and caches from being released twice. base.Dispose
        /// runs in finally even if releasing them throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        ClearCache();

                        if (smallFont != null)
                        {
                            smallFont.Dispose();
                            smallFont = null;
                        }
                        if (bigFont != null)
                        {
                            bigFont.Dispose();
                            bigFont = null;
                        }
                    }
                    disposed = true;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Overridden methods
        /// <summary>
        /// Nothing is drawn in design mode or without a parent background image, because every row
        /// backdrop is cut from that image.
        /// </summary>
        protected override void RenderToBitmap(Bitmap backBuffer)
        {
            if (backBuffer == null || DesignMode || ParentBackgroundImage == null)
            {
                return;
            }

            using (Graphics graphics = Graphics.FromImage(backBuffer))
            {
                // Retrieve the font height used to draw the full text
                if (fontHeight == 0)
                {
                    // Measured here only when no BoldFont was ever assigned after creation, since
                    // that setter already fills it in.
                    fontHeight = (int)graphics.MeasureString("W", boldFont).Height;
                }

                // Text comes first because DrawText also paints each row's background. The focus
                // outline must come after it so that it is not overwritten.
                DrawText(graphics);
                DrawFocusRectangle(graphics);
            }

        }
        #endregion

        #region Private methods
        int CornerEllipseWidth
        {
            // Corner rounding scales with device DPI through ScaleToDevice, so it matches the
            // scaled padding.
            get { return ScaleToDevice(MARGIN); }
        }
        int CornerEllipseHeight
        {
            get { return ScaleToDevice(DISTANCE_BETWEEN_ITEMS); }
        }
        int FocusPenWidth
        {
            get { return ScaleToDevice(GAP); }
        }

        Bitmap SelectedItemWithBackgroundImage
        {
            get
            {
                // The cache is valid only if it matches the current content size. Showing or
                // hiding the scroll bar, or resizing, triggers a rebuild on the next access.
                int width = VScrollBar.Visible ? Width - VScrollBar.Width : Width;

                if (selectedItemsWithBackgroundGradient == null ||
                    selectedItemsWithBackgroundGradient.Width != width ||
                    selectedItemsWithBackgroundGradient.Height != Height)
                {
                    // Builds the enabled variant, with rows filled in UnselectedItemColor.
                    Recreate(ref selectedItemsWithBackgroundGradient, true);
                }

                return selectedItemsWithBackgroundGradient;
            }
        }

        Bitmap SelectedItemWithoutBackgroundImage
        {
            get
            {
                int width = VScrollBar.Visible ? Width - VScrollBar.Width : Width;

                if (selectedItemsWithoutBackgroundGradient == null ||
                    selectedItemsWithoutBackgroundGradient.Width != width ||
                    selectedItemsWithoutBackgroundGradient.Height != Height)
                {
                    // Builds the dimmed variant, with rows filled in the color returned by
                    // DimUnselectedItemColor.
                    Recreate(ref selectedItemsWithoutBackgroundGradient, false);
                }

                return selectedItemsWithoutBackgroundGradient;
            }
        }

        private void DrawSelectedItem(Graphics graphics, int itemIndex, bool drawBackgroundGradient)
        {
            // The row slot starts at (itemIndex - ScrollOffset) * (ItemHeight + ScaledPadding) and
            // includes the padding above the rounded rectangle. For example, with ItemHeight 40,
            // padding 4, index 5 and ScrollOffset 3, y = 2 * 44 = 88 and the height is 44.
            Rectangle selectedItemRectangle = new Rectangle(0, (itemIndex - ScrollOffset) * (ItemHeight + ScaledPadding),
                VScrollBar.Visible ? Width - VScrollBar.Width : Width, ItemHeight + ScaledPadding);

            // In a non-selectable list the focused item is shown as selected. DrawText applies the
            // same test when choosing the text brush.
            if ( (!Selectable && itemIndex == FocusedItemIndex ) || ( Selectable && SelectedItems.Contains(itemIndex) ) )
            {
                DrawSelectedItem(graphics, selectedItemRectangle);
            }
            else
            {
                // The source and destination rectangles are the same because the cached bitmap
                // lays out visible row k at the same position as the screen row k.
                graphics.DrawImage(drawBackgroundGradient ? SelectedItemWithBackgroundImage : SelectedItemWithoutBackgroundImage, selectedItemRectangle, selectedItemRectangle, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Both caches are disposed and set to null, so the next access through
        /// SelectedItemWithBackgroundImage or SelectedItemWithoutBackgroundImage rebuilds them at
        /// the current size.
        /// </summary>
        private void ClearCache()
        {
            if (selectedItemsWithBackgroundGradient != null)
            {
                selectedItemsWithBackgroundGradient.Dispose();
                selectedItemsWithBackgroundGradient = null;
            }
            if (selectedItemsWithoutBackgroundGradient != null)
            {
                selectedItemsWithoutBackgroundGradient.Dispose();
                selectedItemsWithoutBackgroundGradient = null;
            }
        }

        /// <summary>
        /// Recreates an item background bitmaps
        /// </summary>
        /// <param name="bitmap">Recreated background bitmap</param>
        /// <param name="drawBackgroundGradient">Indicates whether the background gradient should be drawn</param>
        private void Recreate(ref Bitmap bitmap, bool drawBackgroundGradient)
        {
            // Replaces the caller's field through ref. The old bitmap is disposed first so its
            // GDI+ memory is not held until finalization.
            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }

            // The same width rule as the cache properties, so the size check there passes after
            // the rebuild.
            bitmap = VScrollBar.Visible ? new Bitmap(Width - VScrollBar.Width, Height) : new Bitmap(Width, Height);

            Bitmap parentControlCopy = null;
            IntPtr bitmapHdc = IntPtr.Zero;
            IntPtr parentControlCopyHdc = IntPtr.Zero;
            Graphics bitmapGraphics = null;
            Graphics parentControlCopyGraphics = null;

            try
            {
                // Two identical copies of the parent region under the control. The rows are drawn
                // on one copy, which is then blended onto the other. Areas outside the rounded
                // rows are the same in both, so the blend leaves them unchanged.
                parentControlCopy = new Bitmap(bitmap.Width, bitmap.Height);
                bitmapGraphics = Graphics.FromImage(bitmap);
                parentControlCopyGraphics = Graphics.FromImage(parentControlCopy);

                bitmapGraphics.DrawImage(
                    ParentBackgroundImage, 0, 0,
                    Bounds, GraphicsUnit.Pixel);

                parentControlCopyGraphics.DrawImage(
                    ParentBackgroundImage, 0, 0,
                    Bounds, GraphicsUnit.Pixel);

                // GDI drawing and AlphaBlend need raw device contexts. Each one must be released
                // through ReleaseHdc before its Graphics is disposed, and the finally block does
                // that in order.
                bitmapHdc = bitmapGraphics.GetHdc();
                parentControlCopyHdc = parentControlCopyGraphics.GetHdc();

                
                // Below full opacity the rows are drawn on the copy and mixed in. At 255 they are
                // drawn straight onto the cached bitmap, so blending is skipped.
                if (opacity < 255)
                {
                    DrawIconsWithBackgroundTransparency(parentControlCopyHdc, drawBackgroundGradient);

                    // Mix the transparent background image and the background image of the parent
                    NativeGdi.Color4 blendFunction = new NativeGdi.Color4(0x00, 0x00, Opacity, 0x00);
                    NativeGdi.AlphaBlend(bitmapHdc, 0, 0, bitmap.Width, bitmap.Height,
                                    parentControlCopyHdc, 0, 0, parentControlCopy.Width, parentControlCopy.Height, blendFunction);
                }
                else
                {
                    // Fully opaque: the rows go directly onto the bitmap's own device context.
                    DrawIconsWithBackgroundTransparency(bitmapHdc, drawBackgroundGradient);
                }
            }
            finally
            {
                // Only the temporary copy and the Graphics objects are released. The rebuilt
                // bitmap stays in the caller's field as the new cache.
                if (parentControlCopyGraphics != null)
                {
                    if (parentControlCopyHdc != IntPtr.Zero)
                    {
                        parentControlCopyGraphics.ReleaseHdc(parentControlCopyHdc);
                        parentControlCopyHdc = IntPtr.Zero;
                    }
                    parentControlCopyGraphics.Dispose();
                    parentControlCopyGraphics = null;
                }
                if (parentControlCopy != null)
                {
                    parentControlCopy.Dispose();
                    parentControlCopy = null;
                }
                if (bitmapGraphics != null)
                {
                    if (bitmapHdc != IntPtr.Zero)
                    {
                        bitmapGraphics.ReleaseHdc(bitmapHdc);
                        bitmapHdc = IntPtr.Zero;
                    }
                    bitmapGraphics.Dispose();
                    bitmapGraphics = null;
                }
            }
        }

        /// <summary>
        /// Draws a selected row without the cache. First it paints the parent background under the
        /// whole slot, taken from the parent image at Bounds plus the slot offset. Then it draws an
        /// opaque rounded rectangle inset by ScaledPadding.
        /// </summary>
        private void DrawSelectedItem(Graphics graphics, Rectangle rectangle)
        {
            if (graphics == null)
            {
                return;
            }
            
            IntPtr previousPen = IntPtr.Zero;
            IntPtr previousBrush = IntPtr.Zero;
            IntPtr hdc = IntPtr.Zero;
            try
            {
                // Draw background image
                graphics.DrawImage(
                    ParentBackgroundImage, rectangle,
                    new Rectangle(Bounds.Left + rectangle.Left, Bounds.Top + rectangle.Top, rectangle.Width, rectangle.Height),
                    GraphicsUnit.Pixel);

                // Select gdi object to draw selected item
                hdc = graphics.GetHdc();
                // The pen and the brush share SelectedItemColor, so the RoundRect border blends
                // into its fill.
                IntPtr penTobeSelected = NativeGdi.CreatePen(0, 1, DpiHelper.ToColorRef(SelectedItemColor));
                previousPen = NativeGdi.SelectObject(hdc, penTobeSelected);

                IntPtr brushTobeSelected = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(SelectedItemColor));
                previousBrush = NativeGdi.SelectObject(hdc, brushTobeSelected);                

                // Draw selecetd item background
                NativeGdi.RoundRect(hdc, rectangle.Left + ScaledPadding, rectangle.Top + ScaledPadding,
                    rectangle.Left + ScaledPadding + ContentWidth, rectangle.Top + ScaledPadding + ItemHeight,
                    CornerEllipseWidth, CornerEllipseHeight);   
            }
            finally 
            {
                if (hdc != IntPtr.Zero)
                {                    
                    // Selecting the previous object back returns the pen or brush created above.
                    // That object is then deleted before the device context is released.
                    NativeGdi.DeleteObject(NativeGdi.SelectObject(hdc, previousPen));
                    NativeGdi.DeleteObject(NativeGdi.SelectObject(hdc, previousBrush));
                    graphics.ReleaseHdc(hdc);
                    hdc = IntPtr.Zero;                 
                }
            }
        }

        /// <summary>
        /// Fills the given device context with one rounded rectangle per visible row, in the
        /// enabled or the dimmed color. The caller owns the device context and releases it, which
        /// is why the finally block only restores and deletes the pen and the brush.
        /// </summary>
        private void DrawIconsWithBackgroundTransparency(IntPtr hdc, bool drawBackgroundGradient)
        {
            IntPtr previousPen = IntPtr.Zero;
            IntPtr previousBrush = IntPtr.Zero;

            // For example, white (255, 255, 255) at brightness 80 becomes (204, 204, 204) when
            // drawing the dimmed variant.
            Color backgroundColor = drawBackgroundGradient ? UnselectedItemColor : DimUnselectedItemColor(UnselectedItemColor, DisabledItemBrightness);
            try
            {
                // Draw the background for the items.
                // Note, the item background is drawn here because background drawing is very time consuming.
                Point position = new Point(ScaledPadding, ScaledPadding);

                IntPtr penTobeSelected = NativeGdi.CreatePen(0, 1, DpiHelper.ToColorRef(backgroundColor));
                previousPen = NativeGdi.SelectObject(hdc, penTobeSelected);

                IntPtr brushTobeSelected = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(backgroundColor));
                previousBrush = NativeGdi.SelectObject(hdc, brushTobeSelected);                
                
                // Rows start at ScaledPadding and step by ItemHeight + ScaledPadding. With
                // ItemHeight 40 and padding 4 the tops are 4, 48, 92 and so on. DrawSelectedItem
                // relies on this layout when it copies slices.
                for (int idx = 0; idx < ChildControlVisibleRows; idx++)
                {
                    NativeGdi.RoundRect(
                        hdc,
                        position.X, position.Y,
                        position.X + ContentWidth, position.Y + ItemHeight,
                        CornerEllipseWidth, CornerEllipseHeight);

                    position.Y += ItemHeight + ScaledPadding;
                }
            }
            finally
            {
                if (hdc != IntPtr.Zero)
                {   
                    NativeGdi.DeleteObject(NativeGdi.SelectObject(hdc, previousPen));
                    NativeGdi.DeleteObject(NativeGdi.SelectObject(hdc, previousBrush));
                }
            }
        }

        /// <summary>
        /// Walks the visible indexes from ScrollOffset through LastVisibleIndex inclusive. For each
        /// row it paints the backdrop and then the text, keeping itemTopAnchorY at the top of the
        /// row's rounded rectangle. The four brushes are created once per call and released in
        /// finally, even on the early return.
        /// </summary>
        private void DrawText(Graphics backBufferGraphics)
        {
            Brush normalForeBrush = null;
            Brush selectedForBrush = null;
            Brush dimmedNormalForeBrush = null;
            Brush dimmedSelectedForeBrush = null;
            Brush brushToUse = null;
            try
            {
                normalForeBrush = new SolidBrush(UnselectedItemTextColor); 
                selectedForBrush = new SolidBrush(SelectedItemTextColor);
                dimmedNormalForeBrush = new SolidBrush(DimmedUnselectedItemTextColor);
                dimmedSelectedForeBrush = new SolidBrush(DimmedSelectedItemTextColor);

                int itemTopAnchorY = ScaledPadding;
                for (int itemIndex = ScrollOffset; itemIndex <= LastVisibleIndex; itemIndex++)
                {
                    ListViewItem listViewItem;
                    if (!TryGetItem(itemIndex, out listViewItem))
                    {
                        // Stop if we can not retrieve the item at the specific location
                        return;
                    }

                    // The item's and the control's enabled states together pick the enabled or the
                    // dimmed cached backdrop for rows that are not selected.
                    DrawSelectedItem(backBufferGraphics, itemIndex, listViewItem.Enabled && Enabled);

                    // Check enabled state of the item to determine with biush should be used to draw the item
                    if ((Selectable && SelectedItems.Contains(itemIndex)) || (!Selectable && FocusedItemIndex == itemIndex))
                    {
                        // A row counts as selected by the same rule as in DrawSelectedItem. A
                        // disabled item, or a disabled control, switches to the dimmed variant of
                        // the chosen color.
                        brushToUse = listViewItem.Enabled && Enabled ? selectedForBrush : dimmedSelectedForeBrush;
                    }
                    else
                    {
                        brushToUse = listViewItem.Enabled && Enabled ? normalForeBrush : dimmedNormalForeBrush;
                    }          

                    // TwoTextTwoLine puts the second text under the first, while TwoTextOneLine
                    // right-aligns it on the same line. The image types draw nothing when the item
                    // has no image, leaving only the backdrop.
                    if (ItemType == ItemType.TwoTextTwoLine)
                    {
                        DrawTwoLineText(itemTopAnchorY, listViewItem.Text1, listViewItem.Text2, backBufferGraphics, brushToUse, true);
                    }
                    else if (ItemType == ItemType.TwoTextOneLine)
                    {
                        DrawTwoLineText(itemTopAnchorY, listViewItem.Text1, listViewItem.Text2, backBufferGraphics, brushToUse, false);
                    }
                    else if (ItemType == ItemType.ImageAndText && listViewItem.Image != null)
                    {
                        DrawOneLineText(itemTopAnchorY, listViewItem.Image, listViewItem.Text1, null, backBufferGraphics, brushToUse, false);
                    }
                    else if (ItemType == ItemType.ImageAndTwoText && listViewItem.Image != null)
                    {
                        DrawOneLineText(itemTopAnchorY, listViewItem.Image, listViewItem.Text1, listViewItem.Text2, backBufferGraphics, brushToUse, true);
                    }
                    
                    // Advances by one row slot, matching the layout in the cached bitmaps.
                    itemTopAnchorY += (ItemHeight + ScaledPadding);
                }

                // If the last item does not cover the remaining parts of the ListView, cover it with the background image
                itemTopAnchorY -= ScaledPadding;
                // The trailing padding is removed so the fill starts right below the last rounded
                // rectangle. For example, with three rows, ItemHeight 40 and padding 4, the anchor
                // goes from 4 to 136 and back to 132. With a Height of 200 the area from 132 down,
                // 68 pixels tall, gets the parent background. An early return from the loop skips
                // this fill.
                if (itemTopAnchorY < Height)
                {
                    Rectangle bounds = Bounds;
                    // The source is taken from the parent image at this control's offset, and the
                    // width again leaves out the scroll bar.
                    Rectangle reservedRectangleParent = new Rectangle(bounds.Left, bounds.Top + itemTopAnchorY, VScrollBar.Visible ? Width - VScrollBar.Width : Width, Height - itemTopAnchorY);
                    backBufferGraphics.DrawImage(ParentBackgroundImage, 0, itemTopAnchorY, reservedRectangleParent, GraphicsUnit.Pixel);
                }
            }
            finally
            {
                if (normalForeBrush != null)
                {
                    normalForeBrush.Dispose();
                }
                if (selectedForBrush != null)
                {
                    selectedForBrush.Dispose();
                }
                if (dimmedNormalForeBrush != null)
                {
                    dimmedNormalForeBrush.Dispose();
                }
                if (dimmedSelectedForeBrush != null)
                {
                    dimmedSelectedForeBrush.Dispose();
                }                
            }            
        }

        /// <summary>
        /// The text starts at three paddings from the left. When the second text goes under the
        /// first, the first line begins fontHeight above the row's middle so the pair is centered.
        /// Otherwise the single line is centered. For example, with ItemHeight 40 and fontHeight 16
        /// that gives top + 4 or top + 12.
        /// </summary>
        private void DrawTwoLineText(int itemTopPosition, string firstLineText, string secondLineText,
            Graphics backBufferGraphics, Brush brushToUse, bool drawSecondTextInSameLine)
        {
            Point textPosition = new Point();
            textPosition.X = ScaledPadding * 3;
            textPosition.Y = drawSecondTextInSameLine 
                ? itemTopPosition + ( ItemHeight / 2 - fontHeight ) 
                : itemTopPosition + ( ItemHeight / 2  - fontHeight / 2 ); // Top position of the line

            SizeF firstTextSizef = backBufferGraphics.MeasureString(firstLineText, boldFont);
            float firstTextLength = firstTextSizef.Width;

            SizeF secondTextSizef = backBufferGraphics.MeasureString(secondLineText, font);
            float secondTextLength = secondTextSizef.Width;
            // The room for text inside the rounded rectangle: ContentWidth minus four paddings.
            int maximumTextRenderWidth = ContentWidth - 4 * ScaledPadding;

            // If we have two texts, and they do not fit into one line together, then we rendering each with a different font type
            if (!drawSecondTextInSameLine && secondLineText.Length > 0 && (firstTextLength + secondTextLength) > maximumTextRenderWidth)
            {
                // Two texts on one line that do not fit together each get half the room. For
                // example, with ContentWidth 200 and padding 4 the room is 184. Texts measuring
                // 120 and 90 (210 in total) are then each limited to 92.
                maximumTextRenderWidth = maximumTextRenderWidth / 2;
            }

            // Only a text wider than the limit goes through DpiHelper.GetText with that limit. A
            // shorter one is drawn as it is.
            string text = firstTextLength > maximumTextRenderWidth ? DpiHelper.GetText(backBufferGraphics, firstLineText, boldFont, maximumTextRenderWidth)
                                                            : firstLineText;

            backBufferGraphics.DrawString(text, boldFont, brushToUse, textPosition.X, textPosition.Y);

            // An empty second text ends the row after the first text.
            if (secondLineText.Length == 0)
            {
                return;
            }
            text = secondTextLength > maximumTextRenderWidth ? DpiHelper.GetText(backBufferGraphics, secondLineText, font, maximumTextRenderWidth) :
                                                               secondLineText;

            if (drawSecondTextInSameLine)
            {
                // The second line is placed fontHeight lower, measured from the bold font.
                textPosition.Y += fontHeight;
            }
            else
            {
                // Right-aligns the second text so it ends one padding before ContentWidth. It is
                // measured again because it may have been shortened.
                textPosition.X = ContentWidth - ScaledPadding - (int)backBufferGraphics.MeasureString(text, font).Width;
            }

            backBufferGraphics.DrawString(text, font, brushToUse, textPosition.X, textPosition.Y);
        }

        /// <summary>
        /// Draws an icon centered vertically at three paddings from the left, and the text one
        /// padding after it. When twoLineText is false only the first text is drawn, in bold. When
        /// it is true both texts share one line in the regular font, with the second right-aligned.
        /// </summary>
        private void DrawOneLineText(int itemTopPosition, Bitmap iconImage, string firstLineText, string secondLineText,
            Graphics backBufferGraphics, Brush brushToUse, bool twoLineText)
        {
            Point textPosition = new Point();
            textPosition.X = ScaledPadding * 3;
            // Centers the icon in the row: the row's middle minus half the icon height.
            textPosition.Y = itemTopPosition + ItemHeight / 2 - iconImage.Size.Height / 2; // Top position of the line

            // First draw the icon
            DrawGraphicsOnItem(iconImage, backBufferGraphics, textPosition);

            // Then draw the text
            textPosition.X = textPosition.X + ( iconImage.Size.Width + ScaledPadding );
            textPosition.Y = itemTopPosition + ( ItemHeight / 2  - fontHeight / 2 ); // Top position of the line

            // Room after the icon: ContentWidth minus five paddings minus the icon width.
            int widthForText = ContentWidth - 5 * ScaledPadding - iconImage.Size.Width;

            if (!twoLineText)
            {
                // If we have one line text, we draw it while the area for the second line text is empty
                string text = DpiHelper.GetText(backBufferGraphics, firstLineText, boldFont, widthForText);
                // The first text always passes through DpiHelper.GetText here, even if it would
                // fit.
                backBufferGraphics.DrawString(text, boldFont, brushToUse, textPosition.X, textPosition.Y);
            }
            else
            {
                // Both texts are measured with the regular font here, unlike DrawTwoLineText,
                // which measures the first with the bold font.
                float firstCharSize = backBufferGraphics.MeasureString(firstLineText, font).Width;
                float secondCharSize = backBufferGraphics.MeasureString(secondLineText, font).Width;

                // One more device-scaled pixel is held back before fitting the two texts.
                widthForText -= ScaleToDevice(1);

                // Both strings does not fit into the same line
                if (secondLineText.Length > 0 && (firstCharSize + secondCharSize) > widthForText)
                {
                    // If the texts do not fit side by side, each gets half the width, as in
                    // DrawTwoLineText.
                    widthForText = widthForText / 2;
                }

                string text = firstCharSize > widthForText ?
                    DpiHelper.GetText(backBufferGraphics, firstLineText,font, widthForText) : 
                    firstLineText;

                backBufferGraphics.DrawString(text, font, brushToUse, textPosition.X, textPosition.Y);

                if (secondLineText.Length> 0)
                {
                    text = secondCharSize > widthForText ?
                        DpiHelper.GetText(backBufferGraphics, secondLineText, font, widthForText) :
                        secondLineText;
                    // Right-aligned against ContentWidth minus one padding, using the width of the
                    // text as it will be drawn.
                    textPosition.X = ContentWidth - ScaledPadding - (int)backBufferGraphics.MeasureString(text, font).Width;                    
                    backBufferGraphics.DrawString(text, font, brushToUse, textPosition.X, textPosition.Y);
                }
            }
        }

        /// <summary>
        /// Outlines the focused row with a rounded, unfilled rectangle at the same position as its
        /// backdrop. It does nothing when the focused index is scrolled out of view.
        /// </summary>
        private void DrawFocusRectangle(Graphics graphics)
        {
            if (FocusedItemIndex < ScrollOffset || FocusedItemIndex > LastVisibleIndex)
            {
                return;
            }

            IntPtr previousBrush = IntPtr.Zero;
            IntPtr previousPen = IntPtr.Zero;
            IntPtr hdc = IntPtr.Zero;

            Color focusRectangleColor = UnselectedItemFocusRectangleColor;
            if (SelectedItems.Contains(FocusedItemIndex))
            {
                focusRectangleColor = SelectedItemFocusRectangleColor;
            }

            try
            {
                hdc = graphics.GetHdc();

                // The same row top as in the cache layout. For example, focus at index 4,
                // ScrollOffset 2, ItemHeight 40 and padding 4 gives 2 * 44 + 4 = 92.
                int itemTopPosition = (FocusedItemIndex - ScrollOffset) * (ItemHeight + ScaledPadding) + ScaledPadding;
                int itemLeftPosition = ScaledPadding;


                // The brush is a stock object, and only the pen is created here.
                IntPtr brushTobeSelected = NativeGdi.GetStockObject(NULL_BRUSH);
                IntPtr penTobeSelected = NativeGdi.CreatePen(0, FocusPenWidth, DpiHelper.ToColorRef(focusRectangleColor));

                previousBrush = NativeGdi.SelectObject(hdc, brushTobeSelected);
                previousPen = NativeGdi.SelectObject(hdc, penTobeSelected);                

                // Draw focus rectangle around the item
                NativeGdi.RoundRect(hdc, itemLeftPosition, itemTopPosition, ( itemLeftPosition + ContentWidth ), ( itemTopPosition + ItemHeight ), 
                    CornerEllipseWidth, CornerEllipseHeight);                               
            }
            finally
            {
                if (hdc != IntPtr.Zero)
                {
                    // Restoring the old objects returns the brush and the pen selected above,
                    // which are then deleted before the device context is released.
                    NativeGdi.DeleteObject(NativeGdi.SelectObject(hdc, previousBrush));
                    NativeGdi.DeleteObject(NativeGdi.SelectObject(hdc, previousPen));

                    graphics.ReleaseHdc(hdc);
                    hdc = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Only the control's own disabled state dims the icon. A dimmed copy is made so the
        /// caller's bitmap is never changed, and that copy is disposed after drawing.
        /// </summary>
        private void DrawGraphicsOnItem(Bitmap iconImage, Graphics backBufferGraphics, Point textPosition)
        {
            Bitmap iconImageToDraw;
            if (Enabled)
            {
                iconImageToDraw = iconImage;
            }
            else
            {
                iconImageToDraw = new Bitmap(iconImage);
                DimImage(iconImageToDraw, DisabledItemBrightness);
            }

            Rectangle iconPosition = new Rectangle(textPosition.X, textPosition.Y, iconImageToDraw.Width, iconImageToDraw.Height);

            // The bottom-right pixel sets the transparent color. Every pixel of exactly that color
            // is left out when drawing.
            Color color = iconImageToDraw.GetPixel(iconImageToDraw.Width - 1, iconImageToDraw.Height - 1);
            var attributes = new ImageAttributes();
            attributes.SetColorKey(color, color);
            backBufferGraphics.DrawImage(iconImageToDraw, iconPosition, 0, 0, iconImageToDraw.Width, iconImageToDraw.Height, GraphicsUnit.Pixel, attributes);
            if (iconImageToDraw != iconImage)
            {
                iconImageToDraw.Dispose();
            }
        }

        #region Helper methods

        /// <summary>
        /// Locks the bitmap as 24-bit BGR and subtracts the same amount from every color byte,
        /// clamping to 0 to 255. The stride padding at the end of each row is skipped. A null
        /// bitmap is ignored.
        /// </summary>
        unsafe static internal void DimImage(Bitmap bitmap, int brightness)
        {
            if (bitmap == null)
            {
                return;
            }

            // Brightness 80 subtracts 51 and 100 subtracts nothing. Values above 100 give a
            // negative difference, which brightens, and the clamp stops at 255.
            int colorDiff = 255 - (int)(255 * (brightness / 100.0));

            BitmapData data = null;
            try
            {
                data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                byte* pixels = (byte*)data.Scan0.ToPointer();

                // Number of elements to skip in order to go from one row to the next
                int offset = data.Stride - bitmap.Width * 3 /* BGR */;

                // Row width in bytes, three per pixel. For example, a width of 5 gives 15 bytes.
                // With a stride of 16, the last byte of each row is skipped.
                int width = bitmap.Width * 3;

                int originalColor = 0;
                for (int y = 0; y < bitmap.Height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        originalColor = *(pixels) - colorDiff;

                        if (originalColor < 0)
                        {
                            originalColor = 0;
                        }
                        if (originalColor > 255)
                        {
                            originalColor = 255;
                        }
                        *(pixels) = (byte)originalColor;
                        ++pixels;
                    }
                    pixels += offset;
                }

            }
            finally
            {
                // Unlocking in finally writes the changed pixels back and releases the lock even
                // if the loop throws.
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Uses the same subtraction as DimImage but clamps only at 0. The result is always opaque,
        /// because Color.FromArgb with three values ignores the input's alpha.
        /// </summary>
        static private Color DimUnselectedItemColor(Color currentColor, int brightness)
        {
            int colorDiff = 255 - (int)(255 * (brightness / 100.0));

            int red = currentColor.R - colorDiff;
            int green = currentColor.G - colorDiff;
            int blue = currentColor.B - colorDiff;

            if (red < 0)
            {
                red = 0;
            }
            if (green < 0)
            {
                green = 0;
            }
            if (blue < 0)
            {
                blue = 0;
            }

            return Color.FromArgb(red, green, blue);
        }
        #endregion
        #endregion
    }
}
