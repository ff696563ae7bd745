/*
 * A label control that paints its text over a partly transparent fill. Outside design mode,
 * OnPaint builds an offscreen bitmap the size of the control, and RenderToBitmap draws into it in
 * two passes. First, DrawBackground lays down the matching part of ParentBackgroundImage and
 * alpha-blends a BackColor fill at Opacity on top. Then DrawText writes the text using the shared
 * StringFormat. Only the clip rectangle of the result is copied to the screen. Property setters
 * repaint on change, and TextAlign and WordWrap store their choice in that StringFormat. In design
 * mode the base Control painting is used instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using App.Rendering.Flags;
using App.Rendering.Native;
using App.Rendering.Com;
using NativeGdi = Devices.Gdi32;

namespace JalviBex.Controls
{
    /// <summary>
    /// Label that has transparent background
    /// </summary>
    public class TransparentLabel : Control
    {
        #region Constructors and destructor

        public TransparentLabel()
        {
            // Applies the designer defaults: a 100x20 size with TabStop off.
            InitializeComponent();
        }

        /// <summary>
        /// Preferred size for given maximum width
        /// </summary>
        /// <param name="maxWidth">Maximum pixel width</param>
        /// <returns>Preferred size</returns>
        public Size PreferredSize(int maxWidth)
        {
            // Widths below 4 leave no room once 2 pixels are reserved on each side, so the size
            // collapses to 0x0.
            if (maxWidth < 4)
            {
                return new Size(0, 0);
            }

            // Text is measured in the width left after the reserve, and 4 is then added back on
            // each axis. For example, maxWidth 100 with a measured 60x14 gives 64x18.
            Size s = TextMetrics.MeasureString(Text, Font, maxWidth - 4);
            s.Width += 4;
            s.Height += 4;
            // Clamps the width so the result never exceeds maxWidth. For example, a measured width
            // of 98 becomes 102 and is cut back to 100.
            if (s.Width > maxWidth)
            {
                s.Width = maxWidth;
            }
            return s;
        }

        /// <summary>
        /// Resizes control to match maximum text size so that it stretches limitWidth at maximum
        /// </summary>
        /// <param name="limitWidth">Maximum width</param>
        public void ResizeToTextSize(int limitWidth)
        {
            // Only the width is capped; whatever height the measured text needs is taken as is.
            Size = PreferredSize(limitWidth);
        }

        #endregion Constructors and destructor

        #region Properties

        /// <summary>
        /// Only the setter is overridden, and the getter is Control's. This setter and the ones
        /// below repaint only when the new value differs from the stored one.
        /// </summary>
        public override Color ForeColor
        {
            set
            {
                if (value != base.ForeColor)
                {
                    base.ForeColor = value;
                    Invalidate();
                }
            }
        }

        public override Color BackColor
        {
            set
            {
                if (value != base.BackColor)
                {
                    base.BackColor = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Font defines no equality operator, so this compares references. A new Font with the same
        /// name, size and style still counts as a change.
        /// </summary>
        public override Font Font
        {
            set
            {
                if (value != base.Font)
                {
                    base.Font = value;
                    Invalidate();
                }
            }
        }

        public override string Text
        {
            set
            {
                if (value != base.Text)
                {
                    base.Text = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Declared with new rather than override, so code that sets Enabled through a Control
        /// reference bypasses this setter and its Invalidate. Unlike the other setters, it repaints
        /// even when the value is unchanged.
        /// </summary>
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Color for text when control is disabled
        /// </summary>
        public Color DisabledControlTextColor
        {
            get
            {
                return disabledControlTextColor;
            }
            set
            {
                // DrawText uses this color in place of ForeColor while Enabled is false. It starts
                // as gray.
                if (value != disabledControlTextColor)
                {
                    disabledControlTextColor = value;
                    Invalidate();
                }
            }
        }

        public bool WordWrap
        {
            get
            {
                return wordWrap;
            }
            set
            {
                if (value != wordWrap)
                {
                    wordWrap = value;
                    // The flag only changes how the shared StringFormat wraps. When on, DrawString
                    // breaks lines itself. When off, NoWrap is set and DrawText splits the text
                    // beforehand.
                    if (wordWrap)
                    {
                        stringFormat.FormatFlags = 0;
                    }
                    else
                    {
                        stringFormat.FormatFlags = StringFormatFlags.NoWrap;
                    }
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Opacity, 0 = Transparent, 255 = opaque
        /// </summary>
        public Byte Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                // DrawBackground reads this value into its blend parameters. Below 255,
                // OnPaintBackground also skips the base fill.
                if (value != opacity)
                {
                    opacity = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Parent's background image. It's used as the background for this control.
        /// </summary>
        public Image ParentBackgroundImage
        {
            get
            {
                return parentBackgroundImage;
            }
            set
            {
                // The image is treated as parent-sized, because DrawBackground copies the part of
                // it lying under Bounds.
                if (value != parentBackgroundImage)
                {
                    parentBackgroundImage = value;
                    Invalidate();
                }
            }
        }

        public ContentAlignment TextAlign
        {
            get
            {
                return textAlign;
            }
            set
            {
                textAlign = value;
                // Splits the ContentAlignment into a horizontal Alignment and a vertical
                // LineAlignment (Near, Center or Far). A value outside the nine cases is stored
                // but leaves the StringFormat as it was.
                switch (textAlign)
                {
                    case ContentAlignment.TopCenter:
                        {
                            stringFormat.Alignment = StringAlignment.Center;
                            stringFormat.LineAlignment = StringAlignment.Near;
                            break;
                        }
                    case ContentAlignment.TopLeft:
                        {
                            stringFormat.Alignment = StringAlignment.Near;
                            stringFormat.LineAlignment = StringAlignment.Near;
                            break;
                        }
                    case ContentAlignment.TopRight:
                        {
                            stringFormat.Alignment = StringAlignment.Far;
                            stringFormat.LineAlignment = StringAlignment.Near;
                            break;
                        }
                    case ContentAlignment.MiddleLeft:
                        {
                            stringFormat.Alignment = StringAlignment.Near;
                            stringFormat.LineAlignment = StringAlignment.Center;
                            break;
                        }
                    case ContentAlignment.MiddleCenter:
                        {
                            stringFormat.Alignment = StringAlignment.Center;
                            stringFormat.LineAlignment = StringAlignment.Center;
                            break;
                        }
                    case ContentAlignment.MiddleRight:
                        {
                            stringFormat.Alignment = StringAlignment.Far;
                            stringFormat.LineAlignment = StringAlignment.Center;
                            break;
                        }
                    case ContentAlignment.BottomLeft:
                        {
                            stringFormat.Alignment = StringAlignment.Near;
                            stringFormat.LineAlignment = StringAlignment.Far;
                            break;
                        }
                    case ContentAlignment.BottomCenter:
                        {
                            stringFormat.Alignment = StringAlignment.Center;
                            stringFormat.LineAlignment = StringAlignment.Far;
                            break;
                        }
                    case ContentAlignment.BottomRight:
                        {
                            stringFormat.Alignment = StringAlignment.Far;
                            stringFormat.LineAlignment = StringAlignment.Far;
                            break;
                        }
                }

                // Repaints even when the alignment is unchanged.
                Invalidate();
            }
        }

        #endregion Properties

        #region Protected methods

        /// <summary>
        /// Creates image of control and all it's parent's and their parents etc. If some control in it's parent chain is invalidating
        /// then that control should also be invalidated.
        /// Because control does not paint itself immediately when invalidate is called, but they are updated all at once
        /// when any event goes through form's message loop (for example mouse move events).
        /// 
        /// Also source Bitmap may be null;
        /// </summary>
        protected virtual void RenderToBitmap(Bitmap sourceBitmap)
        {
            // The background must be drawn before the text so the text sits on top. A null bitmap
            // or design mode draws nothing.
            if (sourceBitmap != null && IsInDesignMode == false)
            {
                Graphics sourceBitmapGraphics = null;
                try
                {
                    sourceBitmapGraphics = Graphics.FromImage(sourceBitmap);
                    DrawBackground(sourceBitmapGraphics);
                    DrawText(sourceBitmapGraphics);
                }
                finally
                {
                    if (sourceBitmapGraphics != null)
                    {
                        sourceBitmapGraphics.Dispose();
                        sourceBitmapGraphics = null;
                    }
                }
            }
        }

        /// <summary>
        /// Draws Text inside a rectangle inset by LabelBorderReserve on every side. The brush is
        /// ForeColor, or DisabledControlTextColor when disabled, and it is disposed in finally.
        /// </summary>
        protected void DrawText(Graphics g)
        {
            SolidBrush foregroundBrush = null;
            int pos = 0;
            int newPos = 0;
            string fitText = string.Empty;
            string visualWrappedText = string.Empty;
            try
            {
                foregroundBrush = Enabled ? new SolidBrush(ForeColor) : new SolidBrush(DisabledControlTextColor);
                if (WordWrap)
                {
                    // With WordWrap on, the raw text goes to DrawString, whose StringFormat has no
                    // NoWrap flag.
                    visualWrappedText = Text;
                }
                else
                {
                    // Wordwrap string using line returns inside string
                    while ((newPos = Text.IndexOf("\r\n", pos, StringComparison.Ordinal)) >= 0)
                    {
                        // Each CRLF-delimited segment is passed through DpiHelper.WordWrap at the
                        // control Width and rejoined with CRLF. Empty segments are skipped, so
                        // "a\r\n\r\nb" yields the wrapped a, a single CRLF, then the wrapped b.
                        fitText = Text.Substring(pos, newPos - pos);
                        if (fitText.Length > 0)
                        {
                            visualWrappedText = visualWrappedText + DpiHelper.WordWrap(g, fitText, Font, Width) + "\r\n";
                        }
                        pos = newPos + "\r\n".Length;
                    }
                    // This is the text after the last CRLF. A trailing CRLF leaves pos equal to
                    // Length, so nothing more is added.
                    if (Text.Length > pos)
                    {
                        fitText = Text.Substring(pos);
                        visualWrappedText = visualWrappedText + DpiHelper.WordWrap(g, fitText, Font, Width);
                    }

                }
                // For example, a 100x20 label draws into RectangleF(2, 2, 96, 16).
                g.DrawString(visualWrappedText, Font, foregroundBrush,
                    new RectangleF(LabelBorderReserve, LabelBorderReserve,
                    Width - (LabelBorderReserve * 2), Height - (LabelBorderReserve * 2)), stringFormat);
            }
            finally
            {
                if (foregroundBrush != null)
                {
                    foregroundBrush.Dispose();
                    foregroundBrush = null;
                }
            }
        }

        /// <summary>
        /// Composes the background directly on g. The parent image goes down first, then an
        /// offscreen bitmap filled with BackColor is alpha-blended over it.
        /// </summary>
        protected void DrawBackground(Graphics g)
        {
            Bitmap backgroundBitmap = new Bitmap(Width, Height);
            IntPtr backgroundOldHandle = IntPtr.Zero;
            IntPtr backgroundNewHandle = IntPtr.Zero;
            IntPtr hdcBackground = IntPtr.Zero;
            IntPtr graphicsHdc = IntPtr.Zero;
            Graphics backgroundBitmapGraphics = null;
            // The blend parameters carry Opacity, which sets how strongly the BackColor fill
            // covers what is already on g.
            NativeGdi.Color4 bfs = new NativeGdi.Color4(0, 0, Opacity, 0);
            try
            {
                backgroundBitmapGraphics = Graphics.FromImage(backgroundBitmap);
                if (ParentBackgroundImage != null)
                {
                    // Bounds is in parent coordinates, so a label at (10, 40) sized 100x20 copies
                    // the parent image region (10, 40)-(110, 60) to its own origin. This must
                    // happen before GetHdc, because g cannot be drawn on while its HDC is held.
                    g.DrawImage(ParentBackgroundImage, 0, 0, Bounds, GraphicsUnit.Pixel);
                }
                graphicsHdc = g.GetHdc();
                hdcBackground = backgroundBitmapGraphics.GetHdc();
                // A pen and a BackColor brush are selected into the offscreen DC so that Rectangle
                // fills the whole bitmap. The objects previously selected are returned and kept
                // for restoring.
                IntPtr nullPen = NativeGdi.CreatePen(5, 0, 0);
                backgroundOldHandle = NativeGdi.SelectObject(hdcBackground, nullPen);
                IntPtr backgroundBrush2 = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(BackColor));
                backgroundNewHandle = NativeGdi.SelectObject(hdcBackground, backgroundBrush2);
                NativeGdi.Rectangle(hdcBackground, 0, 0, backgroundBitmap.Width, backgroundBitmap.Height);
                // The whole filled bitmap is blended onto g at the same size, so nothing is
                // stretched.
                NativeGdi.AlphaBlend(graphicsHdc, 0, 0, Width, Height, hdcBackground, 0, 0, Width, Height, bfs);
            }
            finally
            {
                if (backgroundBitmapGraphics != null)
                {
                    if (hdcBackground != IntPtr.Zero)
                    {
                        // Selecting the saved pen back returns nullPen, which is deleted.
                        // Selecting the saved brush back returns backgroundBrush2, which is
                        // deleted. Together these restore the DC's original objects and free both
                        // created ones.
                        NativeGdi.DeleteObject(NativeGdi.SelectObject(hdcBackground, backgroundOldHandle));
                        NativeGdi.DeleteObject(NativeGdi.SelectObject(hdcBackground, backgroundNewHandle));
                        // Each HDC is released before its Graphics or bitmap is disposed. g's HDC
                        // is released last, so the caller can draw on g again.
                        backgroundBitmapGraphics.ReleaseHdc(hdcBackground);
                        hdcBackground = IntPtr.Zero;
                    }
                    backgroundBitmapGraphics.Dispose();
                    backgroundBitmapGraphics = null;
                }
                if (backgroundBitmap != null)
                {
                    backgroundBitmap.Dispose();
                    backgroundBitmap = null;
                }
                if (g != null && graphicsHdc != IntPtr.Zero)
                {
                    g.ReleaseHdc(graphicsHdc);
                    graphicsHdc = IntPtr.Zero;
                }
            }
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// Pixels kept clear on each side of the text. PreferredSize uses a literal 4 for the same
        /// two sides, so the two values must change together.
        /// </summary>
        public static int LabelBorderReserve
        {
            get
            {
                return 2;
            }
        }
        #endregion

        #region Private fields

        /// <summary>
        /// Inset of the focus rectangle drawn by TransparentLinkLabel.
        /// </summary>
        protected const int BorderInset = 2;
        /// <summary>
        /// Labels start partly see-through, with the fill covering about 59% (150/255).
        /// </summary>
        private const int DefaultOpacity = 150;
        private byte opacity = DefaultOpacity;
        private bool wordWrap;
        private Color disabledControlTextColor = Color.Gray;
        private ContentAlignment textAlign = ContentAlignment.TopLeft;
        /// <summary>
        /// Shared by the alignment and wrap setters and by DrawText. It starts with NoWrap to match
        /// wordWrap starting false.
        /// </summary>
        private StringFormat stringFormat = new StringFormat(StringFormatFlags.NoWrap);
        #endregion

        #region Private methods

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Below full opacity the base fill is skipped, so BackColor is not painted solid
            // underneath the blended image that OnPaint draws.
            if (IsInDesignMode || opacity >= 255)
            {
                base.OnPaintBackground(e);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!IsInDesignMode)
            {
                // The whole control is rendered offscreen, then only the invalidated clip area is
                // copied, using matching source and destination coordinates.
                using (Bitmap bitmap = new Bitmap(Width, Height))
                {
                    RenderToBitmap(bitmap);
                    e.Graphics.DrawImage(bitmap, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
                }
            }
            else
            {
                base.OnPaint(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes later calls do nothing, including base.Dispose. On the first call,
            // base.Dispose runs even if the cleanup above throws.
            if (!this.disposed)
            {
                try
                {
                    if (disposing)
                    {
                        if (components != null)
                        {
                            components.Dispose();
                        }
                        // Clean up native resources
                        if (stringFormat != null)
                        {
                            stringFormat.Dispose();
                            // The setters and DrawText use stringFormat without a null check, so
                            // they must not run after Dispose.
                            stringFormat = null;
                        }

                    }

                    this.disposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        #endregion Private methods

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Image, which is painted as background for control. (Usually corresponding part of parent's background image)
        /// </summary>
        private Image parentBackgroundImage;


        /// <summary>
        /// Set once the first Dispose call has run.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>

        private void InitializeComponent()
        {
            SuspendLayout();
            this.Size = new System.Drawing.Size(100, 20);
            this.TabStop = false;
            ResumeLayout(false);
        }

        /// <summary>
        /// Is this control used in designer?
        /// </summary>
        protected bool IsInDesignMode
        {
            // Returns true when this control or any ancestor has a site in design mode. Controls
            // without a Site are skipped, and a chain with no sited control returns false.
            get
            {
                // Walk parent chain
                for (Control liveControl = this; liveControl != null; liveControl = liveControl.Parent)
                {
                    if (liveControl.Site == null)
                    {
                        continue;
                    }
                    if (liveControl.Site.DesignMode)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
