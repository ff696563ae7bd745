/*
 * Screen DPI is read from a temporary screen device context, and a scale factor relative to 96 DPI
 * is cached once so layout sizes can be widened to match the display. Label frames are drawn
 * through a ThemeRenderer, which measures the label text and then draws the frame lines and the
 * text.
 */
using System;
using System.Drawing;

using Localization;
using PluginLayout;
using Win32 = DeviceState.NativeMethods;

namespace Localization2
{
	internal sealed class GraphicsHelper
	{
		#region Public API

		/// <summary>
		/// Reads horizontal DPI from a screen DC obtained with a null window handle and releases
		/// that DC before returning.
		/// </summary>
		public static int GetDpiX()
		{
			IntPtr hdc = Win32.GetDC(IntPtr.Zero);
			int displayDPI = Win32.GetDeviceCaps(hdc, Win32.LogPixelsX);
			Win32.ReleaseDC(IntPtr.Zero, hdc);
			return displayDPI;
		}

		public static void DrawLabelFrame(ThemeRenderer renderer, Rectangle bounds, string text, Color lineColour, Color backColour)
		{
			// The font exists only for this call; the using block disposes it once the frame is
			// drawn.
			using (Font font = new Font("Tahoma", 8f, FontStyle.Bold))
			{
				DrawLabelFrameWithFont(renderer, bounds, text, lineColour, backColour, font);
			}
		}

		public static void DrawLabelFrameWithFont(ThemeRenderer renderer, Rectangle bounds, string text, Color lineColour, Color backColour, Font font)
		{
			// The frame's top edge runs at half the text height and breaks for the label: with
			// bounds.Left 10 and text width 50, the line starts at x 72 (10+4+4+50+4), goes
			// clockwise round the bounds and ends at x 14, leaving the text at x 18 to 68 with 4
			// pixels clear on each side.
			Size textSize = ThemeRenderer.MeasureText(text, font);
			Point start = new Point(bounds.Left + 4 + 4 + textSize.Width + 4, bounds.Top + textSize.Height / 2);
			Point topRight = new Point(bounds.Right, start.Y);
			Point bottomRight = new Point(topRight.X, bounds.Bottom);
			Point bottomLeft = new Point(bounds.Left, bottomRight.Y);
			Point topLeft = new Point(bounds.Left, start.Y);
			Point end = new Point(bounds.Left + 4, start.Y);
			renderer.DrawLine(lineColour, start.X, start.Y, topRight.X, topRight.Y);
			renderer.DrawLine(lineColour, topRight.X, topRight.Y, bottomRight.X, bottomRight.Y);
			renderer.DrawLine(lineColour, bottomRight.X, bottomRight.Y, bottomLeft.X, bottomLeft.Y);
			renderer.DrawLine(lineColour, bottomLeft.X, bottomLeft.Y, topLeft.X, topLeft.Y);
			renderer.DrawLine(lineColour, topLeft.X, topLeft.Y, end.X, end.Y);
			renderer.DrawText(text, font, lineColour, backColour, new Rectangle(bounds.Left + 4 + 4, bounds.Top, textSize.Width, textSize.Height));
		}

		public static int ToPixelHeight(Font font)
		{
			IntPtr hdc = Win32.GetDC(IntPtr.Zero);
			int displayDPI = Win32.GetDeviceCaps(hdc, Win32.LogPixelsY);
			Win32.ReleaseDC(IntPtr.Zero, hdc);
			// Points to pixels at 72 points per inch, rounded half up: 8 points at 96 DPI gives
			// 10.67, returned as 11.
			float pixels = font.Size * displayDPI / 72f;
			return (int)(pixels + 0.5);
		}

		public static int ScaleHorizontal(int value)
		{
			// The factor comes from the DPI cached at type initialisation, and the cast truncates:
			// at 144 DPI ScaleHorizontal(1) is 1 and ScaleHorizontal(10) is 15.
			return (int)(value * dpiScale.ScaleX);
		}

		public static int ScaleVertical(int value)
		{
			return (int)(value * dpiScale.ScaleY);
		}

		public static string TruncateText(Graphics g, string text, Font font, float maxWidth)
		{
			SizeF textSize = g.MeasureString(text, font);
			// If the text is too wide, the width of "..." is reserved and a prefix grows until it
			// no longer fits. With maxWidth 100 and an ellipsis 12 wide, 88 is available; if "W"
			// is 11 wide the loop starts at 9 characters, since 8 widest glyphs fill the space. An
			// exact fit keeps the prefix, and the first overflowing prefix is cut back by one
			// character. If no prefix overflows, the text is returned whole.
			if (textSize.Width > maxWidth)
			{
				SizeF ellipsisSize = g.MeasureString("...", font);
				float ellipsisWidth = (int)ellipsisSize.Width;
				float available = maxWidth - ellipsisWidth;
				int start = (int)(available / g.MeasureString("W", font).Width);
				for (int length = Math.Max(start + 1, 1); length <= text.Length; length++)
				{
					string part = text.Substring(0, length);
					float partWidth = g.MeasureString(part, font).Width;
					if (partWidth > available)
					{
						return text.Substring(0, length - 1) + "...";
					}
					if (partWidth == available)
					{
						return part + "...";
					}
				}
			}
			return text;
		}

		public static uint ToColorRef(Color colour)
		{
			// Red goes in the low byte, green in the next and blue in the third, the Win32
			// COLORREF layout: R 0x12, G 0x34, B 0x56 gives 0x563412.
			return (uint)(colour.R | (colour.G << 8) | (colour.B << 16));
		}
		#endregion Public API

		#region Implementation

		/// <summary>
		/// Private constructor: the class is used only through static members.
		/// </summary>
		private GraphicsHelper()
		{}

		private static DpiScale CalcDpiScale()
		{
			DpiScale scale;
			IntPtr hdc = Win32.GetDC(IntPtr.Zero);
			// Factors are relative to 96 DPI, so 120 DPI gives 1.25 and 192 gives 2.0.
			scale.ScaleX = Win32.GetDeviceCaps(hdc, Win32.LogPixelsX) / 96d;
			scale.ScaleY = Win32.GetDeviceCaps(hdc, Win32.LogPixelsY) / 96d;
			Win32.ReleaseDC(IntPtr.Zero, hdc);
			return scale;
		}

		/// <summary>
		/// Computed once when the type initialises; ScaleHorizontal and ScaleVertical keep using
		/// this value for the life of the process.
		/// </summary>
		private static readonly DpiScale dpiScale = CalcDpiScale();

		public enum Alignment : int
		{
			Left = 0,
			Center = 1,
			Right = 2,
		}

		private struct DpiScale
		{
			public double ScaleX;
			public double ScaleY;
		}
	
		#endregion Implementation
	}
}
