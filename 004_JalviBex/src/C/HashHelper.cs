/*
 * Computes a SHA-1 digest through CryptoAPI by acquiring a provider, creating a hash object,
 * feeding it the data and reading the value, then destroying the hash and releasing the provider.
 * Every failing native step throws CryptoException. MixHash separately scrambles an int with a
 * seed.
 */
using Plugins;

namespace C
{
	internal sealed class HashHelper
	{
		public enum Index
		{
			Zero,
			One,
			Two,
			Three,
			Four,
			Five,
			Six,
			Seven
		}

		public enum HashAlgorithm
		{
			Sha1 = 32772
		}

		public const uint Sha1HashSize = 20u;

		public static void ComputeHash(HashAlgorithm algorithm, byte[] data, out byte[] hashValue)
		{
			uint hashSize = 0u;
			uint algorithmId = 0u;
			hashValue = null;
			HashAlgorithm selected = algorithm;
			// Only Sha1 is accepted; any other value throws before any native call, leaving
			// hashValue null.
			if (selected == HashAlgorithm.Sha1)
			{
				hashSize = 20u;
				algorithmId = 32772u;
			}
			else
			{
				throw new global::c.CryptoException();
			}
			// The buffer is sized to the 20-byte digest, and hashSize goes in by ref as the buffer
			// length.
			hashValue = new byte[hashSize];
			uint provider = 0u;
			uint hash = 0u;
			// Provider type 1 is ProvRsaFull, with the default container and provider.
			if (!global::C.NativeCrypto.AcquireContext(out provider, null, null, 1u, 0u))
			{
				throw new global::c.CryptoException();
			}
			if (!global::C.NativeCrypto.CreateHash(provider, algorithmId, 0u, 0u, out hash))
			{
				throw new global::c.CryptoException();
			}
			// A null data array throws NullReferenceException at data.Length.
			if (!global::C.NativeCrypto.HashData(hash, data, (uint)data.Length, 0u))
			{
				throw new global::c.CryptoException();
			}
			// Parameter 2 is HpHashVal, which copies the digest into hashValue.
			if (!global::C.NativeCrypto.GetHashParam(hash, 2u, hashValue, ref hashSize, 0u))
			{
				throw new global::c.CryptoException();
			}
			if (hash != 0)
			{
				global::C.NativeCrypto.DestroyHash(hash);
			}
			if (provider != 0)
			{
				global::C.NativeCrypto.ReleaseContext(provider, 0u);
			}
		}

		/// <summary>
		/// Mixes seed into value with shifts, additions and rotations. For example, MixHash(0, 0):
		/// xor gives 0, adding ~0 gives -1, the rotate-xor gives 0, the next two steps keep 0, and
		/// adding ~0 again returns -1.
		/// </summary>
		public static int MixHash(int value, int seed)
		{
			value ^= seed;
			value += ~(value << 15);
			value ^= RotateRight(value, 10);
			value += value << 3;
			value ^= RotateRight(value, 6);
			value += ~(value << 11);
			return value;
		}

		private static int RotateRight(int value, int count)
		{
			// Because >> on int copies the sign bit, a negative value comes out with its top count
			// bits all set, whatever its low bits were; non-negative values rotate normally.
			return value >> count | value << 32 - count;
		}

		private HashHelper()
		{
		}
	}
}
