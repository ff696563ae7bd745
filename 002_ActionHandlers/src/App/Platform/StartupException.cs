namespace App.Platform
{
    using System;

    /// <summary>
    /// A failure while the session starts, with the error code shown to the user.
    /// </summary>
    public class StartupException : Exception
    {
        private readonly int errorCode;

        public StartupException(int errorCode)
        {
            this.errorCode = errorCode;
        }

        public int ErrorCode()
        {
            return this.errorCode;
        }
    }
}
