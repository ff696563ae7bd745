/*
 * Renders a horizontal strip of carousel items into a caller-supplied image. DrawCarousel first
 * copies the part of the parent background that lies under the carousel. It then draws the current
 * item with the selected or unselected look and walks outward in both directions, drawing
 * neighbours until they leave the visible width. GDI pens and brushes are created lazily at the
 * start of each DrawCarousel and cached in IntPtr fields. Property setters delete the affected
 * handles, so the next draw rebuilds them from the new values. Dispose or the finalizer deletes
 * every cached handle once.
 */
using System;
using System.Drawing;
using App.Rendering.Com;
using App.Rendering.Flags;
using NativeGdi = Devices.Gdi32;

namespace JalviBex.Controls
{
	/// <summary>
	/// Paints carousel items in a bitmap
	/// </summary>
	public class CarouselPainter : IDisposable
	{

		#region Private Fields

		/// <summary>
		/// Base corner size of the rounded item rectangle in unscaled pixels; CornerWidth and
		/// CornerHeight scale it through DpiHelper before it reaches RoundRect.
		/// </summary>
		private const int CORNER_WIDTH = 5;
		private const int CORNER_HEIGHT = 5;

		/// <summary>
		/// Owning menu. It supplies the item list, its bounds and size, its parent, and the
		/// NextItemIndex stepping used while painting neighbours.
		/// </summary>
		private CarouselMenu carouselMenu;
        private int itemSpacing;
        private int disabledItemBrightness;
        private int opacity;        
		private int unselectedItemBorderWidth;
		private int selectedItemBorderWidth;
		private Size itemSize;
		private Font font;
		private Image parentControlBackgroundImage;
        /// <summary>
        /// Blend parameters for AlphaBlend. CreateHandles rebuilds this from opacity each time it
        /// runs below full opacity, and only CreateTransparentBrush reads it.
        /// </summary>
        private NativeGdi.Color4 blendFunction;

		private Color selectedItemBackgroundColor;
		private Color unselectedItemBackgroundColor;
		private Color selectedItemBorderColor;
		private Color selectedItemTextColor;
		private Color unselectedItemBorderColor;
		private Color unselectedItemTextColor;
        private Color dimmedSelectedItemTextColor;
        private Color dimmedUnselectedItemTextColor;

		/// <summary>
		/// Cached GDI handles. IntPtr.Zero means "not created yet": CreateHandles and CreatePens
		/// test for it before creating, and each Release method restores it after DeleteObject.
		/// </summary>
		private IntPtr selectedItemBorderPen = IntPtr.Zero;
		private IntPtr unselectedItemBorderPen = IntPtr.Zero;
		private IntPtr selectedItemBrush = IntPtr.Zero;
		private IntPtr disabledSelectedItemBrush = IntPtr.Zero;
		private IntPtr unselectedItemBrush = IntPtr.Zero;
		private IntPtr disabledUnselectedItemBrush = IntPtr.Zero;

		/// <summary>
		/// Set by the first ReleaseResources, so a later Dispose or the finalizer does not delete
		/// the handles a second time.
		/// </summary>
		private bool disposed;

		#endregion

		#region Public Properties
		
		public Font Font
		{
			get { return font; }
			set { font = value; }
		}

		public int Opacity
		{
			get { return opacity; }
			// Opacity is only used to build the unselected brushes, so those are the only ones
			// dropped here.
			set { opacity = value; ReleaseUnselectedHandles(); }
		}

		public int DisabledItemBrightness
		{
			get { return disabledItemBrightness; }
			// Darkening feeds the disabled brush of both the selected and the unselected sets, so
			// both sets are dropped.
			set { disabledItemBrightness = value; ReleaseSelectedHandles(); ReleaseUnselectedHandles(); }
		}

		public int SelectedItemBorderWidth
		{
			get { return selectedItemBorderWidth; }
			set { selectedItemBorderWidth = value; ReleaseSelectedBorderHandle(); }
		}

