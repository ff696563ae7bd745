/*
 * Certificate policy that accepts a server certificate only when no certificate problem is
 * reported, its subject name can be read, and that name matches every pattern in a "^^"-separated
 * list. GetCommonName extracts the name through native CryptoAPI calls, and CheckValidationResult
 * splits the pattern string again on each call.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Text.RegularExpressions;
namespace Common
{
	public class PinningPolicy : ICertificatePolicy
	{
		private string pinPatterns;

		private readonly string separator = "^^";

		/// <summary>
		/// patterns must not be null, since its Length is read on every validation; an empty string
		/// turns off the pattern check.
		/// </summary>
		public PinningPolicy(string patterns)
		{
			this.pinPatterns = patterns;
		}

		public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}
			bool flag = true;
			if (certificateProblem != 0)
			{
				flag = false;
			}
			string commonName = PinningPolicy.GetCommonName(certificate);
			if (commonName == null)
			{
				flag = false;
			}
			if (flag && this.pinPatterns.Length > 0)
			{
				ArrayList arrayList = new ArrayList();
				int i = 0;
				// For example, "a^^b" yields "a" and "b". A trailing separator adds no empty
				// entry, but a leading one adds an empty pattern, which matches any name.
				while (i < this.pinPatterns.Length)
				{
					int num = this.pinPatterns.IndexOf(this.separator, i, StringComparison.Ordinal);
					if (num != -1)
					{
						arrayList.Add(this.pinPatterns.Substring(i, num - i));
					}
					else
					{
						arrayList.Add(this.pinPatterns.Substring(i));
						break;
					}
					i = num + this.separator.Length;
				}
				foreach (string text in arrayList)
				{
					// Regex.Match is unanchored, so a pattern passes when it matches any part of
					// the name; a single miss rejects the certificate.
					Match match = Regex.Match(commonName, text);
					if (!match.Success)
					{
						flag = false;
						break;
					}
				}
			}
			return flag;
		}

		private static string GetCommonName(X509Certificate certificate)
		{
			string result = null;
			IntPtr intPtr = global::Crypto.CryptoApi.CertCreateCertificateContext(1u, certificate.GetRawCertData(), (uint)certificate.GetRawCertData().Length);
			if (intPtr != IntPtr.Zero)
			{
				try
				{
					// The first call, with no buffer, returns the needed length in characters
					// including the terminator; a result of 1 means an empty name and leaves the
					// result null.
					uint num = global::Crypto.CryptoApi.CertGetNameString(intPtr, 2u, 0u, BitConverter.GetBytes(3u), null, 0u);
					if (num != 1u)
					{
						// Two bytes per UTF-16 character; the decode below drops the terminator's
						// final two bytes.
						byte[] array = new byte[(int)(num * 2u)];
						uint num2 = global::Crypto.CryptoApi.CertGetNameString(intPtr, 2u, 0u, BitConverter.GetBytes(3u), array, (uint)array.Length);
						if (num2 == num)
						{
							result = System.Text.Encoding.Unicode.GetString(array, 0, array.Length - 2);
						}
					}
				}
				finally
				{
					// The context is freed even when a call above throws.
					global::Crypto.CryptoApi.CertFreeCertificateContext(intPtr);
					intPtr = IntPtr.Zero;
				}
			}
			return result;
		}

		private enum TrustErrorCode : uint
		{
			Success = 0u,
			Expired = 2148204801u,
			ValidityNesting = 2148204802u,
			RoleInvalid = 2148204803u,
			PathLengthInvalid = 2148204804u,
			CriticalExtension = 2148204805u,
			PurposeMismatch = 2148204806u,
			IssuerChaining = 2148204807u,
			Malformed = 2148204808u,
			UntrustedRoot = 2148204809u,
			ChainInvalid = 2148204810u,
			Revoked = 2148204812u,
			UntrustedTestRoot = 2148204813u,
			RevocationUnavailable = 2148204814u,
			CommonNameMismatch = 2148204815u,
			WrongUsage = 2148204816u,
			ExplicitDistrust = 2148204818u
		}
	}
}
