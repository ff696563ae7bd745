using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Catalog;
using Devices;
using DeviceState;

namespace Common
{
	public class GdiCanvas : IDisposable
	{
		public const int InvalidResult = 0xFFFF;
		private bool disposed;
		//window and device context
		private IntPtr sourceWindow, hdc;
		private bool ownsDc;
		//size of the bitmap
		private int width, height;
		private Size imageSize;
		//previously selected objects
		private IntPtr oldBitmap, oldFont, oldPen, oldBrush;
		private bool bitmapSelected, fontSelected, penSelected, brushSelected;
		//text formatting and colors
		private Font currentFont;
		private Color textColor, backColor;
		private Color penColor, brushColor;
		private bool nullBrushSelected;
		//handle to background brush
		private IntPtr backgroundBrush;
		public Size getImageSize()
		{
			return imageSize;
		}

		public static Size MeasureText(string x, Font f)
		{
			IntPtr tdc = IntPtr.Zero;
			IntPtr hFontPrev = IntPtr.Zero;
			bool bFontSelected = false;
			Gdi32.TextSize sz;
			sz = new Gdi32.TextSize();
			try
			{
				tdc = NativeMethods.GetDC(IntPtr.Zero);
				if (tdc == IntPtr.Zero)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				IntPtr h = CreateFontHandle(f);
				hFontPrev = Gdi32.SelectObject(tdc, h);
				bFontSelected = true;
				Gdi32.GetTextExtentExPoint(tdc, x, x.Length, 0, IntPtr.Zero, IntPtr.Zero, ref sz);
			}
			finally
			{
				if (tdc != IntPtr.Zero)
				{
					if (bFontSelected)
					{
						//restore old font
						Gdi32.DeleteObject(Gdi32.SelectObject(tdc, hFontPrev));
					}
					NativeMethods.ReleaseDC(IntPtr.Zero, tdc);
				}
			}
			return new Size(sz.Width, sz.Height);
		}

		public static Size MeasureWrappedText(string s, Font f, int y)
		{
			IntPtr tdc = IntPtr.Zero;
			IntPtr hFontPrev = IntPtr.Zero;
			bool bFontSelected = false;
			Geometry.Quad rc = new Geometry.Quad(0, 0, y, 0);
			try
			{
				tdc = NativeMethods.GetDC(IntPtr.Zero);
				if (tdc == IntPtr.Zero)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				IntPtr h = CreateFontHandle(f);
				hFontPrev = Gdi32.SelectObject(tdc, h);
				bFontSelected = true;
				Gdi32.DrawText(tdc, s, s.Length, ref rc, DT_CALCRECT | DT_WORDBREAK);
			}
			finally
			{
				if (tdc != IntPtr.Zero)
				{
					if (bFontSelected)
					{
						//restore old font
						Gdi32.DeleteObject(Gdi32.SelectObject(tdc, hFontPrev));
					}
					NativeMethods.ReleaseDC(IntPtr.Zero, tdc);
				}
			}


			return new Size(rc.Right, rc.Bottom);
		}
		public static bool TryGetFontMetrics(System.Drawing.Font font, out int lineHeight, out int ascent)
		{
			IntPtr tdc = IntPtr.Zero;
			IntPtr hFontPrev = IntPtr.Zero;
			bool bFontSelected = false;
			Catalog.GdiApi.TextMetric tm;
			tm = new Catalog.GdiApi.TextMetric();
			bool bStat;
			try
			{
				tdc = NativeMethods.GetDC(IntPtr.Zero);
				if (tdc == IntPtr.Zero)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				IntPtr h = CreateFontHandle(font);
				hFontPrev = Gdi32.SelectObject(tdc, h);
				//select font to DC
				bFontSelected = true;

				bStat = Gdi32.GetTextMetrics(tdc, ref tm);
				if (bStat)
				{
					lineHeight = tm.Height + tm.ExternalLeading;
					ascent = tm.Ascent;
				}
				else
				{
					lineHeight = 0;
					ascent = 0;
				}
			}
			finally
			{
				if (tdc != IntPtr.Zero)
				{
					if (bFontSelected)
					{
						//restore old font
						Gdi32.DeleteObject(Gdi32.SelectObject(tdc, hFontPrev));
					}
					NativeMethods.ReleaseDC(IntPtr.Zero, tdc);
				}
			}
			return bStat;
		}
		private int penWidth = -1;
		public GdiCanvas(IntPtr hwnd, int widthArrowBmp, int heightArrowBmp, bool explicitlyCreated)
		{

			width = widthArrowBmp;
			this.height = heightArrowBmp;
			IntPtr cxnDC = NativeMethods.GetDC(hwnd);
			if (explicitlyCreated)
			{
				hdc = Gdi32.CreateCompatibleDC(cxnDC);
				IntPtr tmpBmp = Gdi32.CreateCompatibleBitmap(cxnDC, widthArrowBmp, heightArrowBmp);
				oldBitmap = Gdi32.SelectObject(hdc, tmpBmp);
				bitmapSelected = true;
				NativeMethods.ReleaseDC(hwnd, cxnDC);
			}
			else
			{
				sourceWindow = hwnd;
				hdc = cxnDC;
			}
			//preset background color
			backgroundBrush = Gdi32.CreateSolidBrush(TextPainter.ToColorRef(SystemColors.Window));
			this.ownsDc = explicitlyCreated;
			if (TextPainter.GetLogicalDpiX() > 128)
			{
				imageSize = new Size(IMAGE_SMALL_TDM, IMAGE_SMALL_TDM);
			}
			else
			{
				imageSize = new Size(IMAGE_SMALL, IMAGE_SMALL);
			}
		}
		~GdiCanvas()
		{
			ReleaseResources(false);
		}

