/*
 * Declares a scan-history contract in which every member returns bool, plus three small enums for
 * scan state, result and mode.
 */
namespace Crypto
{
    using System;

    internal interface IScanHistory
    {
        bool SetVisibility(bool visible);

        bool IsSupported();

        bool SetLocked(bool locked);

        bool CheckStatus();

        bool Refresh();

        /// <summary>
        /// The timestamp is nullable, so a true return can still carry no time; the three uints
        /// come back through out parameters alongside it.
        /// </summary>
        bool QueryTimestamp(out DateTime? timestamp, out uint first, out uint second, out uint third);
    }

    internal enum ScanState
    {
        Success = 0,
        Rejected = 1,
        Restarted = 2,
        Busy = 3,
        Locked = 4,
        State5 = 5,
    }

    public enum ScanResult
    {
        Result0 = 0,
        Result1 = 1,
        Result2 = 2,
    }

    internal enum ScanMode
    {
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2,
        Mode3 = 3,
    }
}
