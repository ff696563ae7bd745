/*
 * A focusable link-style label built on TransparentLabel. It shows blue text that is underlined
 * while unfocused, and drops the underline and adds a dashed rectangle while focused. Focus
 * changes re-run the Font setter, which rebuilds the font with or without underline and disposes
 * the old one. Arrow keys move focus to the next or previous tab stop in the parent. Painting
 * reuses the base offscreen render and draws the focus rectangle last.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using App.Rendering.Com;

namespace JalviBex.Controls
{
    /// <summary>
    /// Clickable flat label. Draws line around this control when it has focus
    /// </summary>
    public class TransparentLinkLabel : TransparentLabel
    {
        /// <summary>
        /// Default color for link
        /// </summary>
        static public Color DefaultForeColor
        {
            get
            {
                // Applied by the constructor.
                return Color.Blue;
            }
        }

        public override Font Font
        {
            set
            {
                // The label keeps its own copy built from value's name, size and style, toggling
                // only Underline. value itself is not stored.
                FontStyle fontStyle;

                // While focused the underline is removed; otherwise it is added. For example, a
                // Bold font becomes Bold|Underline when unfocused.
                if (Focused)
                    fontStyle = value.Style & ~FontStyle.Underline;
                else
                    fontStyle = value.Style | FontStyle.Underline;

                Font font = new Font(value.Name.ToString(), value.Size, fontStyle);
                // A freshly built Font is compared by reference, so this holds on each call and
                // the control repaints.
                bool invalidateNeeded = (font != base.Font);

                // The copy is built before the current font is disposed, because in OnGotFocus and
                // OnLostFocus value is that same current font.
                Font.Dispose();
                // Goes through TransparentLabel's setter, which also repaints when the reference
                // differs.
                base.Font = font;
                if (invalidateNeeded)
                {
                    Invalidate();
                }
            }
        }

        #region Constructors and destructor

        public TransparentLinkLabel()
        {
            // Runs after the base constructor, so TabStop ends up true here even though
            // TransparentLabel sets it false.
            InitializeComponent();
            ForeColor = DefaultForeColor;
            Font font = new Font(Font.Name.ToString(), Font.Size, Font.Style | FontStyle.Underline);
            // Assigned through base.Font to skip this class's setter, so the starting font is not
            // disposed.
            base.Font = font;
        }

        #endregion Constructors and destructor



        #region Protected methods

        protected override void OnGotFocus(EventArgs e)
        {
            // Self-assignment re-runs the setter so the underline follows the current Focused
            // state.
            Font = Font;

            base.OnGotFocus(e);

            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            Font = Font;

            base.OnLostFocus(e);

            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            try
            {

                // Both branches move focus the same way, among tab stops in the parent including
                // nested controls. The last argument lets selection wrap around only when
                // IsPocketPC2003Se returns true.
                if (DpiScaling.IsPocketPC2003Se() == false)
                {
                    // Down and Right move forward, Up and Left move back, and the key is marked
                    // handled.
                    if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Right)
                    {
                        Parent.SelectNextControl(this, true, true, true, false);
                        e.Handled = true;
                    }
                    if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Left)
                    {
                        Parent.SelectNextControl(this, false, true, true, false);
                        e.Handled = true;
                    }
                }
                else
                {
                    if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Right)
                    {
                        Parent.SelectNextControl(this, true, true, true, true);
                        e.Handled = true;
                    }
                    if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Left)
                    {
                        Parent.SelectNextControl(this, false, true, true, true);
                        e.Handled = true;
                    }
                }

            }
            finally
            {
                // The base handler runs even if moving focus throws.
                base.OnKeyDown(e);
            }
        }

        protected override void RenderToBitmap(Bitmap source)
        {
            // The base draws background and text first, so the focus rectangle lands on top.
            base.RenderToBitmap(source);

            // Repeats the base checks because this pass opens its own Graphics on the bitmap.
            if (source != null && IsInDesignMode == false && Focused)
            {
                Graphics sourceGraphics = null;
                try
                {
                    sourceGraphics = Graphics.FromImage(source);
                    DrawFocusRectangle(sourceGraphics);
                }
                finally
                {
                    if (sourceGraphics != null)
                    {
                        sourceGraphics.Dispose();
                        sourceGraphics = null;
                    }
                }
            }
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Draws dashed focus rectangle inside the label border
        /// </summary>
        private void DrawFocusRectangle(Graphics g)
        {
            using (Pen focusPen = new Pen(Color.Black))
            {
                focusPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                // For example, a 100x20 label gets a dashed outline at Rectangle(2, 2, 96, 16).
                g.DrawRectangle(focusPen, new Rectangle(BorderInset, BorderInset, Width - (BorderInset * 2), Height - (BorderInset * 2)));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            if (disposing)
            {
                if (this.Font != null)
                {
                    // Frees the font copy the label created, before the base cleanup runs.
                    Font.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            this.TabStop = true;
            ResumeLayout(false);
        }
    }

    #endregion Private methods
}