		/**
			@method Dispose
		
			Destroys the object and frees all involved resources
		*/
		public void Dispose()
		{
			ReleaseResources(true);
			GC.SuppressFinalize(this);
		}

		/**
			@method DrawText
		
			Reuses old logical font or creates a new once
			Draws text with specified font and colors
		*/
		public void DrawText(string text, Font font, Color fontColor, Color bkColor, Rectangle rect)
		{
			//set font to current $font and $fontColor, reuse if possible
			SelectFont(font);
			if (fontColor != textColor && Gdi32.SetTextColor(hdc, TextPainter.ToColorRef(fontColor)) != InvalidResult)
				textColor = fontColor;
			if (bkColor != backColor && Gdi32.SetBkColor(hdc, TextPainter.ToColorRef(bkColor)) != InvalidResult)
				backColor = bkColor;
			//call the native function
			Geometry.Quad rc = new Geometry.Quad(rect.Left, rect.Top, rect.Right, rect.Bottom);
			Gdi32.DrawText(hdc, text, text.Length, ref rc, DT_WORDBREAK);
			GC.KeepAlive(this);
		}

		public void SetOffset(int newWidth, int newHeight)
		{
			width = newWidth;
			this.height = newHeight;
			if (ownsDc)
			{
				IntPtr tmpBmp = Gdi32.CreateCompatibleBitmap(hdc, width, this.height);
				Gdi32.DeleteObject(Gdi32.SelectObject(hdc, tmpBmp));
			}
			GC.KeepAlive(this);
		}

		public void CopyFromWindow(IntPtr cxn)
		{
			IntPtr cxnFrm = NativeMethods.GetDC(cxn);
			if (cxnFrm != IntPtr.Zero)
			{
				Gdi32.BitBlt(cxnFrm, 0, 0, width, this.height, hdc, 0, 0, SRCCOPY);
				NativeMethods.ReleaseDC(cxn, cxnFrm);
			}
			GC.KeepAlive(this);
		}

