/*
 * A self-drawn check box. OnPaint renders into an offscreen bitmap through PaintBitmap and copies
 * only the clipped area to the screen. Below full Opacity it lays the parent background image down
 * first and alpha-blends a BackColor rectangle over it. The check glyph comes from the native
 * DrawFrameControl, while the text and focus rectangle are drawn with GDI+. Most property setters
 * repaint only when the value actually changes. Clicks and Enter or Space keys toggle the checked
 * state directly.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using App.Rendering.Com;
using App.Rendering.Flags;
using App.Rendering.Interop;
using App.Rendering.Native;
using App.Rendering.Scaling;
using NativeGdi = Devices.Gdi32;


namespace JalviBex.Controls
{
	/// <summary>
	/// JalviBex CheckBox, drawn by the control itself with opacity support.
	/// </summary>
	public class CheckBox : UserControl
	{
		#region Private Fields

		/// <summary>
		/// Base layout sizes in unscaled pixels; ScaleBy applies DpiHelper scaling to them outside
		/// design mode.
		/// </summary>
		private const int ToTopOffset				= 1;
		private const int ToLeftOffset				= 1;
		private const int ToInnerCheckImageOffset	= 2;
		private const int BaseCheckBoxSize			= 16;
		private const int BorderWidth				= 1;
		private const int BaseTextLeftMargin		= 3;

		/// <summary>
		/// Win32 DrawFrameControl type and state values and the null pen style, passed to native
		/// calls in DrawCheckBox and DrawBlendedBitmap.
		/// </summary>
		private const uint DFC_BUTTON		= 4;
		private const uint DFCS_BUTTONCHECK	= 0;
		private const uint DFCS_INACTIVE	= 0x0100;
		private const uint DFCS_CHECKED		= 0x0400;
		private const int PS_NULL			= 5;

		private bool disposed;
		/// <summary>
		/// The checked state. Click and key handling flip it directly rather than through the
		/// Checked setter.
		/// </summary>
		private bool forceChecked;
		/// <summary>
		/// Becomes true on the first HighlightColor assignment; until then the getter returns
		/// SystemColors.Highlight.
		/// </summary>
		private bool highlightColorSet;

		private Color highlightColor;
        private Color disabledControlForeColor;

        /// <summary>
        /// Any value below 255 switches PaintBitmap to the blended path.
        /// </summary>
        private byte opacity = 255;
		private Image parentBackgroundImage;

		private IContainer components;

		/// <summary>
		/// Shared by DrawText. It starts with NoWrap, matching wordWrap's default of false, and is
		/// disposed in Dispose.
		/// </summary>
		private StringFormat textDrawingFormatString = new StringFormat(StringFormatFlags.NoWrap );
		private bool wordWrap;

		#endregion

		#region Public Properties

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                if (value != base.BackColor)
                {
                    base.BackColor = value;
                    Invalidate();
                }
            }
        }

        public override string Text
        {
            set
            {
                if (value != Text)
                {
                    base.Text = value;
                    Invalidate();
                }
            }
        }

		public bool WordWrap
		{
			get { return wordWrap; }
			set 
            {
				if (value != wordWrap)
				{
					wordWrap = value;
					// default(StringFormatFlags) clears every flag, which allows wrapping;
					// otherwise only NoWrap is set.
					textDrawingFormatString.FormatFlags = wordWrap ? default(StringFormatFlags) : StringFormatFlags.NoWrap;
					Invalidate();
				}
			}
		}

        public override Font Font
        {
            set
            {
                // Fonts are compared by reference, so assigning a new but equal Font still
                // repaints.
                if(ReferenceEquals(value, Font) == false)
                {
                    base.Font = value;
                    Invalidate();
                }                
            }
            
        }

        public override Color ForeColor
        {
            set
            {
                if (value != ForeColor)
                {
                    base.ForeColor = value;
                    Invalidate();
                }
            }
        }

        public Color DisabledControlForeColor
        {
            get { return disabledControlForeColor; }
            set { disabledControlForeColor = value; Invalidate(); }
        }

		public Color HighlightColor
		{
			get { return highlightColorSet ? highlightColor : SystemColors.Highlight; }
			set
			{
				highlightColorSet = true;
				if ( value != highlightColor )
				{
					highlightColor = value;
					Invalidate();
				}
			}
		}

		public byte Opacity
		{
			get { return opacity; }
			set
			{
				if ( value != opacity )
				{
					opacity = value;
					Invalidate();
				}
			}
		}

		public bool Checked
		{
			get { return forceChecked; }
			set
			{
				// Only a real change repaints, but the test-driver text update below runs on every
				// assignment.
				if ( value != forceChecked )
				{
					forceChecked = value;
					Invalidate();
				}

				if ( !InDesignMode )
				{
					CheckBeingTested();
				}

			}
		}

		public Image ParentBackgroundImage 
		{ 
			get { return parentBackgroundImage; }
			set
			{
				if ( !ReferenceEquals(value,parentBackgroundImage) )
				{
					parentBackgroundImage = value;
					Invalidate();
				}
			}
		}

		#endregion

		#region Constructor
		public CheckBox()
		{
			InitializeComponent();
		}

		#endregion

		#region Public Methods

        public void ResizeToCheckBoxSize(int width)
        {
            // width is the total width offered to the control; CalculateCheckBoxSize subtracts the
            // check box and margins from it before measuring the text.
            Size = CalculateCheckBoxSize(width);
        }

        #endregion

        #region Protected Methods

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnResize(EventArgs e)
        {
            Invalidate();
            base.OnResize(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // In design mode no background is painted, and OnPaint also returns early.
            if (!InDesignMode)
            {
                base.OnPaintBackground(e);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (InDesignMode)
            {
                return;
            }

            // Sanity checks since we do not need to paint anything
            if (Width < 1 || Height < 1)
            {
                return;
            }

            using (Bitmap bitmap = new Bitmap(Width, Height))
            {
                PaintBitmap(bitmap);
                // Only the invalidated clip rectangle is copied from the full offscreen render.
                e.Graphics.DrawImage(bitmap, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Enter and Space toggle the state and repaint. Unlike OnClick, this path does not
            // call CheckBeingTested.
            if (e.KeyChar == '\r' || e.KeyChar == ' ')
            {
                forceChecked = !forceChecked;
                Focus();
                Invalidate();
            }
            base.OnKeyPress(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // The state flips before the test-driver text is refreshed, so the appended suffix
            // shows the new state.
            forceChecked = !forceChecked;

            if (!InDesignMode)
            {
                CheckBeingTested();
            }

            Focus();
            Invalidate();
            base.OnClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
           
            try
            {
                // Shall we navigate with keys?
                if (DpiScaling.UsesKeyNavigation())
                {
                    // Up/Right moves to the previous tab stop and Down/Left to the next. The last
                    // SelectNextControl argument enables wrapping only on key-navigation devices.
                    if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Right)
                    {
                        Parent.SelectNextControl(this, false, true, true, true);
                        e.Handled = true;
                    }
                    if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Left)
                    {
                        Parent.SelectNextControl(this, true, true, true, true);
                        e.Handled = true;
                    }
                }
                else
                {
                    if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Right)
                    {
                        Parent.SelectNextControl(this, false, true, true, false);
                        e.Handled = true;
                    }
                    if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Left)
                    {
                        Parent.SelectNextControl(this, true, true, true, false);
                        e.Handled = true;
                    }
                }
            }
            finally
            {
                base.OnKeyDown(e);
            }
        	
        }// OnKeyDown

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

		#endregion

		#region Private Methods
		
		private bool InDesignMode
		{
			get
			{
				// Walks up the parent chain. The first control with no Site ends the walk with
				// false, and a site in design mode ends it with true. A control that is not sited
				// itself is therefore never treated as in design mode.
				for ( Control control = this; control != null; control = control.Parent )
				{
					if ( control.Site == null )
					{
						return false;
					}
					else if ( control.Site.DesignMode )
					{
						return true;
					}
				}
				return false;
			}
		}

		private int CheckBoxSize
		{
			get
			{
				// Below 96 DPI the box starts from half the base size, 8 instead of 16, before
				// scaling.
				return DpiHelper.GetDpi() >= 96 ? ScaleBy(BaseCheckBoxSize) : ScaleBy(BaseCheckBoxSize >> 1);
			}
		}

		private int TextLeftMargin
		{
			get
			{
				return ScaleBy(BaseTextLeftMargin);
			}
		}
		
        private void PaintBitmap(Bitmap bitmap)
        {
            // Sanity checks
            if (bitmap == null || InDesignMode)
            {
                return;
            }

            Graphics graphics           = null;
            Graphics bitmapGraphics     = null;
            Bitmap tempBitmap           = null;

            try
            {
                graphics = Graphics.FromImage(bitmap);

                // Translucent path: parent background, then optionally a dimmed glyph, then a
                // BackColor layer blended at Opacity.
                if (Opacity < 255)
                {
                    // Paint the parent control's background image on this control.
                    if (parentBackgroundImage != null)
                    {
                        graphics.DrawImage(parentBackgroundImage, 0, 0, Bounds, GraphicsUnit.Pixel);
                    }

                    // Paint the checkbox if the control is disabled
                    if (!Enabled)
                    {
                        // Drawing the glyph before the blend puts it under the BackColor layer, so
                        // a disabled check box appears faded.
                        DrawCheckBox(graphics);
                    }

                    tempBitmap = new Bitmap(Width, Height);
                    bitmapGraphics = Graphics.FromImage(tempBitmap);

                    DrawBlendedBitmap( graphics, bitmapGraphics, Opacity, 0, 0, Width, Height );
                    
                }                    
                else
                {
                    using (SolidBrush brush = new SolidBrush(BackColor))
                    {
                        graphics.FillRectangle(brush, 0, 0, Width, Height);
                    }
                }

                // Paint checkbox only if the control is enabled
                if (Enabled)
                {
                    DrawCheckBox(graphics);
                }
                // ... or opacity is high enough for disabled control to be paned
                else if (Opacity >= 225 && !Enabled)
                {
                    DrawCheckBox(graphics);
                }

                // Paint the text
                if (Text != null)
                {
                    DrawText(graphics, Enabled);
                }

                // Paint focus highlight
                if (Focused && Text != null)
                {
                    // The focus rectangle is drawn over the text after it, and only while the
                    // control has focus.
                    DrawFocusHighlight(graphics);
                }
            }
            finally
            {
                if (bitmapGraphics != null)
                {
                    bitmapGraphics.Dispose();
                    bitmapGraphics = null;
                }

                if (tempBitmap != null)
                {
                    tempBitmap.Dispose();
                    tempBitmap = null;
                }

                if (graphics != null)
                {
                    graphics.Dispose();
                    graphics = null;
                }
            }
        }

        /// <summary>
        /// Fills the back buffer with BackColor and alpha-blends it onto the target. AlphaBlend
        /// receives the end coordinates as widths and heights, which matches the caller's start of
        /// 0,0.
        /// </summary>
        private void DrawBlendedBitmap(
			Graphics target, Graphics backBuffer, 
			byte opacity, int dstXStart, int dstYStart, int dstXEnd, int dstYEnd )
        {
            IntPtr targetBuffer             = IntPtr.Zero;
            IntPtr backBufferHDC            = IntPtr.Zero;
            IntPtr oldPen                   = IntPtr.Zero;
            IntPtr oldBrush                 = IntPtr.Zero;
			// Built from the opacity argument, which shadows the field of the same name.
			NativeGdi.Color4 blendFunction = new NativeGdi.Color4(0, 0, opacity, 0);

            try
            {
                targetBuffer = target.GetHdc();
                backBufferHDC = backBuffer.GetHdc();

                // A null pen leaves Rectangle without an outline, so the whole area is filled by
                // the BackColor brush.
                IntPtr nullPen = NativeGdi.CreatePen(PS_NULL, 0, 0);
                oldPen = NativeGdi.SelectObject(
                    backBufferHDC, nullPen);
                IntPtr backgroundBrush = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(BackColor));
                oldBrush = NativeGdi.SelectObject(
                    backBufferHDC, backgroundBrush);

                NativeGdi.Rectangle(
                    backBufferHDC, dstXStart, dstYStart, dstXEnd, dstYEnd);

				// Draw with alpha blending
                NativeGdi.AlphaBlend(
                    targetBuffer, dstXStart, dstYStart, dstXEnd, dstYEnd,
                    backBufferHDC, dstXStart, dstYStart, dstXEnd, dstYEnd, blendFunction );
            }
            finally
            {
                if (backBufferHDC != IntPtr.Zero)
                {
                    if (oldPen != IntPtr.Zero)
                    {
                        // Selecting the old pen back returns the temporary pen, which is deleted
                        // in the same step; it must be deselected before DeleteObject.
                        NativeGdi.DeleteObject(NativeGdi.SelectObject(backBufferHDC, oldPen));
                        oldPen = IntPtr.Zero;
                    }
                    if (oldBrush != IntPtr.Zero)
                    {
                        NativeGdi.DeleteObject(
                            NativeGdi.SelectObject(
                            backBufferHDC, oldBrush));
                        oldBrush = IntPtr.Zero;
                    }

                    // Device contexts are released only after the temporary objects are gone, and
                    // the back buffer's before the target's.
                    backBuffer.ReleaseHdc(backBufferHDC);
                    backBufferHDC = IntPtr.Zero;
                }

                if (targetBuffer != IntPtr.Zero)
                {
                    target.ReleaseHdc(targetBuffer);
                    targetBuffer = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// The glyph is a CheckBoxSize square at the left edge, placed below the top offset plus
        /// one scaled line width.
        /// </summary>
        private void DrawCheckBox(Graphics graphics)
        {
            IntPtr graphicsBufferHandle = graphics.GetHdc();

            try
            {
                int inputTopOffsetToCheckBox = ToTopOffset + LineThickness();
                DeviceState.Geometry.Quad inputRectangle = new DeviceState.Geometry.Quad(0, inputTopOffsetToCheckBox,
                    CheckBoxSize, inputTopOffsetToCheckBox + CheckBoxSize);
                
                // On key navigation devices a disabled control draws its check box as inactive.
                uint inactiveState = ((Enabled || !DpiScaling.UsesKeyNavigation()) ? 0U : DFCS_INACTIVE);

                // inactiveState is added only when the control is disabled on a key-navigation
                // device; elsewhere a disabled glyph is drawn with normal state bits.
                if (forceChecked)
                {
                    DeviceState.NativeMethods.DrawFrameControl(graphicsBufferHandle, ref inputRectangle,
                        DFC_BUTTON,
                        DFCS_BUTTONCHECK | DFCS_CHECKED | inactiveState);
                }
                else
                {
                    DeviceState.NativeMethods.DrawFrameControl(graphicsBufferHandle, ref inputRectangle,
                        DFC_BUTTON,
                        DFCS_BUTTONCHECK | inactiveState);
                }
            }
            finally
            {
                graphics.ReleaseHdc(graphicsBufferHandle);
            }
        }

        /// <summary>
        /// While a test driver is active the text carries a trailing " 1" or " 0" for the state.
        /// Any previous suffix is cut first, so "Save 0" becomes "Save 1" rather than "Save 0 1".
        /// Assigning Text also repaints.
        /// </summary>
        private void CheckBeingTested()
        {
            if (AccessibilityHelper.IsTestDriverActive())
            {
                if (Text.EndsWith(" 0", StringComparison.Ordinal) || Text.EndsWith(" 1", StringComparison.Ordinal))
                {
                    Text = Text.Substring(0, Text.Length - 2);
                }
                Text += forceChecked ? " 1" : " 0";
            }
        }

        private void DrawText(Graphics graphics, bool enabled)
        {
            Color tempTextColor;
            if (enabled == false)
            {
                tempTextColor = DisabledControlForeColor;
            }
            else
            {
                tempTextColor = ForeColor;
            }

            using (SolidBrush brush = new SolidBrush(tempTextColor))
            {
                int textLeftMargin = CheckBoxSize + TextLeftMargin;
                int textTopMargin = ToTopOffset + LineThickness();

                graphics.DrawString(Text, Font, brush, new Rectangle(
                    textLeftMargin, textTopMargin,
                    Width - (2 + CheckBoxSize + 2 * LineThickness() + TextLeftMargin),
                    Height - 2),
                    textDrawingFormatString);
            }
        }

        private void DrawFocusHighlight(Graphics graphics)
        {
            // A one-pixel pen; the width comes from ToLeftOffset.
            using (Pen pen = new Pen(HighlightColor, ToLeftOffset))
            {
                // Figure out the focus box size using the borders and text.
                Size textSize = TextMetrics.MeasureString(Text, Font, Width - (2 + CheckBoxSize + 2 * LineThickness() + TextLeftMargin));
                int textLeft = CheckBoxSize + TextLeftMargin;
                int textTop = ToTopOffset + LineThickness();

                Rectangle textBox = new Rectangle(
                                            textLeft, textTop,
                                            textSize.Width, textSize.Height);

                graphics.DrawRectangle(pen, textBox);
            }
        }

		private int LineThickness()
		{
			// Outside design mode the border thickness is scaled like every other size.
			return InDesignMode ? BorderWidth : ScaleBy( BorderWidth );
		}

		private int ScaleBy( int value )
		{
			return InDesignMode ? value : DpiHelper.ScaleX( value );
		}
		
		private Size CalculateCheckBoxSize( int width )
        {
            Size checkBoxSize = TextMetrics.MeasureString(Text, Font, width - (
                        2 + CheckBoxSize + 2 * LineThickness() + TextLeftMargin));
			
			checkBoxSize.Width += 2 + CheckBoxSize + 2 * LineThickness() + TextLeftMargin;
			checkBoxSize.Height += 4 + 6 * LineThickness();
			return checkBoxSize;
		}

		#endregion

		#region Dispose Pattern

		protected override void Dispose( bool disposing )
		{
			// The disposed flag makes repeated calls do nothing, and base.Dispose runs even if
			// releasing components throws.
			if ( !disposed )
			{
				try
				{
					if ( disposing )
					{
						if ( components != null )
						{
							components.Dispose();
						}

						if ( textDrawingFormatString != null )
						{
							textDrawingFormatString.Dispose();
						}
					}
					disposed = true;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		#endregion

		#region Component Designer generated code

		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        }

		#endregion

	}// CheckBox
	
}
