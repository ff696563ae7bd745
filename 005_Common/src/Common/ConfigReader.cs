/*
 * Wraps an XML path reader around the decrypted text of a SecureFile and keeps the file's format
 * version; lookups pass the path straight to the reader.
 */
namespace Common
{
	public class ConfigReader
	{
		private int version;

		/// <summary>
		/// No XmlText is assigned until the path constructor or Load runs.
		/// </summary>
		private XmlPathReader reader = new XmlPathReader();

		public ConfigReader()
		{
		}

		public ConfigReader(string path)
		{
			SecureFile secureFile = new SecureFile(path);
			this.reader.XmlText = secureFile.SaveToText();
			this.version = secureFile.GetVersion;
		}

		public int GetStoreVersion
		{
			get
			{
				return this.version;
			}
		}

		public void Load(string path)
		{
			SecureFile secureFile = new SecureFile(path);
			this.reader.XmlText = secureFile.SaveToText();
			this.version = secureFile.GetVersion;
		}

		public string GetValue(string path)
		{
			return this.reader.GetValue(path);
		}

		public bool HasValue(string path)
		{
			return this.reader.HasMatch(path);
		}
	}
}
