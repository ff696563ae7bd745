namespace Common
{
	using System;
	using System.Drawing;
	using DeviceState;

	/// <summary>
	/// Scales layout values to the screen's resolution.
	/// </summary>
	internal sealed class TextPainter
	{
		private const int LogPixelsX = 88;
		private const int LogPixelsY = 90;

		private TextPainter()
		{
		}

		public static int GetLogicalDpiX()
		{
			return GetDeviceCaps(LogPixelsX);
		}

		public static int ScaleHorizontal(int value)
		{
			return value * GetDeviceCaps(LogPixelsX) / 96;
		}

		public static int ScaleVertical(int value)
		{
			return value * GetDeviceCaps(LogPixelsY) / 96;
		}

		public static uint ToColorRef(Color color)
		{
			return (uint)(color.R + (color.G << 8) + (color.B << 16));
		}

		private static int GetDeviceCaps(int index)
		{
			IntPtr hdc = NativeMethods.GetDC(IntPtr.Zero);
			int value = NativeMethods.GetDeviceCaps(hdc, index);
			NativeMethods.ReleaseDC(IntPtr.Zero, hdc);
			return value;
		}
	}
}
