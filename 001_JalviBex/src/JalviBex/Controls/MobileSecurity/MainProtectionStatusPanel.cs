using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using App.Rendering.Com;
using App.Rendering.Flags;
using App.Rendering.Interop;
using JalviBex.Controls.Drawing;
using NativeGdi = Devices.Gdi32;

namespace JalviBex.Controls.MobileSecurity
{
    /// <summary>
    /// This UI component is used in several Mobile Security 5.0 UIs. It uses alpha bitmaps as logo and enabled by images.
    /// It is drawn transparently relative to the parent control's background image.
    /// </summary>
    public class MainProtectionStatusPanel : UserControl
    {
        // Constants
        const int DEFAULT_OPACITY = 20;
        const int TEXT_MARGIN = 20;        
        const int BOTTOM_MARGIN = 1;
        const int MARGIN = 8;
        
        // State variables
        string title = String.Empty;
        string protectionStatusLine;
        string subscriptionStatusLine;
        string updateStatusLine;
        byte opacity = 150;

        Color protectionStatusLineColor = Color.Black;
        Color subscriptionStatusLineColor = Color.Black;
        Color updateStatusLineColor = Color.Black;
        Image parentControlBackgroundImage;
        
        AlphaBitmap enabledByImage;
        AlphaBitmap twoLineEnabledByImage;
        AlphaBitmap statusImage;
        AlphaBitmap logo;
        Font titleFont;
        Font statusFont;
        private IContainer components;

        #region Properties

