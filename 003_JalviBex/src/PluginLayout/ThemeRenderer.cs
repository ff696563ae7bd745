/*
 * Wraps a GDI device context for drawing. That context is either a window's own DC or an offscreen
 * memory DC backed by a bitmap, which CopyTo later blits to a window. Drawing methods create pens,
 * brushes and fonts on demand and remember the last colour or font so that repeated calls skip
 * recreation. Each DC's original object is kept so that ReleaseResources can select it back and
 * delete the last one created. Static measuring methods work on a temporary screen DC, selecting a
 * font sized from the screen's vertical DPI and removing it again in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;

using Localization;
using Localization2;
using Win32 = Devices.Gdi32;
using NativeMethods = DeviceState.NativeMethods;
using GdiApi = Catalog.GdiApi;
using NativePoint = DeviceState.Geometry.Point2;
using NativeRect = DeviceState.Geometry.Quad;
using NativeSize = Devices.Gdi32.TextSize;
using NativeTextMetric = Catalog.GdiApi.TextMetric;
using NativeLogFont = Catalog.GdiApi.LogFont;
using NativeBitmapInfo = Catalog.GdiApi.BitmapData;

namespace PluginLayout
{
	internal class ThemeRenderer : IDisposable
	{
		#region Public API

		/// <summary>
		/// Compared with the value returned by SetTextColor and SetBkColor; the colour cache is
		/// updated only when the return differs from it.
		/// </summary>
		public const int InvalidColor = 65535;

		public ThemeRenderer(IntPtr hwnd, int width, int height, bool offscreen)
		{
			this.width = width;
			this.height = height;
			IntPtr tempHdc = NativeMethods.GetDC(hwnd);

			// An offscreen renderer draws into a memory DC compatible with the window's DC. The
			// window DC is released straight away because it is needed only to create the
			// compatible objects.
			if (offscreen)
			{
				bitmapHdc = Win32.CreateCompatibleDC(tempHdc);

				IntPtr buffer = Win32.CreateCompatibleBitmap(
					tempHdc, width, height);

				// SelectObject returns the bitmap the new DC held before, which is kept in bitmap
				// so ReleaseResources can select it back and delete the buffer.
				bitmap = Win32.SelectObject(bitmapHdc, buffer);
				needCleanupBitmap = true;

				NativeMethods.ReleaseDC(hwnd, tempHdc);
			}
			else
			{
				// On-screen drawing keeps both the window DC and its handle, because ReleaseDC
				// later needs both.
				drawHwnd = hwnd;
				bitmapHdc = tempHdc;
			}

			// This brush is deleted only in ReleaseResources.
			bkBrush = Win32.CreateSolidBrush(
				GraphicsHelper.ToColorRef(SystemColors.Window));

			this.offscreen = offscreen;
			// Above 128 horizontal DPI, icons and check boxes use 24×24; otherwise they use 12×12.
			if (GraphicsHelper.GetDpiX() > 128)
			{
				iconSize = new Size(24, 24);
				return;
			}
			iconSize = new Size(12, 12);
		}

		/// <summary>
		/// Finalizer path; Dispose suppresses it after releasing.
		/// </summary>
		~ThemeRenderer()
		{
			ReleaseResources(false);
		}

		public void Dispose()
		{
			ReleaseResources(true);
			GC.SuppressFinalize(this);
		}

		public Size IconSize()
		{
			return iconSize;
		}

		public static Size MeasureText(string text, Font font)
		{
			IntPtr lpDraw = IntPtr.Zero;
			IntPtr oldXFont = IntPtr.Zero;
			bool bXFontSelected = false;
			var sz = new NativeSize();
			try
			{
				lpDraw = NativeMethods.GetDC(IntPtr.Zero);
				// A zero DC is turned into a Win32Exception carrying the last error code.
				if (lpDraw == IntPtr.Zero)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				IntPtr hXFont = Font_GetXFontObject(font); // Create a font handle
				// Select font into DC and save original DC font
				oldXFont = Win32.SelectObject(lpDraw, hXFont);
				bXFontSelected = true;

				// Get width and height of string using the selected font
				Win32.GetTextExtentExPoint(lpDraw, text, text.Length, 0, IntPtr.Zero, IntPtr.Zero, ref sz);

			}
			finally
			{
				if (lpDraw != IntPtr.Zero)
				{
					// Restore and delete run only if the font was selected, so a failure before
					// that point leaves nothing to undo.
					if (bXFontSelected)
					{
						Win32.DeleteObject(Win32.SelectObject(lpDraw, oldXFont));
					}
					NativeMethods.ReleaseDC(IntPtr.Zero, lpDraw);
				}
			}
			return new Size(sz.Width, sz.Height);
		}

		public static Size MeasureTextWithWidth(string text, Font font, int cxMaxExtent)
		{
			IntPtr lpDraw = IntPtr.Zero;
			IntPtr oldXFont = IntPtr.Zero;
			bool bXFontSelected = false;
			var maxExtent = new NativeRect(0, 0, cxMaxExtent, 0);
			try
			{
				lpDraw = NativeMethods.GetDC(IntPtr.Zero);
				if (lpDraw == IntPtr.Zero)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				IntPtr hXFont = Font_GetXFontObject(font); // Create a font handle
				// Select font into DC and save original DC font
				oldXFont = Win32.SelectObject(lpDraw, hXFont);
				bXFontSelected = true;

				// Get width and height of string using the selected font
				Win32.DrawText(
					lpDraw, text, text.Length, ref maxExtent, GdiApi.TextCalcRect | GdiApi.TextWordBreak);

			}
			finally
			{
				if (lpDraw != IntPtr.Zero)
				{
					if (bXFontSelected)
					{
						Win32.DeleteObject(Win32.SelectObject(lpDraw, oldXFont));
					}
					NativeMethods.ReleaseDC(IntPtr.Zero, lpDraw);
				}
			}
			return new Size(maxExtent.Right, maxExtent.Bottom);
		}

		public static bool GetFontMetrics(Font font, out int ascent, out int height)
		{
			IntPtr lpDraw = IntPtr.Zero;
			IntPtr oldXFont = IntPtr.Zero;
			bool bXFontSelected = false;
			bool retVal;
			NativeTextMetric tm;
			tm = new NativeTextMetric();
			try
			{
				lpDraw = NativeMethods.GetDC(IntPtr.Zero);
				if (lpDraw == IntPtr.Zero)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				IntPtr hXFont = Font_GetXFontObject(font); // Create a font handle
				// Select font into DC and save original DC font
				oldXFont = Win32.SelectObject(lpDraw, hXFont);
				bXFontSelected = true;

				// Get the metrics of the selected font
				retVal = Win32.GetTextMetrics(lpDraw, ref tm);

				if (retVal)
				{
					// Ascent includes internal leading. On failure both outputs are 0 and false is
					// returned.
					ascent = tm.Ascent + tm.InternalLeading;
					height = tm.Height;
				}
				else
				{
					ascent = 0;
					height = 0;

				}

			}
			finally
			{
				if (lpDraw != IntPtr.Zero)
				{
					if (bXFontSelected)
					{
						Win32.DeleteObject(Win32.SelectObject(lpDraw, oldXFont));
					}
					NativeMethods.ReleaseDC(IntPtr.Zero, lpDraw);
				}
			}
			return retVal;
		}

		public void DrawText(string text, Font font, Color textColour, Color bkColour, 
			Rectangle r)
		{
			SetFont(font);


			// The colour is set only when it differs from the cached one, and the cache changes
			// only when SetTextColor succeeds.
			if (textColour != drawTextColour && Win32.SetTextColor(bitmapHdc, GraphicsHelper.ToColorRef(textColour)) != InvalidColor)
			{
				drawTextColour = textColour;
			}
			if (bkColour != drawBackColour && Win32.SetBkColor(bitmapHdc, GraphicsHelper.ToColorRef(bkColour)) != InvalidColor)
			{
				drawBackColour = bkColour;
			}
			// Rectangle holds x, y, width and height, while the native rectangle takes edges, so
			// Right and Bottom are passed.
			var rect = new NativeRect(r.Left, r.Top, r.Right, r.Bottom);
			Win32.DrawText(bitmapHdc, text, text.Length, ref rect, GdiApi.TextWordBreak);

			// KeepAlive holds this object reachable until the native calls return, so the
			// finalizer cannot release the DC mid-call; the other drawing methods end the same
			// way.
			GC.KeepAlive(this);
		}

		public void Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			if (offscreen)
			{
				// A new buffer is selected and the previous buffer, returned by SelectObject, is
				// deleted; bitmap still holds the DC's original object for ReleaseResources.
				// On-screen renderers only record the new size, which CopyTo uses.
				IntPtr buffer = Win32.CreateCompatibleBitmap(bitmapHdc, this.width, this.height);
				Win32.DeleteObject(Win32.SelectObject(bitmapHdc, buffer));
			}
			GC.KeepAlive(this);
		}

		public void CopyTo(IntPtr hwnd)
		{
			IntPtr tempHdc = NativeMethods.GetDC(hwnd);
			if (tempHdc != IntPtr.Zero)
			{
				// Copies width×height pixels from this DC's origin to the window's origin. If the
				// window DC can't be obtained, nothing is copied.
				Win32.BitBlt(tempHdc, 0, 0, width, height, bitmapHdc, 0, 0, GdiApi.SourceCopy);
				NativeMethods.ReleaseDC(hwnd, tempHdc);
			}
			GC.KeepAlive(this);
		}

		public void DrawCheckMark(Point pt, Color colour, bool checkMark)
		{
			// The box is one pixel larger than the icon size, so a 12×12 icon size gives a 13×13
			// frame.
			Rectangle rect = new Rectangle(pt.X, pt.Y, iconSize.Width + 1, iconSize.Height + 1);
			DrawFrame(colour, rect);
			if (checkMark)
			{
				// A transparent-icon pen has width 1 with no DPI scaling, because the tick is
				// built from one-pixel strokes.
				SetPen(colour, true);
				// g_iCurDPI is the vertical DPI, while iconSize was chosen from the horizontal
				// DPI; both switch above 128.
				if (g_iCurDPI > 128)
				{
					// width 24
					Point ptCheckMark = new Point(pt.X + 4, pt.Y + 6);
					NativePoint[] ptList = new NativePoint[2];
					ptList[0] = new NativePoint(ptCheckMark.X + 1, ptCheckMark.Y + 3);
					ptList[1] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 10);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 0, ptCheckMark.Y + 3);
					ptList[1] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 11);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 0, ptCheckMark.Y + 4);
					ptList[1] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 12);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 0, ptCheckMark.Y + 5);
					ptList[1] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 13);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 0, ptCheckMark.Y + 6);
					ptList[1] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 14);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 0, ptCheckMark.Y + 7);
					ptList[1] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 15);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 8);
					ptList[1] = new NativePoint(ptCheckMark.X + 17, ptCheckMark.Y - 1);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 9);
					ptList[1] = new NativePoint(ptCheckMark.X + 18, ptCheckMark.Y - 1);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 10);
					ptList[1] = new NativePoint(ptCheckMark.X + 18, ptCheckMark.Y);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 11);
					ptList[1] = new NativePoint(ptCheckMark.X + 18, ptCheckMark.Y + 1);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 12);
					ptList[1] = new NativePoint(ptCheckMark.X + 18, ptCheckMark.Y + 2);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 8, ptCheckMark.Y + 13);
					ptList[1] = new NativePoint(ptCheckMark.X + 18, ptCheckMark.Y + 3);
					Win32.Polyline(bitmapHdc, ptList, 2);
				}
				else
				{
					// The smaller tick has three down-right strokes 4 pixels wide and three
					// up-right strokes 5 wide, each offset by one pixel.
					Point ptCheckMark = new Point(pt.X + 2, pt.Y + 3);
					NativePoint[] ptList = new NativePoint[2];
					ptList[0] = new NativePoint(ptCheckMark.X + 0, ptCheckMark.Y + 2);
					ptList[1] = new NativePoint(ptCheckMark.X + 4, ptCheckMark.Y + 6);
					Win32.Polyline(bitmapHdc, ptList, 2);
					
					ptList[0] = new NativePoint(ptCheckMark.X + 0, ptCheckMark.Y + 3);
					ptList[1] = new NativePoint(ptCheckMark.X + 4, ptCheckMark.Y + 7);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 0, ptCheckMark.Y + 4);
					ptList[1] = new NativePoint(ptCheckMark.X + 4, ptCheckMark.Y + 8);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 4, ptCheckMark.Y + 4);
					ptList[1] = new NativePoint(ptCheckMark.X + 9, ptCheckMark.Y - 1);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 4, ptCheckMark.Y + 5);
					ptList[1] = new NativePoint(ptCheckMark.X + 9, ptCheckMark.Y + 0);
					Win32.Polyline(bitmapHdc, ptList, 2);

					ptList[0] = new NativePoint(ptCheckMark.X + 4, ptCheckMark.Y + 6);
					ptList[1] = new NativePoint(ptCheckMark.X + 9, ptCheckMark.Y + 1);
					Win32.Polyline(bitmapHdc, ptList, 2);
				}
			}
			GC.KeepAlive(this);
		}

		public void DrawLine(Color colour, int left, int top, int right, int bottom)
		{
			// The pen width is ScaleHorizontal(1): 1 at 96 or 144 DPI, and 2 at 192 DPI.
			SetPen(colour, false);
			NativePoint[] ptList = new NativePoint[2];
			ptList[0] = new NativePoint(left, top);
			ptList[1] = new NativePoint(right, bottom);
			Win32.Polyline(bitmapHdc, ptList, 2);
			GC.KeepAlive(this);
		}

		public void DrawFrame(Color colour, Rectangle r)
		{
			DrawRectangle(colour, r, false);
		}

		public void DrawFilledFrame(Color colour, Rectangle r)
		{
			DrawRectangle(colour, r, true);			
		}

		public void DrawBitmap(IntPtr hBitmap, int x, int y, bool bTransparent)
		{
			var bitmapinfo = new NativeBitmapInfo();

			// GetObject fills in the bitmap's size; a zero return ends the call without drawing.
			if (Win32.GetObject(hBitmap, Marshal.SizeOf(bitmapinfo), ref bitmapinfo) == 0)
			{
				return;
			}
			IntPtr tempHdc = Win32.CreateCompatibleDC(bitmapHdc);
			IntPtr oldHdc = Win32.SelectObject(tempHdc, hBitmap);
			if (bTransparent)
			{
				// The colour of the bitmap's top-left pixel is used as the transparent key.
				Win32.TransparentImage(bitmapHdc, x, y, bitmapinfo.Width, bitmapinfo.Height, tempHdc, 0, 0, bitmapinfo.Width, bitmapinfo.Height, Win32.GetPixel(tempHdc, 0, 0));
			}
			else
			{
				Win32.BitBlt(bitmapHdc, x, y, bitmapinfo.Width, bitmapinfo.Height, tempHdc, 0, 0, GdiApi.SourceCopy);
			}
			// The bitmap is selected out of the temporary DC before that DC is deleted; the bitmap
			// itself stays with the caller.
			Win32.SelectObject(tempHdc, oldHdc);
			Win32.DeleteDC(tempHdc);

			GC.KeepAlive(this);
		}

		public void PaintAt(IntPtr hLogo, int x, int y)
		{
			// Draws into this renderer's DC; the icon handle is not released here.
			NativeMethods.DrawIconEx(bitmapHdc, x, y, hLogo, 0, 0, 0, 0, NativeMethods.DrawNormal);
			GC.KeepAlive(this);
		}

		protected virtual void ReleaseResources(bool disposing)
		{
			// Once disposed is set, later calls do nothing. The disposing flag doesn't change what
			// is released.
			if (!disposed)
			{
				if (bitmapHdc != IntPtr.Zero)
				{
					if (needCleanupBitmap)
					{
						// Each saved field holds the object the DC had before the first selection.
						// Selecting it back returns the last object created, which is then
						// deleted.
						Win32.DeleteObject(Win32.SelectObject(bitmapHdc, bitmap));
						bitmap = IntPtr.Zero;
					}

					if (needCleanupPen)
					{
						Win32.DeleteObject(Win32.SelectObject(bitmapHdc, pen));
						pen = IntPtr.Zero;
					}

					if (needCleanupBrush)
					{
						Win32.DeleteObject(Win32.SelectObject(bitmapHdc, brush));
						brush = IntPtr.Zero;
					}

					if (needCleanupFont)
					{
						Win32.DeleteObject(Win32.SelectObject(bitmapHdc, fontMapMode));
						fontMapMode = IntPtr.Zero;
					}

					// Memory DCs are deleted; window DCs are released with the window handle saved
					// by the constructor.
					if (offscreen)
					{
						if (bitmapHdc != IntPtr.Zero)
						{
							Win32.DeleteDC(bitmapHdc);
						}
					}
					else if (bitmapHdc != IntPtr.Zero)
					{
						NativeMethods.ReleaseDC(drawHwnd, bitmapHdc);
					}

					bitmapHdc = IntPtr.Zero;

					if (font != null)
					{
						font.Dispose();
						font = null;
					}
				}

				// bkBrush sits outside the DC branch, so it is deleted even when no DC is held.
				if (bkBrush != IntPtr.Zero)
				{
					Win32.DeleteObject(bkBrush);
					bkBrush = IntPtr.Zero;
				}
			}
			disposed = true;
			GC.KeepAlive(this);
		}

		#endregion Public API

		#region Implementation

		private void DrawRectangle(Color colour, Rectangle r, bool fill)
		{
			SetPen(colour, fill);
			// With a null brush, Rectangle draws only the outline. A fill selects a solid brush in
			// the pen's colour, and the pen then has width 1.
			if (fill)
			{
				SetBrush(colour);
			}
			else
			{
				SetNullBrush();
			}
			// GDI Rectangle takes edges, so a 10×10 Rectangle at (0,0) gives right 10 and bottom
			// 10.
			Win32.Rectangle(bitmapHdc, r.Left, r.Top, r.Right, r.Bottom);
			GC.KeepAlive(this);
		}

		private void SetPen(Color color, bool bTransparentIcon)
		{
			int barType;
			// Non-transparent pens scale with DPI; the other case uses a fixed width of 1.
			if (!bTransparentIcon)
			{
				barType = GraphicsHelper.ScaleHorizontal(1);
			}
			else
			{
				barType = 1;
			}
			// A new pen is skipped only when both the cached colour and dpiBarType match the
			// request.
			if (drawPenColour == color && dpiBarType == barType)
			{
				return;
			}
			IntPtr pen = Win32.CreatePen(0, barType, GraphicsHelper.ToColorRef(color));

			// The first selection saves the DC's original pen; later selections delete the pen
			// they replace.
			if (!needCleanupPen)
			{
				this.pen = Win32.SelectObject(bitmapHdc, pen);
				needCleanupPen = true;
			}
			else
			{
				Win32.DeleteObject(Win32.SelectObject(bitmapHdc, pen));
			}

			drawPenColour = color;
			GC.KeepAlive(this);
		}

		private void SetBrush(Color color)
		{
			// forceBrushStyle is set while the null brush is selected, so the cached colour is not
			// relied on then and a solid brush is created.
			if (color == drawBrushColour && !forceBrushStyle)
			{
				return;
			}
			IntPtr brush = Win32.CreateSolidBrush(GraphicsHelper.ToColorRef(color));
			if (!needCleanupBrush)
			{
				this.brush = Win32.SelectObject(bitmapHdc, brush);
				needCleanupBrush = true;
			}
			else
			{
				Win32.DeleteObject(Win32.SelectObject(bitmapHdc, brush));
			}
			drawBrushColour = color;
			forceBrushStyle = false;
			GC.KeepAlive(this);
		}

		private void SetNullBrush()
		{
			// The null brush is already selected.
			if (forceBrushStyle)
			{
				return;
			}
			// The stock null brush goes through the same save-or-delete pattern as the other
			// objects.
			IntPtr brush = Win32.GetStockObject((int)Win32.StockObjects.NullBrush);
			if (!needCleanupBrush)
			{
				this.brush = Win32.SelectObject(bitmapHdc, brush);
				needCleanupBrush = true;
			}
			else
			{
				Win32.DeleteObject(Win32.SelectObject(bitmapHdc, brush));
			}
			forceBrushStyle = true;
			GC.KeepAlive(this);
		}
		private void SetFont(Font font)
		{
			Font gdipFont = font;
			// This is a reference comparison, so an equal but distinct Font object rebuilds the
			// GDI font.
			if ((object)this.font == (object)gdipFont)
			{
				return;
			}

			if (this.font != null)
			{
				this.font.Dispose();
				this.font = null;
			}

			// The renderer keeps its own copy, built from name, size and style, and disposes it
			// when the font changes or on release.
			this.font = new Font(gdipFont.Name, gdipFont.Size, gdipFont.Style);

			IntPtr newFont = Font_GetXFontObject(this.font);
			if (!needCleanupFont)
			{
				this.fontMapMode = Win32.SelectObject(bitmapHdc, newFont);
				needCleanupFont = true;
			}
			else
			{
				Win32.DeleteObject(Win32.SelectObject(bitmapHdc, newFont));
			}
			GC.KeepAlive(this);
		}
		// CreateXFont
		static private IntPtr Font_GetXFontObject(Font font)
		{
			var tlf = new NativeLogFont();

			// Points become pixels at g_iCurDPI, rounded up: 8 points at 96 DPI is 10.67, so 11.
			// The negative height asks GDI to match character height rather than cell height.
			float flDV = font.Size * g_iCurDPI / 72;
			int iDV = (int)Math.Ceiling(flDV); // convert to pixel value
			tlf.Height = -iDV;
			tlf.Width = 0;
			tlf.Escapement = 0;
			tlf.Orientation = 0;
			// 700 and 400 are the GDI bold and normal weights.
			tlf.Weight = ((font.Style == FontStyle.Bold) ? 700 : 400);
			tlf.Italic = (System.Byte)((font.Style == FontStyle.Italic) ? 1 : 0);
			tlf.Underline = (System.Byte)((font.Style == FontStyle.Underline) ? 1 : 0);
			tlf.StrikeOut = (System.Byte)((font.Style == FontStyle.Strikeout) ? 1 : 0);
			tlf.CharSet = GdiApi.DefaultCharset;
			tlf.OutPrecision = 0;
			tlf.ClipPrecision = 0;
			tlf.Quality = 0;
			tlf.PitchAndFamily = 0;
			tlf.FaceName = font.Name;

			// The caller owns the returned handle; SetFont and the measuring methods delete it
			// once it is replaced or no longer selected.
			IntPtr newFont = Win32.CreateFontIndirect(tlf.ToBytes());

			return newFont;
		}

		private static int CalcDisplayDPI()
		{
			int displayDPI;
			IntPtr hdc = NativeMethods.GetDC(IntPtr.Zero);
			displayDPI = Win32.GetDeviceCaps(hdc, NativeMethods.LogPixelsY);
			NativeMethods.ReleaseDC(IntPtr.Zero, hdc);
			return displayDPI;
		}

		/// <summary>
		/// Private parameterless constructor, so every renderer is built with a window handle and a
		/// size.
		/// </summary>
		private ThemeRenderer()
		{}

		/// <summary>
		/// Set when the first pen, brush, font or bitmap is selected, and tells ReleaseResources
		/// which originals to put back.
		/// </summary>
		private bool needCleanupPen = false;
		private bool needCleanupBrush = false;
		private bool needCleanupFont = false;
		private bool needCleanupBitmap = false;
		private bool disposed = false;
		private IntPtr drawHwnd;
		private IntPtr bitmapHdc;
		/// <summary>
		/// bitmap, pen, brush and fontMapMode hold the objects the DC had before this renderer's
		/// first selection, not the current ones.
		/// </summary>
		private IntPtr bitmap;
		private IntPtr pen;
		private IntPtr brush;
		private IntPtr fontMapMode;
		/// <summary>
		/// Bounds of the area CopyTo copies.
		/// </summary>
		private int width = 0, height = 0;
		private Size iconSize;
		private IntPtr bkBrush;
		private bool offscreen;
		private int dpiBarType = -1;

		private Font font = null;
		private Color drawPenColour;
		private Color drawTextColour;
		private Color drawBackColour;
		private Color drawBrushColour;
		private bool forceBrushStyle;
		/// <summary>
		/// Vertical screen DPI, read once at type initialisation and used for font heights and the
		/// check-mark size.
		/// </summary>
		private static int g_iCurDPI = CalcDisplayDPI();
		#endregion Implementation
	}
}
