using System;

namespace c
{
    /// <summary>
    /// A device crypto call failed.
    /// </summary>
    internal sealed class CryptoException : Exception
    {
    }
}
