namespace Common
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A frame with a title, grouping the labels inside it.
	/// </summary>
	public class IconKind : GroupBox
	{
		public Color TitleColor
		{
			get { return ForeColor; }
			set { ForeColor = value; }
		}

		public Font TitleFont
		{
			get { return Font; }
			set { Font = value; }
		}
	}
}
