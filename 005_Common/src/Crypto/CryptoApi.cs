/*
 * Declares CryptoAPI imports from coredll.dll for provider contexts, hashing, key derivation and
 * import, encryption, decryption and signature checks, plus certificate-context imports from
 * crypt32.dll, with the algorithm, parameter and flag constants they take. In CryptoAPI a provider
 * context is acquired first, hashes and keys are made from it, and those are destroyed before the
 * context is released. Every import sets the last error, so after a false or zero result
 * Marshal.GetLastWin32Error gives the reason.
 */
using System;
using System.Runtime.InteropServices;

namespace Crypto {
    public sealed class CryptoApi {

        [DllImport("coredll.dll", EntryPoint="CryptAcquireContext", SetLastError=true)]
        public static extern bool CryptAcquireContext(out uint provider, string container, string providerName, uint providerType, uint flags);
        [DllImport("coredll.dll", EntryPoint="CryptImportKey", SetLastError=true)]
        public static extern bool CryptImportKey(IntPtr provider, byte[] data, uint dataLength, IntPtr publicKey, uint flags, out IntPtr key);
        [DllImport("coredll.dll", EntryPoint="CryptCreateHash", SetLastError=true)]
        public static extern bool CryptCreateHash(uint provider, uint algorithm, uint key, uint flags, out uint hash);
        [DllImport("coredll.dll", EntryPoint="CryptHashData", SetLastError=true)]
        public static extern bool CryptHashData(uint hash, byte[] data, uint dataLength, uint flags);
        [DllImport("coredll.dll", EntryPoint="CryptDeriveKey", SetLastError=true)]
        public static extern bool CryptDeriveKey(uint provider, uint algorithm, uint baseData, uint flags, out uint key);
        /// <summary>
        /// dataLength goes in as the plaintext length and comes back as the ciphertext length;
        /// bufferLength is the capacity of data. With final set on a block cipher such as RC2, that
        /// capacity must leave room for padding.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint="CryptEncrypt", SetLastError=true)]
        public static extern bool CryptEncrypt(uint key, uint hash, bool final, uint flags, byte[] data, ref uint dataLength, uint bufferLength);
        /// <summary>
        /// Decrypts in place and returns the plaintext length, with padding removed, through
        /// dataLength.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint="CryptDecrypt", SetLastError=true)]
        public static extern bool CryptDecrypt(uint key, uint hash, bool final, uint flags, byte[] data, ref uint dataLength);
        [DllImport("coredll.dll", EntryPoint="CryptDestroyKey", SetLastError=true)]
        public static extern bool CryptDestroyKey(uint key);
        [DllImport("coredll.dll", EntryPoint="CryptDestroyHash", SetLastError=true)]
        public static extern bool CryptDestroyHash(uint hash);
        [DllImport("coredll.dll", EntryPoint="CryptReleaseContext", SetLastError=true)]
        public static extern bool CryptReleaseContext(uint provider, uint flags);
        /// <summary>
        /// Passing a null data array returns the needed size in dataLength, ready for a second
        /// call; HashValueParam, HashSizeParam or AlgorithmIdParam selects what is read.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint="CryptGetHashParam", SetLastError=true)]
        public static extern bool CryptGetHashParam(uint hash, uint param, byte[] data, ref uint dataLength, uint flags);
        [DllImport("coredll.dll", EntryPoint="CryptVerifySignature", SetLastError=true)]
        public static extern bool CryptVerifySignature(IntPtr hash, byte[] signature, uint signatureLength, IntPtr publicKey, string description, uint flags);
        /// <summary>
        /// Returns IntPtr.Zero on failure; a non-zero context is released with
        /// CertFreeCertificateContext.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint="CertCreateCertificateContext", SetLastError=true)]
        public static extern IntPtr CertCreateCertificateContext(uint encodingType, byte[] encoded, uint encodedLength);
        [DllImport("crypt32.dll", EntryPoint="CertFreeCertificateContext", SetLastError=true)]
        public static extern bool CertFreeCertificateContext(IntPtr context);
        [DllImport("crypt32.dll", EntryPoint="CertGetNameString", SetLastError=true)]
        public static extern uint CertGetNameString(IntPtr context, uint type, uint flags, byte[] typeParameter, byte[] name, uint nameLength);

        // Fields
        public const string ProviderName = "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider";
        /// <summary>
        /// Provider types for CryptAcquireContext; ProviderName names a provider of type
        /// ProviderDssDh.
        /// </summary>
        public const int ProviderRsaFull = 1;
        public const int ProviderDssDh = 13;
        private const uint AlgorithmClassHash = 0x8000;
        private const uint AlgorithmClassDataEncrypt = 0x6000;
        private const uint AlgorithmTypeAny = 0;
        private const uint AlgorithmTypeBlock = 0x600;
        private const uint AlgorithmIdMd5 = 3;
        private const uint AlgorithmIdRc2 = 2;
        private const uint AlgorithmIdSha1 = 4;
        private const uint AlgorithmIdSha = 4;
        /// <summary>
        /// Algorithm IDs are class | type | sub-id: HashMd5 is 0x8000 | 0 | 3 = 0x8003, and
        /// CipherRc2 is 0x6000 | 0x600 | 2 = 0x6602; HashSha1 and HashSha are both 0x8004.
        /// </summary>
        public const uint HashMd5 = 0x8003;
        public const uint CipherRc2 = 0x6602;
        public const uint HashSha1 = 0x8004;
        public const uint HashSha = 0x8004;
        public const uint HashSizeParam = 4;
        public const uint HashValueParam = 2;
        public const uint AlgorithmIdParam = 1;
        /// <summary>
        /// Name types for CertGetNameString.
        /// </summary>
        public const uint NameAttributeType = 3;
        public const uint NameRdnType = 2;
        /// <summary>
        /// CryptAcquireContext flags; VerifyContext opens a context with no key container, which is
        /// enough for hashing and verifying.
        /// </summary>
        public const uint VerifyContext = 0xf0000000;
        public const uint NewKeySet = 8;
        public const uint DeleteKeySet = 0x10;
        public const uint MachineKeySet = 0x20;
        public const uint Silent = 0x40;

        private CryptoApi() {
        }
    }
}
