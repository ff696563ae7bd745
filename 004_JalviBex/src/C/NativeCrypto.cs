/*
 * Declares P/Invoke bindings to CryptoAPI in coredll.dll and certificate functions in crypt32.dll,
 * with the constants passed to them. The module-level DefaultCharSet makes string parameters such
 * as container, providerName and description marshal as Unicode. Most handles are uint, but
 * ImportKey and VerifySignature take IntPtr, so callers convert between the two. HashHelper calls
 * acquire, create-hash, hash-data, get-param, destroy and release in that order.
 */
using System;
using System.Runtime.InteropServices;
[module: DefaultCharSet(CharSet.Unicode)]

namespace C
{
	internal sealed class NativeCrypto
	{
		public const string MsEnhancedDssDhProvider = "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider";

		public const int ProvRsaFull = 1;

		public const int ProvDssDh = 13;

		public const uint CryptVerifyContext = 4026531840u;

		public const uint CryptNewKeySet = 8u;

		public const uint CryptDeleteKeySet = 16u;

		public const uint CryptMachineKeySet = 32u;

		public const uint CryptSilent = 64u;

		/// <summary>
		/// Each algorithm id below is built as class | type | sid.
		/// </summary>
		private const uint AlgClassHash = 32768u;

		private const uint AlgClassDataEncrypt = 24576u;

		private const uint AlgTypeAny = 0u;

		private const uint AlgTypeBlock = 1536u;

		private const uint AlgSidMd5 = 3u;

		private const uint AlgSidRc2 = 2u;

		private const uint AlgSidSha1 = 4u;

		private const uint AlgSidSha = 4u;

		/// <summary>
		/// CalgMd5 = 32768 | 0 | 3 = 32771, and CalgSha1 = 32768 | 0 | 4 = 32772.
		/// </summary>
		public const uint CalgMd5 = 32771u;

		/// <summary>
		/// CalgRc2 = 24576 | 1536 | 2 = 26114, a block-type data-encryption id.
		/// </summary>
		public const uint CalgRc2 = 26114u;

		public const uint CalgSha1 = 32772u;

		/// <summary>
		/// Equal to CalgSha1 because both sids are 4.
		/// </summary>
		public const uint CalgSha = 32772u;

		/// <summary>
		/// Passed to GetHashParam: HpHashSize reads the digest length and HpHashVal the digest
		/// bytes.
		/// </summary>
		public const uint HpHashSize = 4u;

		public const uint HpHashVal = 2u;

		public const uint X509AsnEncoding = 1u;

		public const uint CertNameAttrType = 3u;

		public const uint CertNameRdnType = 2u;

		/// <summary>
		/// Every binding here sets SetLastError, so after a false or zero return the code is
		/// available from Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "CryptAcquireContext", SetLastError = true)]
		public static extern bool AcquireContext(out uint provider, string container, string providerName, uint providerType, uint flags);

		[DllImport("coredll.dll", EntryPoint = "CryptImportKey", SetLastError = true)]
		public static extern bool ImportKey(IntPtr provider, byte[] keyData, uint keyDataLength, IntPtr publicKey, uint flags, out IntPtr key);

		[DllImport("coredll.dll", EntryPoint = "CryptCreateHash", SetLastError = true)]
		public static extern bool CreateHash(uint provider, uint algorithm, uint key, uint flags, out uint hash);

		[DllImport("coredll.dll", EntryPoint = "CryptHashData", SetLastError = true)]
		public static extern bool HashData(uint hash, byte[] data, uint dataLength, uint flags);

		[DllImport("coredll.dll", EntryPoint = "CryptDeriveKey", SetLastError = true)]
		public static extern bool DeriveKey(uint provider, uint algorithm, uint baseData, uint flags, out uint key);

		/// <summary>
		/// dataLength goes in as the plaintext length and comes back as the ciphertext length,
		/// which must fit within bufferLength.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "CryptEncrypt", SetLastError = true)]
		public static extern bool Encrypt(uint key, uint hash, bool final, uint flags, byte[] data, ref uint dataLength, uint bufferLength);

		/// <summary>
		/// Decrypts data in place, and dataLength comes back as the plaintext length.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "CryptDecrypt", SetLastError = true)]
		public static extern bool Decrypt(uint key, uint hash, bool final, uint flags, byte[] data, ref uint dataLength);

		[DllImport("coredll.dll", EntryPoint = "CryptDestroyKey", SetLastError = true)]
		public static extern bool DestroyKey(uint key);

		[DllImport("coredll.dll", EntryPoint = "CryptDestroyHash", SetLastError = true)]
		public static extern bool DestroyHash(uint hash);

		[DllImport("coredll.dll", EntryPoint = "CryptReleaseContext", SetLastError = true)]
		public static extern bool ReleaseContext(uint provider, uint flags);

		/// <summary>
		/// dataLength goes in as the capacity of data and comes back as the number of bytes
		/// written.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "CryptGetHashParam", SetLastError = true)]
		public static extern bool GetHashParam(uint hash, uint parameter, byte[] data, ref uint dataLength, uint flags);

		[DllImport("coredll.dll", EntryPoint = "CryptVerifySignature", SetLastError = true)]
		public static extern bool VerifySignature(IntPtr hash, byte[] signature, uint signatureLength, IntPtr publicKey, string description, uint flags);

		/// <summary>
		/// Returns a certificate context that must be freed with CertFreeCertificateContext; a zero
		/// pointer means the bytes could not be decoded.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertCreateCertificateContext", SetLastError = true)]
		public static extern IntPtr CertCreateCertificateContext(uint encodingType, byte[] encoded, uint encodedLength);

		[DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateContext", SetLastError = true)]
		public static extern bool CertFreeCertificateContext(IntPtr context);

		/// <summary>
		/// type selects the name form, such as CertNameAttrType or CertNameRdnType; the return
		/// value is the count of characters written, including the terminator.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertGetNameString", SetLastError = true)]
		public static extern uint CertGetNameString(IntPtr context, uint type, uint flags, byte[] typeParameter, byte[] name, uint nameLength);

		private NativeCrypto()
		{
		}
	}
}
