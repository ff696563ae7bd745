namespace Common
{
	using System;

	/// <summary>
	/// An internal failure identified by a numeric code, shown to the user as that code.
	/// </summary>
	public class ErrorCodeException : Exception
	{
		private int errorCode;

		public ErrorCodeException()
		{
		}

		public ErrorCodeException(int errorCode)
		{
			this.errorCode = errorCode;
		}

		public ErrorCodeException(int errorCode, Exception inner) : base(null, inner)
		{
			this.errorCode = errorCode;
		}

		public int ErrorCode()
		{
			return errorCode;
		}
	}
}
