/*
 * Works out pixel sizes, gaps, fonts and title text positions for message screens from the primary
 * screen's bounds and logical DPI. Gap and padding properties scale fixed pixel constants through
 * DrawingHelper. Bar height, icon and button sizes go through Policy instead, which divides by a
 * base DPI that differs between device and desktop. On a non-desktop 96 DPI screen, bar and button
 * sizes use small fixed values. Fonts are built once in the constructor, and CalculateTextPosition
 * reads BarHeight, so its result follows orientation.
 */
using System.Drawing;
using System.Windows.Forms;
using GdiGraphics = Common.GdiCanvas;

namespace App.Platform
{
    internal class MessageLayout : ILayoutMetrics
    {
        # region Constants

        /// <summary>
        /// Portrait uses the high value and landscape the low one; both pass through Policy.
        /// </summary>
        private const int TitleRecommendedBackgroundHighInPixels = 50;
        private const int TitleRecommendedBackgroundLowInPixels = 25;

        private const int AppIconRecommendedSizeInPixels = 64;
        private const int AppIconLargeRecommendedSizeInPixels = 64;
        private const int JalvibexIconRecommendedSizeInPixels = 40;
        
        private const int SofkeysSimpleRecommendedSize = 30;

        private const int IconButtonSize = 32;
        private const int MenuItemRecommendedHeightInPixels = 75;

        // gaps
        private const int BaseRecommendedGapInPixels = 16;
        private const int MainLabelGapRecommendedInPixels = 30;
        private const int VerticalElementGapRecommendedInPixels = 3;
        private const int InfoLabelGapRecommendedInPixels = 8;
        private const int ControlGapRecommendedInPixels = 4;
        private const int ButtonsGapRecommendedInPixels = 5;
        private const int TitleGapRecommendedInPixels = 3;

        # endregion

        private Font regularFont;
        private Font boldFont;

        public int BarHeight
        {
            get
            {
                // This is checked before orientation, so a non-desktop 96 DPI screen gets 18 in
                // either orientation, with no scaling.
                if (!DeviceEnvironment.IsDesktop() && DrawingHelper.GetLogicalDpiX() == 96)
                {
                    return 18; 
                }

                if (IsPortrait())
                {
                    return Policy(TitleRecommendedBackgroundHighInPixels);
                }
                else
                {
                    return Policy(TitleRecommendedBackgroundLowInPixels);
                }
            }
        }

        public int HeaderPadding
        {
            get { return DrawingHelper.ScaleX(BaseRecommendedGapInPixels); }
        }

        public int ContentPadding
        {
            get { return DrawingHelper.ScaleY(JalvibexIconRecommendedSizeInPixels); }
        }

        public int ButtonSpacing
        {
            get { return DrawingHelper.ScaleY(SofkeysSimpleRecommendedSize); }
        }

        public int VerticalChromeHeight
        {
            // Leaves room for one button plus an EdgeGap above and below it, so the 24-high fixed
            // button gives 24 plus twice EdgeGap.
            get { return EdgeGap * 2 + ButtonSize.Height; }
        }

        public int SideMargin
        {
            get { return DrawingHelper.ScaleX(MainLabelGapRecommendedInPixels); }
        }

        public int OuterBorder
        {
            get { return DrawingHelper.ScaleX(VerticalElementGapRecommendedInPixels); }
        }

        public int TextInset
        {
            get { return DrawingHelper.ScaleY(InfoLabelGapRecommendedInPixels); }
        }

        public int MicroGap
        {
            get { return DrawingHelper.ScaleY(ControlGapRecommendedInPixels); }
        }

        public int InnerBorder
        {
            get { return DrawingHelper.ScaleX(TitleGapRecommendedInPixels); }
        }

        public int EdgeGap
        {
            get { return DrawingHelper.ScaleY(ButtonsGapRecommendedInPixels); }
        }

        public Size IconSize
        {
            get
            {
                // Both dimensions come from the same constant, so the icon is always square.
                return new Size(
                    Policy(AppIconRecommendedSizeInPixels),
                    Policy(AppIconRecommendedSizeInPixels));
            }
        }

