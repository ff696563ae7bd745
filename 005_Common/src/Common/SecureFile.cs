/*
 * Reads and writes files whose content is encrypted with a per-file session key. The layout is a
 * format byte (1 or 2 accepted, 2 written), a spare byte, a flags byte, then a one-byte length
 * followed by that many bytes holding the session key encrypted under a protection key, and
 * finally the content encrypted under the session key. On read, the flags choose the protection
 * key, unless a session key was supplied by the caller. Each write draws a new random session key
 * and protects it with the device key, and temporary key copies are wiped after use.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace Common
{
	public class SecureFile
	{
		private const byte CurrentFormat = 2;

		private const int KeyLength = 20;

		private const int SessionKeyLength = 20;

		private const int MinFormat = 1;

		private const int MaxFormat = 2;

		/// <summary>
		/// Format byte of the last file read; 0 until SaveToText or SaveToByteArray runs.
		/// </summary>
		private int version;

		private SecureFile.ProtectionFlags flags;

		private string filePath;

		private byte[] sessionKey;

		/// <summary>
		/// Used whole by GetStaticKey and as padding or fallback in GetDeviceKey; Scramble returns
		/// a new array, so wiping a derived key never changes this one.
		/// </summary>
		private readonly byte[] fallbackKey = new byte[20];

		public SecureFile(string path)
		{
			this.filePath = path;
		}

		public SecureFile(string path, byte[] key)
		{
			this.filePath = path;
			// Keeps a copy of the caller's array. Reads then use this copy directly and do not
			// read the flags byte or the stored key block.
			if (key != null)
			{
				this.sessionKey = new byte[key.Length];
				key.CopyTo(this.sessionKey, 0);
			}
		}

		private SecureFile()
		{
		}

		public int GetVersion
		{
			get
			{
				return this.version;
			}
		}

		public byte[] SaveToByteArray()
		{
			byte[] result;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				this.ReadDecrypted(memoryStream);
				result = memoryStream.ToArray();
			}
			return result;
		}

		public string SaveToText()
		{
			string result;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				this.ReadDecrypted(memoryStream);
				// The reader detects a byte order mark and otherwise decodes the bytes as UTF-8.
				using (StreamReader streamReader = new StreamReader(memoryStream, Encoding.UTF8, true))
				{
					string text = streamReader.ReadToEnd();
					result = text;
				}
			}
			return result;
		}

		public void WriteText(string text)
		{
			this.WriteBytes(Encoding.UTF8.GetBytes(text));
		}

		public void WriteBytes(byte[] data)
		{
			using (MemoryStream memoryStream = new MemoryStream(data))
			{
				this.WriteEncrypted(memoryStream);
			}
		}

		private void ReadDecrypted(MemoryStream output)
		{
			FileStream fileStream = null;
			byte[] array = null;
			byte[] array2 = null;
			try
			{
				if (!File.Exists(this.filePath))
				{
					throw new FileNotFoundException();
				}
				fileStream = new FileStream(this.filePath, FileMode.Open, FileAccess.Read);
				this.version = fileStream.ReadByte();
				if (this.version > 2 || this.version < 1)
				{
					throw new NotSupportedException();
				}
				// The second header byte is read and ignored.
				fileStream.ReadByte();
				if (this.sessionKey == null)
				{
					this.flags = (SecureFile.ProtectionFlags)fileStream.ReadByte();
					// When Encrypted is set, the static key is used; when it is clear, as every
					// write here leaves it, the device key is used.
					if ((this.flags & SecureFile.ProtectionFlags.Encrypted) == SecureFile.ProtectionFlags.Encrypted)
					{
						array2 = this.GetStaticKey();
					}
					else
					{
						array2 = this.GetDeviceKey();
					}
					this.ReadSessionKey(fileStream, array2, out array);
				}
				else
				{
					array = (byte[])this.sessionKey.Clone();
				}
				this.DecryptContent(fileStream, array, ref output);
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
				// Both the session key and the protection key are zeroed whether decryption
				// succeeded or threw.
				SecureFile.Wipe(array);
				SecureFile.Wipe(array2);
			}
		}

		private static void Wipe(byte[] data)
		{
			if (data != null)
			{
				for (int i = 0; i < data.Length; i++)
				{
					data[i] = 0;
				}
			}
		}

		private void ReadSessionKey(FileStream stream, byte[] key, out byte[] output)
		{
			byte[] array = new byte[1];
			// The length prefix is one byte, so the stored key block holds at most 255 bytes.
			stream.Read(array, 0, 1);
			int num = Convert.ToInt32(array[0]);
			byte[] array2 = new byte[num];
			stream.Read(array2, 0, num);
			using (MemoryStream memoryStream = new MemoryStream(array2))
			{
				using (MemoryStream memoryStream2 = new MemoryStream())
				{
					FileCipher.TransformStream(memoryStream, memoryStream2, key);
					// An empty transform result raises IntegrityException instead of returning an
					// empty key.
					if (memoryStream2.Length == 0L)
					{
						output = null;
						throw new IntegrityException();
					}
					output = memoryStream2.ToArray();
				}
			}
		}

		private void WriteSessionKey(FileStream stream, byte[] key)
		{
			using (MemoryStream memoryStream = new MemoryStream(key))
			{
				using (MemoryStream memoryStream2 = new MemoryStream())
				{
					FileEncryptor.EncryptStream(memoryStream, memoryStream2, this.GetDeviceKey());
					// Convert.ToByte throws OverflowException if the encrypted key exceeds 255
					// bytes, which keeps it within the one-byte length the reader expects.
					byte[] array = new byte[]
					{
						Convert.ToByte(memoryStream2.Length)
					};
					stream.Write(array, 0, 1);
					stream.Write(memoryStream2.ToArray(), 0, (int)memoryStream2.Length);
				}
			}
		}

		private void DecryptContent(FileStream stream, byte[] key, ref MemoryStream output)
		{
			FileCipher.TransformStream(stream, output, key);
			if (output.Length < 1L)
			{
				throw new IntegrityException();
			}
			// Rewinds so that SaveToText and SaveToByteArray read from the start.
			output.Position = 0L;
		}

		private void WriteEncrypted(MemoryStream input)
		{
			FileStream fileStream = null;
			byte[] array = null;
			try
			{
				fileStream = this.OpenForWrite();
				array = SecureFile.CreateSessionKey();
				// Header: format 2, a zero spare byte and zero flags.
				fileStream.WriteByte(2);
				fileStream.WriteByte(0);
				fileStream.WriteByte(0);
				this.WriteSessionKey(fileStream, array);
				FileEncryptor.EncryptStream(input, fileStream, array);
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
					fileStream = null;
				}
				SecureFile.Wipe(array);
			}
		}

		private FileStream OpenForWrite()
		{
			// Up to ten attempts are made. Failures on attempts three through nine each wait 100
			// ms, so at most 700 ms is spent sleeping before the tenth failure is rethrown.
			for (int i = 0; i < 10; i++)
			{
				FileStream result;
				try
				{
					result = new FileStream(this.filePath, FileMode.Create, FileAccess.Write, FileShare.None);
				}
				catch (IOException)
				{
					if (i == 9)
					{
						throw;
					}
					if (i > 1)
					{
						System.Threading.Thread.Sleep(100);
					}
					continue;
				}
				return result;
			}
			return null;
		}

		private static byte[] CreateSessionKey()
		{
			byte[] array = new byte[20];
			using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(array);
			}
			return array;
		}

		private byte[] GetStaticKey()
		{
			return SecureFile.Scramble(this.fallbackKey);
		}

		private byte[] GetDeviceKey()
		{
			byte[] array = new byte[20];
			byte[] result;
			try
			{
				ProtectedKey protectedKey = new ProtectedKey();
				byte[] array2 = protectedKey.GetKeyBytes();
				// Brings the key to 20 bytes: longer input is cut, shorter input is padded from
				// fallbackKey at the same positions, and equal input is used as is.
				if (array2.Length > 20)
				{
					Array.Copy(array2, 0, array, 0, 20);
				}
				else if (array2.Length < 20)
				{
					Array.Copy(array2, 0, array, 0, array2.Length);
					for (int i = array2.Length; i < 20; i++)
					{
						array[i] = this.fallbackKey[i];
					}
				}
				else
				{
					array = array2;
				}
				result = SecureFile.Scramble(array);
			}
			catch (Exception)
			{
				// Any failure to get the key falls back to the scrambled fallbackKey instead of
				// throwing.
				result = SecureFile.Scramble(this.fallbackKey);
			}
			catch
			{
				result = SecureFile.Scramble(this.fallbackKey);
			}
			finally
			{
				// With an exactly 20-byte key, this wipes the array ProtectedKey returned, after
				// Scramble has already copied it.
				SecureFile.Wipe(array);
			}
			return result;
		}

		/// <summary>
		/// The key length must be even. The output is the key's second half reversed, followed by
		/// its first half; for bytes 1,2,3,4 the result is 4,3,1,2.
		/// </summary>
		private static byte[] Scramble(byte[] key)
		{
			if (key.Length % 2 != 0)
			{
				throw new ArgumentException();
			}
			int num = key.Length;
			byte[] array = new byte[num];
			Array.Copy(key, num / 2, array, 0, num / 2);
			Array.Reverse(array, 0, num / 2);
			Array.Copy(key, 0, array, num / 2, num / 2);
			return array;
		}

		[Flags]
		private enum ProtectionFlags
		{
			Encrypted = 2
		}
	}
}
