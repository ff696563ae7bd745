namespace Common
{
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Windows.Forms;

	/// <summary>
	/// A label with an icon before its text; the icon set last (IconHandle, else Bitmap) is shown.
	/// </summary>
	public class IconLabel : Control
	{
		private Bitmap bitmap;
		private Bitmap icon;
		private Color transparentColor = Color.Empty;

		public Bitmap Bitmap
		{
			get { return bitmap; }
			set { bitmap = value; Invalidate(); }
		}

		public Bitmap IconHandle
		{
			get { return icon; }
			set { icon = value; Invalidate(); }
		}

		public Color TransparentColor
		{
			get { return transparentColor; }
			set { transparentColor = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Bitmap image = icon != null ? icon : bitmap;
			int left = 0;
			if (image != null)
			{
				ImageAttributes attributes = new ImageAttributes();
				if (!transparentColor.IsEmpty)
				{
					attributes.SetColorKey(transparentColor, transparentColor);
				}
				Rectangle place = new Rectangle(0, (Height - image.Height) / 2, image.Width, image.Height);
				e.Graphics.DrawImage(image, place, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
				left = image.Width + 4;
			}
			using (Brush brush = new SolidBrush(ForeColor))
			{
				e.Graphics.DrawString(Text, Font, brush, left, (Height - Font.Height) / 2);
			}
			base.OnPaint(e);
		}

		protected override void OnTextChanged(System.EventArgs e)
		{
			Invalidate();
			base.OnTextChanged(e);
		}
	}
}
