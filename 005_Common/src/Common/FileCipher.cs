using System;
using System.IO;
using System.Runtime.InteropServices;
using Crypto;

namespace Common
{
	internal sealed class FileCipher
	{
		private const int CHUNK_LENGTH = 1000;
		private const int BUFFER_LENGTH = 1008;
		private const uint PROV_RSA_FULL = 1;
		private const uint CALG_MD5 = 0x8003;
		private const uint CALG_RC2 = 0x6602;

		public static bool TransformStream(Stream source, Stream target, byte[] key)
		{
			uint cryptProvHandle = 0;
			uint keyHandle = 0;
			uint hashHandle = 0;
			byte[] pbBuffer = new byte[BUFFER_LENGTH];
			bool AssertReadAll;
			uint bytesReadChunk;
			int i;
			try
			{
				//get the crypto provider
				if (!CryptoApi.CryptAcquireContext(out cryptProvHandle, "", "", PROV_RSA_FULL, 0))
				{
					Marshal.GetLastWin32Error();
					return false;
				}

				//create a hash object for the key material
				if (!CryptoApi.CryptCreateHash(cryptProvHandle, CALG_MD5,
					0, 0, out hashHandle))
				{

					Marshal.GetLastWin32Error();
					return false;
				}

				//hash the key material
				if (!CryptoApi.CryptHashData(hashHandle, key, (uint)key.Length, 0))
				{
					Marshal.GetLastWin32Error();
					return false;
				}

				//derive the session key from the hash
				if (!CryptoApi.CryptDeriveKey(cryptProvHandle, CALG_RC2, hashHandle, 0, out keyHandle))
				{
					Marshal.GetLastWin32Error();
					return false;
				}

				do
				{
					//read a chunk of data
					bytesReadChunk = (uint)source.Read(pbBuffer, 0, CHUNK_LENGTH);

					if (bytesReadChunk == 0)
					{
						break;
					}

					AssertReadAll = (bytesReadChunk < CHUNK_LENGTH);

					//decrypt the chunk
					if (!CryptoApi.CryptDecrypt(keyHandle, 0, AssertReadAll,
							0, pbBuffer, ref bytesReadChunk))
					{
						Marshal.GetLastWin32Error();
						return false;
					}

					//append the chunk to file
					target.Write(pbBuffer, 0, (int)bytesReadChunk);

				} while (!AssertReadAll);
			}
			catch (Exception)
			{
				return false;
			}
			catch
			{
				return false;
			}
			finally
			{
				//release handles
				if (keyHandle != 0)
				{
					CryptoApi.CryptDestroyKey(keyHandle);
				}
				if (hashHandle != 0)
				{
					CryptoApi.CryptDestroyHash(hashHandle);
				}
				if (cryptProvHandle != 0)
				{
					CryptoApi.CryptReleaseContext(cryptProvHandle, 0);
				}

				//release memory
				for (i = 0; i < pbBuffer.Length; i++)
				{
					pbBuffer[i] = 0;
				}
			}

			return true;
		}
		public static bool TransformFile(string sourcePath, string targetPath, byte[] key)
		{
			try
			{
				//open source and target files
				using (FileStream d = new FileStream(sourcePath, System.IO.FileMode.Open, System.IO.FileAccess.Read,
					System.IO.FileShare.Read))
				using (FileStream x = new FileStream(targetPath, System.IO.FileMode.Create, System.IO.FileAccess.Write,
					System.IO.FileShare.None))
					return TransformStream(d, x, key);
			}
			catch (Exception)
			{
				return false;
			}
			catch
			{
				return false;
			}
		}

		private FileCipher()
		{
		}

	}

}
