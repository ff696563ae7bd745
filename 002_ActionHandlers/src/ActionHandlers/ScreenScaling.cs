/*
 * Computes layout sizes and font sizes from screen orientation, platform kind and resolution.
 * Pixel sizes go through Scale, which converts a base value at a reference DPI into the device's
 * logical DPI. Orientation is read from the primary screen on every call, so results follow a
 * rotation without caching.
 */
using App.Platform;
using System.Drawing;
using System.Windows.Forms;

namespace ActionHandlers
{
	public sealed class ScreenScaling
	{
		private const int LandscapeRowHeight = 80;

		private const int LandscapeCompactRowHeight = 70;

		private const int PortraitMinimum = 48;

		private const int LandscapeMinimum = 30;

		private const int PortraitRowHeight = 120;

		private const int PortraitCompactRowHeight = 80;

		private const int IconSize = 20;

		private const int Spacing = 10;

		private const int HighResRowHeight = 140;

		private const int HighResCompactRowHeight = 100;

		/// <summary>
		/// Portrait gives 140 on high resolution or 120 otherwise, landscape gives 80, all before
		/// scaling.
		/// </summary>
		public static int GetRowHeight()
		{
			if (IsPortrait())
			{
				if (PlatformInfo.IsHighResolution())
				{
					return Scale(HighResRowHeight);
				}
				return Scale(120);
			}
			return Scale(80);
		}

		/// <summary>
		/// Font sizes are fixed point values and are not passed through Scale.
		/// </summary>
		public static float GetFontSize()
		{
			if (PlatformInfo.IsPocketPC())
			{
				if (PlatformInfo.IsHighResolution())
				{
					if (IsPortrait())
					{
						return 9f;
					}
					return 8f;
				}
				if (IsPortrait())
				{
					return 8f;
				}
				return 8f;
			}
			if (IsPortrait())
			{
				return 8f;
			}
			return 7f;
		}

		public static float GetSmallFontSize()
		{
			if (PlatformInfo.IsPocketPC())
			{
				if (PlatformInfo.IsHighResolution())
				{
					if (IsPortrait())
					{
						return 9f;
					}
					return 7f;
				}
				if (IsPortrait())
				{
					return 8f;
				}
				return 7f;
			}
			if (IsPortrait())
			{
				return 7f;
			}
			return 6f;
		}

		public static int GetCompactRowHeight()
		{
			if (IsPortrait())
			{
				if (PlatformInfo.IsHighResolution())
				{
					return Scale(HighResCompactRowHeight);
				}
				return Scale(80);
			}
			return Scale(70);
		}

		public static int ResolveMinimum()
		{
			if (IsPortrait())
			{
				return Scale(48);
			}
			return Scale(30);
		}

		private ScreenScaling()
		{
		}

		public static int GetSpacing()
		{
			return Scale(10);
		}

		public static int GetIconSize()
		{
			return Scale(20);
		}

		/// <summary>
		/// Integer division truncates, for example 80 × 96 / 131 = 58.6 becomes 58, and 120 × 192 /
		/// 96 = 240.
		/// </summary>
		private static int Scale(int value)
		{
			return value * DrawingHelper.GetLogicalDpiX() / GetReferenceDpi();
		}

		/// <summary>
		/// A square screen is not taller than wide, so it counts as landscape.
		/// </summary>
		private static bool IsPortrait()
		{
			Rectangle bounds = Screen.PrimaryScreen.Bounds;
			return bounds.Height > Screen.PrimaryScreen.Bounds.Width;
		}

		/// <summary>
		/// Pocket PC base values assume 96 DPI, other platforms assume 131.
		/// </summary>
		private static int GetReferenceDpi()
		{
			if (!PlatformInfo.IsPocketPC())
			{
				return 131;
			}
			return 96;
		}
	}
}
