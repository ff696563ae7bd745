using CryptoNative = Crypto.CryptoApi;
using System;
using System.IO;
using App.Crypto;

namespace App.Platform
{
	/// <summary>
	/// Provides functionality to verify signed data using cryptography.
	/// </summary>
	internal sealed class SignatureVerifier
	{
		/// <summary>
		/// Verifies the signature of a block of data using a public key file.
		/// </summary>
		/// <param name="keyPath">The path to the public key file.</param>
		/// <param name="data">The signed data.</param>
		/// <param name="signature">The signature of the data.</param>
		/// <returns>True if the signature matches, false otherwise.</returns>
		public static bool VerifySignature(string keyPath, byte[] data, byte[] signature)
		{
			uint provider = 0;
			IntPtr key = IntPtr.Zero;
			uint hash = 0;
			try
			{
				// Read the public key.
				byte[] keyBlob = null;
				// No try-catch: if opening or reading fails the exception is left to
				// the caller.
				using (FileStream stream = new FileStream(keyPath, FileMode.Open, FileAccess.Read,
					FileShare.Read))
				{
					if (stream.Length > MaxKeyFileSize)
					{
						return false;
					}
					BinaryReader reader = new BinaryReader(stream);
					keyBlob = reader.ReadBytes((int)stream.Length);
				}

				if (!CryptoNative.CryptAcquireContext(out provider, null, ProviderName, ProvDssDh, CryptVerifyContext))
				{
					return false;
				}

				if (!CryptoNative.CryptImportKey(new IntPtr(provider), keyBlob, (uint)keyBlob.Length, IntPtr.Zero, 0, out key))
				{
					return false;
				}

				if (!CryptoNative.CryptCreateHash(provider, CalgSha1, 0, 0, out hash))
				{
					return false;
				}

				if (!CryptoNative.CryptHashData(hash, data, (uint)data.Length, 0))
				{
					return false;
				}
				// Verifier uses LittleEndian format for data which is LittleEndian format what .NET Framework:s hash
				// functions return. However, since our signature is BigEndian we need to do a manual conversion to match
				// the representation used when signing the file in the first place.
				signature = (byte[])signature.Clone();
				ReverseBytes(signature, 0, signature.Length / 2);
				ReverseBytes(signature, signature.Length / 2, signature.Length / 2);
				// Check using the signature
				if (!CryptoNative.CryptVerifySignature(new IntPtr(hash), signature, (uint)signature.Length, key, null, 0))
				{
					return false;
				}
				return (true);
			}
			finally
			{
				// Free resources.
				if (hash != 0)
				{
					CryptoNative.CryptDestroyHash(hash);
					hash = 0;
				}

				if (key != IntPtr.Zero)
				{
					CryptoNative.CryptDestroyKey((uint)key.ToInt32());
					key = IntPtr.Zero;
				}

				if (provider != 0)
				{
					CryptoNative.CryptReleaseContext(provider, 0);
					provider = 0;
				}
			}
		}
		/// <summary>
		/// The maximum size of a public key file.
		/// </summary>
		private const int MaxKeyFileSize = 0x1000;

		/// <summary>
		/// The name of the cryptographic provider.
		/// </summary>
		private const string ProviderName = "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider";

		/// <summary>
		/// The DSS/Diffie-Hellman provider type.
		/// </summary>
		private const uint ProvDssDh = 13;

		/// <summary>
		/// Acquires a context without access to private keys.
		/// </summary>
		private const uint CryptVerifyContext = 0xF0000000;

		/// <summary>
		/// The SHA-1 hash algorithm identifier.
		/// </summary>
		private const uint CalgSha1 = 0x8004;

		private SignatureVerifier()
		{
		}

		/// <summary>
		/// Reverses the order of bytes in a part of an array.
		/// </summary>
		/// <param name="data">The array where the bytes are.</param>
		/// <param name="start">The start index of the bytes to reverse.</param>
		/// <param name="count">The number of bytes to reverse.</param>
		private static void ReverseBytes(byte[] data, int start, int count)
		{
			byte first = 0;
			byte last = 0;
			for (int i = 0; start + i < start + count - i - 1; i++)
			{
				first = data[start + i];
				last = data[start + count - i - 1];
				data[start + i] = last;
				data[start + count - i - 1] = first;
			}
		}
	}
}