        /// <summary>
        /// Opacity value for the control's transparency
        /// </summary>
        public byte Opacity
        {
            get { return opacity; }
            set
            {
                opacity = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Font of this control's title. Make sure to dispose the font.
        /// </summary>
        public Font TitleFont
        {
            get { return titleFont; }
            set
            {
                titleFont = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Font in which the protection, update and subscription texts of the control is drawn. Make sure to dispose the font.
        /// </summary>
        public Font StatusFont
        {
            get { return statusFont; }
            set
            {
                statusFont = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The title of the control
        /// </summary>
        
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnTextUpdated();
                Invalidate();
            }
        }

        /// <summary>
        /// Text used to describe the protection status
        /// </summary>
        public string ProtectionStatusLine
        {
            get { return protectionStatusLine; }
            set
            {
                protectionStatusLine = value;
                OnTextUpdated();
                Invalidate();
            }
        }

        /// <summary>
        /// Text used to describe the current update status
        /// </summary>
        public string UpdateStatusLine
        {
            get { return updateStatusLine; }
            set
            {
                updateStatusLine = value;
                OnTextUpdated();
                Invalidate();
            }
        }

        /// <summary>
        /// Text used to describe the remaining subscription duration
        /// </summary>
        public string SubscriptionStatusLine
        {
            get { return subscriptionStatusLine; }
            set
            {
                subscriptionStatusLine = value;
                OnTextUpdated();
                Invalidate();
            }
        }

        /// <summary>
        /// Color of the protection status line text
        /// </summary>
        public Color ProtectionStatusLineColor
        {
            get { return protectionStatusLineColor; }
            set
            {
                protectionStatusLineColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Color of the subscription status line text
        /// </summary>
        public Color SubscriptionStatusLineColor
        {
            get { return subscriptionStatusLineColor; }
            set
            {
                subscriptionStatusLineColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Color of the update status line text
        /// </summary>
        public Color UpdateStatusLineColor
        {
            get { return updateStatusLineColor; }
            set
            {
                updateStatusLineColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The image of the parent control used to create the transparency effect
        /// </summary>
        public Image ParentControlBackgroundImage
        {
            get { return parentControlBackgroundImage; }
            set
            {
                parentControlBackgroundImage = value;
                Invalidate();
            }
        }
        
        /// <summary>
        /// The image of shield, which displays the protection status, that is a main purpose of the control.
        /// </summary>
        public AlphaBitmap StatusImage
        {
            get { return statusImage; }
            set
            {
                statusImage = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The product logo to be drawn to the control
        /// </summary>
        public AlphaBitmap Logo
        {
            get { return logo; }
            set
            {
                logo = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The image that displays the answer to "Are am i connected", which is a main purpose of the control.
        /// </summary>
        public AlphaBitmap EnabledByImage
        {
            get { return enabledByImage; }
            set
            {
                enabledByImage = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The image that displays the answer to "Are am i connected", which is a main purpose of the control.
        /// It is ment to be used in mobile devices, which have limited display resolution and are in landscape orientation.
        /// </summary>
        public AlphaBitmap TwoLineEnabledByImage
        {
            get { return twoLineEnabledByImage; }
            set
            {
                twoLineEnabledByImage = value;
                Invalidate();
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Constructs a new MainProtectionStatusPanel
        /// </summary>        
        public MainProtectionStatusPanel()
        {
            BackColor = Color.White;
            InitializeComponent();
            TabStop = false;
        }
        #endregion

        #region Overridden methods

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (IsInDesignMode)
            {
                base.OnPaintBackground(e);
            }
        }

        protected override void OnPaint(PaintEventArgs e) 
        {
            if (!IsInDesignMode)
            {
                using (Bitmap backBuffer = new Bitmap(Width, Height))
                {
                    DrawControls(backBuffer);
                    // Draw everything to the screen
                    e.Graphics.DrawImage(backBuffer, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
                }
            }
        }
        #endregion

        #region Private methods
        int GapBetweenIcons
        {
            get { return PixelSize(MARGIN); }
        }

        bool IsInDesignMode
        {
            get
            {
                for (Control control = this; control != null; control = control.Parent)
                {
                    if (control.Site == null)
                    {
                        return false;
                    }
                    if (control.Site.DesignMode)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private void DrawControls(Bitmap backBuffer)
        {
            if (backBuffer == null || IsInDesignMode)
            {
                return;
            }
            
            Graphics bufferGraphics = null;
            try
            {
                bufferGraphics = Graphics.FromImage(backBuffer);                

                // Draw the translucent panel, which is in the background
                DrawTransparentPanel(bufferGraphics, backBuffer.Width, backBuffer.Height);

                Point drawPoint = new Point(GapBetweenIcons, GapBetweenIcons);
                if (DpiScaling.IsMobile())
                { 
                    // On mobile platform we anchor the contents on the control's upper edge
                    drawPoint = new Point(GapBetweenIcons, GapBetweenIcons + TEXT_MARGIN * 1 / 2);
                }

                // Status image
                if (statusImage != null)
                {
                    DrawAlphaBitmap(bufferGraphics, statusImage, drawPoint);
                    drawPoint.X += statusImage.Size.Width + GapBetweenIcons;
                }

                // Texts next to status image
                drawPoint.Y += DrawTexts(bufferGraphics, drawPoint);

                // Enabled by image
                bool twoLineImageWasDrawn = false;
                if (enabledByImage != null && twoLineEnabledByImage != null)
                {
                    if (drawPoint.Y + enabledByImage.Size.Height + GapBetweenIcons * 2 <= Height)
                    {
                        drawPoint.Y += GapBetweenIcons;
                        // Image can be drawn fully in vertical orientation
                        DrawAlphaBitmap(bufferGraphics, enabledByImage, drawPoint);
                    }
                    else
                    {
                        // Device is in landscape mode, which is not supported, but we have to bear this in mind
                        Rectangle screenSize = Screen.PrimaryScreen.Bounds;
                        if (screenSize.Width > Screen.PrimaryScreen.Bounds.Height)
                        {
                            // Draw the two line image on the right side of the control
                            drawPoint.X = Width - GapBetweenIcons - twoLineEnabledByImage.Size.Width;
                            drawPoint.Y = (Height - twoLineEnabledByImage.Size.Height) / 2;
                            DrawAlphaBitmap(bufferGraphics, twoLineEnabledByImage, drawPoint);
                            twoLineImageWasDrawn = true;
                        }
                        else if (drawPoint.Y + enabledByImage.Size.Height < Height)
                        {
                            // Draw the image at the bottom in case we do not have space in the display to show
                            // the contents in vertical orientation
                            drawPoint.Y = drawPoint.Y + (Height - (drawPoint.Y + enabledByImage.Size.Height)) / 2;
                            DrawAlphaBitmap(bufferGraphics, enabledByImage, drawPoint);
                        }
                    }
                }

                // Draw the logo
                if (!twoLineImageWasDrawn && logo != null)
                {
                    Rectangle screenSize = Screen.PrimaryScreen.Bounds;
                    // Device is in landscape mode, which is not supported, but we have to bear this in mind
                    if (screenSize.Width > Screen.PrimaryScreen.Bounds.Height)
                    {
                        // Draw the logo on the right side of the control
                        drawPoint.X = Width - GapBetweenIcons - logo.Size.Width;
                        drawPoint.Y = (Height - logo.Size.Height) / 2;
                        DrawAlphaBitmap(bufferGraphics, logo, drawPoint);
                    }
                }

            }
            finally
            {
                if (bufferGraphics != null)
                {
                    bufferGraphics.Dispose();
                }
            }
        }

        private void DrawTransparentPanel(Graphics bufferGraphics, int width, int height)
        {
            if (bufferGraphics == null)
            {
                return;
            }
            
            IntPtr bufferHdc = IntPtr.Zero;
            IntPtr bitmapHdc = IntPtr.Zero;
            Graphics parentControlCopyGraphics = null;
            Bitmap parentControlCopy = null;
            try
            {
                parentControlCopy = new Bitmap(width, height);

                parentControlCopyGraphics = Graphics.FromImage(parentControlCopy);
                bufferGraphics.DrawImage(parentControlBackgroundImage, 0, 0, Bounds, GraphicsUnit.Pixel);
                parentControlCopyGraphics.DrawImage(parentControlBackgroundImage, 0, 0, Bounds, GraphicsUnit.Pixel);

                bufferHdc = bufferGraphics.GetHdc();
                bitmapHdc = parentControlCopyGraphics.GetHdc();
                // Draw the background image
                if (opacity < 255)
                {
                    DrawTransparentMap(bitmapHdc, width, height);

                    // Combine the background image with the parent control's background iamge
                    NativeGdi.Color4 bf = new NativeGdi.Color4(0x00, 0x00, Opacity, 0x00);
                    NativeGdi.AlphaBlend(bufferHdc, 0, 0, width, height,
                                             bitmapHdc, 0, 0, width, height, bf);

                }
                else
                {
                    DrawTransparentMap(bufferHdc, width, height);
                }
            }
            finally
            {
                if (parentControlCopyGraphics != null)
                {
                    if (bitmapHdc != IntPtr.Zero)
                    {
                        parentControlCopyGraphics.ReleaseHdc(bitmapHdc);
                    }
                    parentControlCopyGraphics.Dispose();
                }
                if (parentControlCopy != null)
                {
                    parentControlCopy.Dispose();
                }
                if (bufferGraphics != null && bufferHdc != IntPtr.Zero)
                {
                    bufferGraphics.ReleaseHdc(bufferHdc);
                }
            }
        }

        private static void DrawAlphaBitmap(Graphics bufferGraphics, AlphaBitmap statusImage, Point drawPoint)
        {
            if (bufferGraphics == null || statusImage == null)
            {
                return;
            }

            IntPtr bufferHdc = IntPtr.Zero;
            
            try
            {
                bufferHdc = bufferGraphics.GetHdc();
                statusImage.Draw(bufferHdc, drawPoint);
            }
            finally
            {
                if (bufferHdc != IntPtr.Zero)
                {
                    bufferGraphics.ReleaseHdc(bufferHdc);
                }
            }
        }

        private void DrawTransparentMap(IntPtr graphics, int width, int height)
        {
            IntPtr previousPen = IntPtr.Zero;
            IntPtr previousBrush = IntPtr.Zero;
            try
            {
                IntPtr penTobeSelected = NativeGdi.CreatePen(0, PixelSize(1), DpiHelper.ToColorRef(ForeColor));
                previousPen = NativeGdi.SelectObject(graphics, penTobeSelected);

                IntPtr brushTobeSelected = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(BackColor));
                previousBrush = NativeGdi.SelectObject(graphics, brushTobeSelected);

                NativeGdi.RoundRect(graphics, 0, 0, width, height, PixelSize(TEXT_MARGIN), PixelSize(TEXT_MARGIN));
            }
            finally
            {
                NativeGdi.DeleteObject(NativeGdi.SelectObject(graphics, previousPen));
                NativeGdi.DeleteObject(NativeGdi.SelectObject(graphics, previousBrush));
            }
        }


        /// <summary>
        /// Draws the title and the three status lines to the control and returns
        /// the amount of pixels downwards to which the text block filled the control
        /// </summary>
        /// <param name="bufferGraphics">Graphics, where the text block should be drawn</param>
        /// <param name="drawPoint">Point where to draw the text block</param>
        /// <returns>The amount of vertical pixels that the text filled</returns>
        private int DrawTexts(Graphics bufferGraphics, Point drawPoint)
        {
            if (string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(UpdateStatusLine) && string.IsNullOrEmpty(SubscriptionStatusLine))
            {
                return 0;
            }

            // Create to graphic helper member
            Font protectionFont = titleFont;
            Font statusFont = this.statusFont;

            Brush normalForeBrush = null;
            Brush protectionStatusForeBrush = null;
            Brush updateStatusForeBrush = null;
            Brush subscriptionStatusForeBrush = null;

            // Draw the text to the screen andgarge the top of the text which represents the start of the drawing point.
            int textTopPosition = drawPoint.Y;
            try
            {
                if (titleFont == null)
                {
                    protectionFont = new Font(Font.Name, Font.Size + 2, FontStyle.Bold);
                }
                if (this.statusFont == null)
                {
                    float normalFontSize = Font.Size;
                    if (DpiScaling.IsMobile())
                    {
                        normalFontSize = Font.Size + 1;
                    }
                    statusFont = new Font(Font.Name, normalFontSize, FontStyle.Regular);
                }

                normalForeBrush = new SolidBrush(ForeColor);
                protectionStatusForeBrush = new SolidBrush(protectionStatusLineColor);
                updateStatusForeBrush = new SolidBrush(updateStatusLineColor);
                subscriptionStatusForeBrush = new SolidBrush(subscriptionStatusLineColor);

                // Draw the title text
                bufferGraphics.DrawString(title, protectionFont, normalForeBrush, drawPoint.X, textTopPosition);
                SizeF textSize = bufferGraphics.MeasureString(title, protectionFont);
                textTopPosition += (int)textSize.Height;
                // Separate the title text from the next line so that they appear to be in separate blocks
                int gapBetweenTitleAndProtectionStatus = 5;
                if (DpiScaling.IsMobile())
                {
                    textTopPosition += gapBetweenTitleAndProtectionStatus;
                }

                // Draw the protection status line text
                bufferGraphics.DrawString(protectionStatusLine, statusFont, protectionStatusForeBrush, drawPoint.X, textTopPosition);
                textSize = bufferGraphics.MeasureString(protectionStatusLine, statusFont);
                textTopPosition += (int)textSize.Height;

                // If there is enough space to fit all the rest of the lines below the "enabledBy" image, then include a smaller gap
                if (enabledByImage != null)
                {
                    if (textTopPosition + textSize.Height * 2 + enabledByImage.Size.Height + GapBetweenIcons * 2 <= Height)
                    {
                        textTopPosition += GapBetweenIcons;
                    }
                }
                else if (textTopPosition + textSize.Height * 2 + GapBetweenIcons <= Height)
                {
                    textTopPosition += GapBetweenIcons;
                }
                    
                // Separate the enabled line from the update and subscripton lines
                if (DpiScaling.IsMobile())
                {
                    int gapBetweenEnabledAndStatus = 15;
                    textTopPosition += gapBetweenEnabledAndStatus;
                }

                // Draw update status line
                bufferGraphics.DrawString(updateStatusLine, statusFont, updateStatusForeBrush, drawPoint.X, textTopPosition);
                textSize = bufferGraphics.MeasureString(updateStatusLine, statusFont);
                textTopPosition += (int)textSize.Height;

                if (DpiScaling.IsMobile())
                {
                    int gapBetweenUpdateAndSubscription = 5;
                    textTopPosition += gapBetweenUpdateAndSubscription;
                }
                // Draw subscription status line
                bufferGraphics.DrawString(subscriptionStatusLine, statusFont, subscriptionStatusForeBrush, drawPoint.X, textTopPosition);
                textSize = bufferGraphics.MeasureString(subscriptionStatusLine, statusFont);
                textTopPosition += (int)textSize.Height;
            }
            finally
            {

                // Release graphics
                if (protectionFont != null && titleFont == null)
                {
                    protectionFont.Dispose();
                }
                if (statusFont != null && this.statusFont == null)
                {
                    statusFont.Dispose();
                }
                if (normalForeBrush != null)
                {
                    normalForeBrush.Dispose();
                }
                if (protectionStatusForeBrush != null)
                {
                    protectionStatusForeBrush.Dispose();
                }
                if (updateStatusForeBrush != null)
                {
                    updateStatusForeBrush.Dispose();
                }
                if (subscriptionStatusForeBrush != null)
                {
                    subscriptionStatusForeBrush.Dispose();
                }
            }
            return textTopPosition - drawPoint.Y;
        }


        private int PixelSize(int size)
        {
            if (!IsInDesignMode)
            {
                return DpiHelper.ScaleX(size);
            }
            return size;
        }
        private void OnTextUpdated()
        {
            if (AccessibilityHelper.ShowTextAsToolTip())
            {
                Text = Title + "\r\n" + ProtectionStatusLine + "\r\n" + UpdateStatusLine + "\r\n" + SubscriptionStatusLine;
            }
        }
        #endregion


        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // MainProtectionStatusPanel
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Name = "MainProtectionStatusPanel";
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
