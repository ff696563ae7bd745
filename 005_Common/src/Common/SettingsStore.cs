/*
 * Exposes typed application settings stored in an IPreferenceStore backend, through one lazily
 * created shared instance. Each property converts between its own type and a backend key of type
 * KeyCode. Strings, URIs, dates and the Product and SubscriptionTier values are stored as text,
 * booleans as flags, and integers as numbers. The expected order of use is GetInstance, then
 * SetBackend, then Load to begin a backend session, then reads and writes, then Save to end the
 * session. ReleaseInstance detaches the backend and drops the instance. The Changed and Saved
 * events fire only when a caller invokes RaiseChanged or RaiseSaved.
 */
using System;

using DeviceState;

namespace Common
{
    /// <summary>
    /// This class handles all the application settings.
    /// 
    /// This is a singleton class (dont try to directly access singleton members. Instead use GetInstance to obtain an instance of this class.)
    /// 
    /// All of the actual data is stored using the IPreferenceStore backend.
    /// </summary>
    internal class SettingsStore
    {
		/// <summary>
		/// Null until the first GetInstance call, and set back to null by ReleaseInstance.
		/// </summary>
		private static SettingsStore FInstance;

        /// <summary>
        /// Computed once in the static constructor. Product returns it, and writes it back,
        /// whenever the stored product text fails to parse.
        /// </summary>
        private static readonly ProtectionLevel FDefaultProduct;

        static SettingsStore()
        {
            FDefaultProduct = ProtectionLevel.Default();
        }

		/// <summary>
		/// A shortcut method for obtaining this class's single instance. It will be created on the first call.
		/// </summary>
		/// <returns></returns>
		public static SettingsStore GetInstance()
		{
			// A freshly created instance has no backend yet, so the caller must call SetBackend
			// before Load or any property access.
			if (FInstance == null)
			{
				FInstance = new SettingsStore();
			}
			return FInstance;
		}

		public static void ReleaseInstance()
		{
			if (FInstance != null) 
            { 
                // Clearing the backend first cuts any reference to the old instance that a caller
                // still holds off from the store. The next GetInstance then builds a new instance
                // that needs SetBackend again.
                FInstance.ClearBackend(); FInstance = null;
            }
		}

		private SettingsStore() { }

        /// <summary>
        /// Every accessor below dereferences this field without a null check, so any property use
        /// before SetBackend, or after ClearBackend, throws NullReferenceException.
        /// </summary>
        private IPreferenceStore FStorage;

        public void SetBackend(IPreferenceStore value) { FStorage = value; }

        public void ClearBackend()
		{
            FStorage = null;
        }

        public void Load()
        {
            // Opens a backend session and reads nothing by itself. It should be paired with Save,
            // which ends the session.
            FStorage.BeginSession();
        }

        public void Save()
        {
            // Ends the backend session only. It does not raise Saved, so callers that want
            // listeners notified must call RaiseSaved themselves.
            FStorage.EndSession();
        }

        /// <summary>
        /// No setter in this class raises either event. Writing a property changes only the backend
        /// until someone calls RaiseChanged or RaiseSaved.
        /// </summary>
        public event EventHandler Changed;
        public event EventHandler Saved;

        public void RaiseChanged()
        {
            // The check is needed because an event with no subscribers is a null delegate, and
            // invoking it would throw.
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        public void RaiseSaved()
        {
            if (Saved != null)
            {
                Saved(this, EventArgs.Empty);
            }
        }

        #region Public Properties

        public string Locale
        {
            get
            {
                // The backend read is capped at 10 characters, while the setter passes the full
                // string with no length check.
                return ReadStringValueAtLocation(KeyCode.Locale, 10);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.Locale, value);
            }
        }

        public DateTime? ExpiryDate
        {
            get
            {
                // A stored date is parsed with DateTimeKind.Unspecified, and ToLocalTime treats
                // Unspecified as UTC. The conversion below therefore assumes the text was written
                // in UTC.
                DateTime? value = this.ReadDateTimeValueAtLocation(KeyCode.ExpiryDate);
                if (value != null)
                {
                    return ((DateTime)value).ToLocalTime();
                }
                else return null;
            }
            set
            {
                DateTime? val = value;
                // DateTime(0) acts as the cleared value. WriteDateTimeValueAtLocation stores it as
                // an empty string, which the getter reads back as null.
                if ((val != null) && (((DateTime)val) == new DateTime(0)))
                {
                    this.WriteDateTimeValueAtLocation(KeyCode.ExpiryDate, (DateTime)value);
                }
                else
                {
                    // Moves the value to the last whole second of its own day. For a time of
                    // 14:30, Date gives midnight of that day, AddSeconds(-1) gives 23:59:59 of the
                    // day before, and AddDays(1) gives 23:59:59 of the original day.
                    this.WriteDateTimeValueAtLocation(KeyCode.ExpiryDate, ((DateTime)value).Date.AddSeconds(-1).AddDays(1));                    
                }
            }
        }

