/*
 * Mutable struct pairing a caption with a colour tint; copies are independent, and a default
 * instance has a null caption.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ActionHandlers
{
	public struct ThemeStyle
	{
		private string caption;

		private Color tint;

		public string GetCaption()
		{
			return caption;
		}

		public void SetCaption(string value)
		{
			caption = value;
		}

		public Color GetTint()
		{
			return tint;
		}

		public void SetTint(Color value)
		{
			tint = value;
		}
	}
}
