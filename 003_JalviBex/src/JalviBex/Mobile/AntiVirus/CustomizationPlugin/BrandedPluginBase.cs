/*
 * Supplies a branded header to the host dialog: strings come from a culture-resolved
 * ResourceManager, one HeaderPainter lays out and draws the header from those strings and the logo
 * set, and background bitmaps come from a lazily created gradient renderer. The plugin owns all
 * four objects and releases them together in DisposeResources, so Dispose must come after the last
 * draw or string lookup.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using Localization;
using PluginLayout;

using Graphics = System.Drawing.Graphics;

namespace JalviBex.Mobile.AntiVirus.CustomizationPlugin
{
	public class BrandedPluginBase : CustomizationPluginV1, IDisposable
	{
		public BrandedPluginBase(string namespac, LogoBitmapSet headerimages)
		{
			resources = ResourceLocator.GetResourceManager(namespac, "CustomizationPlugin");
			logoImages = headerimages;

			// Concatenation treats null as empty, so the sum is empty only when all three link
			// pieces are missing or blank; then the header gets no link and, through that
			// constructor, no top bar.
			string spareText = resources.GetString("F.Main.Logo.Hyperlink.Text.BeforeLink") + resources.GetString("F.Main.Logo.Hyperlink.Text.Link") + resources.GetString("F.Main.Logo.Hyperlink.Text.AfterLink");

			if(spareText.Length != 0)
				hyperlinkedSidebar = new HeaderPainter(resources.GetString("F.Main.Logo.ApplicationTitle"), spareText, headerimages);
			else
				hyperlinkedSidebar = new HeaderPainter(resources.GetString("F.Main.Logo.ApplicationTitle"), headerimages);
		}

		~BrandedPluginBase()
		{
			DisposeResources(false);
		}

		public void Dispose()
		{
			DisposeResources(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The painter uses its own layout from the graphics origin; the start point, page number,
		/// title and active flag are ignored.
		/// </summary>
		public override void DrawHeader(Graphics drawingEngine, Point startPoint, int pageNumber, string title, bool active)
		{
			hyperlinkedSidebar.Draw(drawingEngine);
		}

		public override Size GetHeaderSize(bool e)
		{
			return new Size(Screen.PrimaryScreen.Bounds.Width, hyperlinkedSidebar.HeaderHeight);
		}

		public override Rectangle GetLogoHyperlinkRectangle(Graphics graphics)
		{
			// Get the background logo's "hyperlink" rectangle in pixels.  The top left corner of the rectangle for 
			// the application title should be (0, 0).
			// The bottom right corner of the rectangle should be smaller than the upper right corner of the main dialog.

			return hyperlinkedSidebar.HyperlinkRectangle;
		}

		public override string GetString(string resourceName)
		{
			return resources.GetString(resourceName);
		}
		internal RenderedBitmapBase GetBitmapRenderer()
		{
			// Created once and cached, so all GetBitmap calls share one renderer and its per-size
			// bitmap cache.
			if(bitmapRenderer == null)
			{	
				bitmapRenderer = new GradientBitmapRenderer();
				((GradientBitmapRenderer)bitmapRenderer).StartColor = Color.FromArgb(198, 200, 201);
				((GradientBitmapRenderer)bitmapRenderer).EndColor = Color.FromArgb(93, 97, 102);
			}

			return bitmapRenderer;
		}
		
		public override System.Drawing.Bitmap GetBitmap(int BitmapId, Size BitmapSize)
		{
			LayoutSlot enumVal = (LayoutSlot)BitmapId;
			// Only slot 0 has a background; other ids yield null, and the returned bitmap stays
			// owned by the renderer.
			if(enumVal == LayoutSlot.Slot0)
				return GetBitmapRenderer().CreateBitmap(BitmapSize);

			return null;
		}
		protected HeaderPainter Header
		{
			get
			{
				return hyperlinkedSidebar;
			}
			set
			{
				hyperlinkedSidebar = value;
			}
		}

		protected virtual void DisposeResources(bool obj)
		{
			if(!disposed)
			{
				if(obj)
				{
					if(hyperlinkedSidebar != null)
					{
						hyperlinkedSidebar.Dispose();
						hyperlinkedSidebar = null;
					}

					if(logoImages != null)
					{
						logoImages.Dispose();
						logoImages = null;
					}

					if(bitmapRenderer != null)
					{
						bitmapRenderer.Dispose();
						bitmapRenderer = null;
					}

					if(resources != null)
					{
						resources.ReleaseAllResources();
						resources = null;
					}
				}

				disposed = true;
			}
		}
		private bool disposed;
		private ResourceManager resources;
		private HeaderPainter hyperlinkedSidebar;
		private LogoBitmapSet logoImages;
		private RenderedBitmapBase bitmapRenderer;
	}
}