        public DateTime? LastCheckTime
        {
            get
            {
                DateTime? value = this.ReadDateTimeValueAtLocation(KeyCode.LastCheckTime);
                if (value != null)
                {
                    return ((DateTime)value).ToLocalTime();
                }
                else return null;
            }
            set
            {
                // Stored in UTC so that the getter's ToLocalTime restores local time. A null value
                // becomes DateTime(0), which is written as an empty string, and the getter turns
                // that back into null.
                this.WriteDateTimeValueAtLocation(KeyCode.LastCheckTime, value != null ? ((DateTime)value).ToUniversalTime() : new DateTime(0));
            }
        }

        public DateTime? LastInstallTime
        {
            get
            {
                DateTime? value = this.ReadDateTimeValueAtLocation(KeyCode.LastInstallTime);
                if (value != null)
                {
                    return ((DateTime)value).ToLocalTime();
                }
                else return null;
            }
            set
            {
                // Follows the same UTC and null round trip as LastCheckTime.
                this.WriteDateTimeValueAtLocation(KeyCode.LastInstallTime, value != null ? ((DateTime)value).ToUniversalTime() : new DateTime(0));
            }
        }

		public bool IsEnabled
		{
			get
			{
				// Returns whatever GetFlag places in its out parameter. The method's return value
				// is not examined.
				return this.ReadBoolValueAtLocation(KeyCode.IsEnabled);
			}
			set
			{
				this.WriteBoolValueAtLocation(KeyCode.IsEnabled, value);
			}
		}