		public Color SelectedItemBackgroundColor
		{
			get { return selectedItemBackgroundColor; }
			// ReleaseSelectedHandles deletes only the two selected brushes; the selected border
			// pen is kept because its color and width are unchanged.
			set { selectedItemBackgroundColor = value; ReleaseSelectedHandles(); }
		}

		public Color SelectedItemBorderColor
		{
			get { return selectedItemBorderColor; }
			set { selectedItemBorderColor = value; ReleaseSelectedBorderHandle(); }
		}

		public int UnselectedItemBorderWidth
		{
			get { return unselectedItemBorderWidth; }
			set { unselectedItemBorderWidth = value; ReleaseUnselectedBorderHandle(); }
		}

		/// <summary>
		/// Text colors are read directly at draw time and own no GDI handle, so their setters
		/// release nothing.
		/// </summary>
		public Color SelectedItemTextColor
		{
			get { return selectedItemTextColor; }
			set { selectedItemTextColor = value; }
		}

		public Color DimmedSelectedItemTextColor
		{
			get { return dimmedSelectedItemTextColor; }
			set { dimmedSelectedItemTextColor = value; }
		}

		public Color UnselectedItemBackgroundColor
		{
			get { return unselectedItemBackgroundColor; }
			set { unselectedItemBackgroundColor = value; ReleaseUnselectedHandles(); }
		}

		public Color UnselectedItemBorderColor
		{
			get { return unselectedItemBorderColor; }
			set { unselectedItemBorderColor = value; ReleaseUnselectedBorderHandle(); }
		}

		public Color UnselectedItemTextColor
		{
			get { return unselectedItemTextColor; }
			set { unselectedItemTextColor = value; }
		}

		public Color DimmedUnselectedItemTextColor
		{
			get { return dimmedUnselectedItemTextColor; }
			set { dimmedUnselectedItemTextColor = value; }
		}

