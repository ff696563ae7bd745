/*
 * Declares a status-rule set of FileType values, the remote-control contract, and enums for file
 * types, update codes and IP protocol numbers. IStatusRules takes params arrays, so callers can
 * pass any number of FileType values, including none.
 */
namespace NativeInterop
{
    internal interface IStatusRules
    {
        /// <summary>
        /// values is a params array, so a call that passes only a type gives an empty array rather
        /// than null.
        /// </summary>
        bool Report(FileType type, params string[] values);

        void Add(params FileType[] types);

        void Remove(params FileType[] types);

        void Replace(params FileType[] types);

        void Clear();

        bool Contains(FileType type);
    }

    /// <summary>
    /// Tcp and Udp carry the standard IP protocol numbers 6 and 17, Ip is 0 and Any is -1.
    /// IDeviceSettings uses this type for both TransportProtocol and IcmpProtocol.
    /// </summary>
    public enum ExitCode
    {
        Any = -1,
        Ip = 0,
        Tcp = 6,
        Udp = 17,
    }

    internal interface IRemoteControl
    {
        bool IsAvailable { get; }

        bool IsActive { get; }

        /// <summary>
        /// Returns the level and passes a uint code out alongside it.
        /// </summary>
        Settings.ProtectionLevel GetProtectionLevel(out uint code);

        bool GetStatus(out bool first, out bool second, out bool third);

        void Configure(int value, bool first, bool second);

        Crypto.ScanResult GetScanResult();

        bool Refresh();

        void Reset();
    }

    /// <summary>
    /// Thirty-seven values, 0 through 36 without gaps; only the first four have descriptive names.
    /// </summary>
    public enum FileType
    {
        SessionStarted = 0,
        SessionFailed = 1,
        SessionBusy = 2,
        ServiceOffline = 3,
        Type4 = 4,
        Type5 = 5,
        Type6 = 6,
        Type7 = 7,
        Type8 = 8,
        Type9 = 9,
        Type10 = 10,
        Type11 = 11,
        Type12 = 12,
        Type13 = 13,
        Type14 = 14,
        Type15 = 15,
        Type16 = 16,
        Type17 = 17,
        Type18 = 18,
        Type19 = 19,
        Type20 = 20,
        Type21 = 21,
        Type22 = 22,
        Type23 = 23,
        Type24 = 24,
        Type25 = 25,
        Type26 = 26,
        Type27 = 27,
        Type28 = 28,
        Type29 = 29,
        Type30 = 30,
        Type31 = 31,
        Type32 = 32,
        Type33 = 33,
        Type34 = 34,
        Type35 = 35,
        Type36 = 36,
    }

    public enum UpdateCode
    {
        Started = 0,
        Completed = 1,
        Aborted = 2,
        Failed = 3,
        Code4 = 4,
    }
}
