/*
 * Keeps a lazily loaded list of scanner entries in step with protection-monitor events and answers
 * item queries through the scanner reached via Dispatcher.GetInstance().GetScanner(). The
 * constructor subscribes five handlers on the monitor: threat-found and file-scanned events add or
 * update an entry, URL-blocked removes one, connection-opened reloads the list and raises
 * ScanCompleted, and connection-closed raises ScanStarted. Each FileEntry carries the item id in
 * its size field and the status in its offset field, and lookups by id search that list. List
 * changes raise ItemsChanged, while successful scanner actions raise Refreshed. Dispose detaches
 * the monitor handlers.
 */
using System;
using System.Collections.Generic;
using App.Device;
using App.Shell;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace JalviBex.Mobile.AntiVirus
{
    internal class ThreatListTracker : IProtectionService, IDisposable
    {
        private EventHandler refreshed;
        private EventHandler itemsChanged;
        private EventHandler scanCompleted;
        private EventHandler scanStarted;
        /// <summary>
        /// Splits the link-target string returned by the scanner into paths; the 0x01 control
        /// character separates them, so "a\x01b" becomes two paths.
        /// </summary>
        private readonly char[] separator = new char[] { '\x01' };
        private bool disposed;
        /// <summary>
        /// Set only by a successful FillItems inside GetItems; while it is false, every GetItems
        /// call clears the list and requests it again.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Cached entries in the order the scanner lists them, with new ids from AddOrUpdate
        /// appended at the end.
        /// </summary>
        private List<FileEntry> items = new List<FileEntry>();
        private ProtectionMonitor monitor;
        /// <summary>
        /// Handler delegates are kept so the same instances can be removed from the monitor in
        /// ReleaseResources.
        /// </summary>
        private EventHandler threatFoundHandler;
        private EventHandler fileScannedHandler;
        private EventHandler urlBlockedHandler;
        private EventHandler connectionOpenedHandler;
        private EventHandler connectionClosedHandler;

        /// <summary>
        /// The monitor must be non-null, since every subscription dereferences it; the tracker
        /// holds it until disposal.
        /// </summary>
        public ThreatListTracker(ProtectionMonitor monitor)
        {
            this.monitor = monitor;
            this.threatFoundHandler = new EventHandler(this.OnThreatFound);
            this.monitor.AddThreatFound(this.threatFoundHandler);
            this.fileScannedHandler = new EventHandler(this.OnFileScanned);
            this.monitor.AddFileScanned(this.fileScannedHandler);
            this.urlBlockedHandler = new EventHandler(this.OnUrlBlocked);
            this.monitor.AddUrlBlocked(this.urlBlockedHandler);
            this.connectionOpenedHandler = new EventHandler(this.OnConnectionOpened);
            this.monitor.AddConnectionOpened(this.connectionOpenedHandler);
            this.connectionClosedHandler = new EventHandler(this.OnConnectionClosed);
            this.monitor.AddConnectionClosed(this.connectionClosedHandler);
        }

        /// <summary>
        /// Synchronized locks the tracker instance while a delegate chain is rebuilt, so concurrent
        /// add and remove calls on these four events don't lose handlers; raising the events takes
        /// no lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddRefreshed(EventHandler handler)
        {
            this.refreshed = (EventHandler)Delegate.Combine(this.refreshed, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveRefreshed(EventHandler handler)
        {
            this.refreshed = (EventHandler)Delegate.Remove(this.refreshed, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddItemsChanged(EventHandler handler)
        {
            this.itemsChanged = (EventHandler)Delegate.Combine(this.itemsChanged, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveItemsChanged(EventHandler handler)
        {
            this.itemsChanged = (EventHandler)Delegate.Remove(this.itemsChanged, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddScanCompleted(EventHandler handler)
        {
            this.scanCompleted = (EventHandler)Delegate.Combine(this.scanCompleted, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveScanCompleted(EventHandler handler)
        {
            this.scanCompleted = (EventHandler)Delegate.Remove(this.scanCompleted, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddScanStarted(EventHandler handler)
        {
            this.scanStarted = (EventHandler)Delegate.Combine(this.scanStarted, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveScanStarted(EventHandler handler)
        {
            this.scanStarted = (EventHandler)Delegate.Remove(this.scanStarted, handler);
        }

        public void Dispose()
        {
            this.ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Counts come straight from the scanner's GetLimit and GetPosition, not from the cached
        /// list, and fall back to 0 when the scanner call fails.
        /// </summary>
        public int GetItemCount()
        {
            uint id = 0;
            if (Dispatcher.GetInstance().GetScanner().GetLimit(out id))
            {
                return (int)id;
            }
            return 0;
        }

        public int GetUnresolvedCount()
        {
            uint id = 0;
            if (Dispatcher.GetInstance().GetScanner().GetPosition(out id))
            {
                return (int)id;
            }
            return 0;
        }

        /// <summary>
        /// Returns a new collection of the ids in list order, loading the list on first use; an
        /// empty list gives an empty collection.
        /// </summary>
        public Collection<uint> GetItemIds()
        {
            Collection<uint> ids = new Collection<uint>();
            foreach (FileEntry entry in this.GetItems())
            {
                ids.Add(entry.GetSize());
            }
            return ids;
        }

        /// <summary>
        /// Looks the id up without a hint, then either appends a new entry or overwrites only the
        /// status of the existing one; ItemsChanged fires in both cases.
        /// </summary>
        public void AddOrUpdate(uint id, uint status)
        {
            int index = -1;
            FileEntry row = this.FindItem(id, ref index);
            if (row == null)
            {
                row = new FileEntry();
                row.SetSize(id);
                row.SetOffset(status);
                this.GetItems().Add(row);
            }
            else
            {
                row.SetOffset(status);
            }
            this.OnItemsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Asks the scanner with the Remove channel and returns its answer; the cached list is not
        /// touched here.
        /// </summary>
        public bool CanRemove(uint id)
        {
            return Dispatcher.GetInstance().GetScanner().SetFlags(id, Channel.Remove);
        }

        /// <summary>
        /// ItemsChanged is raised even when the id is not in the list.
        /// </summary>
        public void Remove(uint id)
        {
            int index = -1;
            FileEntry row = this.FindItem(id, ref index);
            if (row != null)
            {
                this.GetItems().Remove(row);
            }
            this.OnItemsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only ids already in the list reach the scanner; an unknown id returns false without a
        /// call. On success Refreshed is raised with the id as sender, unlike RefreshFirst and
        /// RefreshItem, which pass the tracker.
        /// </summary>
        public bool TryClean(uint id)
        {
            bool flag;
            int index = -1;
            FileEntry row = this.FindItem(id, ref index);
            if (row == null)
            {
                return false;
            }
            if (flag = Dispatcher.GetInstance().GetScanner().SetFlags(id, Channel.Clean))
            {
                this.OnRefreshed(id, EventArgs.Empty);
            }
            return flag;
        }

        /// <summary>
        /// Same flow as TryClean, using the Quarantine channel.
        /// </summary>
        public bool TryQuarantine(uint id)
        {
            bool flag;
            int index = -1;
            FileEntry row = this.FindItem(id, ref index);
            if (row == null)
            {
                return false;
            }
            if (flag = Dispatcher.GetInstance().GetScanner().SetFlags(id, Channel.Quarantine))
            {
                this.OnRefreshed(id, EventArgs.Empty);
            }
            return flag;
        }

        /// <summary>
        /// Bounds-checks the position, reports the entry's id, then delegates to TryGetItem with
        /// the position as the lookup hint; out of range, every output gets its default and false
        /// is returned.
        /// </summary>
        public bool GetItemAt(int position, out uint id, out string name, out UpdateMode mode, out bool detailFlag, bool includePaths, out string[] paths, out bool infoFlag)
        {
            if ((position >= 0) && (position < this.GetItems().Count))
            {
                FileEntry row = this.GetItems()[position];
                // The id is set before TryGetItem runs, so it stays filled even when that call
                // fails.
                id = row.GetSize();
                return this.TryGetItem(row.GetSize(), position, out name, out mode, out infoFlag, out detailFlag, includePaths, out paths);
            }
            id = 0;
            name = null;
            mode = UpdateMode.Automatic;
            detailFlag = false;
            paths = null;
            infoFlag = false;
            return false;
        }

        /// <summary>
        /// Gathers an entry's details with up to three scanner calls, each keyed by the id and the
        /// entry's status: GetPathInfo gives the name, the automatic-list flag and infoFlag,
        /// GetSize gives a detail value and detailFlag, and GetLinkTarget, only when includePaths
        /// is set, uses that detail value to fetch the paths.
        /// </summary>
        public bool TryGetItem(uint id, int hint, out string name, out UpdateMode mode, out bool infoFlag, out bool detailFlag, bool includePaths, out string[] paths)
        {
            bool flag = false;
            name = null;
            mode = UpdateMode.Automatic;
            infoFlag = false;
            detailFlag = false;
            paths = null;
            // If any step fails, the finally block resets every output to its default, so callers
            // never see partial results; this also runs when a scanner call throws.
            try
            {
                int index = hint;
                FileEntry row = this.FindItem(id, ref index);
                if (row == null)
                {
                    return false;
                }
                bool packageInAutomaticUpdateList = false;
                if (!Dispatcher.GetInstance().GetScanner().GetPathInfo(id, row.GetOffset(), out name, out packageInAutomaticUpdateList, out infoFlag))
                {
                    return false;
                }
                // An entry in the scanner's automatic list maps to Automatic, anything else to
                // Manual.
                mode = !packageInAutomaticUpdateList ? UpdateMode.Manual : UpdateMode.Automatic;
                uint detail;
                bool detailValue;
                if (!Dispatcher.GetInstance().GetScanner().GetSize(id, row.GetOffset(), out detail, out detailValue))
                {
                    return false;
                }
                detailFlag = detailValue;
                if (includePaths)
                {
                    string str;
                    if (!Dispatcher.GetInstance().GetScanner().GetLinkTarget(id, row.GetOffset(), detail, out str))
                    {
                        return false;
                    }
                    paths = str.Split(this.separator);
                }
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    name = null;
                    mode = UpdateMode.Automatic;
                    infoFlag = false;
                    detailFlag = false;
                    paths = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets hasAutomatic and hasManual from each listed id's automatic-list flag. Ids missing
        /// from the list or whose path info cannot be read are skipped, and an empty list leaves
        /// both false.
        /// </summary>
        public void EvaluateItems(IList<uint> ids, out bool hasAutomatic, out bool hasManual)
        {
            hasAutomatic = false;
            hasManual = false;
            // One index is shared across the loop, so each found entry's position becomes the
            // starting guess for the next id.
            int index = -1;
            foreach (uint num2 in ids)
            {
                FileEntry entry = this.FindItem(num2, ref index);
                string str;
                bool flag2;
                bool flag3;
                if ((entry != null) && Dispatcher.GetInstance().GetScanner().GetPathInfo(entry.GetSize(), entry.GetOffset(), out str, out flag2, out flag3))
                {
                    if (flag2)
                    {
                        hasAutomatic = true;
                    }
                    else
                    {
                        hasManual = true;
                    }
                    // Stops as soon as both kinds are seen, since further ids cannot change the
                    // result.
                    if (hasAutomatic && hasManual)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the scanner to SetTimes on the first count entries. For count 10 with 4 entries the
        /// loop runs 4 times; a count below 1 does nothing. Refreshed is raised once, and only if
        /// at least one call succeeded.
        /// </summary>
        public void RefreshFirst(int count)
        {
            if (count >= 1)
            {
                bool flag = false;
                int num = Math.Min(count, this.GetItems().Count);
                for (int i = 0; i < num; i++)
                {
                    FileEntry row = this.GetItems()[i];
                    if (Dispatcher.GetInstance().GetScanner().SetTimes(row.GetSize(), row.GetOffset()))
                    {
                        flag = true;
                    }
                }
                if (flag)
                {
                    this.OnRefreshed(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Same as RefreshFirst for a single entry, with hint as the starting index for the lookup.
        /// </summary>
        public void RefreshItem(uint id, int hint)
        {
            bool flag = false;
            int index = hint;
            FileEntry row = this.FindItem(id, ref index);
            if ((row != null) && Dispatcher.GetInstance().GetScanner().SetTimes(row.GetSize(), row.GetOffset()))
            {
                flag = true;
            }
            if (flag)
            {
                this.OnRefreshed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Refills from the scanner and raises ItemsChanged only when the entry count differs, so a
        /// reload that swaps entries but keeps the count raises nothing. The result of FillItems is
        /// ignored and the loaded flag is left as it is.
        /// </summary>
        public void ReloadItems()
        {
            int count = this.items.Count;
            this.FillItems();
            if (count != this.items.Count)
            {
                this.OnItemsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread; with no subscribers nothing happens.
        /// </summary>
        protected void OnRefreshed(object sender, EventArgs e)
        {
            if (this.refreshed != null)
            {
                this.refreshed(sender, e);
            }
        }

        protected void OnItemsChanged(object sender, EventArgs e)
        {
            if (this.itemsChanged != null)
            {
                this.itemsChanged(sender, e);
            }
        }

        /// <summary>
        /// The disposed flag turns repeat calls into no-ops. Only a disposing call detaches the
        /// five monitor handlers and drops the monitor reference.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.threatFoundHandler != null)
                    {
                        this.monitor.RemoveThreatFound(this.threatFoundHandler);
                        this.threatFoundHandler = null;
                    }
                    if (this.fileScannedHandler != null)
                    {
                        this.monitor.RemoveFileScanned(this.fileScannedHandler);
                        this.fileScannedHandler = null;
                    }
                    if (this.urlBlockedHandler != null)
                    {
                        this.monitor.RemoveUrlBlocked(this.urlBlockedHandler);
                        this.urlBlockedHandler = null;
                    }
                    if (this.connectionClosedHandler != null)
                    {
                        this.monitor.RemoveConnectionClosed(this.connectionClosedHandler);
                        this.connectionClosedHandler = null;
                    }
                    if (this.connectionOpenedHandler != null)
                    {
                        this.monitor.RemoveConnectionOpened(this.connectionOpenedHandler);
                        this.connectionOpenedHandler = null;
                    }
                    this.monitor = null;
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Loads on first use; a failed FillItems leaves loaded false, so the next call clears and
        /// retries.
        /// </summary>
        private List<FileEntry> GetItems()
        {
            if (!this.loaded)
            {
                this.loaded = this.FillItems();
            }
            return this.items;
        }

        /// <summary>
        /// Clears first so the scanner fills an empty list; returns whether the listing succeeded.
        /// </summary>
        private bool FillItems()
        {
            this.items.Clear();
            return Dispatcher.GetInstance().GetScanner().ListEntries(this.items);
        }

        /// <summary>
        /// A hint above 0 and inside the list is checked first, and a matching id there is returned
        /// without a scan. Otherwise the list is searched from the start and hint is set to the
        /// found index: for hint 3 and a match at index 5, hint comes back as 5. A missing id
        /// returns null and leaves hint unchanged.
        /// </summary>
        private FileEntry FindItem(uint id, ref int hint)
        {
            if ((hint > 0) && (hint < this.GetItems().Count))
            {
                FileEntry row = this.GetItems()[hint];
                if (row.GetSize() == id)
                {
                    return row;
                }
            }
            for (int i = 0; i < this.GetItems().Count; i++)
            {
                FileEntry entry = this.GetItems()[i];
                if (entry.GetSize() == id)
                {
                    hint = i;
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Threat-found and file-scanned events both read the id and status from
        /// ItemUpdateEventArgs and go through AddOrUpdate, so each raises ItemsChanged.
        /// </summary>
        private void OnThreatFound(object sender, EventArgs e)
        {
            ItemUpdateEventArgs args = e as ItemUpdateEventArgs;
            this.AddOrUpdate(args.GetItemId(), args.GetStatus());
        }

        private void OnFileScanned(object sender, EventArgs e)
        {
            ItemUpdateEventArgs args = e as ItemUpdateEventArgs;
            this.AddOrUpdate(args.GetItemId(), args.GetStatus());
        }

        /// <summary>
        /// A blocked URL removes the matching entry by id.
        /// </summary>
        private void OnUrlBlocked(object sender, EventArgs e)
        {
            ItemUpdateEventArgs args = e as ItemUpdateEventArgs;
            this.Remove(args.GetItemId());
        }

        /// <summary>
        /// The list is reloaded before ScanCompleted is raised, so subscribers read the refreshed
        /// entries.
        /// </summary>
        private void OnConnectionOpened(object sender, EventArgs e)
        {
            this.ReloadItems();
            if (this.scanCompleted != null)
            {
                this.scanCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Connection-closed is forwarded to this tracker's ScanStarted subscribers; the list is
        /// left as it is.
        /// </summary>
        private void OnConnectionClosed(object sender, EventArgs e)
        {
            if (this.scanStarted != null)
            {
                this.scanStarted(this, EventArgs.Empty);
            }
        }
    }
}