		/**
		@method DrawCheckMark
	
			Draws a frame and, if $bChecked is true, a check mark inside it using supplied color
		*/
		public void DrawCheckMark(Point pt, Color color, bool bChecked)
		{
			Rectangle rc = new Rectangle(pt.X, pt.Y, imageSize.Width + 1, imageSize.Height + 1);
			this.DrawFrame(color, rc);
			if (bChecked)
			{
				this.SelectPen(color, true);
				if (LogPixelsY > 128)
				{
					//draw the check mark (polylines)
					Point ptArr = new Point(pt.X + 4, pt.Y + 6);
					Geometry.Point2[] pp = new Geometry.Point2[2];
					//row 1
					pp[0] = new Geometry.Point2(ptArr.X + 1, ptArr.Y + 3);
					pp[1] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 10);
					Gdi32.Polyline(hdc, pp, 2);
					//row 2
					pp[0] = new Geometry.Point2(ptArr.X, ptArr.Y + 3);
					pp[1] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 11);
					Gdi32.Polyline(hdc, pp, 2);
					//row 3
					pp[0] = new Geometry.Point2(ptArr.X, ptArr.Y + 4);
					pp[1] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 12);
					Gdi32.Polyline(hdc, pp, 2);
					//row 4
					pp[0] = new Geometry.Point2(ptArr.X, ptArr.Y + 5);
					pp[1] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 13);
					Gdi32.Polyline(hdc, pp, 2);
					//row 5
					pp[0] = new Geometry.Point2(ptArr.X, ptArr.Y + 6);
					pp[1] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 14);
					Gdi32.Polyline(hdc, pp, 2);
					//row 6
					pp[0] = new Geometry.Point2(ptArr.X, ptArr.Y + 7);
					pp[1] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 15);
					Gdi32.Polyline(hdc, pp, 2);
					//row 7
					pp[0] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 8);
					pp[1] = new Geometry.Point2(ptArr.X + 17, ptArr.Y - 1);
					Gdi32.Polyline(hdc, pp, 2);
					//row 8
					pp[0] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 9);
					pp[1] = new Geometry.Point2(ptArr.X + 18, ptArr.Y - 1);
					Gdi32.Polyline(hdc, pp, 2);
					//row 9
					pp[0] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 10);
					pp[1] = new Geometry.Point2(ptArr.X + 18, ptArr.Y - 0);
					Gdi32.Polyline(hdc, pp, 2);
					//row 10
					pp[0] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 11);
					pp[1] = new Geometry.Point2(ptArr.X + 18, ptArr.Y + 1);
					Gdi32.Polyline(hdc, pp, 2);
					//row 11
					pp[0] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 12);
					pp[1] = new Geometry.Point2(ptArr.X + 18, ptArr.Y + 2);
					Gdi32.Polyline(hdc, pp, 2);
					//row 12
					pp[0] = new Geometry.Point2(ptArr.X + 8, ptArr.Y + 13);
					pp[1] = new Geometry.Point2(ptArr.X + 18, ptArr.Y + 3);
					Gdi32.Polyline(hdc, pp, 2);
				}
				else
				{
					//this is the small icon size
					Point ptArr = new Point(pt.X + 2, pt.Y + 3);
					Geometry.Point2[] pp = new Geometry.Point2[2];
					pp[0] = new Geometry.Point2(ptArr.X + 0, ptArr.Y + 2);
					pp[1] = new Geometry.Point2(ptArr.X + 4, ptArr.Y + 6);
					Gdi32.Polyline(hdc, pp, 2);
					//row 2
					pp[0] = new Geometry.Point2(ptArr.X + 0, ptArr.Y + 3);
					pp[1] = new Geometry.Point2(ptArr.X + 4, ptArr.Y + 7);
					Gdi32.Polyline(hdc, pp, 2);
					//row 3
					pp[0] = new Geometry.Point2(ptArr.X + 0, ptArr.Y + 4);
					pp[1] = new Geometry.Point2(ptArr.X + 4, ptArr.Y + 8);
					Gdi32.Polyline(hdc, pp, 2);
					//row 4
					pp[0] = new Geometry.Point2(ptArr.X + 4, ptArr.Y + 4);
					pp[1] = new Geometry.Point2(ptArr.X + 9, ptArr.Y - 1);
					Gdi32.Polyline(hdc, pp, 2);
					//row 5
					pp[0] = new Geometry.Point2(ptArr.X + 4, ptArr.Y + 5);
					pp[1] = new Geometry.Point2(ptArr.X + 9, ptArr.Y + 0);
					Gdi32.Polyline(hdc, pp, 2);
					//row 6
					pp[0] = new Geometry.Point2(ptArr.X + 4, ptArr.Y + 6);
					pp[1] = new Geometry.Point2(ptArr.X + 9, ptArr.Y + 1);
					Gdi32.Polyline(hdc, pp, 2);
				}
			}
			GC.KeepAlive(this);
		}

		/**
		@method DrawLine
	
			Draws line inside a specific location.
		*/
		public void DrawLine(Color color, int x1, int y1, int x2, int y2)
		{
			SelectPen(color, false);
			Geometry.Point2[] pp = new Geometry.Point2[2];
			pp[0] = new Geometry.Point2(x1, y1);
			pp[1] = new Geometry.Point2(x2, y2);
			Gdi32.Polyline(hdc, pp, 2);
			GC.KeepAlive(this);
		}

		/**
		@method DrawFrame
	
			Draws rectangle with particular size and color
		*/
		public void DrawFrame(Color color, Rectangle rect)
		{
			DrawRectangle(color, rect, false);
		}
		/**
		@method DrawFilledFrame
	
			Fills in a specific rectangle with solid color inside it.
		*/
		public void DrawFilledFrame(Color color, Rectangle rect)
		{
			DrawRectangle(color, rect, true);
		}

		public void CopyBitmap(IntPtr hBitmap, int x, int y, bool transparent)
		{
			Catalog.GdiApi.BitmapData bm;
			bm = new Catalog.GdiApi.BitmapData();
			if (Gdi32.GetObject(hBitmap, Marshal.SizeOf(bm), ref bm) == 0)
			{
				return;
			}
			IntPtr memDc = Gdi32.CreateCompatibleDC(hdc);
			IntPtr oldBmp = Gdi32.SelectObject(memDc, hBitmap);
			if (transparent)
			{
				//the top left pixel gives the transparent color
				Gdi32.TransparentImage(hdc, x, y, bm.Width, bm.Height, memDc, 0, 0, bm.Width, bm.Height, Gdi32.GetPixel(memDc, 0, 0));
			}
			else
			{
				Gdi32.BitBlt(hdc, x, y, bm.Width, bm.Height, memDc, 0, 0, SRCCOPY);
			}
			Gdi32.SelectObject(memDc, oldBmp);
			Gdi32.DeleteDC(memDc);
			GC.KeepAlive(this);
		}

		public void DrawBitmapAt(IntPtr hIcon, int x, int y)
		{
			NativeMethods.DrawIconEx(hdc, x, y, hIcon, 0, 0, 0, 0, DI_NORMAL);
			GC.KeepAlive(this);
		}

		protected virtual void ReleaseResources(bool isDisposing)
		{
			//Check to see if Dispose has already been called.
			if (!disposed)
			{
				//restore the original objects
				//and release the memory held by dc itself
				if (hdc != IntPtr.Zero)
				{
					if (bitmapSelected)
					{
						Gdi32.DeleteObject(Gdi32.SelectObject(hdc, oldBitmap));
						oldBitmap = IntPtr.Zero;
					}
					if (penSelected)
					{
						Gdi32.DeleteObject(Gdi32.SelectObject(hdc, oldPen));
						oldPen = IntPtr.Zero;
					}
					if (brushSelected)
					{
						Gdi32.DeleteObject(Gdi32.SelectObject(hdc, oldBrush));
						oldBrush = IntPtr.Zero;
					}
					if (fontSelected)
					{
						Gdi32.DeleteObject(Gdi32.SelectObject(hdc, oldFont));
						oldFont = IntPtr.Zero;
					}
					if (ownsDc)
					{
						//release ALL graphics
						if (hdc != IntPtr.Zero)
						{
							Gdi32.DeleteDC(hdc);
						}
					}
					else
					{
						if (hdc != IntPtr.Zero)
							NativeMethods.ReleaseDC(sourceWindow, hdc);
					}
					hdc = IntPtr.Zero;
					if (currentFont != null)
					{
						currentFont.Dispose();
						currentFont = null;
					}
				}
				if (backgroundBrush != IntPtr.Zero)
				{
					Gdi32.DeleteObject(backgroundBrush);
					backgroundBrush = IntPtr.Zero;
				}
			}
			disposed = true;
			GC.KeepAlive(this);
		}

		private void DrawRectangle(Color color, Rectangle rect, bool bFill)
		{
			bool bFilled = bFill ? true : false;
			SelectPen(color, bFilled);
			if (bFill)
				SelectBrush(color);
			else
				SelectNullBrush();
			Gdi32.Rectangle(hdc, rect.Left, rect.Top, rect.Right, rect.Bottom);
			GC.KeepAlive(this);
		}

		/**
		@method SelectPen
	
			Checks to see if the pen is to be changed or not.
			If so sets the new pen.
		*/
		private void SelectPen(Color color, bool Filled)
		{
			int newPenWidth;
			if (!Filled)
			{
				//outlines use a scaled pen
				newPenWidth = TextPainter.ScaleHorizontal(1);
			}
			else
			{
				//filled shapes use a 1 pixel pen
				newPenWidth = 1;
			}
			if (penColor == color && penWidth == newPenWidth)
				return;
			//create a pen at the specified size for line drawing
			IntPtr cxnPen = Gdi32.CreatePen(PS_SOLID, newPenWidth, TextPainter.ToColorRef(color));
			if (!penSelected)
			{
				oldPen = Gdi32.SelectObject(hdc, cxnPen);
				penSelected = true;
			}
			else
				Gdi32.DeleteObject(Gdi32.SelectObject(hdc, cxnPen));
			penColor = color;
			GC.KeepAlive(this);
		}

		/**
			@method SelectBrush
	
			Selects a solid brush of the color.
		*/
		private void SelectBrush(Color color)
		{
			if (color == brushColor && !nullBrushSelected)
				return;
			IntPtr cxnBrush = Gdi32.CreateSolidBrush(TextPainter.ToColorRef(color));
			if (!brushSelected)
			{
				oldBrush = Gdi32.SelectObject(hdc, cxnBrush);
				brushSelected = true;
			}
			else
				Gdi32.DeleteObject(Gdi32.SelectObject(hdc, cxnBrush));
			brushColor = color;
			nullBrushSelected = false;
			GC.KeepAlive(this);
		}

		/**
			@method SelectNullBrush
	
			Selects the null brush.
		*/
		private void SelectNullBrush()
		{
			if (nullBrushSelected)
				return;
			IntPtr cxnBrush = Gdi32.GetStockObject(NULL_BRUSH);
			if (!brushSelected)
			{
				oldBrush = Gdi32.SelectObject(hdc, cxnBrush);
				brushSelected = true;
			}
			else
				Gdi32.DeleteObject(Gdi32.SelectObject(hdc, cxnBrush));
			nullBrushSelected = true;
			GC.KeepAlive(this);
		}

		private void SelectFont(Font font)
		{
			//check if correct font already set
			Font fontSet = font;
			if ((object)currentFont == (object)fontSet)
				return;
			if (currentFont != null)
			{
				currentFont.Dispose();
				currentFont = null;
			}
			currentFont = new Font(fontSet.Name, fontSet.Size, fontSet.Style);
			//translate managed font into device context font
			IntPtr cxnFont = CreateFontHandle(currentFont);
			if (!fontSelected)
			{
				oldFont = Gdi32.SelectObject(hdc, cxnFont);
				fontSelected = true;
			}
			else
				Gdi32.DeleteObject(Gdi32.SelectObject(hdc, cxnFont));
			GC.KeepAlive(this);
		}
		//convert managed font to native structure, returns a handle to it
		private static IntPtr CreateFontHandle(Font font)
		{
			Catalog.GdiApi.LogFont logfont;
			logfont = new Catalog.GdiApi.LogFont();
			//convert managed font into win32 font, use current resolution
			float fPointSize = font.Size * LogPixelsY / 72.0F;
			int nPointSize = (int)Math.Ceiling(fPointSize);
			//negative is close font
			logfont.Height = -nPointSize;
			logfont.Width = 0;
			logfont.Escapement = 0;
			logfont.Orientation = 0;
			//recreate font with different style
			logfont.Weight = (font.Style & FontStyle.Bold) != 0 ? FW_BOLD : FW_NORMAL;
			logfont.Italic = (byte)((font.Style & FontStyle.Italic) != 0 ? 1 : 0);
			logfont.Underline = (byte)((font.Style & FontStyle.Underline) != 0 ? 1 : 0);
			logfont.StrikeOut = (byte)((font.Style & FontStyle.Strikeout) != 0 ? 1 : 0);
			logfont.CharSet = DEFAULT_CHARSET;
			logfont.OutPrecision = OUT_DEFAULT_PRECIS;
			logfont.ClipPrecision = 0;
			logfont.Quality = DEFAULT_QUALITY;
			logfont.PitchAndFamily = DEFAULT_PITCH;
			logfont.FaceName = font.Name;
			IntPtr hfont = Gdi32.CreateFontIndirect(logfont.ToBytes());
			return hfont;
		}
		//get current pixels per Y inch
		private static int GetLogPixelsY()
		{
			int iScreenLogPixelsY;
			IntPtr hdc = NativeMethods.GetDC(IntPtr.Zero);
			iScreenLogPixelsY = Gdi32.GetDeviceCaps(hdc, LOGPIXELSY);
			NativeMethods.ReleaseDC(IntPtr.Zero, hdc);
			return iScreenLogPixelsY;
		}
		private GdiCanvas()
		{
		}

		private const int IMAGE_SMALL = 0x0000000C;
		private const int IMAGE_SMALL_TDM = 0x00000018;
		private const int DEFAULT_CHARSET = 1;
		private const int OUT_DEFAULT_PRECIS = 0;
		private const int FW_NORMAL = 400;
		private const int DEFAULT_PITCH = 0;
		private const int FW_BOLD = 700;
		private const int DEFAULT_QUALITY = 0;
		private const int LOGPIXELSY = 90;
		private const int PS_SOLID = 0;
		private const int NULL_BRUSH = 5;
		private const uint DT_WORDBREAK = 0x10;
		private const uint DT_CALCRECT = 0x400;
		private const uint SRCCOPY = 0x00CC0020;
		private const uint DI_NORMAL = 3;
		private static int LogPixelsY = GetLogPixelsY();

	}
}
