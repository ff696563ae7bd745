namespace App.Platform
{
	using System;

	/// <summary>
	/// An exception raised by the application.
	/// </summary>
	public class PlatformException : Exception
	{
		/// <summary>
		/// Creates a new instance of <c>PlatformException</c>.
		/// </summary>
		public PlatformException()
		{
		}

		/// <summary>
		/// Creates a new instance of <c>PlatformException</c>.
		/// </summary>
		/// <param name="message">The error message.</param>
		public PlatformException(string message) : base(message)
		{
		}

		/// <summary>
		/// Creates a new instance of <c>PlatformException</c>.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The exception that caused this one.</param>
		public PlatformException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
