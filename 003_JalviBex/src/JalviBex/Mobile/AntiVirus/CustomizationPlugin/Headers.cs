/*
 * Lays out and paints an application header: an optional top bar in the background color, a bold
 * title with an optional underlined link beneath it at the left margin, a logo at the right, or a
 * prebuilt header bitmap, closed by a black bottom line. The constructor used decides which pieces
 * exist, and HeaderHeight drives every vertical position, so Draw and HyperlinkRectangle must keep
 * matching arithmetic for the clickable area to cover the drawn link. RenderedBitmapBase funnels
 * Dispose and the finalizer into one ReleaseResources override.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Localization2;
using PluginLayout;

namespace JalviBex.Mobile.AntiVirus.CustomizationPlugin
{
	internal abstract class RenderedBitmapBase : IDisposable
	{
		abstract public Bitmap CreateBitmap(Size z);
		abstract protected void ReleaseResources(bool x);

		~RenderedBitmapBase()
		{
			ReleaseResources(false);
		}

		public void Dispose()
		{
			ReleaseResources(true);
			GC.SuppressFinalize(this);
		}
	}

	public class HeaderPainter : IDisposable
	{
		private bool showTopBar;
		private bool disposed;
		private Brush topBarBrush;
		private Font linkFont;
		private int linkFontHeight;
		private Brush linkBrush;
		private Font titleFont;
		private int titleFontHeight;
		private Brush titleBrush;
		private HeaderBitmapSet headerBitmaps;
		private LogoBitmapSet logoImages;
		private string title;
		private string linkText;

		private readonly int margin = GraphicsHelper.ScaleHorizontal(4);
		private readonly int spacing = GraphicsHelper.ScaleVertical(2);
		private readonly int topBarHeight = GraphicsHelper.ScaleVertical(9);

		public int HeaderHeight
		{
			get
			{
				// Example with title, link and logo, taking title and link font heights as 14 and
				// 13, spacing 2, margin 4, logo height 30, top bar 9 and ScaleVertical(1) as 1:
				// text is 14+13+2 = 29, the larger of 30 and 29 is 30, plus 8 of margins, plus 9
				// for the bar, plus 1 for the bottom line gives 48.
				int height = 0;

				if(title != null && linkText == null && logoImages == null)
				{
					height += titleFontHeight;
					height += margin * 2;
				}
				else if(title != null && logoImages != null && linkText == null)
				{
					Size logoSize = logoImages.LogoSize;
					height = Math.Max(logoSize.Height, titleFontHeight);
					height += margin * 2;
				}
				else if(title != null && linkText != null && logoImages != null)
				{
					int textHeight = titleFontHeight + linkFontHeight + spacing;
					Size logoSize = logoImages.LogoSize;
					height = Math.Max(logoSize.Height, textHeight);
					height += margin * 2;
				}
				else if(headerBitmaps != null)
				{
					// Reached for any other combination, such as a title and link without a logo;
					// without a header bitmap the content height stays 0.
					height = headerBitmaps.HeaderSize.Height;
				}

				if(showTopBar)
					height += topBarHeight;

				// Room for the bottom line that Draw paints.
				height += GraphicsHelper.ScaleVertical(1);
				return height;
			}
		}

		public static Color BackgroundColor
		{
			get
			{
				return Color.FromArgb(102, 125, 209);
			}
		}

		public Rectangle HyperlinkRectangle
		{
			get
			{
				Rectangle rect = new Rectangle(0, 0, 0, 0);

				if(title != null && linkText != null)
				{
					int titleTop;

					// Adding the bar height before halving centers the two lines in the area below
					// the bar; with the example numbers and ScaleVertical(2) as 2,
					// (48-14-13-2+9)/2 = 14, then 12 for the title and 12+14+2 = 28 for the link.
					if(showTopBar)
						titleTop = (HeaderHeight - titleFontHeight - linkFontHeight - spacing + topBarHeight) / 2;
					else
						titleTop = (HeaderHeight - titleFontHeight - linkFontHeight - spacing) / 2;

					titleTop -= GraphicsHelper.ScaleVertical(2);
					int linkTop = titleTop + titleFontHeight + spacing;
					Size linkSize = ThemeRenderer.MeasureTextWithWidth(linkText, linkFont, Screen.PrimaryScreen.Bounds.Width);

					rect.X = margin;
					rect.Y = linkTop;
					rect.Width = linkSize.Width;
					rect.Height = linkSize.Height;
				}

				return rect;
			}
		}

		public bool ShowTopBar
		{
			get
			{
				return showTopBar;
			}
			set
			{
				showTopBar = value;
			}
		}

		public HeaderPainter(string title, string linkText, LogoBitmapSet logoImages)
		{
			Initialize();
			this.title = title;
			this.linkText = linkText;
			this.logoImages = logoImages;
			// Only this constructor turns the top bar on; the others leave it off unless
			// ShowTopBar is set.
			showTopBar = true;
		}

		public HeaderPainter(string title, LogoBitmapSet logoImages)
		{
			Initialize();
			this.title = title;
			this.logoImages = logoImages;
		}

		public HeaderPainter(string title)
		{
			Initialize();
			this.title = title;
		}

		public HeaderPainter(HeaderBitmapSet headerBitmaps)
		{
			Initialize();
			this.headerBitmaps = headerBitmaps;
		}

		public void Dispose()
		{
			DisposeResources(true);
			GC.SuppressFinalize(this);
		}

		public void Draw(Graphics graphics)
		{
			int titleTop = 0;
			int linkTop = 0;

			if(title != null && linkText == null)
			{
				titleTop = (HeaderHeight - titleFontHeight) / 2;
			}
			else if(title != null && linkText != null)
			{
				if(showTopBar)
					titleTop = (HeaderHeight - titleFontHeight - linkFontHeight - spacing + topBarHeight) / 2;
				else
					titleTop = (HeaderHeight - titleFontHeight - linkFontHeight - spacing) / 2;

				titleTop -= GraphicsHelper.ScaleVertical(2);
				linkTop = titleTop + titleFontHeight + spacing;
			}

			if(showTopBar)
				graphics.FillRectangle(topBarBrush, 0, 0, Screen.PrimaryScreen.Bounds.Width, topBarHeight);

			if(title != null)
				graphics.DrawString(title, titleFont, titleBrush, (float)margin, (float)titleTop);

			if(linkText != null)
				graphics.DrawString(linkText, linkFont, linkBrush, (float)margin, (float)linkTop);

			if(logoImages != null)
			{
				// The logo is centered on the full height and shifted down half the bar, then
				// right-aligned one margin from the screen edge.
				int logoTop = (HeaderHeight - logoImages.LogoSize.Height) / 2;

				if(showTopBar)
					logoTop += topBarHeight / 2;

				graphics.DrawImage(logoImages.Logo, new Rectangle(Screen.PrimaryScreen.Bounds.Width - margin - logoImages.LogoSize.Width, logoTop, logoImages.LogoSize.Width, logoImages.LogoSize.Height), new Rectangle(0, 0, logoImages.LogoSize.Width, logoImages.LogoSize.Height), GraphicsUnit.Pixel);
			}

			if(headerBitmaps != null)
			{
				graphics.DrawImage(headerBitmaps.HeaderBitmap, new Rectangle(0, 0, headerBitmaps.HeaderSize.Width, headerBitmaps.HeaderSize.Height), new Rectangle(0, 0, headerBitmaps.HeaderSize.Width, headerBitmaps.HeaderSize.Height), GraphicsUnit.Pixel);
			}

			using(Pen pen = new Pen(Color.Black))
			{
				int lineWidth = GraphicsHelper.ScaleVertical(1);
				int lineTop = HeaderHeight - lineWidth;

				// Draws ScaleVertical(1) one-pixel lines so the bottom border thickens with screen
				// density.
				for(int i = 0; i < lineWidth; i++)
					graphics.DrawLine(pen, 0, lineTop + i, Screen.PrimaryScreen.Bounds.Width, lineTop + i);
			}
		}

		protected virtual void DisposeResources(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
					// Only fonts and brushes are released here; the logo and header bitmap sets
					// are left for whoever created them to dispose.
					if(titleFont != null)
					{
						titleFont.Dispose();
						titleFont = null;
					}

					if(titleBrush != null)
					{
						titleBrush.Dispose();
						titleBrush = null;
					}

					if(linkFont != null)
					{
						linkFont.Dispose();
						linkFont = null;
					}

					if(linkBrush != null)
					{
						linkBrush.Dispose();
						linkBrush = null;
					}

					if(topBarBrush != null)
					{
						topBarBrush.Dispose();
						topBarBrush = null;
					}
				}

				disposed = true;
			}
		}

		private void Initialize()
		{
			// A temporary control supplies the platform default font for the link, and is disposed
			// once that font's name and size have been copied.
			Control defaultControl = new Control();
			Font defaultFont = defaultControl.Font;
			titleFont = new Font("Nina", 9f, FontStyle.Bold);
			titleFontHeight = GraphicsHelper.ToPixelHeight(titleFont);
			titleBrush = new SolidBrush(Color.Black);
			linkFont = new Font(defaultFont.Name, defaultFont.Size, FontStyle.Underline);
			defaultControl.Dispose();
			linkFontHeight = GraphicsHelper.ToPixelHeight(linkFont);
			linkBrush = new SolidBrush(BackgroundColor);
			topBarBrush = new SolidBrush(BackgroundColor);
		}
	}
}
