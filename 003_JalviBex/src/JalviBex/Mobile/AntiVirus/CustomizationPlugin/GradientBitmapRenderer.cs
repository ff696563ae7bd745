/*
 * Produces background bitmaps shaded between two colors by the native GDI GradientFill call,
 * caching one bitmap per requested size until disposal. The colors are read only when a size is
 * first drawn, so they must be set before the first CreateBitmap call for that size.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Localization;
using PluginLayout;
using NativeMethods = Devices.Gdi32;

namespace JalviBex.Mobile.AntiVirus.CustomizationPlugin
{
	internal class GradientBitmapRenderer : RenderedBitmapBase
	{
		private const uint GradientFillRectVertical = 1u;

		private bool disposed;
		private Dictionary<Size, Bitmap> bitmaps = new Dictionary<Size, Bitmap>();
		public Color StartColor
		{
			get
			{
				return startColor;
			}
			set
			{
				startColor = value;
			}
		}
		private Color startColor;

		public Color EndColor
		{
			get
			{
				return endColor;
			}
			set
			{
				endColor = value;
			}
		}
		private Color endColor;
		
		public override Bitmap CreateBitmap(Size z)
		{
			// Cached bitmaps are handed out shared, so callers must not dispose them.
			if(!bitmaps.ContainsKey(z))
			{
				Bitmap ba = new Bitmap(z.Width, z.Height);
				Graphics gfx = Graphics.FromImage(ba);
				IntPtr hdc = IntPtr.Zero;

				try             
				{               
					NativeMethods.Vertex[] vertex = new NativeMethods.Vertex[2];     
					// Two vertices mark the top-left and bottom-right corners; the one mesh entry
					// joins vertices 0 and 1 into a rectangle shaded top to bottom.
					vertex[0] = new NativeMethods.Vertex(0, 0, StartColor);  
					vertex[1] = new NativeMethods.Vertex(ba.Width, ba.Height, EndColor);
					NativeMethods.GradientTriangle[] mesh = new NativeMethods.GradientTriangle[]{ new NativeMethods.GradientTriangle(0u, 1u) };
					hdc = gfx.GetHdc();
                
					NativeMethods.GradientFill(hdc, vertex, (uint)vertex.Length, mesh, (uint)mesh.Length, GradientFillRectVertical);
					bitmaps[z] = ba;
				}
				finally
				{
					if(gfx != null)
					{
						if(hdc != IntPtr.Zero)
						{
							// The device context is released before the Graphics object is
							// disposed.
							gfx.ReleaseHdc(hdc);
							hdc = IntPtr.Zero;
						}

						gfx.Dispose();
					}
				}
			}

			return bitmaps[z];
		}

		protected override void ReleaseResources(bool x)
		{
			if(!disposed)
			{
				if(x)
				{
					if(bitmaps != null)
					{
						foreach(Bitmap bitmap in bitmaps.Values)
							bitmap.Dispose();

						bitmaps = null;
					}
				}

				disposed = true;
			}
		}
	}
}
