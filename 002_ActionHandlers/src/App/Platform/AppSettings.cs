/*
 * Holds one shared settings object that maps each property to a StatusCode key in an attached
 * IFilterRule store and converts values on the way in and out. Callers get the object from
 * GetInstance and call AttachStore before any property is read or written. Every property goes
 * straight to the store; nothing is cached here. Typed helpers turn stored text into dates, web
 * addresses, ProtectionLevel and PositionPair values, while switches and integers use the store's
 * own calls. Listeners subscribe through the Add and Remove methods and are told of changes only
 * when a caller invokes RaiseChanged or RaiseRefreshed, never on a write.
 */
namespace App.Platform
{
    using App.Process;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    internal class AppSettings
    {
        /// <summary>
        /// Handlers for the changed notification; the field is null while nobody is subscribed,
        /// which RaiseChanged checks before invoking.
        /// </summary>
        private EventHandler changed;
        private EventHandler refreshed;
        /// <summary>
        /// Every property reads and writes through this store. It is null until AttachStore and
        /// again after ReleaseStore, and any read, write, Open or Close in that state throws a
        /// NullReferenceException.
        /// </summary>
        private IFilterRule store;
        /// <summary>
        /// Built once and reused by the Revision getter, both as its return value and as what it
        /// writes back when the stored text cannot be parsed.
        /// </summary>
        private static readonly ProtectionLevel defaultRevision = ProtectionLevel.Normal();
        /// <summary>
        /// The single shared object handed out by GetInstance; ResetInstance sets it back to null.
        /// </summary>
        private static AppSettings instance = null;

        /// <summary>
        /// The Synchronized attribute makes the method lock on this object, so concurrent
        /// subscriptions are applied one at a time while Delegate.Combine builds the new combined
        /// delegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddChanged(EventHandler eventHandler)
        {
            this.changed = (EventHandler) Delegate.Combine(this.changed, eventHandler);
        }

        /// <summary>
        /// Delegate.Remove drops the last matching registration of the handler. Removing a handler
        /// that was never added leaves the list unchanged, and removing the only one sets the field
        /// back to null.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveChanged(EventHandler eventHandler)
        {
            this.changed = (EventHandler) Delegate.Remove(this.changed, eventHandler);
        }

        /// <summary>
        /// Uses the same locking as AddChanged, applied to the refreshed handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddRefreshed(EventHandler eventHandler)
        {
            this.refreshed = (EventHandler) Delegate.Combine(this.refreshed, eventHandler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveRefreshed(EventHandler eventHandler)
        {
            this.refreshed = (EventHandler) Delegate.Remove(this.refreshed, eventHandler);
        }

        /// <summary>
        /// Creates the object on the first call and returns the same one afterwards. A new object
        /// has no store, so AttachStore must follow before any property is used.
        /// </summary>
        public static AppSettings GetInstance()
        {
            if (instance == null)
            {
                instance = new AppSettings();
            }
            return instance;
        }

        private AppSettings()
        {
        }

        /// <summary>
        /// Does nothing when no object exists. Otherwise it detaches the store and drops the
        /// object, so the next GetInstance builds a fresh one with no store and no handlers. Code
        /// still holding the old reference keeps its handlers but has no store.
        /// </summary>
        public static void ResetInstance()
        {
            if (instance != null)
            {
                instance.ReleaseStore();
                instance = null;
            }
        }

        /// <summary>
        /// Replaces any store already attached; nothing is opened or read here.
        /// </summary>
        public void AttachStore(IFilterRule settingsStore)
        {
            this.store = settingsStore;
        }

        public void ReleaseStore()
        {
            this.store = null;
        }

        /// <summary>
        /// Open and Close only forward to the store's Reset and Refresh calls, so a store must be
        /// attached first.
        /// </summary>
        public void Open()
        {
            this.store.Reset();
        }

        public void Close()
        {
            this.store.Refresh();
        }

        /// <summary>
        /// Nothing in this class calls the raise methods, so property writes notify nobody until a
        /// caller raises the event. Handlers receive this object as the sender.
        /// </summary>
        public void RaiseChanged()
        {
            if (this.changed != null)
            {
                this.changed(this, EventArgs.Empty);
            }
        }

        public void RaiseRefreshed()
        {
            if (this.refreshed != null)
            {
                this.refreshed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A failed read comes back as an empty string, so a missing key and stored empty text look
        /// the same; ReadDate and ReadUri rely on this to turn both into null. The maxLength cap
        /// goes to the store unchanged.
        /// </summary>
        private String ReadString(StatusCode key, uint maxLength)
        {
            String text;
            if (!this.store.ReadName(key, out text, maxLength))
            {
                return "";
            }
            return text;
        }

        private void WriteString(StatusCode key, String value)
        {
            this.store.WriteText(key, value);
        }

        /// <summary>
        /// Allocates exactly length bytes. The count says how many the store filled, and the store
        /// may replace the buffer through the ref parameter.
        /// </summary>
        private byte[] ReadBytes(StatusCode key, uint length, out int count)
        {
            byte[] buffer = new byte[length];
            this.store.ReadBlock(key, ref buffer, out count);
            return buffer;
        }

        /// <summary>
        /// The result of TrySetMode is not checked, so the caller gets whatever the store assigned
        /// to the out parameter, whether or not the read succeeded.
        /// </summary>
        private bool ReadBool(StatusCode key)
        {
            bool flag;
            this.store.TrySetMode(key, out flag);
            return flag;
        }

        private void WriteBool(StatusCode key, bool value)
        {
            this.store.WriteFlag(key, value);
        }

        /// <summary>
        /// Works like ReadBool: the number TryGetCount puts in the out parameter is returned
        /// whatever the call reports.
        /// </summary>
        private int ReadInt(StatusCode key)
        {
            int number;
            this.store.TryGetCount(key, out number);
            return number;
        }

        private void WriteInt(StatusCode key, int value)
        {
            this.store.WriteValue(key, value);
        }

        /// <summary>
        /// Returns null for empty or absent text and the parsed value for valid text. When parsing
        /// throws, it returns the zero-tick DateTime, so a corrupt entry differs from an empty one.
        /// Text is capped at 0x20 and parsed with the invariant culture to match WriteDate.
        /// </summary>
        private DateTime? ReadDate(StatusCode key)
        {
            try
            {
                String text = this.ReadString(key, 0x20);
                if (text.Length == 0)
                {
                    return new DateTime?();
                }
                // The parsed value has Kind Unspecified, so getters that call ToLocalTime treat it
                // as universal time.
                return new DateTime?(DateTime.Parse(text, CultureInfo.InvariantCulture));
            }
            catch
            {
                return new DateTime?(new DateTime(0L));
            }
        }

        /// <summary>
        /// The zero-tick DateTime is stored as an empty string, which ReadDate returns as null, so
        /// writing it clears the date.
        /// </summary>
        private void WriteDate(StatusCode key, DateTime value)
        {
            if (value == new DateTime(0L))
            {
                this.WriteString(key, "");
            }
            else
            {
                // Invariant formatting keeps whole seconds only, so a written value reads back
                // without its fractional seconds and without its Kind.
                this.WriteString(key, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Empty or absent text maps to null. Otherwise the Uri constructor parses the text and
        /// throws UriFormatException, which reaches the caller, when the text is not a well-formed
        /// absolute address. Text is capped at 0x100.
        /// </summary>
        private Uri ReadUri(StatusCode key)
        {
            String text = this.ReadString(key, 0x100);
            if (text.Length == 0)
            {
                return null;
            }
            return new Uri(text);
        }

        /// <summary>
        /// Null is stored as an empty string so that ReadUri returns null for it again.
        /// </summary>
        private void WriteUri(StatusCode key, Uri value)
        {
            if (value != null)
            {
                this.WriteString(key, value.ToString());
            }
            else
            {
                this.WriteString(key, "");
            }
        }

        /// <summary>
        /// Host is read with a cap of 10, shorter than the 0x20 used by most text settings.
        /// </summary>
        public String Host
        {
            get { return this.ReadString(StatusCode.Host, 10); }
            set { this.WriteString(StatusCode.Host, value); }
        }

        /// <summary>
        /// Reads back through ReadDate and converts to local time; an empty entry stays null.
        /// </summary>
        public DateTime? LastSync
        {
            get
            {
                DateTime? stored = this.ReadDate(StatusCode.LastSync);
                if (!stored.HasValue)
                {
                    return new DateTime?();
                }
                return new DateTime?(stored.Value.ToLocalTime());
            }
            set
            {
                // Only the zero-tick value takes this branch; WriteDate turns it into an empty
                // entry, so the getter then returns null.
                if (value.HasValue && (value.Value == new DateTime(0L)))
                {
                    this.WriteDate(StatusCode.LastSync, value.Value);
                }
                else
                {
                    // Every other value moves to the last second of its own day. A value of 14:30
                    // becomes midnight of that day; minus one second gives 23:59:59 of the
                    // previous day, and adding a day gives 23:59:59 of the original day. Unlike
                    // LastUpdate and Expiry, the value is not converted to universal time before
                    // storage, though the getter still applies ToLocalTime.
                    DateTime endOfDay = value.Value.Date.AddSeconds(-1.0).AddDays(1.0);
                    this.WriteDate(StatusCode.LastSync, endOfDay);
                }
            }
        }

        public DateTime? LastUpdate
        {
            get
            {
                DateTime? stored = this.ReadDate(StatusCode.LastUpdate);
                if (!stored.HasValue)
                {
                    return new DateTime?();
                }
                return new DateTime?(stored.Value.ToLocalTime());
            }
            // The value is converted to universal time for storage and back to local time in the
            // getter, so the stored text does not depend on the device's time zone.
            set { this.WriteDate(StatusCode.LastUpdate, value.HasValue ? value.Value.ToUniversalTime() : new DateTime(0L)); }
        }

        public DateTime? Expiry
        {
            get
            {
                DateTime? stored = this.ReadDate(StatusCode.Expiry);
                if (!stored.HasValue)
                {
                    return new DateTime?();
                }
                return new DateTime?(stored.Value.ToLocalTime());
            }
            // Stored like LastUpdate: universal time on write, local time on read.
            set { this.WriteDate(StatusCode.Expiry, value.Value.ToUniversalTime()); }
        }

        /// <summary>
        /// Switch settings all go through ReadBool and WriteBool, so a missing key reads as
        /// whatever the store puts in the out parameter.
        /// </summary>
        public bool Enabled
        {
            get { return this.ReadBool(StatusCode.Enabled); }
            set { this.WriteBool(StatusCode.Enabled, value); }
        }

        public bool Visible
        {
            get { return this.ReadBool(StatusCode.Visible); }
            set { this.WriteBool(StatusCode.Visible, value); }
        }

        /// <summary>
        /// A signed integer stored as is; the uint properties below use the same store calls
        /// through casts.
        /// </summary>
        public int Timeout
        {
            get { return this.ReadInt(StatusCode.Timeout); }
            set { this.WriteInt(StatusCode.Timeout, value); }
        }

        /// <summary>
        /// Web address settings use ReadUri and WriteUri, so null and empty storage are
        /// interchangeable.
        /// </summary>
        public Uri HomePage
        {
            get { return this.ReadUri(StatusCode.HomePage); }
            set { this.WriteUri(StatusCode.HomePage, value); }
        }

        /// <summary>
        /// Most text settings pass a read cap of 0x20 to the store, while writes pass the full
        /// string and leave any limit to the store.
        /// </summary>
        public String Title
        {
            get { return this.ReadString(StatusCode.Title, 0x20); }
            set { this.WriteString(StatusCode.Title, value); }
        }

        public String Subtitle
        {
            get { return this.ReadString(StatusCode.Subtitle, 0x20); }
            set { this.WriteString(StatusCode.Subtitle, value); }
        }

        public String Author
        {
            get { return this.ReadString(StatusCode.Author, 0x20); }
            set { this.WriteString(StatusCode.Author, value); }
        }

        public String Description
        {
            get { return this.ReadString(StatusCode.Description, 0x20); }
            set { this.WriteString(StatusCode.Description, value); }
        }

        public bool Dirty
        {
            get { return this.ReadBool(StatusCode.Dirty); }
            set { this.WriteBool(StatusCode.Dirty, value); }
        }

        public String Tag
        {
            get { return this.ReadString(StatusCode.Tag, 0x20); }
            set { this.WriteString(StatusCode.Tag, value); }
        }

        public Uri Link
        {
            get { return this.ReadUri(StatusCode.Link); }
            set { this.WriteUri(StatusCode.Link, value); }
        }

        public String Label
        {
            get { return this.ReadString(StatusCode.Label, 0x20); }
            set { this.WriteString(StatusCode.Label, value); }
        }

        public Uri IconUri
        {
            get { return this.ReadUri(StatusCode.IconUri); }
            set { this.WriteUri(StatusCode.IconUri, value); }
        }

        public String Subject
        {
            get { return this.ReadString(StatusCode.Subject, 0x20); }
            set { this.WriteString(StatusCode.Subject, value); }
        }

        public Uri Banner
        {
            get { return this.ReadUri(StatusCode.Banner); }
            set { this.WriteUri(StatusCode.Banner, value); }
        }

        public String Category
        {
            get { return this.ReadString(StatusCode.Category, 0x20); }
            set { this.WriteString(StatusCode.Category, value); }
        }

        public String Keyword
        {
            get { return this.ReadString(StatusCode.Keyword, 0x20); }
            set { this.WriteString(StatusCode.Keyword, value); }
        }

        public String Footer
        {
            get { return this.ReadString(StatusCode.Footer, 0x20); }
            set { this.WriteString(StatusCode.Footer, value); }
        }

        public bool Locked
        {
            get { return this.ReadBool(StatusCode.Locked); }
            set { this.WriteBool(StatusCode.Locked, value); }
        }

        public bool Hidden
        {
            get { return this.ReadBool(StatusCode.Hidden); }
            set { this.WriteBool(StatusCode.Hidden, value); }
        }

        public bool Archived
        {
            get { return this.ReadBool(StatusCode.Archived); }
            set { this.WriteBool(StatusCode.Archived, value); }
        }

        public bool Pinned
        {
            get { return this.ReadBool(StatusCode.Pinned); }
            set { this.WriteBool(StatusCode.Pinned, value); }
        }

        /// <summary>
        /// Body uses the largest read cap in this class, 0x800.
        /// </summary>
        public String Body
        {
            get { return this.ReadString(StatusCode.Body, 0x800); }
            set { this.WriteString(StatusCode.Body, value); }
        }

        /// <summary>
        /// The uint is cast to int for storage and back on read, and in the default unchecked
        /// context the bits are kept: 3000000000 is stored as -1294967296 and reads back as
        /// 3000000000.
        /// </summary>
        public uint MaxItems
        {
            get { return (uint) this.ReadInt(StatusCode.MaxItems); }
            set { this.WriteInt(StatusCode.MaxItems, (int) value); }
        }

        public uint MinItems
        {
            get { return (uint) this.ReadInt(StatusCode.MinItems); }
            set { this.WriteInt(StatusCode.MinItems, (int) value); }
        }

        public uint PageSize
        {
            get { return (uint) this.ReadInt(StatusCode.PageSize); }
            set { this.WriteInt(StatusCode.PageSize, (int) value); }
        }

        public uint PageCount
        {
            get { return (uint) this.ReadInt(StatusCode.PageCount); }
            set { this.WriteInt(StatusCode.PageCount, (int) value); }
        }

        /// <summary>
        /// Locale is read with a cap of 0x10.
        /// </summary>
        public String Locale
        {
            get { return this.ReadString(StatusCode.Locale, 0x10); }
            set { this.WriteString(StatusCode.Locale, value); }
        }

        public String Region
        {
            get { return this.ReadString(StatusCode.Region, 0x20); }
            set { this.WriteString(StatusCode.Region, value); }
        }

        public Uri Website
        {
            get { return this.ReadUri(StatusCode.Website); }
            set { this.WriteUri(StatusCode.Website, value); }
        }

        public String Owner
        {
            get { return this.ReadString(StatusCode.Owner, 0x20); }
            set { this.WriteString(StatusCode.Owner, value); }
        }

        public bool Selected
        {
            get { return this.ReadBool(StatusCode.Selected); }
            set { this.WriteBool(StatusCode.Selected, value); }
        }

        public bool Expanded
        {
            get { return this.ReadBool(StatusCode.Expanded); }
            set { this.WriteBool(StatusCode.Expanded, value); }
        }

        /// <summary>
        /// When ProtectionLevel.Parse rejects the stored text with an ArgumentException, the getter
        /// writes defaultRevision back through the setter, so later reads parse it, and returns
        /// that default. Other exception types from Parse are not caught and reach the caller.
        /// </summary>
        public ProtectionLevel Revision
        {
            get
            {
                String text = this.ReadString(StatusCode.Revision, 0x10);
                try
                {
                    return ProtectionLevel.Parse(text);
                }
                catch (ArgumentException)
                {
                    this.Revision = defaultRevision;
                    return defaultRevision;
                }
            }
            // Writes the text from Name, which the getter later passes to Parse; reads cap it at
            // 0x10.
            set { this.WriteString(StatusCode.Revision, value.Name()); }
        }

        public bool Sticky
        {
            get { return this.ReadBool(StatusCode.Sticky); }
            set { this.WriteBool(StatusCode.Sticky, value); }
        }

        public bool Bookmarked
        {
            get { return this.ReadBool(StatusCode.Bookmarked); }
            set { this.WriteBool(StatusCode.Bookmarked, value); }
        }

        public bool Starred
        {
            get { return this.ReadBool(StatusCode.Starred); }
            set { this.WriteBool(StatusCode.Starred, value); }
        }

        public bool Muted
        {
            get { return this.ReadBool(StatusCode.Muted); }
            set { this.WriteBool(StatusCode.Muted, value); }
        }

        public bool Compact
        {
            get { return this.ReadBool(StatusCode.Compact); }
            set { this.WriteBool(StatusCode.Compact, value); }
        }

        public bool Rounded
        {
            get { return this.ReadBool(StatusCode.Rounded); }
            set { this.WriteBool(StatusCode.Rounded, value); }
        }

        public bool Shadowed
        {
            get { return this.ReadBool(StatusCode.Shadowed); }
            set { this.WriteBool(StatusCode.Shadowed, value); }
        }

        public String Nickname
        {
            get { return this.ReadString(StatusCode.Nickname, 0x20); }
            set { this.WriteString(StatusCode.Nickname, value); }
        }

        public String Alias
        {
            get { return this.ReadString(StatusCode.Alias, 0x20); }
            set { this.WriteString(StatusCode.Alias, value); }
        }

        /// <summary>
        /// Flagged and Marked have only getters, so this class offers no way to write these keys.
        /// </summary>
        public bool Flagged
        {
            get { return this.ReadBool(StatusCode.Flagged); }
        }

        public bool Marked
        {
            get { return this.ReadBool(StatusCode.Marked); }
        }

        /// <summary>
        /// Rank is a signed integer written through WriteInt without conversion.
        /// </summary>
        public int Rank
        {
            get { return this.ReadInt(StatusCode.Rank); }
            set { this.WriteInt(StatusCode.Rank, value); }
        }

        public bool Tracked
        {
            get { return this.ReadBool(StatusCode.Tracked); }
            set { this.WriteBool(StatusCode.Tracked, value); }
        }

        public bool Synced
        {
            get { return this.ReadBool(StatusCode.Synced); }
            set { this.WriteBool(StatusCode.Synced, value); }
        }

        public bool Shared
        {
            get { return this.ReadBool(StatusCode.Shared); }
            set { this.WriteBool(StatusCode.Shared, value); }
        }

        public bool Frozen
        {
            get { return this.ReadBool(StatusCode.Frozen); }
            set { this.WriteBool(StatusCode.Frozen, value); }
        }

        public bool Queued
        {
            get { return this.ReadBool(StatusCode.Queued); }
            set { this.WriteBool(StatusCode.Queued, value); }
        }

        public bool Paused
        {
            get { return this.ReadBool(StatusCode.Paused); }
            set { this.WriteBool(StatusCode.Paused, value); }
        }

        public bool Cached
        {
            get { return this.ReadBool(StatusCode.Cached); }
            set { this.WriteBool(StatusCode.Cached, value); }
        }

        public bool Prefetched
        {
            get { return this.ReadBool(StatusCode.Prefetched); }
            set { this.WriteBool(StatusCode.Prefetched, value); }
        }

        /// <summary>
        /// Endpoint is kept as plain text with the same 0x100 cap that ReadUri uses, but it is
        /// never parsed into a Uri.
        /// </summary>
        public String Endpoint
        {
            get { return this.ReadString(StatusCode.Endpoint, 0x100); }
            set { this.WriteString(StatusCode.Endpoint, value); }
        }

        public bool Logged
        {
            get { return this.ReadBool(StatusCode.Logged); }
            set { this.WriteBool(StatusCode.Logged, value); }
        }

        /// <summary>
        /// Token text is capped at 0x10 and handed to PositionPair.Parse with no fallback, unlike
        /// Revision, so whatever Parse does with empty or malformed text reaches the caller. Writes
        /// store the text from Setting.
        /// </summary>
        public PositionPair Token
        {
            get { return PositionPair.Parse(this.ReadString(StatusCode.Token, 0x10)); }
            set { this.WriteString(StatusCode.Token, value.Setting()); }
        }

        public bool Encrypted
        {
            get { return this.ReadBool(StatusCode.Encrypted); }
            set { this.WriteBool(StatusCode.Encrypted, value); }
        }

        public bool Compressed
        {
            get { return this.ReadBool(StatusCode.Compressed); }
            set { this.WriteBool(StatusCode.Compressed, value); }
        }

        /// <summary>
        /// Like the other switches, Exported returns the store's out value without checking whether
        /// the key exists.
        /// </summary>
        public bool Exported
        {
            get { return this.ReadBool(StatusCode.Exported); }
            set { this.WriteBool(StatusCode.Exported, value); }
        }
    }
}
