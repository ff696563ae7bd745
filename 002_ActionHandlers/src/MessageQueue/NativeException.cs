using System;

namespace MessageQueue
{
    /// <summary>An engine call that failed.</summary>
    public class NativeException : Exception
    {
        public NativeException(int errorCode)
            : base("Engine call failed: " + errorCode)
        {
        }
    }
}