		/// <summary>
		/// Below full opacity the unselected pattern brushes are cut from this image, so replacing
		/// it drops them.
		/// </summary>
		public Image ParentControlBackgroundImage
		{
			get { return parentControlBackgroundImage; }
			set { parentControlBackgroundImage = value; ReleaseUnselectedHandles(); }
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// Recomputed on every read rather than cached.
		/// </summary>
		private static int CornerWidth
		{
			get { return DpiHelper.ScaleX(CORNER_WIDTH); }
		}

		private static int CornerHeight
		{
			get { return DpiHelper.ScaleY(CORNER_HEIGHT); }
		}

		#endregion

		#region Constructor / Destructor

		public CarouselPainter( CarouselMenu parent )
		{
			carouselMenu = parent;
		}

		~CarouselPainter()
		{
			// The finalizer still deletes the native handles, because they are not managed objects
			// the runtime would free.
			ReleaseResources(false);
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			ReleaseResources(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void ReleaseResources(bool disposing)
		{
			// All four release methods tolerate handles that were never created, so this is
			// correct even if nothing was ever drawn.
			if ( !disposed )
			{
				ReleaseSelectedHandles();
				ReleaseUnselectedHandles();
				ReleaseSelectedBorderHandle();
				ReleaseUnselectedBorderHandle();
				disposed = true;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Stores the item layout and drops the unselected item brushes so they are recreated.
		/// </summary>
		/// <param name="itemSpacing">Space between carousel items</param>
		/// <param name="itemSize">Size of one carousel item. Width should be one third of the screen width.</param>
		internal void SetItemSize( int itemSpacing, Size itemSize ) 
		{
			this.itemSpacing = itemSpacing;
			this.itemSize = itemSize;
			// Below full opacity the unselected pattern brushes are built at the carousel's size,
			// so a layout change forces a rebuild on the next draw.
			ReleaseUnselectedHandles();
		}

		/// <summary>
		/// Paints the carousel items on the given bitmap over the parent control background.
		/// </summary>
		/// <param name="bitmap">Bitmap to paint on.</param>
		/// <param name="selectedItem">Whether the current item is drawn as selected.</param>
		/// <param name="currentItem">Index of the current item.</param>
		/// <param name="itemX">Horisontal coordinate of the current item.</param>
		internal void DrawCarousel( Image bitmap, bool selectedItem, int currentItem, int itemX )
		{

			// If no background image is given (we are probably on first paint operation), 
			// just draw a blank one the size of the parent control.
			if (parentControlBackgroundImage == null)
			{	
				// The fallback image is kept in the field, so later draws reuse it until
				// ParentControlBackgroundImage is set. Setting it through the property also drops
				// the unselected brushes.
				parentControlBackgroundImage = new Bitmap( carouselMenu.Parent.Width, carouselMenu.Parent.Height );
				using ( Graphics tempBackground = Graphics.FromImage(parentControlBackgroundImage) )
				{
                    tempBackground.Clear(carouselMenu.Parent.BackColor );
				}
			}

            // The handles must exist before any DrawCarouselItem call, because those calls select
            // the cached brush and pen fields into the device context.
            CreateHandles();
            CreatePens();

			using ( Graphics paintTarget = Graphics.FromImage(bitmap) )
			{
				// Copy the part of the parent background that lies under the carousel.
				paintTarget.DrawImage( parentControlBackgroundImage, 0, 0, carouselMenu.Bounds, GraphicsUnit.Pixel);
				// With no items only the background is drawn; otherwise currentItem must be a
				// valid index into CarouselItems.
				if ( carouselMenu.CarouselItems.Count != 0 )
				{
					if ( selectedItem )
					{
                        // A disabled current item keeps the normal border pen but uses the dimmed
                        // text color and the darkened brush.
                        if (carouselMenu.CarouselItems[currentItem].Enabled)
                        {
                            DrawCarouselItem(paintTarget, carouselMenu.CarouselItems[currentItem], itemX, 
							    selectedItemTextColor, selectedItemBrush, selectedItemBorderPen);                                
                        }
                        else
                        {
                            DrawCarouselItem(paintTarget, carouselMenu.CarouselItems[currentItem], itemX, 
                                dimmedSelectedItemTextColor, disabledSelectedItemBrush, selectedItemBorderPen);
                        }						
					}
					else
					{
                        if (carouselMenu.CarouselItems[currentItem].Enabled)
                        {
                            DrawCarouselItem(paintTarget, carouselMenu.CarouselItems[currentItem], itemX,
							    unselectedItemTextColor, unselectedItemBrush, unselectedItemBorderPen);
                        }
                        else
                        {
                            DrawCarouselItem(paintTarget, carouselMenu.CarouselItems[currentItem], itemX,
							    dimmedUnselectedItemTextColor, disabledUnselectedItemBrush, unselectedItemBorderPen);
                        }
					}

					// Draw surrounding items
					DrawCarouselItem(paintTarget, itemX+ (itemSize.Width + itemSpacing), 
						carouselMenu.NextItemIndex(currentItem,1), 1);
					// Neighbours start one item width plus spacing to each side of the current
					// item. The right series steps by +1 and the left series by -1, each until it
					// leaves the carousel width.
					DrawCarouselItem(paintTarget, itemX- itemSize.Width - itemSpacing, 
						carouselMenu.NextItemIndex(currentItem,-1), -1);
				}
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Paints carousel items to the given graphics.
		/// </summary>
		/// <param name="target">Graphics to paint on.</param>
        /// <param name="item">Carousel item to be painted.</param>
        /// <param name="itemX">Horisontal coordinate to paint on.</param>
        /// <param name="textColor">Color of the text</param>
        /// <param name="backgroundBrush">Background brush</param>
        /// <param name="borderPen">Border pen</param>
		private void DrawCarouselItem( Graphics target, CarouselItem item, int itemX, 
			Color textColor, IntPtr backgroundBrush, IntPtr borderPen )
        {
            // Handles start at zero and the Graphics at null, so the finally block can tell
            // exactly which resources were acquired before any failure.
            IntPtr itemBuffer            = System.IntPtr.Zero;
            IntPtr oldPen                = System.IntPtr.Zero;
            IntPtr oldBrush              = System.IntPtr.Zero;
            Graphics itemBufferGraphics  = null;
            IntPtr targetHandle          = System.IntPtr.Zero;
			SizeF textSize;
			Point iconPosition;
			Rectangle textArea = new Rectangle();
			StringFormat textFormat = new StringFormat();
			textFormat.Alignment = StringAlignment.Center;
			Color transparencyKey;

			try
			{
				// A Graphics over the icon image supplies the source device context that
				// TransparentImage copies from.
				itemBufferGraphics = Graphics.FromImage(item.Image);

				// Calculate item text and position it under the icon
				textSize = target.MeasureString(item.Text, font);
				// The icon is centred horizontally in the item slot and the icon-plus-text block
				// vertically. Example: itemX 10, item width 80, icon 32x32, spacing 10, border 2,
				// carousel height 100, text height 14 gives X = 10+24+5+2 = 41 and Y =
				// (100-32-14)/2+2 = 29.
				iconPosition = new Point( 
					itemX + (itemSize.Width - item.Image.Size.Width) / 2 + itemSpacing/2 + selectedItemBorderWidth, 
					(carouselMenu.Height - item.Image.Size.Height - (int)textSize.Height) / 2 + selectedItemBorderWidth);
				// CalculateTextArea may move iconPosition up to make room for two text lines, so
				// it must run before the icon is drawn.
				CalculateTextArea(item, itemX, ref textSize, ref iconPosition, ref textArea);
				targetHandle = target.GetHdc();

				// Draw item background and border lines
				oldPen = NativeGdi.SelectObject(targetHandle, borderPen);
				oldBrush = NativeGdi.SelectObject(targetHandle, backgroundBrush);
				// The rounded rectangle spans the slot widened by the selected border width on
				// each side and inset by it from the top and bottom. The selected width is used
				// even when drawing unselected items.
				NativeGdi.RoundRect(
					targetHandle, itemX + itemSpacing/2 - selectedItemBorderWidth, 
	                selectedItemBorderWidth, 
	                itemX+itemSize.Width + itemSpacing/2 + selectedItemBorderWidth, 
	                itemSize.Height - selectedItemBorderWidth,
					CornerWidth, CornerHeight );

				// The bottom right pixel of the icon gives its transparent color
				transparencyKey = ((Bitmap)item.Image).GetPixel(item.Image.Width - 1,item.Image.Height - 1);
				itemBuffer = itemBufferGraphics.GetHdc();
				// The icon is copied at its own size, and pixels equal to transparencyKey are left
				// out so the background brush shows through.
				NativeGdi.TransparentImage(
					targetHandle, iconPosition.X, iconPosition.Y, item.Image.Width,
					item.Image.Height, itemBuffer, 0, 0,
					item.Image.Width, item.Image.Height, DpiHelper.ToColorRef(transparencyKey));
			}
			finally
			{
				// The original objects are restored before the device context is released, so the
				// cached brush and pen are no longer selected when a Release method later deletes
				// them.
				if ( oldBrush != IntPtr.Zero )
				{
					NativeGdi.SelectObject(targetHandle, oldBrush);
				}
				
				if ( oldPen != IntPtr.Zero )
				{
					NativeGdi.SelectObject(targetHandle, oldPen);
				}

				if ( targetHandle != IntPtr.Zero )
				{
					target.ReleaseHdc(targetHandle);
				}

				if ( itemBufferGraphics != null )
				{
					if ( itemBuffer != IntPtr.Zero )
					{
						itemBufferGraphics.ReleaseHdc(itemBuffer);
					}
					itemBufferGraphics.Dispose();
					itemBufferGraphics = null;
				}
			}

			// Draw text
			SolidBrush textBrush = new SolidBrush(textColor);
			// Text is drawn with GDI+ only after ReleaseHdc has run, because a Graphics cannot be
			// drawn on while its device context is held.
			try
			{
				target.DrawString(item.Text, font, textBrush, textArea, textFormat);
			}
			finally
			{
				if ( textBrush != null )
				{
					textBrush.Dispose();
				}
			}
		}

		/// <summary>
		/// Places the text rectangle under the icon, centred in the slot. Example: itemX 10, item
		/// width 80, text width 40, spacing 10, border 2 gives X = 10+20+5+1 = 36, with the text
		/// area as wide and tall as the measured text.
		/// </summary>
		private void CalculateTextArea(
			CarouselItem item, int itemX, // Input
			ref SizeF textSize, ref Point iconPosition, ref Rectangle textArea ) // In/Output
		{
            textArea.X = itemX + (itemSize.Width - (int)textSize.Width) / 2 + itemSpacing / 2 +
                        selectedItemBorderWidth / 2;
			textArea.Y = iconPosition.Y + item.Image.Size.Height;
			// If the text is at least as wide as the slot it gets two lines: the area becomes slot
			// width by twice the text height, and the icon moves up by half a line plus the border
			// width. Example: text height 14 and border 2 lift the icon by 9.
			if ( (int)textSize.Width >= itemSize.Width )	// Horisontal area is not enough for small carousels
			{
				textArea.Height = (int)(2 * textSize.Height);
				textArea.Width = itemSize.Width;

				// Move both icon and area up so we have room to draw two lines on text.
				iconPosition.Y -= ((int)textSize.Height / 2 + selectedItemBorderWidth);
				textArea.Y = iconPosition.Y + item.Image.Size.Height;
				// For the two-line case the area is the slot itself, so X reduces to itemX plus
				// half the spacing.
				textArea.X = itemX + itemSize.Width/2 - textArea.Width/2 + itemSpacing/2;
			}
			else
			{
				textArea.Height = (int)textSize.Height;
				textArea.Width = (int)textSize.Width;
			}
		}

		/// <summary>
		/// Draws all surrounding carousel items starting from src up to end of bitmap.
		/// </summary>
		/// <param name="target">Graphics to paint on.</param>
		/// <param name="startX">Horisontal coordinate of the first item in the series.</param>
		/// <param name="startItem">Index of the first item in the series.</param>
		/// <param name="direction">Path where to next items from start are to be painted.
		///		Negative vallue paints items in right-to-left order, positive vice versa.</param>
		private void DrawCarouselItem( Graphics target, int startX, int startItem, int direction )
		{
			// The loop runs while the item's right edge plus spacing is not left of zero and its
			// left edge is before the carousel width. Example: width 240, item 80, spacing 10,
			// itemX 80. The right series starts at 170 and draws one item (next start 260 stops
			// it). The left series draws at -10 and then stops at -100.
			int tempStartX = startX;
			int tempStartItem = startItem;
			while ( tempStartX + itemSize.Width + itemSpacing >= 0 && 
				tempStartX < carouselMenu.Width )
			{
				// Neighbours always use the unselected pen. Their brush and text color follow each
				// item's own Enabled flag.
				DrawCarouselItem(
					target, carouselMenu.CarouselItems[tempStartItem],
					tempStartX, 
					carouselMenu.CarouselItems[tempStartItem].Enabled ? unselectedItemTextColor : dimmedUnselectedItemTextColor,
                    carouselMenu.CarouselItems[tempStartItem].Enabled ? unselectedItemBrush : disabledUnselectedItemBrush,
                    unselectedItemBorderPen );
				
				// Advances one slot in the given direction; the next index comes from the menu's
				// NextItemIndex, so the stepping between items is defined there.
				tempStartX += (itemSize.Width + itemSpacing) * direction;
				tempStartItem = carouselMenu.NextItemIndex(tempStartItem,direction);
			}
		}

		/// <summary>
		/// Creates unselected carousel item background that has been dipped in ParentControl's background.
		/// </summary>
		/// <param name="dipColor">Color to be mixed with background image.</param>
		/// <returns>Handle of a pattern brush made of the blended background.</returns>
        private IntPtr CreateTransparentBrush(Color dipColor)
        {
            // Builds a pattern brush the size of the carousel, showing the parent background with
            // dipColor blended over it at the current opacity. The caller owns the returned brush;
            // ReleaseUnselectedHandles deletes it.
            Bitmap parentControlBackground  = new Bitmap(carouselMenu.Width, carouselMenu.Height);
            Bitmap dippedBackground         = new Bitmap(carouselMenu.Width, carouselMenu.Height);
            IntPtr transparentBrushPtr      = System.IntPtr.Zero;

            // Get the parent control background
            using (Graphics tempBackground = Graphics.FromImage(parentControlBackground))
            {
                tempBackground.DrawImage(parentControlBackgroundImage,
                    0, 0, carouselMenu.Bounds, GraphicsUnit.Pixel);
            }

            // Blend the dip color over the parent control background
            dippedBackground = new Bitmap(carouselMenu.Width, carouselMenu.Height);
            {
                Graphics background     = null;
                IntPtr backgroundHandle = System.IntPtr.Zero;

                try
                {
                    // parentControlBackground becomes the blend source: filling it with dipColor
                    // replaces the background copied into it above.
                    background          = Graphics.FromImage(parentControlBackground);
                    using (Graphics dippedBackgroundGraphics = Graphics.FromImage(dippedBackground))
                    {
                        dippedBackgroundGraphics.DrawImage(parentControlBackgroundImage, 0, 0, 
							carouselMenu.Bounds, GraphicsUnit.Pixel);
                        IntPtr dippedBackgroundHandle = dippedBackgroundGraphics.GetHdc();

                        background.FillRectangle(
                            new SolidBrush(dipColor),
                            new Rectangle(0, 0, carouselMenu.Width, 
                            carouselMenu.Height));
                        backgroundHandle = background.GetHdc();

                        // AlphaBlend lays the solid dip color onto the background copy in
                        // dippedBackground, using blendFunction, which CreateHandles set before
                        // calling here.
                        NativeGdi.AlphaBlend(dippedBackgroundHandle, 0, 0, carouselMenu.Width, 
                            carouselMenu.Height, backgroundHandle, 
                            0, 0,
                            carouselMenu.Width, carouselMenu.Height, blendFunction );
                        dippedBackgroundGraphics.ReleaseHdc(dippedBackgroundHandle);
                    }

                    // The bitmap handle is deleted once the pattern brush is created from it.
                    IntPtr dippedBackgroundBitmap = dippedBackground.GetHbitmap();
                    transparentBrushPtr = NativeGdi.CreatePatternBrush(dippedBackgroundBitmap);
                    NativeGdi.DeleteObject(dippedBackgroundBitmap);
                }
                finally
                {
                    if (background != null)
                    {
                        if (backgroundHandle != System.IntPtr.Zero)
                        {
                            background.ReleaseHdc(backgroundHandle);
                        }
                        background.Dispose();
                        background = null;
                    }

                    if (dippedBackground != null)
                    {
                        dippedBackground.Dispose();
                        dippedBackground = null;
                    }

                    if (parentControlBackground != null)
                    {
                        parentControlBackground.Dispose();
                        parentControlBackground = null;
                    }
                }
                return transparentBrushPtr;
            }
        }

        /// <summary>
        /// Creates the item background brushes. When the carousel is partially transparent
        /// the backgrounds are blended with the parent control background.
        /// </summary>
        private void CreateHandles()
        {
            // Below full opacity only the unselected brushes are translucent pattern brushes. The
            // selected brushes stay solid in both branches.
            if (opacity < 255)
            {
                blendFunction = new NativeGdi.Color4(0, 0, (byte)opacity, 0);

                if (unselectedItemBrush == System.IntPtr.Zero)
                {
                    unselectedItemBrush = CreateTransparentBrush(unselectedItemBackgroundColor);
                }
                if (disabledUnselectedItemBrush == System.IntPtr.Zero)
                {
                    // The disabled variants use the same base colors passed through DarkenColor,
                    // so they track both the color and DisabledItemBrightness.
                    disabledUnselectedItemBrush = CreateTransparentBrush(DarkenColor(unselectedItemBackgroundColor));
                }
                if (selectedItemBrush == System.IntPtr.Zero)
                {
                    selectedItemBrush = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(selectedItemBackgroundColor));
                }
                if (disabledSelectedItemBrush == System.IntPtr.Zero)
                {
                    disabledSelectedItemBrush = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(DarkenColor(selectedItemBackgroundColor)));
                }
            }
            else
            {
                if (unselectedItemBrush == System.IntPtr.Zero)
                {
                    unselectedItemBrush = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(unselectedItemBackgroundColor));
                }
                if (disabledUnselectedItemBrush == System.IntPtr.Zero)
                {
                    disabledUnselectedItemBrush = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(DarkenColor(unselectedItemBackgroundColor)));
                }
                if (selectedItemBrush == System.IntPtr.Zero)
                {
                    selectedItemBrush = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(selectedItemBackgroundColor));
                }
                if (disabledSelectedItemBrush == System.IntPtr.Zero)
                {
                    disabledSelectedItemBrush = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(DarkenColor(selectedItemBackgroundColor)));
                }
            }
        }

        /// <summary>
        /// Deletes and zeroes the selected and disabled-selected brushes; each check makes a repeat
        /// call harmless.
        /// </summary>
        internal void ReleaseSelectedHandles()
        {
            if (selectedItemBrush != IntPtr.Zero)
            {
                NativeGdi.DeleteObject(selectedItemBrush);
                selectedItemBrush = IntPtr.Zero;
            }
            if (disabledSelectedItemBrush != IntPtr.Zero)
            {
                NativeGdi.DeleteObject(disabledSelectedItemBrush);
                disabledSelectedItemBrush = IntPtr.Zero;
            }
        }

		internal void ReleaseUnselectedHandles()
		{
			if ( unselectedItemBrush != IntPtr.Zero )
			{
				NativeGdi.DeleteObject(unselectedItemBrush);
				unselectedItemBrush = IntPtr.Zero;
			}
			if ( disabledUnselectedItemBrush != IntPtr.Zero )
			{
				NativeGdi.DeleteObject(disabledUnselectedItemBrush);
				disabledUnselectedItemBrush = IntPtr.Zero;
			}
		}

        /// <summary>
        /// Pens use style 0 and the current border width and color. Each is only created when its
        /// cached handle is zero.
        /// </summary>
        private void CreatePens()
        {
            if (selectedItemBorderPen == System.IntPtr.Zero)
            {
                selectedItemBorderPen = NativeGdi.CreatePen(0, selectedItemBorderWidth, DpiHelper.ToColorRef(selectedItemBorderColor));
            }
			if ( unselectedItemBorderPen == System.IntPtr.Zero )
			{
				unselectedItemBorderPen = NativeGdi.CreatePen(0, unselectedItemBorderWidth, DpiHelper.ToColorRef(unselectedItemBorderColor) );
			}
        }

        /// <summary>
        /// Only the pen is dropped here; the selected brushes are unaffected by border settings.
        /// </summary>
        internal void ReleaseSelectedBorderHandle()
        {
            if (selectedItemBorderPen != IntPtr.Zero)
            {
                NativeGdi.DeleteObject(selectedItemBorderPen);
                selectedItemBorderPen = IntPtr.Zero;
            }
        }

		internal void ReleaseUnselectedBorderHandle()
		{
			if ( unselectedItemBorderPen != IntPtr.Zero )
			{
				NativeGdi.DeleteObject(unselectedItemBorderPen);
				unselectedItemBorderPen = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Dims the color by the disabled item brightness.
		/// </summary>
		/// <param name="myColor">Color to be dimmed.</param>
		/// <returns>The dimmed color.</returns>
        private Color DarkenColor(Color myColor)
        {
            Color newColor  = myColor;
            // DisabledItemBrightness is a percentage. The same amount is subtracted from each
            // channel and clamped at 0, and alpha becomes opaque. Example: brightness 80 gives
            // difference 255-204 = 51, so (200,30,100) becomes (149,0,49).
            int difference  = 255 - (int)(255 * ((double)disabledItemBrightness / 100));
            int red         = myColor.R - difference;
            int green       = myColor.G - difference;
            int blue        = myColor.B - difference;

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

            newColor = Color.FromArgb(red, green, blue);
            return newColor;
        }

		#endregion
	}
}
