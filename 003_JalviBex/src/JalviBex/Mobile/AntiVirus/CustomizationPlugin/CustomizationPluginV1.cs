using System.Drawing;

namespace JalviBex.Mobile.AntiVirus.CustomizationPlugin
{
	public abstract class CustomizationPluginV1
	{
		public virtual int GetInterfaceVersion()
		{
			return 1;	// Overwrite to return higher version if this interface is extended
		}

		public virtual Rectangle GetLogoHyperlinkRectangle(Graphics graphics)
		{
			// Get the background logo's "hyperlink" rectangle in pixels, to use limited
			// hyperlinking. The top left corner of the rectangle for the application title
			// should be (0, 0). Overwrite to return the rectangle properly.
			// The bottom right corner of the rectangle should be smaller than the upper
			// right corner of the main dialog.

			return new Rectangle();
		}

		public abstract void DrawHeader(Graphics Graphics, Point StartPoint, int PageNumber, string Title, bool Active);
		// Draw header. StartPoint is the point where the header search top left corner.
		// PageNumber is the number of the wizardpage, Title is the title for the window/dialog if not empty.
		// Active denotes whether the window is active or not.
		// Draw title (if not empty) and anything...(for logo/wallpaper/background etc.) using Graphics object as you wish.

		public abstract Size	 GetHeaderSize(bool IsPage);// Retrieve header size. IsPage is true if full wizard page header is needed and false if only for any dialog.

		public abstract string	GetString(string ResourceName);// Retrieve string from specified plug-in resource.

		public abstract Bitmap GetBitmap(int BitmapId, Size BitmapSize);// This function is called when the image is needed.
	}
}
