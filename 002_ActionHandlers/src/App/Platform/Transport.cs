/*
 * Hashing and bit-mixing helpers. ComputeDigest acquires a default RSA-full CryptoAPI provider,
 * hashes the data with SHA-1 and writes the 20-byte result to key. MixBits scrambles an integer
 * with a key through shifts, additions and XORs.
 */
namespace App.Platform
{
  using CryptoNative = global::Crypto.CryptoApi;
  using System.Security.Cryptography;

  internal sealed class Transport
  {
    public const uint DigestLength = 20;

    private const uint ProvRsaFull = 1;
    private const uint HashValueParam = 2;

    private Transport()
    {
    }

    public static void ComputeDigest(DigestAlgorithm keyal, byte[] data, out byte[] key)
    {
      uint nKeyLen = 0;
      uint nHashAlg = 0;
      key = null;

      // Only Sha1 is accepted; any other value throws before any native handle is acquired.
      switch (keyal)
      {
        case DigestAlgorithm.Sha1:
          {
            nKeyLen = DigestLength;
            nHashAlg = (uint)DigestAlgorithm.Sha1;
            break;
          }
        default:
          {
            throw new PlatformException();
          }
      }

      // nKeyLen is passed by reference to CryptGetHashParam, which writes back the number of bytes
      // actually stored.
      key = new byte[nKeyLen];
      uint hCryptProv = 0;
      uint hHash = 0;
      // try to acquire default keyset
      if (!CryptoNative.CryptAcquireContext(out hCryptProv, null, null, ProvRsaFull, 0))
      {
        throw new PlatformException();
      }

      if (!CryptoNative.CryptCreateHash(hCryptProv, nHashAlg, 0, 0, out hHash))
      {
        throw new PlatformException();
      }

      if (!CryptoNative.CryptHashData(hHash, data, (uint)data.Length, 0))
      {
        throw new PlatformException();
      }

      if (!CryptoNative.CryptGetHashParam(hHash, HashValueParam, key, ref nKeyLen, 0))
      {
        throw new PlatformException();
      }

      // The hash is destroyed before its provider context is released.
      if (hHash != 0)
        CryptoNative.CryptDestroyHash(hHash);

      if (hCryptProv != 0)
        CryptoNative.CryptReleaseContext(hCryptProv, 0);
    }

    /// <summary>
    /// XORs n with k, then alternates adding complemented left shifts with XORing rotr results;
    /// additions wrap in the default unchecked context. Equal inputs always give equal outputs.
    /// </summary>
    public static int MixBits(int n, int k)
    {
      n = n ^ k;
      n = n + (~(n << 15));
      n = n ^ (rotr(n, 10));
      n = n + (n << 3);
      n = n ^ (rotr(n, 6));
      n = n + (~(n << 11));
      return n;
    }


    private static int rotl(int n, int offset)
    {
      return (n << offset) | (n >> (32 - offset));
    }
    private static int rotr(int n, int offset)
    {
      return (n >> offset) | (n << (32 - offset));
    }


    public enum Stage
    {
      Zero = 0,
      One = 1,
      Two = 2,
      Three = 3,
      Four = 4,
      Five = 5,
      Six = 6,
      Seven = 7
    }

    public enum DigestAlgorithm
    {
      Sha1 = 32772
    }
  }

}
