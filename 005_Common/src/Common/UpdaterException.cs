namespace Common
{
	using System;

	/// <summary>
	/// This class is used in the Updater client
	/// when some action failed.
	/// </summary>
	public class UpdaterException : ConfigException
	{
		/// <summary>
		/// Just calls the base constructor.
		/// </summary>
		public UpdaterException() : base () {}
		/// <summary>
		/// Constructs a new instance of the class.
		/// </summary>
		/// <param name="message">The value of the Message property.</param>
		public UpdaterException(string message) : base (message) {}
		/// <summary>
		/// Constructs a new instance of the class.
		/// </summary>
		/// <param name="message">The value of the Message property.</param>
		/// <param name="inner">The value of the inner property.</param>
		public UpdaterException(string message, Exception inner) : base (message, inner) {}
	}
}
