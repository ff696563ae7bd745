/*
 * Loads header artwork embedded in the executing assembly: LogoBitmapSet holds one logo per
 * density and HeaderBitmapSet one header per screen variant, both built eagerly from manifest
 * resources named after a product folder. The horizontal DPI is read once at construction, while
 * the header choice also reads the current screen bounds on every access. Each set keeps the
 * resource streams open next to its bitmaps and releases both on Dispose.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using Localization2;

namespace JalviBex.Mobile.AntiVirus.CustomizationPlugin
{
	public class LogoBitmapSet : IDisposable
	{
		private uint dpi;
		private bool disposed;
		private string resourcePrefix;
		private Dictionary<LogoDensity, string> resourceNames = new Dictionary<LogoDensity, string>();
		private Dictionary<LogoDensity, Stream> resourceStreams = new Dictionary<LogoDensity, Stream>();
		private Dictionary<LogoDensity, Bitmap> bitmaps = new Dictionary<LogoDensity, Bitmap>();

		public LogoBitmapSet(string productFolder)
		{
			dpi = (uint)GraphicsHelper.GetDpiX();
			// Every listed name must exist as an embedded resource under this prefix, since all of
			// them are loaded here rather than on demand.
			resourcePrefix = "JalviBex.Mobile.AntiVirus.CustomizationPlugin.PocketPc." + productFolder + ".Resource";
			resourceNames.Add(LogoDensity.Logo96, resourcePrefix + ".Header_Logo_96dpi.png");
			resourceNames.Add(LogoDensity.Logo128, resourcePrefix + ".Header_Logo_128dpi.png");
			resourceNames.Add(LogoDensity.Logo192, resourcePrefix + ".Header_Logo_192dpi.png");

			foreach(LogoDensity enumVal in resourceNames.Keys)
			{
				// The stream is kept in resourceStreams because a System.Drawing Bitmap created
				// from a stream needs it open for the bitmap's lifetime.
				resourceStreams.Add(enumVal, Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNames[enumVal]));
				bitmaps.Add(enumVal, new Bitmap(resourceStreams[enumVal]));
			}
		}


		public void Dispose()
		{
			DisposeResources(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void DisposeResources(bool obj)
		{
			if(!disposed)
			{
				// Bitmaps are disposed before their source streams are closed.
				if(obj)
				{
					// Dispose and finalize any bitmaps
					foreach(Bitmap bitmap in bitmaps.Values)
						if(bitmap != null)
							bitmap.Dispose();

					// Close any file streams
					foreach(Stream ostream in resourceStreams.Values)
						if(ostream != null)
							ostream.Close();
				}

				disposed = true;
			}
		}

		public Bitmap Logo
		{
			get
			{
				// Only exactly 96 and 128 DPI get their own logos; any other value, such as 120 or
				// 192, uses the 192 DPI logo.
				if(dpi == 96)
					return bitmaps[LogoDensity.Logo96];

				else if(dpi == 128)
					return bitmaps[LogoDensity.Logo128];

				else
					return bitmaps[LogoDensity.Logo192];
			}
		}

		public Size LogoSize
		{
			get
			{
				int width = Logo.Width;
				int height = Logo.Height;
				return new Size(width, height);
			}
		}

	}

	public class HeaderBitmapSet : IDisposable
	{
		private uint dpi;
		private bool disposed;
		private string resourcePrefix;
		private Dictionary<HeaderVariant, string> resourceNames = new Dictionary<HeaderVariant, string>();
		private Dictionary<HeaderVariant, Stream> resourceStreams = new Dictionary<HeaderVariant, Stream>();
		private Dictionary<HeaderVariant, Bitmap> bitmaps = new Dictionary<HeaderVariant, Bitmap>();

		public HeaderBitmapSet(string productFolder)
		{
			dpi = (uint)GraphicsHelper.GetDpiX();
			resourcePrefix = "JalviBex.Mobile.AntiVirus.CustomizationPlugin.PocketPc." + productFolder + ".Resource";
			
			resourceNames.Add(HeaderVariant.Header96, resourcePrefix + ".Header_Bitmap_96dpi.png");
			resourceNames.Add(HeaderVariant.Header96Logo, resourcePrefix + ".Header_Bitmap_LS_96dpi.png");
			resourceNames.Add(HeaderVariant.Header128, resourcePrefix + ".Header_Bitmap_192dpi.png");
			resourceNames.Add(HeaderVariant.Header192, resourcePrefix + ".Header_Bitmap_LS_192dpi.png");
			resourceNames.Add(HeaderVariant.Header192Wide, resourcePrefix + ".Header_Bitmap_LS_W_192dpi.png");

			foreach(HeaderVariant enumVal in resourceNames.Keys)
			{
				resourceStreams.Add(enumVal, Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNames[enumVal]));
				bitmaps.Add(enumVal, new Bitmap(resourceStreams[enumVal]));
			}
		}

		public void Dispose()
		{
			DisposeResources(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void DisposeResources(bool obj)
		{
			if(!disposed)
			{
				if(obj)
				{
					// Dispose and finalize any bitmaps
					foreach(Bitmap bitmap in bitmaps.Values)
						if(bitmap != null)
							bitmap.Dispose();

					// Close any file streams
					foreach(Stream ostream in resourceStreams.Values)
						if(ostream != null)
							ostream.Close();
				}

				disposed = true;
			}
		}

		public Bitmap HeaderBitmap
		{
			get
			{
				// Width greater than height counts as landscape and equal as square; a landscape
				// ratio above 4:3 counts as wide, so 640x480 is not wide (exactly 4/3) while
				// 800x480 is.
				bool IsQVGA = Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height;
				bool IsSQVGA = Screen.PrimaryScreen.Bounds.Width == Screen.PrimaryScreen.Bounds.Height;
				bool IsLandscapeXGA = IsQVGA && Screen.PrimaryScreen.Bounds.Width / (double)Screen.PrimaryScreen.Bounds.Height > 4 / (double)3;

				// Examples: 320x240 at 96 DPI gives Header96Logo, 800x480 at 192 DPI gives
				// Header192Wide, 240x240 at 128 DPI gives Header96Logo, 240x320 at 96 DPI gives
				// Header96, and 480x640 at 192 DPI falls through to Header128.
				if (IsQVGA)
				{
					if (dpi <= 96)
					{
						return bitmaps[HeaderVariant.Header96Logo];
					}
					else if (IsLandscapeXGA)
					{
						return bitmaps[HeaderVariant.Header192Wide];
					}
					return bitmaps[HeaderVariant.Header192];
				}
				else if (IsSQVGA && (dpi == 128))
				{
					return bitmaps[HeaderVariant.Header96Logo];
				}
				else if (dpi <= 96)
				{
					return bitmaps[HeaderVariant.Header96];
				}
				return bitmaps[HeaderVariant.Header128];
			}
		}
		public Size HeaderSize
		{
			get
			{
				// Dimensions follow the bitmap chosen for the current screen, so they change when
				// the screen bounds change.
				int width = HeaderBitmap.Width;
				int height = HeaderBitmap.Height;
				return new Size(width, height);
			}
		}
	}
}
