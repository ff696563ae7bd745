/*
 * Base exception for configuration errors; IntegrityException, SignatureException and
 * TamperException derive from it.
 */
using System;
namespace Common
{
	public class ConfigException : Exception
	{
		public ConfigException()
		{
		}

		public ConfigException(string message) : base(message)
		{
		}

		public ConfigException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