        public Size ButtonSize
        {
            get
            {
                // This is the same fixed small-screen case as BarHeight, kept so buttons match the
                // 18-pixel bar.
                if (!DeviceEnvironment.IsDesktop() && DrawingHelper.GetLogicalDpiX() == 96)
                    return new Size(24, 24); 
                else
                    return new Size(Policy(IconButtonSize), Policy(IconButtonSize));
            }
        }

        public int MaxTextWidth
        {
            // Returns the raw constant with no DPI scaling, unlike the other measurements.
            get { return MenuItemRecommendedHeightInPixels; }
        }

        public virtual Point? CalculateTextPosition(string text, Font font)
        {
            // Stays null for any bar size not matched below, so the caller gets no fixed position
            // for unknown screens.
            Point? position = null;
            Size barSize = new Size(Screen.PrimaryScreen.Bounds.Width, BarHeight);
            Size textSize = GdiGraphics.MeasureText(text, font);

            // Matches exact pairs of screen width and bar height. Y centres the text on a fixed
            // line: text 14 high gives 39 - 7 = 32.
            if (barSize == new Size(240, 50))
            {
                position = new Point(60, 39 - textSize.Height / 2);
            }
            else if (barSize == new Size(320, 25))
            {
                // Right-aligns the text at 302. Text 150 wide gives X = 152, which is below 160
                // and so yields null. Any text wider than 142 pixels gets no position on this
                // screen.
                position = new Point(302 - textSize.Width, 12 - textSize.Height / 2);
                if (position.Value.X < 160)
                {
                    position = null;
                }
            }
            else if (barSize == new Size(480, 100))
            {
                position = new Point(127, 78 - textSize.Height / 2);
            }
            else if (barSize == new Size(640, 50))
            {
                position = new Point(605 - textSize.Width, 25 - textSize.Height / 2);
            }

            return position;
        }

        public Size MeasureLabel(Label label, int maxWidth)
        {
            // Wraps the text to two pixels less than maxWidth, then adds those two pixels back to
            // both dimensions as slack.
            Size size = GdiGraphics.MeasureWrappedText(label.Text, label.Font, maxWidth - 2);
            size.Width += 2;
            size.Height += 2;
            return size;
        }

        public Font GetRegularFont
        {
            get { return regularFont; }
            private set { regularFont = value; }
        }

        public Font GetBoldFont
        {
            get { return boldFont; }
            private set { boldFont = value; }
        }

        public MessageLayout()
        {
            // Null keeps the default form font size; only a non-desktop 320x240 screen forces size
            // 8.
            int? fontSize = null;
            if (!DeviceEnvironment.IsDesktop())
            {
                Rectangle rect = Screen.PrimaryScreen.Bounds;
                if (rect.Width == 320 && Screen.PrimaryScreen.Bounds.Height == 240)
                {
                    fontSize = 8;
                }
            }

            // A temporary Form supplies the platform's default font name and size. It is disposed
            // once both fonts exist, while the fonts stay with this object.
            using (Form tmpForm = new Form())
            {
                GetRegularFont = new Font(tmpForm.Font.Name,
                    fontSize.HasValue ? fontSize.Value : tmpForm.Font.Size, FontStyle.Regular);
                GetBoldFont = new Font(tmpForm.Font.Name,
                    fontSize.HasValue ? fontSize.Value : tmpForm.Font.Size, FontStyle.Bold);
            }
        }

        private static int Policy(int _pixels)
        {
            // Multiplies before dividing so integer truncation happens once. For example, 64 at
            // DPI 192 on a device gives 12288 / 131 = 93.
            return _pixels * DrawingHelper.GetLogicalDpiX() / ScalingFactor();
        }

        private static bool IsPortrait()
        {
            Rectangle fullScreen = Screen.PrimaryScreen.Bounds;
            // A square screen counts as landscape, since only a strictly taller screen is
            // portrait.
            return fullScreen.Height > Screen.PrimaryScreen.Bounds.Width;
        }

        private static int ScalingFactor()
        {
            // On the desktop the divisor is 96, so values stay unchanged at 96 DPI.
            if (!DeviceEnvironment.IsDesktop())
                return 131;
            else
                return 96;
        }
    }
}
