/*
 * A key code entry control made of three four-character text boxes separated by painted dashes.
 * The Text setter splits a value across the boxes, and the getter joins them back together. While
 * the user types, KeyPress filters characters through a regular expression. TextChanged moves
 * focus forward and raises ValidatingText once all three boxes are full, and KeyDown moves focus
 * back on backspace. ReloadFont sizes the boxes from the font, RecalculateLayout places them by
 * alignment and padding, and painting either draws the dashes directly or, when Opacity is below
 * 255, blends BackColor over a parent background image with GDI AlphaBlend.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Globalization;
using App.Rendering.Com;
using App.Rendering.Flags;
using App.Rendering.Native;
using NativeGdi = Devices.Gdi32;

namespace JalviBex.Controls
{
    /// <summary>
    /// Key code editor.
    /// </summary>
    public class KeyCodeEditor : UserControl
    {
	/// <summary>
	/// Unscaled pixel margins; they are read only through TextBoxMargin and TextBoxSeparatorMargin,
	/// which pass them through Scale for the display DPI.
	/// </summary>
	private const int TEXT_BOX_MARGIN = 3;
	private const int TEXT_BOX_SEPARATOR_MARGIN = 2;
	private const string TEXT_BOX_SEPARATOR = "-";

	private Image m_parentBackgroundImage;
	private HorizontalAlignment m_horizontalAlignment;
	private VerticalAlignment m_verticalAlignment;
	private int m_padding;
	/// <summary>
	/// Set while the Text setter fills the boxes, so the TextChanged, KeyDown, KeyPress and
	/// GotFocus handlers ignore those programmatic changes.
	/// </summary>
	private bool m_loadingTextBoxes;
	/// <summary>
	/// Each typed character is tested on its own, so the default pattern lets through exactly one
	/// ASCII letter or digit per key press.
	/// </summary>
	private Regex m_allowedTest = new Regex("[a-zA-Z0-9]");
	/// <summary>
	/// 255 selects the opaque paint path; any lower value paints through the translucent blend,
	/// where it sets the strength of BackColor over the parent image.
	/// </summary>
	private byte m_opacity = 150;

        /// <summary>
        /// Occurs after validating key code.
        /// </summary>
        public event EventHandler ValidatingText;

        /// <summary>
        /// Constructor.
        /// </summary>
        public KeyCodeEditor()
        {
	    // This call is required by the Windows Form Designer.
	    InitializeComponent();
	    // Box widths depend on the current font and on the MaxLength values set in
	    // InitializeComponent, so this must run after it.
	    ReloadFont();
        }

	//---------------------------------------------------------------------
	//	INHERITED methods
	//---------------------------------------------------------------------


        /// <summary>
        /// Font.
        /// </summary>
        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
		// Widths are recomputed before layout, because RecalculateLayout reads textBox1.Width to
		// place the boxes.
		ReloadFont();
		RecalculateLayout();
		Invalidate();
            }
        }

        /// <summary>
        /// Text
        /// </summary>
        public override string Text
        {
            get 
            {
                // The parts are joined with no separator, so three full boxes give a 12-character
                // string.
                return textBox1.Text + textBox2.Text + textBox3.Text;
            }
            set
            {
                m_loadingTextBoxes = true;
                try
		{
                    // All boxes are cleared first, so a short value leaves the later boxes empty.
                    textBox1.Text = textBox2.Text = textBox3.Text = String.Empty;
                    ArrayList textBoxes = new ArrayList();
                    textBoxes.Add(textBox1);
                    textBoxes.Add(textBox2);
                    textBoxes.Add(textBox3);

                    int startPosition = 0;
                    foreach (TextBoxBase textBox in textBoxes)
                    {
                        if (value.Length > startPosition)
                        {
                            // Each box takes at most its MaxLength characters from where the
                            // previous box stopped. For example, "ABCD1234EF" gives "ABCD", "1234"
                            // and "EF"; any characters past the twelfth are dropped.
                            textBox.Text = value.Substring(startPosition, Math.Min(textBox.MaxLength, value.Length - startPosition));
                            startPosition += textBox.Text.Length;
                        }
                    }

                    // The event fires only when the last box is full, which with equal MaxLengths
                    // means the whole code was supplied; "ABCD1234EF" fires nothing.
                    if (textBox3.Text.Length == textBox3.MaxLength)
                    {
                        FireValidatingText();
                    }
                }
                finally
                {
                    m_loadingTextBoxes = false;
                }
            }
        }

        /// <summary>
        /// Focused.
        /// </summary>
        public override bool Focused
        {
            get
            {
                // Focus sits in the inner text boxes rather than the control itself, so the
                // control counts as focused when any of them is.
                return textBox1.Focused || textBox2.Focused || textBox3.Focused;
            }
        }

        /// <summary>
        /// BackColor.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                // Repaints only on an actual change; ForeColor below repaints on every set.
                if (value != base.BackColor)
                {
                    base.BackColor = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Foreground color.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Horizontal alignment.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            get { return m_horizontalAlignment; }
            set
            {
                m_horizontalAlignment = value;
                RecalculateLayout();
                Invalidate();
            }
        }

        /// <summary>
        /// Vertical alignment.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get { return m_verticalAlignment; }
            set
            {
                m_verticalAlignment = value;
                RecalculateLayout();
                Invalidate();
            }
        }

        /// <summary>
        /// Parent background image.
        /// </summary>
        public Image ParentBackgroundImage
        {
            get { return m_parentBackgroundImage; }
            // Used only by the translucent paint path, where the part of this image under the
            // control's Bounds is drawn behind the blended background.
            set { m_parentBackgroundImage = value; Invalidate(); }
        }

        /// <summary>
        /// Opacity.
        /// </summary>
        public byte Opacity
        {
            get { return m_opacity; }
            set { m_opacity = value; Invalidate(); }
        }

        /// <summary>
        /// Allowed characters.
        /// </summary>
        public string AllowedCharacters
        {
            get { return m_allowedTest.ToString(); }
            // The string is compiled at once, so an invalid pattern throws here rather than at key
            // press time.
            set { m_allowedTest = new Regex(value); }
        }

        /// <summary>
        /// Padding.
        /// </summary>
        public int Padding
        {
            get { return m_padding; }
            set
            {
                m_padding = value;
                // Moves the boxes only when Left/Right or Top/Bottom alignment is in effect;
                // Center ignores padding.
                RecalculateLayout();
            }
        }

        /// <summary>
        /// Minimum size.
        /// </summary>
        public Size MinimumSize
        {
            get 
            {
                // Width matches the layout formula in RecalculateLayout, but the separator is
                // measured with TextMetrics and the height adds Padding on both sides.
                Size separatorSize = TextMetrics.TextSize(TEXT_BOX_SEPARATOR.ToString(), this.Font);
                
                return new Size(
                    3 * this.textBox1.Width + 2 * separatorSize.Width + 4 * this.TextBoxSeparatorMargin, 
                    this.textBox1.Height + 2 * this.Padding
                );
            }
        }

	//---------------------------------------------------------------------
	//	EVENT method overrides
	//---------------------------------------------------------------------

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // In the translucent case OnPaint covers the clip rectangle with a full buffer, so the
            // normal background erase is skipped.
            if (IsDesignMode || m_opacity >= 255)
            {
                base.OnPaintBackground(e);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (IsDesignMode)
            {
                base.OnPaint(e);
                return;
            }
            
            if (m_opacity < 255)
            {
                // The whole control is rendered offscreen, and only the clip rectangle is copied
                // out. This path skips base.OnPaint, so Paint subscribers are not raised while
                // translucent.
                using (Bitmap buffer = new Bitmap(this.Width, this.Height))
                {
                    PaintTo(buffer);
                    e.Graphics.DrawImage(buffer, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
                }
            }
            else
            {
                base.OnPaint(e);  // important to do this *first*, so that the texboxes are drawn on the right order
                PaintDash(e.Graphics);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Layout runs before base.OnResize raises Resize, so handlers already see the boxes in
            // their new positions.
            RecalculateLayout();
	    base.OnResize(e);
        }

	//---------------------------------------------------------------------
	//	PRIVATE methods
	//---------------------------------------------------------------------

        // better than DesignMode.
        private bool IsDesignMode
        {
            get
            {
                // Walks up the parent chain; the first control with no Site ends the search as not
                // designing, and the first site in design mode returns true.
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

        private int TextBoxMargin
        {
            get { return Scale(TEXT_BOX_MARGIN); }
        }

        private int TextBoxSeparatorMargin
        {
            get { return Scale(TEXT_BOX_SEPARATOR_MARGIN); }
        }


        /// <summary>
        /// Handles TextChanged for all three boxes and tells them apart by sender.
        /// </summary>
        private void TextChanged(object sender, EventArgs e)
        {
            if (m_loadingTextBoxes)
            {
                return;
            }

            TextBoxBase textBox = sender as TextBoxBase;
            // A full box moves focus to the next one; filling textBox3 leaves focus there.
            if (textBox.TextLength == textBox.MaxLength)
            {
                // jump to next textbox if this one is full
                if (    textBox1.TextLength == textBox1.MaxLength
                    &&  textBox2.TextLength == textBox2.MaxLength
                    &&  textBox3.TextLength == textBox3.MaxLength)
                {
                    FireValidatingText();
                }

                if (sender == textBox1)
                {
                    textBox2.Focus();
                }
                else if (sender == textBox2)
                {
                    textBox3.Focus();
                }
            }
            else
            {
                // make sure the textboxes contain at most textbox.MaxLength chars
                if (textBox1.TextLength > textBox1.MaxLength)
                {
                    // Keeps the last MaxLength characters, so "ABCDE" in a four-character box
                    // becomes "BCDE".
                    textBox1.Text = textBox1.Text.Substring(textBox1.TextLength - textBox1.MaxLength);
                }
                if (textBox2.TextLength > textBox2.MaxLength)
                {
                    textBox2.Text = textBox2.Text.Substring(textBox2.TextLength - textBox2.MaxLength);
                }
            }
        }

        /// <summary>
        /// Wired only to textBox2 and textBox3, the boxes that have a previous box to return to.
        /// </summary>
        private void KeyDown(object sender, KeyEventArgs e)
        {
            if (m_loadingTextBoxes)
            {
                return;
            }

            TextBoxBase textbox = sender as TextBoxBase;
            if (e.KeyCode == Keys.Back && textbox.TextLength == 0)
            {
                // backspace was pressed and the cursor is on the beginning of an empty textbox 
                // so focus to the previous textbox

                if (sender == textBox2)
                {
                    textBox1.Focus();
                }
                else if (sender == textBox3)
                {
                    textBox2.Focus();
                }

                // Marking the key handled stops the empty box from processing the backspace
                // itself.
                e.Handled = true;
            }
        }

        private void KeyPress(object sender, KeyPressEventArgs e)
        {
            if (m_loadingTextBoxes)
            {
                return;
            }

            // Backspace is exempt from the pattern so deleting always works, whatever
            // AllowedCharacters is set to.
            if (e.KeyChar != Convert.ToChar(Keys.Back, CultureInfo.CurrentCulture))
            {
                // character is not backspace but is filtered with regex so mark the event as handled

                if (!m_allowedTest.IsMatch(e.KeyChar.ToString()))
                {
                    e.Handled = true;
                }
            }
        }

        private void GotFocus(object sender, EventArgs e)
        {
            if (m_loadingTextBoxes)
            {
                return;
            }

            TextBoxBase textBox = sender as TextBoxBase;
            // Selecting the whole content means the next typed character replaces it, which suits
            // moving between boxes as they fill.
            textBox.SelectionStart = 0;
            textBox.SelectionLength = textBox.Text.Length;
        }

        private void FireValidatingText()
        {
            // The null test avoids invoking an event with no subscribers.
            if (ValidatingText != null)
            {
                ValidatingText(this, EventArgs.Empty);
            }
        }

        private void RecalculateLayout()
        {
	    SizeF separatorSize;
	    using (Graphics g = CreateGraphics())
	    {
		separatorSize = g.MeasureString(TEXT_BOX_SEPARATOR.ToString(), this.Font);
	    }
	    // The boxes plus two separator gaps, each gap being the dash width plus a margin on both
	    // sides. For example, boxes 40 wide, a dash 6 wide and a margin of 2 give 120 + 12 + 8 =
	    // 140.
	    Size size = new Size(
                3 * this.textBox1.Width + 2 * (int)separatorSize.Width + 4 * this.TextBoxSeparatorMargin, 
                this.textBox1.Height
            );

            Point location = new Point();

            switch (m_horizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    location.X = this.Padding;
                    break;
                case HorizontalAlignment.Center:
                    // Centering uses integer halves; with Width 203 and a group width of 140 this
                    // gives 101 - 70 = 31.
                    location.X = this.Width / 2 - size.Width / 2;
                    break;
                case HorizontalAlignment.Right:
                    location.X = this.Width - size.Width - this.Padding;
                    break;
            }
            
            switch (m_verticalAlignment)
            {
                case VerticalAlignment.Top:
                    location.Y = this.Padding;
                    break;
                case VerticalAlignment.Center:
                    // With Height 34 and a box height of 21 this gives 17 - 10 = 7.
                    location.Y = this.Height / 2 - this.textBox1.Height / 2;
                    break;
                case VerticalAlignment.Bottom:
                    location.Y = this.Height - this.textBox1.Height - this.Padding;
                    break;
            }

            // All boxes first share the computed location, so they share Y. Only the Left of boxes
            // 2 and 3 is shifted below.
            this.textBox1.Location = this.textBox2.Location = this.textBox3.Location = location;

            // Continuing the example, textBox2.Left = 31 + 40 + 4 + 6 = 81 and textBox3.Left = 81
            // + 40 + 4 + 6 = 131.
            this.textBox2.Left = this.textBox1.Right + 2 * this.TextBoxSeparatorMargin + (int)separatorSize.Width;
            this.textBox3.Left = this.textBox2.Right + 2 * this.TextBoxSeparatorMargin + (int)separatorSize.Width;
        }

        /// <summary>
        /// Owns the Graphics it creates on the buffer and disposes it in finally. PaintSelf then
        /// PaintDash draw into it, so the dashes land on top of the blended background.
        /// </summary>
        private void PaintTo(Bitmap buffer)
        {
            if (buffer == null || IsDesignMode)
            {
                return;
            }

            Graphics g = null;

            try
            {
                g = Graphics.FromImage(buffer);
                
                PaintSelf(g);
                PaintDash(g);
            }
            finally
            {
                if (g != null)
                {
                    g.Dispose();
                    g = null;
                }
            }
        }
        
        private void PaintSelf(Graphics graphics)
        {
            // The parent background image is drawn first and a rectangle in the
            // background color is alpha blended over it to create a translucent effect.
            //
            Bitmap parent = new Bitmap(this.Width, this.Height);
            IntPtr backbrush = IntPtr.Zero;  
            IntPtr olebrush = IntPtr.Zero;  
            IntPtr sourceHdc = IntPtr.Zero;
            IntPtr targetHdc = IntPtr.Zero;

            Graphics targetGraphics = null; 
            // The blend parameters are built from Opacity, which therefore controls how strongly
            // BackColor covers what was drawn beneath.
            NativeGdi.Color4 blendFunction = new NativeGdi.Color4(0, 0, this.Opacity, 0);
                       
            try
            {
                targetGraphics = Graphics.FromImage(parent);
            
                // Paint parent background image on the target graphics
                if (this.ParentBackgroundImage != null)
                {
                    // Uses the control's Bounds as the source rectangle, so only the part of the
                    // parent image under the control is copied to the control's origin.
                    graphics.DrawImage(this.ParentBackgroundImage, 0, 0, this.Bounds, GraphicsUnit.Pixel);
                }
		
                // Both device contexts are held from here until finally: the target is the
                // caller's graphics and the source is the offscreen bitmap.
                targetHdc = graphics.GetHdc();
                sourceHdc = targetGraphics.GetHdc();

                // null pen, so the rectangle has no border
                IntPtr penhandle = NativeGdi.CreatePen(5, 0, 0u);
                // SelectObject returns the object it replaced, so the original pen and brush are
                // kept here for restoring in finally.
                backbrush = NativeGdi.SelectObject(sourceHdc, penhandle);
                IntPtr brushhandle = NativeGdi.CreateSolidBrush(DpiHelper.ToColorRef(this.BackColor));
                olebrush = NativeGdi.SelectObject(sourceHdc, brushhandle);
                NativeGdi.Rectangle(sourceHdc, 0, 0, parent.Width, parent.Height);
                // The BackColor rectangle drawn in the bitmap is blended over the parent image
                // already on the target, giving the translucent fill.
                NativeGdi.AlphaBlend(targetHdc, 0, 0, this.Width, this.Height, sourceHdc, 0, 0, this.Width, this.Height, blendFunction);
            }
            finally
            {
                if (targetGraphics != null)
                {
                    if (sourceHdc != IntPtr.Zero)
                    {
                        // Reselecting the original objects returns the pen and brush created
                        // above, which are then deleted; restoring first avoids deleting objects
                        // still selected into the DC.
                        NativeGdi.DeleteObject(NativeGdi.SelectObject(sourceHdc, backbrush));
                        NativeGdi.DeleteObject(NativeGdi.SelectObject(sourceHdc, olebrush));
                        // The source DC is released before its Graphics is disposed, and the
                        // caller's DC is released last, after the bitmap is gone.
                        targetGraphics.ReleaseHdc(sourceHdc);
                        sourceHdc = IntPtr.Zero;
                    }
                    targetGraphics.Dispose();
                    targetGraphics = null;
                }
                
                if (parent != null)
                {
                    parent.Dispose();
                    parent = null;
                }

                if (graphics != null && targetHdc != IntPtr.Zero)
                {
                    graphics.ReleaseHdc(targetHdc);
                    targetHdc = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Each dash starts one margin past the right edge of the box before it, which centers it
        /// in the gap RecalculateLayout leaves, and it is vertically centered on the box height.
        /// </summary>
        private void PaintDash(Graphics g)
        {
            SizeF dashSize = g.MeasureString(TEXT_BOX_SEPARATOR, this.Font);

            using (SolidBrush brush = new SolidBrush(ForeColor))
            {
                g.DrawString(TEXT_BOX_SEPARATOR, this.Font, brush, this.textBox1.Right + TextBoxSeparatorMargin, this.textBox1.Top + (this.textBox1.Height / 2 - dashSize.Height / 2));
                g.DrawString(TEXT_BOX_SEPARATOR, this.Font, brush, this.textBox2.Right + TextBoxSeparatorMargin, this.textBox2.Top + (this.textBox2.Height / 2 - dashSize.Height / 2));
            }
        }

        /// <summary>
        /// Returns the DPI-scaled value, or the input unchanged in design mode or when
        /// DpiHelper.ScaleX throws.
        /// </summary>
        private int Scale(int input)
        {
            int output;
            if (!IsDesignMode)
            {
                try
                {
                    output = DpiHelper.ScaleX(input);
                }
                catch 
                {
                    output = input;
                }
            }
            else
            {
                return input;
            }
            return output;
        }

        private void ReloadFont()
        {
            SizeF characterSize;
            using (Graphics g = CreateGraphics())
            {
                // The width of "W" stands in for the widest character. With "W" 10 pixels wide,
                // MaxLength 4 and a scaled margin of 3, each box becomes 10 * 4 + 6 = 46 pixels.
                characterSize = g.MeasureString("W", this.Font);
            }
            textBox1.Width = textBox2.Width = textBox3.Width = Convert.ToInt32(characterSize.Width * textBox1.MaxLength + this.TextBoxMargin * 2);
        }

	#region component release

        /// <summary>
        /// Releases resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the text boxes are children in
            // Controls and are disposed through base.Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

	/// <summary>
	/// Textboxes on KeyCodeEditor.
	/// </summary>
	private TextBox textBox1;
	private TextBox textBox2;
	private TextBox textBox3;

	/// <summary>
	/// Layout set IDesigner code from designer.
	/// </summary>
	private IContainer components;

	/// <summary>
	/// Initializes and lays out components.
	/// </summary>
	private void InitializeComponent()
	{
	    this.textBox1 = new TextBox();
	    this.textBox2 = new TextBox();
	    this.textBox3 = new TextBox();
	    this.SuspendLayout();
	    // 
	    // textBox1
	    // 
	    this.textBox1.Location = new System.Drawing.Point(0, 0);
	    this.textBox1.MaxLength = 4;
	    this.textBox1.Name = "textBox1";
	    this.textBox1.Size = new System.Drawing.Size(40, 21);
	    this.textBox1.TabIndex = 0;
	    this.textBox1.TextChanged += new EventHandler(this.TextChanged);
	    this.textBox1.GotFocus += new EventHandler(this.GotFocus);
	    this.textBox1.KeyPress += new KeyPressEventHandler(this.KeyPress);
	    // 
	    // textBox2
	    // 
	    this.textBox2.Location = new System.Drawing.Point(58, 0);
	    this.textBox2.MaxLength = 4;
	    this.textBox2.Name = "textBox2";
	    this.textBox2.Size = new System.Drawing.Size(40, 21);
	    this.textBox2.TabIndex = 1;
	    this.textBox2.TextChanged += new EventHandler(this.TextChanged);
	    this.textBox2.GotFocus += new EventHandler(this.GotFocus);
	    this.textBox2.KeyDown += new KeyEventHandler(this.KeyDown);
	    this.textBox2.KeyPress += new KeyPressEventHandler(this.KeyPress);
	    // 
	    // textBox3
	    // 
	    this.textBox3.Location = new System.Drawing.Point(137, 0);
	    this.textBox3.MaxLength = 4;
	    this.textBox3.Name = "textBox3";
	    this.textBox3.Size = new System.Drawing.Size(40, 21);
	    this.textBox3.TabIndex = 2;
	    this.textBox3.TextChanged += new EventHandler(this.TextChanged);
	    this.textBox3.GotFocus += new EventHandler(this.GotFocus);
	    this.textBox3.KeyDown += new KeyEventHandler(this.KeyDown);
	    this.textBox3.KeyPress += new KeyPressEventHandler(this.KeyPress);
	    // 
	    // KeyCodeEditor
	    // 
	    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
	    this.BackColor = SystemColors.Window;
	    this.Controls.Add(this.textBox2);
	    this.Controls.Add(this.textBox3);
	    this.Controls.Add(this.textBox1);
	    this.Font = new Font("Tahoma", 10F, FontStyle.Regular);
	    this.Name = "KeyCodeEditor";
	    this.Size = new System.Drawing.Size(203, 34);
	    this.ResumeLayout(false);

	}
	#endregion
    }
}
