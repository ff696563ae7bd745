/*
 * Exception derived from ConfigException, so handlers that catch ConfigException also catch it; it
 * adds no members.
 */
using System;
namespace Common
{
	public class SignatureException : ConfigException
	{
		public SignatureException()
		{
		}

		public SignatureException(string message) : base(message)
		{
		}

		public SignatureException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
