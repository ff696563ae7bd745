/*
 * Concrete plugin that fixes the resource namespace and logo folder for the branded base; every
 * override forwards unchanged to the base class.
 */
using System.Drawing;
using Localization;
using PluginLayout;

namespace JalviBex.Mobile.AntiVirus.CustomizationPlugin
{
	public class CustomizationPlugin : BrandedPluginBase
	{
		/// <summary>
		/// The logo set loaded from the Common folder is handed to the base, which disposes it
		/// along with the painter.
		/// </summary>
		public CustomizationPlugin()
			: base("F_Secure", new LogoBitmapSet("Common"))
		{
		}
		public override void DrawHeader(System.Drawing.Graphics Graphics, System.Drawing.Point StartPoint, int PageNumber, string Title, bool Active)
		{
			base.DrawHeader(Graphics, StartPoint, PageNumber, Title, Active);
		}

		public override System.Drawing.Size GetHeaderSize(bool IsPage)
		{
			return base.GetHeaderSize(IsPage);
		}

		public override System.Drawing.Rectangle GetLogoHyperlinkRectangle(System.Drawing.Graphics graphics)
		{
			return base.GetLogoHyperlinkRectangle(graphics);
		}

		public override string GetString(string ResourceName)
		{
			return base.GetString(ResourceName);
		}

		protected override void DisposeResources(bool x)
		{
			base.DisposeResources(x);
		}
	}
}
