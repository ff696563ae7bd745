/*
 * Describes a disposable scan session that raises four events and can be opened, closed and
 * aborted. A run starts through StartSession, which returns a success flag, or through
 * StartScanAsync, which returns nothing. The per-item queries take a session number and an item
 * index and return bool.
 */
namespace Interop.Shell
{
    using System;
    using System.Collections.Generic;

    internal interface ISessionEvents : IDisposable
    {
        event EventHandler Progress;

        event EventHandler StatusChanged;

        event EventHandler Finished;

        event EventHandler ItemFound;

        bool IsActive { get; }

        void Open();

        void Close();

        bool SetOption(bool value);

        bool StartSession(string path, bool flag, string first, string second);

        void StartScanAsync(string path, bool flag);

        void Abort();

        void SetMode(bool value);

        bool IsReady();

        bool TryGetTotal(out uint total);

        bool TryGetLimit(out uint limit);

        bool QueryName(uint session, uint index, out string name, out bool first, out bool second);

        bool GetAttributes(uint session, uint index, out uint attributes, out bool flag);

        bool ReadString(uint session, uint index, uint kind, out string value);

        bool Detach(uint session, uint index);

        /// <summary>
        /// Fills a list that the caller creates rather than returning a new one, so the caller
        /// controls the list's lifetime and reuse.
        /// </summary>
        bool ReadItems(List<FirewallInterop.ScanItem> items);

        /// <summary>
        /// Returns nothing, so the four version parts are its only output and come with no success
        /// flag.
        /// </summary>
        void GetVersion(out uint major, out uint minor, out uint build, out uint revision);

        bool SetPriority(uint session, FirewallInterop.ConnectionType type);
    }

    public enum SessionState
    {
        State0 = 0,
        State1 = 1,
        State2 = 2,
    }
}
