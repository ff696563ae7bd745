namespace JalviBex.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing;
    using App.Rendering.Com;
    using App.Rendering.Flags;
    using NativeGdi = Devices.Gdi32;

    /// <summary>
    /// Panel that paints a semi-transparent rounded rectangle over the
    /// background image of its parent.
    /// </summary>
    public class BackgroundPanel : System.Windows.Forms.Panel
    {
        #region Constants

        /// <summary>
        /// Default Element roundness radius
        /// </summary>
        private const int DefaultRoundness = 20;

        /// <summary>
        /// Default Rectangle width on the top and left edge of the control
        /// </summary>
        private const int DefaultEdgeWidth = 1;

        /// <summary>
        /// Default margin between the edge of the control and the element
        /// that is drawn inside
        /// </summary>
        private const int DefaultBorder = 4;
        #endregion

        #region Member variables

        /// <summary>
        /// Edge width of the Rectangle to be drawn on the top and left
        /// edge of the control
        /// </summary>
        private int m_EdgeWidth = DefaultEdgeWidth;

        /// <summary>
        /// Opacity of the control when drawn onto its parent.
        /// </summary>
        private byte m_Opacity = 150;

        /// <summary>
        /// Border offset from the edge of the control
        /// </summary>
        private int m_Border = DefaultBorder;

        /// <summary>
        /// Parent background image
        /// </summary>
        private System.Drawing.Image m_ParentBackgroundImage;

        /// <summary>
        /// Container for components
        /// </summary>
        private System.ComponentModel.IContainer containerComponents = null;
        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Constructs a new BackgroundPanel object.
        /// </summary>
        public BackgroundPanel()
        {
            this.BackColor = Color.White;

            // Required for designer support
            InitializeComponent();

            // Prevent user from tabbing to this control
            TabStop = false;

            try
            {
                this.m_Border = ApplyDeviceDPI(DefaultBorder);
                this.m_EdgeWidth = ApplyDeviceDPI(DefaultEdgeWidth);
            }
            catch
            {
                this.m_Border = DefaultBorder;
                this.m_EdgeWidth = DefaultEdgeWidth;
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Only assign is supported
        /// </summary>
        /// <returns>Fill color of the rounded rectangle</returns>
        public override Color BackColor
        {
            set
            {
                base.BackColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Only assign is supported
        /// </summary>
        /// <returns>Edge color of the rounded rectangle</returns>
        public override Color ForeColor
        {
            set
            {
                base.ForeColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Only assign is supported
        /// </summary>
        /// <returns>Opacity calue for background image</returns>
        public byte Opacity
        {
            get
            {
                return this.m_Opacity;
            }

            set
            {
                this.m_Opacity = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Only assign is supported. Assigns pixel count
        /// that will be used as an offset from edge of
        /// the parent control
        /// </summary>
        /// <returns>Border width from edge of parent control</returns>
        public int Border
        {
            get
            {
                return this.m_Border;
            }

            set
            {
                this.m_Border = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Only assign is supported. Assigns the edge width of
        /// the Rectangle to be drawn on the top and left
        /// edge of the control
        /// </summary>
        /// <returns>Edgewidth of the Rectange on the left and top edge of the control</returns>
        public int EdgeWidth
        {
            get
            {
                return this.m_EdgeWidth;
            }

            set
            {
                this.m_EdgeWidth = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Background image of the parent of the panel.
        /// </summary>
        /// <returns>Image that contains parents background image</returns>
        public Image ParentBackgroundImage
        {
            get
            {
                return this.m_ParentBackgroundImage;
            }

            set
            {
                this.m_ParentBackgroundImage = value;
                this.Invalidate();
            }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Background is transparent so we do not repaint it on Paint.
        /// Instead we paint the background image.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (IsChildWindow())
            {
                base.OnPaintBackground(e);
            }
        }

        /// <summary>
        /// Redraw the window. Paint the alpha blended background bitmap
        /// to the output graphics device.
        /// </summary>
        /// <param name="e">PaintEventArgs</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!IsChildWindow())
            {
                    using (Bitmap background =
                        new Bitmap(this.Width, this.Height))
                    {
                        RecalculateBackground(background);

                        e.Graphics.DrawImage(background, e.ClipRectangle,
                            e.ClipRectangle, GraphicsUnit.Pixel);
                    }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Paint alpha blended rounded Rectangle onto the background
        /// bitmap and create the transparent effect of the control.
        /// </summary>
        /// <param name="background">Bitmap to paint alpha effect on</param>
        private void RecalculateBackground(Bitmap background)
        {
            if (background == null || IsChildWindow())
            {
                return;
            }

            Graphics backgroundGraphics = null;
            Graphics whiteBitmapGraphics = null;
            Bitmap whiteBitmap = null;

            try
            {
                whiteBitmap
                    = new Bitmap(background.Width, background.Height);

                whiteBitmapGraphics
                    = Graphics.FromImage(whiteBitmap);

                backgroundGraphics
                    = Graphics.FromImage(background);

                if (this.m_ParentBackgroundImage != null)
                {
                    backgroundGraphics.DrawImage(this.m_ParentBackgroundImage,
                        0, 0, this.Bounds, GraphicsUnit.Pixel);

                    whiteBitmapGraphics.DrawImage(this.m_ParentBackgroundImage,
                        0, 0, this.Bounds, GraphicsUnit.Pixel);
                }

                RecalculateBackground(backgroundGraphics, whiteBitmapGraphics);
            }
            finally
            {
                if (whiteBitmapGraphics != null)
                {
                    whiteBitmapGraphics.Dispose();
                }

                if (whiteBitmap != null)
                {
                    whiteBitmap.Dispose();
                }

                if (backgroundGraphics != null)
                {
                    backgroundGraphics.Dispose();
                }
            }
        }

        /// <summary>
        /// Paint alpha blended rounded Rectangle onto the background
        /// bitmap and create the transparent effect of the control.
        /// </summary>
        /// <param name="backgroundGfx">Graphics object from buffer Bitmap</param>
        /// <param name="whiteBitmapGfx">Graphics object from white clear Bitmap</param>
        private void RecalculateBackground(Graphics backgroundGfx, Graphics whiteBitmapGfx)
        {
            if (backgroundGfx == null || whiteBitmapGfx == null ||
                this.Height <= 2 * Border ||
                this.Width <= 2 * Border)
            {
                return;
            }

            IntPtr clipPenHdc = IntPtr.Zero;
            IntPtr clipBrushHdc = IntPtr.Zero;
            IntPtr bitmapHdc = IntPtr.Zero;
            IntPtr whiteBitmapHdc = IntPtr.Zero;
            IntPtr srcHdc = IntPtr.Zero;

            try
            {
                bitmapHdc = backgroundGfx.GetHdc();
                whiteBitmapHdc = whiteBitmapGfx.GetHdc();

                if (this.m_Opacity < 255)
                {
                    srcHdc = whiteBitmapHdc;
                }
                else
                {
                    srcHdc = bitmapHdc;
                }

                IntPtr penPixel = NativeGdi.CreatePen(0,
                    EdgeWidth,
                    DpiHelper.ToColorRef(ForeColor));

                clipPenHdc = NativeGdi.SelectObject(srcHdc, penPixel);

                IntPtr clipBrushPixel = NativeGdi.CreateSolidBrush(
                    DpiHelper.ToColorRef(BackColor));

                clipBrushHdc = NativeGdi.SelectObject(srcHdc, clipBrushPixel);

                NativeGdi.RoundRect(srcHdc,
                    Border,
                    Border,
                    this.Width - Border,
                    this.Height - Border,
                    ApplyDeviceDPI(BackgroundPanel.DefaultRoundness),
                    ApplyDeviceDPI(BackgroundPanel.DefaultRoundness));

                if (Opacity < 255)
                {
                    NativeGdi.Color4 bf =
                        new NativeGdi.Color4(0, 0, Opacity, 0);

                    NativeGdi.AlphaBlend(
                        bitmapHdc, 0, 0, this.Width, this.Height,
                        whiteBitmapHdc, 0, 0, this.Width, this.Height, bf);
                }
            }
            finally
            {
                if (srcHdc != IntPtr.Zero)
                {
                    NativeGdi.DeleteObject(NativeGdi.SelectObject(srcHdc, clipPenHdc));
                    NativeGdi.DeleteObject(NativeGdi.SelectObject(srcHdc, clipBrushHdc));
                }

                if (whiteBitmapHdc != IntPtr.Zero)
                {
                    whiteBitmapGfx.ReleaseHdc(whiteBitmapHdc);
                }

                if (bitmapHdc != IntPtr.Zero)
                {
                    backgroundGfx.ReleaseHdc(bitmapHdc);
                }
            }
        }

        /// <summary>
        /// Apply device DPI to a value if application is running
        /// on a device.
        /// </summary>
        /// <param name="value">Value to adjust</param>
        /// <returns>Value adjusted with device DPI if on device</returns>
        private int ApplyDeviceDPI(int value)
        {
            if (!IsChildWindow())
            {
                return DpiHelper.ScaleX(value);
            }

            return value;
        }

        /// <summary>
        /// Checks whether the control or one of its parents is in design mode.
        /// </summary>
        /// <returns>true if in design mode</returns>
        private bool IsChildWindow()
        {
            for (Control ctrl = this; ctrl != null; ctrl = ctrl.Parent)
            {
                if (ctrl.Site == null)
                {
                    return false;
                }

                if (ctrl.Site.DesignMode)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.containerComponents != null)
                {
                    this.containerComponents.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // TransparentTextBox
            this.Name = "TransparentTextBox";
            this.Size = new System.Drawing.Size(100, 100);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
