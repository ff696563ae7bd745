namespace Common
{
	using System;

	/// <summary>
	/// The firewall's protection level, stored by its name.
	/// </summary>
	public class ProtectionLevel
	{
		private static readonly string[] names = new string[] { "DenyAll", "High", "Normal", "AllowAll", "Custom" };

		private string name;

		private ProtectionLevel(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public static ProtectionLevel Default()
		{
			return new ProtectionLevel("Normal");
		}

		public static ProtectionLevel Unknown()
		{
			return new ProtectionLevel("");
		}

		public static ProtectionLevel Parse(string text)
		{
			foreach (string candidate in names)
			{
				if (string.Compare(text, candidate, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return new ProtectionLevel(candidate);
				}
			}
			throw new ErrorCodeException();
		}
	}
}
