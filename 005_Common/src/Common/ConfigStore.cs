/*
 * Keeps key=value settings read from a SecureFile in a case-insensitive table and writes them back
 * through it. Loading decrypts the file to text, and Parse fills the table line by line. Save and
 * SaveAs serialize the table back. The stored path and optional key tie each load to the saves
 * that follow it.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
namespace Common
{
	public class ConfigStore
	{
		private string filePath;

		private int version;

		private byte[] key;

		/// <summary>
		/// Keys compare case-insensitively, so "Host" and "host" share one entry.
		/// </summary>
		private Hashtable values = new Hashtable(30, StringComparer.OrdinalIgnoreCase);

		public ConfigStore()
		{
		}

		public ConfigStore(string path)
		{
			this.filePath = path;
			SecureFile secureFile = new SecureFile(path);
			this.Parse(secureFile.SaveToText());
			// The version is read only after SaveToText, because SecureFile sets it while
			// decrypting.
			this.version = secureFile.GetVersion;
		}

		public ConfigStore(string path, byte[] key)
		{
			this.filePath = path;
			this.key = key;
			SecureFile secureFile = new SecureFile(path, key);
			this.Parse(secureFile.SaveToText());
			this.version = secureFile.GetVersion;
		}

		public int GetFileVersion
		{
			get
			{
				return this.version;
			}
		}

		public void Load(string path)
		{
			this.filePath = path;
			// Clearing the key makes a later Save use the path-only SecureFile.
			this.key = null;
			this.values.Clear();
			SecureFile secureFile = new SecureFile(path);
			this.Parse(secureFile.SaveToText());
			this.version = secureFile.GetVersion;
		}

		public void LoadWithKey(string path, byte[] key)
		{
			this.filePath = path;
			this.key = key;
			this.values.Clear();
			SecureFile secureFile = new SecureFile(path, key);
			this.Parse(secureFile.SaveToText());
			this.version = secureFile.GetVersion;
		}

		public void Save()
		{
			// Reuses the key from the keyed constructor or LoadWithKey; after Load it is null.
			SecureFile secureFile = (this.key != null) ? new SecureFile(this.filePath, this.key) : new SecureFile(this.filePath);
			secureFile.WriteText(this.Serialize());
		}

		public void SaveAs(string path)
		{
			this.filePath = path;
			string text = this.Serialize();
			// SaveAs always builds a SecureFile without the stored key.
			SecureFile secureFile = new SecureFile(path);
			secureFile.WriteText(text);
		}

		public string GetValue(string key)
		{
			string result = null;
			// A null or absent key returns null instead of throwing.
			if (key != null && this.values.ContainsKey(key))
			{
				result = this.values[key].ToString();
			}
			return result;
		}

		public void SetValue(string key, string value)
		{
			this.values[key] = value;
		}

		public bool HasValue(string key)
		{
			// The Hashtable indexer yields null for a missing key, so absent keys and keys set to
			// null both give false.
			return key != null && this.values[key] != null;
		}

		private string Serialize()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// Lines come out in Hashtable enumeration order, not insertion order.
			foreach (object obj in this.values.Keys)
			{
				string text = (string)obj;
				StringBuilder stringBuilder2 = stringBuilder;
				object[] array = new object[4];
				array[0] = text;
				array[1] = '=';
				array[2] = this.values[text];
				array[3] = "\r\n";
				stringBuilder2.Append(string.Concat(array));
			}
			return stringBuilder.ToString();
		}

		private void Parse(string content)
		{
			using (StringReader stringReader = new StringReader(content))
			{
				string text;
				while ((text = stringReader.ReadLine()) != null)
				{
					int num = text.IndexOf('=');
					// Lines with no '=' or with '=' first are skipped. For example, "a = b "
					// stores key "a" with value "b", "a=" stores an empty value, and a repeated
					// key overwrites the earlier one.
					if (num >= 1)
					{
						string text2 = text.Substring(0, num).Trim();
						if (num + 1 < text.Length)
						{
							this.values[text2] = text.Substring(num + 1).Trim();
						}
						else
						{
							this.values[text2] = "";
						}
					}
				}
			}
		}
	}
}
