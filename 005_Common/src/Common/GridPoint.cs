namespace Common
{
	using System;
	using System.Globalization;

	/// <summary>
	/// A pair of numbers stored as the text "x,y".
	/// </summary>
	public class GridPoint
	{
		private int x;
		private int y;

		private GridPoint(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public string Name
		{
			get { return x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture); }
		}

		public static GridPoint Parse(string text)
		{
			string[] parts = text.Split(',');
			if (parts.Length != 2)
			{
				throw new ArgumentException("text");
			}
			return new GridPoint(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture));
		}
	}
}