        public bool ShowNotifications
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.ShowNotifications);
            }

            set
            {
                this.WriteBoolValueAtLocation(KeyCode.ShowNotifications, value);
            }
        }

        public int RetryCount
        {
            get
            {
                // Returns whatever GetNumber places in its out parameter.
                return this.ReadIntValueAtLocation(KeyCode.RetryCount);
            }
            set
            {
                this.WriteIntValueAtLocation(KeyCode.RetryCount, value);
            }
        }

        public Uri ServerUrl
        {
            get
            {
                // Gives null when nothing is stored. Stored text that is not an absolute URI makes
                // the Uri constructor throw UriFormatException, and nothing here catches it.
                return ReadUriValueAtLocation(KeyCode.ServerUrl);
            }
            set
            {
                WriteUriValueAtLocation(KeyCode.ServerUrl, value);
            }
        }

        public string UserName
        {
            get
            {
                // Most string settings cap reads at 32 characters. A failed backend read yields an
                // empty string, never null.
                return ReadStringValueAtLocation(KeyCode.UserName, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.UserName, value);
            }
        }

        public string ProxyUser
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.ProxyUser, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.ProxyUser, value);
            }
        }

        public string ProxyHost
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.ProxyHost, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.ProxyHost, value);
            }
        }

        public string ApiKey
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.ApiKey, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.ApiKey, value);
            }
        }

        public bool AutoDownload
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.AutoDownload);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.AutoDownload, value);
            }
        }

        public string ClientId
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.ClientId, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.ClientId, value);
            }
        }

        public Uri MirrorUrl
        {
            get
            {
                return ReadUriValueAtLocation(KeyCode.MirrorUrl);
            }
            set
            {
                WriteUriValueAtLocation(KeyCode.MirrorUrl, value);
            }
        }

        public string Signature
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.Signature, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.Signature, value);
            }
        }

        public Uri ProxyUrl
        {
            get
            {
                return ReadUriValueAtLocation(KeyCode.ProxyUrl);
            }
            set
            {
                WriteUriValueAtLocation(KeyCode.ProxyUrl, value);
            }
        }

        public string Token
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.Token, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.Token, value);
            }
        }

        public Uri FallbackUrl
        {
            get
            {
                return ReadUriValueAtLocation(KeyCode.FallbackUrl);
            }
            set
            {
                WriteUriValueAtLocation(KeyCode.FallbackUrl, value);
            }
        }

        public string Region
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.Region, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.Region, value);
            }
        }

        public string Channel
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.Channel, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.Channel, value);
            }
        }

        public string Branch
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.Branch, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.Branch, value);
            }
        }

        public bool IsPaused
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsPaused);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsPaused, value);
            }
        }

        public bool IsSilent
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsSilent);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsSilent, value);
            }
        }

        public bool ShowTray
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.ShowTray);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.ShowTray, value);
            }
        }

        public bool AllowRollback
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.AllowRollback);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.AllowRollback, value);
            }
        }

        public string ReleaseNotes
        {
            get
            {
                // Uses a much larger read cap of 2048 characters than the other text settings.
                return ReadStringValueAtLocation(KeyCode.ReleaseNotes, 2048);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.ReleaseNotes, value);
            }
        }

		public uint Timeout
		{
			get
			{
				// The stored number is signed, so the casts reinterpret bits. In an unchecked
				// context, writing 3000000000 stores -1294967296, and reading that stored value
				// gives 3000000000 again.
				return (uint)ReadIntValueAtLocation(KeyCode.Timeout);
			}
			set
			{
				WriteIntValueAtLocation(KeyCode.Timeout, (int)value);
			}
		}

		public uint MaxRetries
		{
			get
			{
				return (uint)ReadIntValueAtLocation(KeyCode.MaxRetries);
			}
			set
			{
				WriteIntValueAtLocation(KeyCode.MaxRetries, (int)value);
			}
		}

		public uint PollInterval
		{
			get
			{
				return (uint)ReadIntValueAtLocation(KeyCode.PollInterval);
			}
			set
			{
				WriteIntValueAtLocation(KeyCode.PollInterval, (int)value);
			}
		}

		public uint BatchSize
		{
			get
			{
				return (uint)ReadIntValueAtLocation(KeyCode.BatchSize);
			}
			set
			{
				WriteIntValueAtLocation(KeyCode.BatchSize, (int)value);
			}
		}

        public string Pin
        {
            get
            {
                // Read with a 16-character cap.
                return ReadStringValueAtLocation(KeyCode.Pin, 16);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.Pin, value);
            }
        }

        public string DeviceName
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.DeviceName, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.DeviceName, value);
            }
        }

        public Uri ReportUrl
        {
            get
            {
                return ReadUriValueAtLocation(KeyCode.ReportUrl);
            }
            set
            {
                WriteUriValueAtLocation(KeyCode.ReportUrl, value);
            }
        }

        public string Description
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.Description, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.Description, value);
            }
        }

        public bool IsTrial
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsTrial);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsTrial, value);
            }
        }

        public bool UseProxy
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.UseProxy);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.UseProxy, value);
            }
        }

        public ProtectionLevel Product
        {
            get
            {
                // Read with a 16-character cap and parsed by ProtectionLevel.Parse. Only
                // ErrorCodeException is caught, so other exceptions from Parse propagate to the
                // caller.
                string value = ReadStringValueAtLocation(KeyCode.Product, 16);
                try
                {
                    return ProtectionLevel.Parse(value);
                }
                catch (ErrorCodeException)
                {
                    // Writes the default back through the setter, so the stored text parses on the
                    // next read and this getter stops repairing it.
                    this.Product = FDefaultProduct;
                    return FDefaultProduct;
                }
            }
            set
            {
                // Stores the level by its Name, which Parse reads back. A null value throws here.
                WriteStringValueAtLocation(KeyCode.Product, value.Name);
            }
        }

        public bool VerboseLogging
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.VerboseLogging);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.VerboseLogging, value);
            }
        }

        public bool TelemetryOptIn
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.TelemetryOptIn);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.TelemetryOptIn, value);
            }
        }

        public bool AutoStart
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.AutoStart);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.AutoStart, value);
            }
        }

        public bool RequireSignature
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.RequireSignature);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.RequireSignature, value);
            }
        }

        public bool ShowProgress
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.ShowProgress);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.ShowProgress, value);
            }
        }

        public bool CheckOnStartup
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.CheckOnStartup);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.CheckOnStartup, value);
            }
        }

        public bool IsCompressed
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsCompressed);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsCompressed, value);
            }
        }

        public string InstallPath
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.InstallPath, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.InstallPath, value);
            }
        }

        public string Message
        {
            get
            {
                return ReadStringValueAtLocation(KeyCode.Message, 32);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.Message, value);
            }
        }

        public bool IsManaged
        {
            // There is no setter, so this flag changes only through the backend or other code that
            // writes the same key.
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsManaged);
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsVisible);
            }
        }

        public int Priority
        {
            get
            {
                return this.ReadIntValueAtLocation(KeyCode.Priority);
            }
            set
            {
                this.WriteIntValueAtLocation(KeyCode.Priority, value);
            }
        }

        public bool IsLocked
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsLocked);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsLocked, value);
            }
        }

        public bool IsDefault
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsDefault);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsDefault, value);
            }
        }

        public bool IsHidden
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsHidden);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsHidden, value);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsReadOnly);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsReadOnly, value);
            }
        }

        public bool IsArchived
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsArchived);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsArchived, value);
            }
        }

        public bool HasUpdates
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.HasUpdates);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.HasUpdates, value);
            }
        }

        public bool IsMandatory
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsMandatory);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsMandatory, value);
            }
        }

        public bool IsPreview
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsPreview);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsPreview, value);
            }
        }

        public string ServerName
        {
            get
            {
                // Read with a 256-character cap, the same cap ReadUriValueAtLocation uses.
                return ReadStringValueAtLocation(KeyCode.ServerName, 256);
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.ServerName, value);
            }
        }

        public bool IsFirstRun
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.IsFirstRun);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.IsFirstRun, value);
            }
        }

        public GridPoint SubscriptionTier
        {
            get
            {
                // Unlike Product, this getter has no fallback, so any exception from
                // GridPoint.Parse reaches the caller.
                return GridPoint.Parse(ReadStringValueAtLocation(KeyCode.SubscriptionTier, 16));
            }
            set
            {
                WriteStringValueAtLocation(KeyCode.SubscriptionTier, value.Name);
            }
        }

        public bool Unattended
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.Unattended);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.Unattended, value);
            }
        }

        public bool KeepBackups
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.KeepBackups);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.KeepBackups, value);
            }
        }

        public bool ShowErrors
        {
            get
            {
                return this.ReadBoolValueAtLocation(KeyCode.ShowErrors);
            }
            set
            {
                this.WriteBoolValueAtLocation(KeyCode.ShowErrors, value);
            }
        }

        #endregion

        #region Implementation Details

        #region Low-Level Data Access Methods
        private string ReadStringValueAtLocation(KeyCode pId, uint pMaximumLength)
        {
            string value;
            // The maximum length is passed to the backend, which decides how to limit the text.
            // When ReadText reports failure, the caller gets an empty string.
            if (FStorage.ReadText(pId, out value, pMaximumLength) == true)
            {
                return value;
            }
            else return "";
        }

        private void WriteStringValueAtLocation(KeyCode pId, string value)
        {
            // No length check happens here. The per-property read caps are applied only when
            // reading.
            FStorage.SetText(pId, value);
        }

        private byte[] ReadBinaryValueAtLocation(KeyCode pId, UInt32 pMaximumLength, out int pLength)
        {
            // The buffer is allocated at the maximum size and passed by ref, so the backend may
            // fill it or replace it. Only the first pLength bytes are meaningful.
            byte[] value = new byte[pMaximumLength];
            FStorage.ReadBlock(pId, ref value, out pLength);
            return value;
        }

        private bool ReadBoolValueAtLocation(KeyCode pId)
        {
            bool value;
            FStorage.GetFlag(pId, out value);
            return value;
        }

        private void WriteBoolValueAtLocation(KeyCode pId, bool value)
        {
            FStorage.SetFlag(pId, value);
        }

        private int ReadIntValueAtLocation(KeyCode pId)
        {
            int value;
            FStorage.GetNumber(pId, out value);
            return value;
        }

        private void WriteIntValueAtLocation(KeyCode pId, int value)
        {
            FStorage.SetNumber(pId, value);
        }

        private DateTime? ReadDateTimeValueAtLocation(KeyCode pId)
        {
           string value;
           try
           {
                // Dates are kept as text and read with a 32-character cap.
                value = ReadStringValueAtLocation(pId, 32);

                if (value.Length == 0)
                {
                    return null;
                }
                else
                {
                    // Parsing with the invariant culture matches the invariant ToString in
                    // WriteDateTimeValueAtLocation, so stored text reads back the same under any
                    // current culture. That format keeps whole seconds only and drops
                    // DateTimeKind.
                    return DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                // Any failure, including unparsable text, gives DateTime(0) rather than null, so
                // getters receive a non-null zero-tick value in that case.
                return new DateTime(0);
            }
        }

        private void WriteDateTimeValueAtLocation(KeyCode pId, DateTime value)
        {
            // This is the writer's half of the empty-text convention: DateTime(0) is stored as an
            // empty string, and ReadDateTimeValueAtLocation turns that back into null.
            if (value == new DateTime(0))
            {
                WriteStringValueAtLocation(pId, "");
            }
            else
            {
                WriteStringValueAtLocation(pId, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        private Uri ReadUriValueAtLocation(KeyCode pId)
        {
            string value = ReadStringValueAtLocation(pId, 256);
            if (value.Length == 0) return null;
            return new Uri(value);
        }

        private void WriteUriValueAtLocation(KeyCode pId, Uri value)
        {
            if (value != null)
            {
                WriteStringValueAtLocation(pId, value.ToString());
            }
            else
            {
                // A null URI is stored as an empty string, and ReadUriValueAtLocation maps that
                // back to null.
                WriteStringValueAtLocation(pId, "");
            }
        }
        #endregion

        #endregion

    }
}
