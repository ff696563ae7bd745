/*
 * Exception derived from ConfigException that SecureFile throws when a decrypted session key or
 * content is empty.
 */
using System;
namespace Common
{
	public class IntegrityException : ConfigException
	{
		public IntegrityException()
		{
		}

		public IntegrityException(string message) : base(message)
		{
		}

		public IntegrityException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
