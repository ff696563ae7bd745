/*
 * Keys for the header bitmaps HeaderBitmapSet picks by screen shape and DPI.
 */
namespace JalviBex.Mobile.AntiVirus.CustomizationPlugin
{
	public enum HeaderVariant {Header96, Header96Logo, Header128, Header192, Header192Wide}
}
