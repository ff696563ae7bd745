using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.WindowsCE.Forms;
using JalviBex.Controls.Drawing;

namespace JalviBex.Controls.MobileSecurity
{
    /// <summary>
    /// Header panel for a dialog, drawn with a background image,
    /// alpha blended logo and product name graphics and a text.
    /// </summary>
    public class FormHeader : UserControl
    {
        #region properties

        private Point m_textPosition = new Point(0, 0);
        private AlphaBitmap m_logo = null;
        private Point m_logoPosition = new Point(0, 0);
        private AlphaBitmap m_productName = null;
        private Point m_productNamePosition = new Point(0, 0);
        private Image m_backgroundImage = null;
        
        #endregion
	#region variables
	private bool disposed = false;
	private bool m_disableDrawing = false;
	#endregion

        #region inherited properties

        /// <summary>
        /// Gets or sets text.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets font used by this label.
        /// </summary>
        public override Font Font
        {
            get 
            {
                return base.Font;
            }
            set
            {
                base.Font = value;                
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets foreground color.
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

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets position of the text (upper left corner).
        /// </summary>
        public Point TextPosition
        {
            get { return this.m_textPosition; }
            set
            {
                m_textPosition = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets background Image.
        /// </summary>
        public Image BackgroundImage
        {
            get { return this.m_backgroundImage; }
            set
            {
                m_backgroundImage = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets logo graphics.
        /// </summary>
        public AlphaBitmap Logo
        {
            get { return this.m_logo; }
            set
            {
                m_logo = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets position of the logo (upper left corner).
        /// </summary>
        public Point LogoPosition
        {
            get { return this.m_logoPosition; }
            set
            {
                m_logoPosition = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets product name graphics.
        /// </summary>
        public AlphaBitmap ProductName
        {
            get { return this.m_productName; }
            set
            {
                m_productName = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets position of the product name (upper left corner).
        /// </summary>
        public Point ProductNamePosition
        {
            get { return this.m_productNamePosition; }
            set
            {
                m_productNamePosition = value;
                Invalidate();
            }
        }

        #endregion
       
	#region constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public FormHeader()
        {
            InitializeComponent();
            this.TabStop = false;
        }
	#endregion

	#region overridable event handlers

        // handles resizing
        protected override void OnResize(EventArgs e)
        {
	    if (m_disableDrawing) return;
            Invalidate();
            base.OnResize(e);
        }

        
	protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (IsDesignMode())
            {
                base.OnPaintBackground(e);
            }
        }
        
	protected override void OnPaint(PaintEventArgs e)
	{
		if (m_disableDrawing || IsDesignMode())
			return;
		if ( (this.Width < 1) || (this.Height < 1) )
			return;
		using (Bitmap buffer = new Bitmap(this.Width, this.Height))
		{
			// Paint background into the buffer
			PaintTo(buffer);
			// paint the content back to the control
			e.Graphics.DrawImage(buffer, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
		}
	}
	#endregion

	#region private methods
	// better than DesignMode().
	private bool IsDesignMode()
	{
		for (Control c = this; c != null; c = c.Parent)
		{
			if (c.Site == null)
				return false;
			if (c.Site.DesignMode)
				return true;
		}
		return false;
	}
        private void PaintTo(Bitmap buffer)
        {
            if ((buffer == null) || IsDesignMode())
            {
                return;
            }

            IntPtr dc = IntPtr.Zero;
            Graphics g = null;
            Brush textBrush = null;
            try
            {
                g = Graphics.FromImage(buffer);

                if (m_backgroundImage != null)
                {
                    g.DrawImage(m_backgroundImage, 0, 0);
                }
                dc = g.GetHdc();

                if (m_logo != null)
                {
                    m_logo.Draw(dc, m_logoPosition);
                }

                if (m_productName != null)
                {
                    m_productName.Draw(dc, m_productNamePosition);
                }
                g.ReleaseHdc(dc);
                dc = IntPtr.Zero;

                if (Text != null)
                {
                    textBrush = new SolidBrush(ForeColor);
                    g.DrawString(Text, Font, textBrush, m_textPosition.X, m_textPosition.Y);
                }
            }
            finally
            {
                if (g != null)
                {
                    if (dc != IntPtr.Zero)
                    {
                        g.ReleaseHdc(dc);
                    }
                    g.Dispose();
                }
                if (textBrush != null)
                {
                    textBrush.Dispose();
                    textBrush = null;
                }
            }            
        }
	#endregion

	#region IDisposable members implementation

	/// <summary>
	/// Standard IDisposable pattern.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (!disposed)
		{
			m_disableDrawing	= true;	// just to be safe.
			try
			{
				if (disposing)
				{
					if (components != null) 
						components.Dispose();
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

	#region component

	/// <summary>
	/// Designer interface compatibility.
	/// </summary>
	private System.ComponentModel.IContainer components;

	/// <summary>
	/// Designer generated function calls to set up
	/// properties of the objects in this class.
	/// </summary>
	private void InitializeComponent()
	{
	    this.SuspendLayout();
	    // 
	    // FormHeader
	    // 
	    this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
	    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
	    this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(224)), ((System.Byte)(255)));
	    this.Name = "FormHeader";
	    this.Size = new System.Drawing.Size(240, 51);
	    this.ResumeLayout(false);

	}
	#endregion
    }
}
