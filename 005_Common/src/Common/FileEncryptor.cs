using System.IO;
using Crypto;

namespace Common
{
	/// <summary>
	/// Encrypts a stream as FileCipher decrypts it: RC2 under a key derived from the MD5 hash of the
	/// key material, in chunks of 1000 bytes.
	/// </summary>
	internal sealed class FileEncryptor
	{
		private const int ChunkLength = 1000;
		private const int BufferLength = 1008;

		private FileEncryptor()
		{
		}

		public static bool EncryptStream(Stream source, Stream target, byte[] key)
		{
			uint provider = 0;
			uint hash = 0;
			uint sessionKey = 0;
			byte[] buffer = new byte[BufferLength];
			try
			{
				if (!CryptoApi.CryptAcquireContext(out provider, "", "", 1, 0)
					|| !CryptoApi.CryptCreateHash(provider, CryptoApi.HashMd5, 0, 0, out hash)
					|| !CryptoApi.CryptHashData(hash, key, (uint)key.Length, 0)
					|| !CryptoApi.CryptDeriveKey(provider, CryptoApi.CipherRc2, hash, 0, out sessionKey))
				{
					return false;
				}
				bool last;
				do
				{
					uint length = (uint)source.Read(buffer, 0, ChunkLength);
					last = length < ChunkLength;
					if (!CryptoApi.CryptEncrypt(sessionKey, 0, last, 0, buffer, ref length, BufferLength))
					{
						return false;
					}
					target.Write(buffer, 0, (int)length);
				} while (!last);
			}
			finally
			{
				if (sessionKey != 0)
				{
					CryptoApi.CryptDestroyKey(sessionKey);
				}
				if (hash != 0)
				{
					CryptoApi.CryptDestroyHash(hash);
				}
				if (provider != 0)
				{
					CryptoApi.CryptReleaseContext(provider, 0);
				}
				System.Array.Clear(buffer, 0, buffer.Length);
			}
			return true;
		}
	}
}
