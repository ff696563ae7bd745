/*
 * Exception derived from ConfigException that adds no members of its own.
 */
using System;
namespace Common
{
	public class TamperException : ConfigException
	{
		public TamperException()
		{
		}

		public TamperException(string message) : base(message)
		{
		}

		public TamperException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
