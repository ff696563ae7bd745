namespace JalviBex.Controls.MobileSecurity
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using App.Rendering.Com;
    using App.Rendering.Flags;
    using App.Rendering.Interop;
    using NativeGdi = Devices.Gdi32;

    /// <summary>
    /// Item that is shown in the <see cref="StatusPanel"/>.
    /// </summary>
    public class StatusPanelItem
    {
        /// <summary>
        /// Name of the status item.
        /// </summary>
        private string m_Name;

        /// <summary>
        /// Values of the status item. Value is a string list to enable
        /// newlines (\n) and tabs (\t)
        /// </summary>
        private IList<string> m_ValueList;

        /// <summary>
        /// Gets status item name
        /// </summary>
        /// <returns>Value</returns>
        public string Name { get { return m_Name; } private set { m_Name = value; } }

        /// <summary>
        /// Gets value list of status item
        /// </summary>
        /// <returns>Value</returns>
        public IList<string> ValueList
        { get { return m_ValueList; } private set { m_ValueList = value; } }

        /// <summary>
        /// Add simple status item with a single value to
        /// panel.
        /// </summary>
        /// <param name="name">name of the status item (first line)</param>
        /// <param name="value">value of the status item (rest of the lines)</param>
        public StatusPanelItem(string name, string value)
        {
            Name = name;
            ValueList = new List<string>();
            ValueList.Add(value);
        }

        /// <summary>
        /// Add status item with a multiple value lines to
        /// panel.
        /// </summary>
        /// <param name="name">name of the status item (first line)</param>
        /// <param name="valueList">
        /// values of the status item (rest of the lines)</param>
        public StatusPanelItem(string name, IList<string> valueList)
        {
            Name = name;
            ValueList = new List<string>();

            for (int i = 0; i < valueList.Count; ++i)
            {
                ValueList.Add(valueList[i]);
            }
        }
    }

    /// <summary>
    /// StatusPanel is used to expose information about the product to the end user.
    /// <para>Control must be located directly on top of a parent object which must
    /// overrive the OnPaintBackground() method in order to paint the background
    /// image on the screen manually</para>
    /// </summary>
    public class StatusPanel : System.Windows.Forms.Control
    {
        #region Constants

        /// <summary>
        /// Default minimum height for a status item header
        /// </summary>
        private const int DefaultMinStatusItemHeaderHeight = 20;

        /// <summary>
        /// Default minimum height for a status item value
        /// </summary>
        private const int DefaultMinStatusItemValueHeight = 20;

        /// <summary>
        /// Default border width of the edge of the control
        /// </summary>
        private const int DefaultBorderWidth = 1;

        /// <summary>
        /// Default width of the vertical scrollbar
        /// </summary>
        private const int DefaultVerticalScrollBarWidth = 13;

        /// <summary>
        /// The amount of items to jump when clicking on the
        /// scrollbar
        /// </summary>
        private const int DefaultLargeScroll = 10;

        /// <summary>
        /// Distance between two status item values
        /// </summary>
        private const int DefaultBetweenValueMargin = 4;

        /// <summary>
        /// Default between status item header text and its values
        /// </summary>
        private const int DefaultBetweenHeaderAndValueMargin = 4;
        #endregion

        #region Member variables

        /// <summary>
        /// Transparency value is between 0 and 255
        /// </summary>
        private byte m_Opacity = 150;

        /// <summary>
        /// Border value provides offset to the edge of the parent control
        /// </summary>
        private int m_Border;

        /// <summary>
        /// Height of a single text line measured with the current font.
        /// </summary>
        private float m_StatusItemTextHeight;

        /// <summary>
        /// Height in pixels that one scroll step moves the content.
        /// </summary>
        private float m_ScrollStepHeight;

        /// <summary>
        /// Previous mouse position for mouse scrolling
        /// </summary>
        private int m_PrevMousePos;

        /// <summary>
        /// Background image of the parent control.
        /// </summary>
        private Image m_ParentBackgroundImage;

        /// <summary>
        /// Size of the control. Needed to prevent loop between
        /// layout and resize events if size of the control changes.
        /// </summary>
        private Size m_Size = new Size(0, 0);

        /// <summary>
        /// Cached background of the control. Value is created only
        /// if parent has provided <see cref="ParentBackgroundImage"/>.
        /// Then it is cached, because re-evaluting the transparency calculations
        /// is very slow and paining the component needs to be very fast.
        /// </summary>
        private Bitmap m_Background;

        /// <summary>
        /// Cached background of the top of the control.
        /// Value is created only if parent has provided
        /// <see cref="ParentBackgroundImage"/> and scrolling is
        /// required to paint all statusitem values
        /// </summary>
        private Bitmap m_TopCachedBackground;

        /// <summary>
        /// Cached background of the control. Value is created only
        /// if parent has provided <see cref="ParentBackgroundImage"/>.
        /// Then it is cached, because re-evaluting the transparency calculations
        /// is very slow and paining the component needs to be very fast.
        /// </summary>
        private Bitmap m_FinalCachedBackground;

        /// <summary>
        /// The status items shown in the panel
        /// </summary>
        private IList<StatusPanelItem> m_StatusItemList;

        /// <summary>
        /// Control for scrolling vertically if control is not able to paint
        /// all status items on screen.
        /// </summary>
        private System.Windows.Forms.VScrollBar m_VerticalScrollBar =
            new VScrollBar();
        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Constructor for StatusPanel
        /// </summary>
        public StatusPanel()
        {
            BackColor = Color.White;
            m_VerticalScrollBar.Dock = DockStyle.Right;
            m_VerticalScrollBar.Visible = false;
            m_VerticalScrollBar.ValueChanged +=
                new System.EventHandler(Control_ValueChanged);
            m_VerticalScrollBar.Value = 0;
            m_VerticalScrollBar.LargeChange = DefaultLargeScroll;
            Controls.Add(m_VerticalScrollBar);
            OnFontChanged();

            try
            {
                m_Border = ApplyDeviceDPI(DefaultBetweenValueMargin);
                m_VerticalScrollBar.Width = ApplyDeviceDPI(DefaultVerticalScrollBarWidth);
            }
            catch
            {
                m_Border = DefaultBetweenValueMargin;
                m_VerticalScrollBar.Width = DefaultVerticalScrollBarWidth;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Assigns status items to the control and repaints the control.
        /// </summary>
        /// <param name="items">Item list to show in the panel</param>
        public void SetStatusItems(IList<StatusPanelItem> items)
        {
            m_StatusItemList = items;
            AdjustScrollBarValues();
            CalculateDisplayText();
            RecalculateForegroundImage();
            Invalidate();
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Only assign is supported
        /// </summary>
        /// <returns>Background color of the panel</returns>
        public override Color BackColor
        {
            set
            {
                base.BackColor = value;
                DisposeBackgrounds();
                RecalculateForegroundImage();
                Invalidate();
            }
        }

        /// <summary>
        /// Only assign is supported
        /// </summary>
        /// <returns>Text and border color of the panel</returns>
        public override Color ForeColor
        {
            set
            {
                base.ForeColor = value;
                DisposeBackgrounds();
                RecalculateForegroundImage();
                Invalidate();
            }
        }

        /// <summary>
        /// Only assign is supported. Font must be set before assigning
        /// status items to the panel.
        /// </summary>
        /// <returns>Font of the status item panel</returns>
        public override Font Font
        {
            get
            {
                return base.Font;
            }

            set
            {
                base.Font = value;
                OnFontChanged();
                AdjustScrollBarValues();
                RecalculateForegroundImage();
                Invalidate();
            }
        }

        /// <summary>
        /// Only assign is supported. Reqires that parent
        /// overrides the OnPaintBackground() method which
        /// is used to paint the background image.
        /// </summary>
        /// <returns>Opacity calue for background image</returns>
        public byte Opacity
        {
            get
            {
                return m_Opacity;
            }

            set
            {
                m_Opacity = value;
                DisposeBackgrounds();
                RecalculateForegroundImage();
                Invalidate();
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
                return m_Border;
            }

            set
            {
                m_Border = value;
                DisposeBackgrounds();
                RecalculateForegroundImage();
                Invalidate();
            }
        }

        /// <summary>
        /// Background image of the parent of the status item panel.
        /// If value is not assigned, and parent contains a background
        /// image, painting the status item panel will be slow if
        /// trasparency level is below 255.
        /// </summary>
        /// <returns>Image that contains parents background image</returns>
        public Image ParentBackgroundImage
        {
            get
            {
                return m_ParentBackgroundImage;
            }

            set
            {
                m_ParentBackgroundImage = value;
                DisposeBackgrounds();
                RecalculateForegroundImage();
                Invalidate();
            }
        }
        #endregion

        #region Overridden methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (this.m_Background != null)
                    {
                        this.m_Background.Dispose();
                        this.m_Background = null;
                    }

                    this.DisposeBackgrounds();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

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
        /// Redraw the window. Paint cached background bitmap
        /// to the output graphics device if parent does not
        /// provide its background image
        /// </summary>
        /// <param name="e">PaintEventArgs</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!IsChildWindow())
            {
                if (this.m_Background == null)
                {
                    this.m_Background =
                        new Bitmap(this.Width, this.Height);

                    RecalculateForegroundImage();
                }

                e.Graphics.DrawImage(this.m_Background, e.ClipRectangle,
                    e.ClipRectangle,
                    GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Calculate status item values and force repaint of background image.
        /// If height of the control has changed, scrolling functionality may
        /// be required and some values need to be recalculated.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(System.EventArgs e)
        {
            if (this.m_Size == Size)
            {
                return;
            }

            this.m_Size = Size;
            base.OnResize(e);
            AdjustScrollBarValues();

            if (this.m_Background != null)
            {
                this.m_Background.Dispose();
                this.m_Background = null;
            }

            DisposeBackgrounds();
        }

        /// <summary>
        /// Used to detect when mouse scroll starts
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left && this.m_VerticalScrollBar.Visible)
            {
                this.m_PrevMousePos = e.Y;
            }
        }

        /// <summary>
        /// Used to detect when mouse is scrolling and keep track how
        /// far mouse has moved since last detected change.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.Button != MouseButtons.Left || !this.m_VerticalScrollBar.Visible)
            {
                return;
            }

            int addValue = 0;

            if (e.Y > Height)
            {
                addValue = 1;
                this.m_PrevMousePos = Height;
            }
            else if (e.Y < 0)
            {
                addValue = -1;
                this.m_PrevMousePos = 0;
            }
            else
            {
                int dy = e.Y - this.m_PrevMousePos;
                addValue = (int)(dy / this.StatusItemTextHeight);
                this.m_PrevMousePos += (int)(addValue * this.StatusItemTextHeight);
            }

            if (addValue != 0)
            {
                this.SetScrollValue(this.m_VerticalScrollBar.Value - addValue);
            }
        }

        /// <summary>
        /// Arrow, page, home and end keys scroll the content.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Down:
                    this.SetScrollValue(this.m_VerticalScrollBar.Value + this.m_VerticalScrollBar.SmallChange);
                    break;

                case Keys.Up:
                    this.SetScrollValue(this.m_VerticalScrollBar.Value - this.m_VerticalScrollBar.SmallChange);
                    break;

                case Keys.Next:
                    this.SetScrollValue(this.m_VerticalScrollBar.Value + this.m_VerticalScrollBar.LargeChange);
                    break;

                case Keys.Prior:
                    this.SetScrollValue(this.m_VerticalScrollBar.Value - this.m_VerticalScrollBar.LargeChange);
                    break;

                case Keys.Home:
                    this.m_VerticalScrollBar.Value = 0;
                    break;

                case Keys.End:
                    this.m_VerticalScrollBar.Value =
                        this.m_VerticalScrollBar.Maximum
                        - this.m_VerticalScrollBar.LargeChange + 1;
                    break;
            }

            base.OnKeyDown(e);
        }
        #endregion

        #region Private properties

        /// <summary>
        /// Distance between two status item values, adjusted to the device DPI.
        /// </summary>
        private int ValueMargin { get { return ApplyDeviceDPI(DefaultBetweenValueMargin); } }

        /// <summary>
        /// Distance between status item header and value lines, adjusted to the
        /// device DPI.
        /// </summary>
        private int BetweenHeaderAndValueMargin { get { return this.MinStatusItemHeaderHeight / 2; } }

        /// <summary>
        /// Minimum height of a status item header, adjusted to the device DPI.
        /// </summary>
        private int MinStatusItemHeaderHeight
        {
            get
            {
                return ApplyDeviceDPI(DefaultMinStatusItemHeaderHeight);
            }
        }

        /// <summary>
        /// Minimum height of a status item value line, adjusted to the device DPI.
        /// </summary>
        private int MinStatusItemValueHeight
        {
            get
            {
                return ApplyDeviceDPI(DefaultMinStatusItemValueHeight);
            }
        }

        /// <summary>
        /// Width of the border around this control.
        /// </summary>
        private int BorderWidth
        {
            get
            {
                return ApplyDeviceDPI(DefaultBorderWidth);
            }
        }

        /// <summary>
        /// Client size width of the control.
        /// </summary>
        private int ClientWidth
        {
            get
            {
                int width = Width - 2 * this.Border;

                if (this.m_VerticalScrollBar.Visible)
                {
                    width -= this.m_VerticalScrollBar.Width;
                }

                return width;
            }
        }

        /// <summary>
        /// Client size height of the control.
        /// </summary>
        private int ClientHeight
        {
            get
            {
                return Height - 2 * this.Border - 2 * this.BetweenHeaderAndValueMargin;
            }
        }

        /// <summary>
        /// Height in pixels of one scroll step. Calculated in
        /// AdjustScrollBarValues() method.
        /// </summary>
        private float StatusItemTextHeight { get { return this.m_ScrollStepHeight; } set { this.m_ScrollStepHeight = value; } }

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
        #endregion

        #region Private event handlers

        /// <summary>
        /// Event handler for value changed events of the vertical scrollbar
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void Control_ValueChanged(object sender, EventArgs e)
        {
            RecalculateForegroundImage();
            Invalidate();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Paint the content of the status items in a bitmap to be able to
        /// paint the control fast, because maniplating the pixels is required
        /// if transparency level is below 255
        /// </summary>
        private void RecalculateForegroundImage()
        {
            if (this.m_Background == null || IsChildWindow())
            {
                return;
            }

            if (this.m_FinalCachedBackground == null ||
                this.m_TopCachedBackground == null)
            {
                CreateBitmaps();
            }

            Graphics gfx = null;

            try
            {
                gfx = Graphics.FromImage(this.m_Background);

                if (this.m_VerticalScrollBar.Visible)
                {
                    gfx.DrawImage(this.m_TopCachedBackground, 0, 0);
                }
                else
                {
                    gfx.DrawImage(this.m_FinalCachedBackground, 0, 0);
                }

                PaintGraphics(gfx);
            }
            finally
            {
                if (gfx != null)
                {
                    gfx.Dispose();
                }
            }
        }

        /// <summary>
        /// Paint status item values to the graphics object.
        /// </summary>
        /// <param name="graphics">Graphics object</param>
        private void PaintGraphics(Graphics graphics)
        {
            if (graphics == null ||
                this.m_StatusItemList == null ||
                this.m_StatusItemList.Count == 0)
            {
                return;
            }

            Brush valueBrush = null;
            Font headerFont = null;
            Font valueFont = null;
            StringFormat format = null;

            try
            {
                valueBrush = new SolidBrush(ForeColor);
                headerFont = new System.Drawing.Font(Font.Name, Font.Size, FontStyle.Regular);
                valueFont = new System.Drawing.Font(Font.Name, Font.Size, FontStyle.Bold);
                format = new StringFormat();

                RectangleF rc = new RectangleF(
                    (float)(Border + this.BetweenHeaderAndValueMargin),
                    (float)(Border + this.BetweenHeaderAndValueMargin),
                    (float)(this.ClientWidth - (2 * this.BetweenHeaderAndValueMargin)),
                    this.m_StatusItemTextHeight);

                rc.Y -= this.m_VerticalScrollBar.Value * StatusItemTextHeight;

                for (int h = 0; h < this.m_StatusItemList.Count; ++h)
                {
                    rc.Height = this.m_StatusItemTextHeight;

                    if (rc.Bottom > Border)
                    {
                        if (rc.Bottom > Height - Border)
                        {
                            rc.Height = Height - Border - rc.Top;
                        }

                        graphics.DrawString(this.m_StatusItemList[h].Name, valueFont,
                            valueBrush, rc, format);
                    }

                    rc.Y += this.m_StatusItemTextHeight;

                    if (rc.Y >= Height - Border)
                    {
                        break;
                    }

                    string txt = string.Empty;
                    int linesAffected = 0;
                    IList<string> valueStringList = this.m_StatusItemList[h].ValueList;

                    for (int i = 0; i < valueStringList.Count; ++i)
                    {
                        CalculateMultipleLineDisplayText(graphics, valueStringList[i],
                            out txt, out linesAffected);

                        rc.Height = linesAffected * this.m_StatusItemTextHeight;

                        if (rc.Bottom > Border)
                        {
                            if (rc.Bottom > Height - Border)
                            {
                                rc.Height = Height - Border - rc.Top;
                            }

                            graphics.DrawString(txt, headerFont,
                                    valueBrush, rc, format);
                        }

                        rc.Y += rc.Height + this.ValueMargin;

                        if (rc.Top >= Height - Border)
                        {
                            break;
                        }
                    }
                }

                // Calculation is not 100% accurate therefore clean the partial
                // line on the top edge of the control if scrolling down
                if (this.m_VerticalScrollBar.Value > 0 && this.ParentBackgroundImage != null)
                {
                    Rectangle clearTopBorderRect;
                    Rectangle boundsRect = this.Bounds;
                    clearTopBorderRect = new Rectangle(boundsRect.Left, Bounds.Top,
                        Width, Border);
                    graphics.DrawImage(this.ParentBackgroundImage, 0, 0,
                        clearTopBorderRect, GraphicsUnit.Pixel);
                }
            }
            finally
            {
                if (valueBrush != null)
                {
                    valueBrush.Dispose();
                }

                if (headerFont != null)
                {
                    headerFont.Dispose();
                }

                if (valueFont != null)
                {
                    valueFont.Dispose();
                }

                if (format != null)
                {
                    format.Dispose();
                }
            }
        }

        /// <summary>
        /// Calculate linebreaks to a multi-line string and return the string
        /// and number of lines after drawing
        /// </summary>
        /// <param name="graphics">The gfx object used to measure the string dimens</param>
        /// <param name="text">text to be formatted</param>
        /// <param name="linearText">modified text with linebreaks</param>
        /// <param name="linesAffected">number of lines drawn to buffer</param>
        private void CalculateMultipleLineDisplayText(Graphics graphics, string text,
            out string linearText, out int linesAffected)
        {
            linearText = string.Empty;
            linesAffected = 0;
            int width;
            int charCount;
            int currentIndex;
            int newLineIndex;

            charCount = 0;
            currentIndex = 0;
            newLineIndex = 0;

            width = (int)(ClientWidth -
                            (2 * this.BetweenHeaderAndValueMargin));

            newLineIndex = text.IndexOf(Environment.NewLine, currentIndex,
                        System.StringComparison.Ordinal);

            while (newLineIndex >= 0)
            {
                string upperLine = text.Substring(currentIndex,
                    newLineIndex - currentIndex);

                int currentSubStringIndex = 0;

                ++linesAffected;

                while (currentSubStringIndex < upperLine.Length)
                {
                    charCount = DeviceMeasureStringIndex(graphics,
                        upperLine.Substring(currentSubStringIndex),
                        Font, width);

                    linearText += upperLine.Substring(currentSubStringIndex, charCount);

                    currentSubStringIndex += charCount;

                    if (currentSubStringIndex < upperLine.Length)
                    {
                        ++linesAffected;

                        if (upperLine[currentSubStringIndex] != ' ')
                        {
                            linearText += ' ';
                        }
                    }
                }

                linearText += Environment.NewLine;

                currentIndex = newLineIndex + Environment.NewLine.Length;
                newLineIndex = text.IndexOf(Environment.NewLine, currentIndex,
                        System.StringComparison.Ordinal);
            }

            // Handle single line text and/or rest of the lines that
            // does not contain a newline
            while (currentIndex < text.Length)
            {
                ++linesAffected;

                charCount = DeviceMeasureStringIndex(graphics,
                        text.Substring(currentIndex), Font, width);

                linearText += text.Substring(currentIndex, charCount);

                currentIndex += charCount;

                if (currentIndex < text.Length && text[currentIndex] != ' ')
                {
                    linearText += ' ';
                }
            }
        }

        /// <summary>
        /// Dispose device and full background alpha buffers
        /// </summary>
        private void DisposeBackgrounds()
        {
            if (this.m_TopCachedBackground != null)
            {
                this.m_TopCachedBackground.Dispose();
                this.m_TopCachedBackground = null;
            }

            if (this.m_FinalCachedBackground != null)
            {
                this.m_FinalCachedBackground.Dispose();
                this.m_FinalCachedBackground = null;
            }
        }

        /// <summary>
        /// Create buffered bitmaps for only long enough to display entire
        /// device visisble control. If scrolling is available, create
        /// full size buffer bitmaps.
        /// </summary>
        private void CreateBitmaps()
        {
            DisposeBackgrounds();

            // Create device buffere
            this.m_TopCachedBackground =
                new Bitmap(Width - this.m_VerticalScrollBar.Width,
                    Height);

            this.m_FinalCachedBackground =
                new Bitmap(Width,
                    Height);

            RecalculateBackground(this.m_TopCachedBackground);
            RecalculateBackground(this.m_FinalCachedBackground);
        }

        /// <summary>
        /// Calculate alpha values for buffered device background bitmap
        /// </summary>
        /// <param name="background">Device bitmap to calculate</param>
        private void RecalculateBackground(Bitmap background)
        {
            // Nothing to draw from until the parent provides its background.
            if (this.ParentBackgroundImage == null ||
                background.Height <= 2 * Border ||
                background.Width <= 2 * Border ||
                background == null || this.ParentBackgroundImage == null)
            {
                return;
            }

            Bitmap whiteBitmap = new Bitmap(background.Width,
                background.Height);

            IntPtr clipTextHdc = System.IntPtr.Zero;
            IntPtr clipBackHdc = System.IntPtr.Zero;
            IntPtr bitmapDC = System.IntPtr.Zero;
            IntPtr whiteBitmapDC = System.IntPtr.Zero;
            IntPtr srcHdc = System.IntPtr.Zero;

            Graphics background_graphics = null;
            Graphics whiteBitmap_graphics = null;

            try
            {
                background_graphics =
                    Graphics.FromImage(background);

                whiteBitmap_graphics =
                    Graphics.FromImage(whiteBitmap);

                background_graphics.Clear(Color.Black);
                whiteBitmap_graphics.Clear(Color.Black);

                background_graphics.DrawImage(this.ParentBackgroundImage,
                    0, 0, this.Bounds, GraphicsUnit.Pixel);

                whiteBitmap_graphics.DrawImage(this.ParentBackgroundImage,
                    0, 0, this.Bounds, GraphicsUnit.Pixel);

                bitmapDC = background_graphics.GetHdc();
                whiteBitmapDC = whiteBitmap_graphics.GetHdc();

                if (this.m_Opacity < 255)
                {
                    srcHdc = whiteBitmapDC;
                }
                else
                {
                    srcHdc = bitmapDC;
                }

                IntPtr penPixel = NativeGdi.CreatePen(0,
                    BorderWidth,
                    DpiHelper.ToColorRef(ForeColor));

                clipTextHdc = NativeGdi.SelectObject(srcHdc, penPixel);

                IntPtr clipBrushPixel = NativeGdi.CreateSolidBrush(
                    DpiHelper.ToColorRef(BackColor));

                clipBackHdc = NativeGdi.SelectObject(srcHdc, clipBrushPixel);

                NativeGdi.RoundRect(srcHdc,
                    Border,
                    Border,
                    background.Width - Border,
                    background.Height - Border,
                    MinStatusItemHeaderHeight,
                    MinStatusItemValueHeight);

                // Needs to be last since it releases clipping hdc
                if (this.m_Opacity < 255)
                {
                    NativeGdi.Color4 bf =
                        new NativeGdi.Color4(0, 0, this.m_Opacity, 0);

                    NativeGdi.AlphaBlend(
                        bitmapDC, 0, 0, background.Width, background.Height,
                        whiteBitmapDC, 0, 0, whiteBitmap.Width, whiteBitmap.Height, bf);
                }
            }
            finally
            {
                if (srcHdc != System.IntPtr.Zero)
                {
                    NativeGdi.DeleteObject(NativeGdi.SelectObject(srcHdc, clipTextHdc));
                    NativeGdi.DeleteObject(NativeGdi.SelectObject(srcHdc, clipBackHdc));
                }

                if (whiteBitmap_graphics != null)
                {
                    if (whiteBitmapDC != System.IntPtr.Zero)
                    {
                        whiteBitmap_graphics.ReleaseHdc(whiteBitmapDC);
                    }

                    whiteBitmap_graphics.Dispose();
                }

                if (whiteBitmap != null)
                {
                    whiteBitmap.Dispose();
                }

                if (background_graphics != null)
                {
                    if (bitmapDC != System.IntPtr.Zero)
                    {
                        background_graphics.ReleaseHdc(bitmapDC);
                    }

                    background_graphics.Dispose();
                }
            }
        }

        /// <summary>
        /// Calculate font metrics again
        /// </summary>
        private void OnFontChanged()
        {
            using (Graphics gfx = CreateGraphics())
            {
                this.m_StatusItemTextHeight = gfx.MeasureString("W", Font).Height;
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
        /// Measures the length of the string.
        /// </summary>
        /// <param name="graphics">The gfx object used to measure the string dimens</param>
        /// <param name="text">The text.</param>
        /// <param name="font">The font.</param>
        /// <param name="maxWidth">Width of the max.</param>
        /// <returns>String length</returns>
        private static int DeviceMeasureStringIndex(Graphics graphics,
            string text, Font font, float maxWidth)
        {
            SizeF desiredSize = graphics.MeasureString(text, font);

            if (desiredSize.Width > maxWidth)
            {
                int startCharpos = (int)(maxWidth / graphics.MeasureString("W", font).Width);

                string substr = string.Empty;
                float substrlength = 0;

                for (int i = Math.Max(startCharpos, 0) + 1; i <= text.Length; ++i)
                {
                    substr = text.Substring(0, i);
                    substrlength = graphics.MeasureString(substr, font).Width;

                    if (substrlength > maxWidth)
                    {
                        return Math.Max(i - 1, 1);
                    }

                    if (substrlength == maxWidth)
                    {
                        return i;
                    }
                }
            }

            return text.Length;
        }

        /// <summary>
        /// Counts the lines the text needs when broken to the given width.
        /// </summary>
        /// <param name="graphics">The gfx object used to measure the string dimens</param>
        /// <param name="text">Text to measure</param>
        /// <param name="maxWidth">Maximum width of the string after breaking into lines</param>
        /// <returns>Number of lines</returns>
        private int CalculateLineCount(Graphics graphics, string text, float maxWidth)
        {
            // Calculate line count by going through text character by character
            int lineCount = 0;
            int index = 0;
            int charsPerLine = 0;
            int minCharsPerLine;
            SizeF desiredSize = graphics.MeasureString(text, Font);

            if (desiredSize.Width <= maxWidth)
            {
                return text.Length > 0 ? 1 : 0;
            }

            float stringWidth;
            string currentLine;
            minCharsPerLine = (int)(maxWidth / graphics.MeasureString("W", Font).Width);
            currentLine = string.Empty;
            stringWidth = 0;

            while (index <= text.Length)
            {
                lineCount++;
                charsPerLine = Math.Max(minCharsPerLine, 0) + 1;

                for (; charsPerLine <= text.Length - index; ++charsPerLine)
                {
                    currentLine = text.Substring(index, charsPerLine);
                    stringWidth = graphics.MeasureString(currentLine, Font).Width;

                    if (stringWidth >= maxWidth)
                    {
                        if (stringWidth > maxWidth)
                        {
                            charsPerLine--;
                        }

                        break;
                    }
                }

                index += Math.Max(charsPerLine, 1);
            }

            return lineCount;
        }

        /// <summary>
        /// Calculate string showed in the control.
        /// </summary>
        private void CalculateDisplayText()
        {
            if (AccessibilityHelper.IsEnabled())
            {
                // Expose the status items as the text of this control
                string txt = string.Empty;

                foreach (StatusPanelItem item in this.m_StatusItemList)
                {
                    for (int i = 0; i < item.ValueList.Count; ++i)
                    {
                        txt += item.Name + '\t' +
                            item.ValueList[i] + Environment.NewLine;
                    }
                }

                if (this.Text != txt)
                {
                    this.Text = txt;
                }
            }
        }

        /// <summary>
        /// Calculate the height that the status items will use if they are shown
        /// on the screen.
        /// </summary>
        /// <returns>Height in pixels</returns>
        private float CalculateMaximumHeight(bool isScrollBarVisible)
        {
            float height = 0;

            if (this.m_StatusItemList == null || this.m_StatusItemList.Count == 0)
            {
                return height;
            }

            using (Graphics graphics = CreateGraphics())
            {
                int maxLength = Width - 2 * Border - 2 * BetweenHeaderAndValueMargin;

                if (isScrollBarVisible)
                {
                    maxLength -= this.m_VerticalScrollBar.Width;
                }

                for (int i = 0; i < this.m_StatusItemList.Count; ++i)
                {
                    height += this.m_StatusItemTextHeight;
                    IList<string> valueStringList = this.m_StatusItemList[i].ValueList;

                    foreach (string valueString in valueStringList)
                    {
                        int startSubIndex = 0;
                        int subStringIndex = 0;
                        int lineCount = 0;

                        subStringIndex =
                            valueString.IndexOf(Environment.NewLine,
                                startSubIndex, System.StringComparison.Ordinal);

                        while (subStringIndex >= 0)
                        {
                            lineCount += CalculateLineCount(graphics,
                                valueString.Substring(startSubIndex,
                                subStringIndex - startSubIndex),
                                maxLength);

                            startSubIndex = subStringIndex + Environment.NewLine.Length;
                            subStringIndex =
                                valueString.IndexOf(Environment.NewLine,
                                startSubIndex, System.StringComparison.Ordinal);
                        }

                        if (valueString.Length > startSubIndex)
                        {
                            lineCount += CalculateLineCount(graphics,
                                valueString.Substring(startSubIndex),
                                maxLength);
                        }

                        height += lineCount * this.m_StatusItemTextHeight;

                        height += this.ValueMargin;
                    }
                }
            }

            return height;
        }

        /// <summary>
        /// Recalculate scrollbar values
        /// </summary>
        private void AdjustScrollBarValues()
        {
            float height = CalculateMaximumHeight(false);
            bool isScrollBarVisible =
                (height > Height - 2 * Border - this.BetweenHeaderAndValueMargin);

            this.m_VerticalScrollBar.Enabled =
                this.m_VerticalScrollBar.Visible = isScrollBarVisible;

            if (this.m_VerticalScrollBar.Enabled)
            {
                height = CalculateMaximumHeight(true);

                float totalPages = height / ClientHeight;

                this.m_VerticalScrollBar.Maximum =
                    (int)Math.Ceiling(totalPages * DefaultLargeScroll);

                int scrollPages = this.m_VerticalScrollBar.Maximum -
                    this.m_VerticalScrollBar.LargeChange + 1;

                StatusItemTextHeight = (height - ClientHeight) / scrollPages;
            }
            else
            {
                this.m_VerticalScrollBar.Value = 0;
                StatusItemTextHeight = 0;
            }
        }

        /// <summary>
        /// Sets the scrollbar value limited to its scrollable range
        /// </summary>
        /// <param name="value">Requested value</param>
        private void SetScrollValue(int value)
        {
            int max = Math.Max(this.m_VerticalScrollBar.Minimum,
                this.m_VerticalScrollBar.Maximum - this.m_VerticalScrollBar.LargeChange + 1);
            this.m_VerticalScrollBar.Value =
                Math.Min(Math.Max(value, this.m_VerticalScrollBar.Minimum), max);
        }
        #endregion
    }
}
