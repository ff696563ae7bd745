namespace App.Platform
{
	using CryptoNative = global::Crypto.CryptoApi;
	using System;
	using System.Collections;
	using System.Net;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;
	using System.Text.RegularExpressions;
	using App.Crypto;

	/// <summary>
	/// This class allows a certificate to be checked against information configured in the constructor.
	/// <para>
	/// The configured string holds regular expressions, separated by "^^", that must all match the
	/// certificate's subject name.
	/// </para>
	/// </summary>
	public class CertificatePolicy : ICertificatePolicy
	{
		/// <summary>
		/// The string used to separate the patterns in the configured string.
		/// </summary>
		private readonly string separator = "^^";

		/// <summary>
		/// Holds the configured subject name patterns.
		/// </summary>		
		private string subjectPatterns;

		/// <summary>
		/// The ASN.1 encoding type of the certificate.
		/// </summary>
		private const uint X509AsnEncoding = 1;

		/// <summary>
		/// Requests the subject name as a relative distinguished name.
		/// </summary>
		private const uint CertNameRdnType = 2;

		/// <summary>
		/// Requests the name in X.500 string format.
		/// </summary>
		private const uint CertX500NameStr = 3;

		#region Constants

		/// <summary>
		/// Error values for operation status.
		/// </summary>
		private enum CertError : uint
		{
			Success = 0,
			Hr800B0101 = 0x800B0101,
			Hr800B0102 = 0x800B0102,
			Hr800B0103 = 0x800B0103,
			Hr800B0104 = 0x800B0104,
			Hr800B0105 = 0x800B0105,
			Hr800B0106 = 0x800B0106,
			Hr800B0107 = 0x800B0107,
			Hr800B0108 = 0x800B0108,
			Hr800B0109 = 0x800B0109,
			Hr800B010A = 0x800B010A,
			Hr800B010C = 0x800B010C,
			Hr800B010D = 0x800B010D,
			Hr800B010E = 0x800B010E,
			Hr800B010F = 0x800B010F,
			Hr800B0110 = 0x800B0110,
			Hr800B0112 = 0x800B0112
		}

		#endregion

		/// <summary>
		/// Returns the subject name of a certificate.
		/// </summary>
		/// <param name="certificate">The certificate to extract the name of.</param>
		/// <returns>The subject name, or null if it could not be extracted.</returns>
		private static string GetSubjectName(X509Certificate certificate)
		{
			string subjectName = null;

			// Create a context to the certificate.
			// This takes all X509Certificate info and creates a native CERT_CONTEXT block.
			IntPtr context =
				CryptoNative.CertCreateCertificateContext(X509AsnEncoding, certificate.GetRawCertData(), (uint)certificate.GetRawCertData().Length);

			if (context != IntPtr.Zero)
			{
				try
				{
					// Make sure we have enough space to contain the name
					uint length =
						CryptoNative.CertGetNameString(context, CertNameRdnType, 0, BitConverter.GetBytes(CertX500NameStr),
							null, 0);

					if (length != 1)
					{
						byte[] buffer = new byte[length * 2];

						uint copied =
							CryptoNative.
								CertGetNameString(context, CertNameRdnType, 0,
									BitConverter.GetBytes(CertX500NameStr),
									buffer, (uint)buffer.Length);

						// Verify that the name was extracted successfully
						if (copied == length)
						{
							subjectName = Encoding.Unicode.GetString(buffer, 0, buffer.Length - 2);
						}
					}
				}
				finally
				{
					// Free resources
					CryptoNative.CertFreeCertificateContext(context);
					context = IntPtr.Zero;
				}
			}

			return (subjectName);
		}

		#region Constructors

		/// <summary>
		/// Creates a new instance of <c>CertificatePolicy</c>.
		/// </summary>
		/// <param name="subjectPatterns">The expected subject name patterns, separated by "^^".</param>
		public CertificatePolicy(string subjectPatterns)
		{
			this.subjectPatterns = subjectPatterns;
		}

		#endregion

		#region Implementation of the ICertificatePolicy interface

		/// <summary>
		/// Validates a certificate.
		/// </summary>
		/// <param name="service">The service point that is currently in use to validate the certificate.</param>
		/// <param name="certificate">The certificate to be verified.</param>
		/// <param name="request">The request that received the challenge.</param>
		/// <param name="problem">
		/// If the <paramref name="certificate"/> has errors this contains additional information
		/// about the errors.
		/// </param>	
		/// <returns>True if the certificate is valid, false otherwise.</returns>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="certificate"/> is null.
		/// </exception>
		public bool CheckValidationResult(ServicePoint service, X509Certificate certificate, WebRequest request, int problem)
		{
			// Check the certificate
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			bool isValid = true;
			// Check for errors
			if (problem != 0)
			{
				isValid = false;
			}

			// Check the subject name
			string subjectName = CertificatePolicy.GetSubjectName(certificate);
			// If bad subject name we have error

			if (subjectName == null)
			{
				isValid = false;
			}

			// If successful and there are patterns to check
			if (isValid && this.subjectPatterns.Length != 0)
			{
				// Build pattern array
				ArrayList patterns = new ArrayList();
				int start = 0;

				while (start < this.subjectPatterns.Length)
				{
					int end;
					end = subjectPatterns.IndexOf(this.separator, start, System.StringComparison.Ordinal);
					if (end != -1)
					{
						patterns.Add(this.subjectPatterns.Substring(start, end - start));
					}
					else
					{
						patterns.Add(this.subjectPatterns.Substring(start));
						break;
					}

					start = end + this.separator.Length;
				}

				// Match the patterns against the subject string
				foreach (string pattern in patterns)
				{
					Match match;
					match = Regex.Match(subjectName, pattern);

					// If match fails, we have an error
					if (!match.Success)
					{
						isValid = false;
						break;
					}
				}
			}

			return (isValid);
		}

		#endregion
	}
}
