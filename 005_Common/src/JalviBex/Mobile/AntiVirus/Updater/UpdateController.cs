/*
 * Runs one update cycle. CheckForUpdates resets its per-run flags and retries the update-check and
 * patch modules until they succeed or a web error is not retried. It then downloads and installs
 * the database and software as required. All user-visible output goes through the EventDispatcher.
 * A user cancel takes effect only where ConfirmCancel is read, including on each transfer progress
 * report. Exceptions become status messages plus failed or cancelled flags. The finally block
 * closes prompts, writes registry markers on success and reports a 0/1/2 result. Activation state
 * is derived from which settings strings are non-empty.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
    using Common;
    using Devices;
    using DeviceState;
    using Notifications;
    using System;
    using System.Globalization;
    using System.Net;

    internal class UpdateController : IDisposable
    {
        private const string ActivationSmsSender = "Anti-Virus activation:";
        private bool disposed;
        private bool active;
        private bool silent;
        private EventDispatcher dispatcher;
        private UpdaterApplication controller;
        private WebTransfer transfer;
        private UpdateInfo updateInfo;
        private RequestFactoryBase requestFactory;
        private bool updateAvailable;
        private bool checkStarted;
        private bool downloadAccepted;
        private bool downloadRequired;
        private bool cancelRequested;
        private bool cancelled;
        private bool failed;
        /// <summary>
        /// Set through SetPreferredMode and read only in CheckForUpdates. A value of 0 skips
        /// registration. A value of 1 asks the user first when the controller is not interactive.
        /// Any other non-zero value sends the registration without asking.
        /// </summary>
        private int preferredMode;

        /// <summary>
        /// Chooses the endpoint by activation state: ProxyUrl while AwaitingSms, FallbackUrl while
        /// AwaitingConfirmation, and MirrorUrl in every other listed state. It can return null when
        /// the chosen setting holds null. Any exception from the settings store is wrapped as error
        /// code 2005.
        /// </summary>
        public Uri ServiceUrl
        {
            get
            {
                try
                {
                    Uri uri = null;
                    switch (CurrentActivationState)
                    {
                        case ActivationState.AwaitingSms:
                            uri = SettingsStore.GetInstance().ProxyUrl;
                            break;

                        case ActivationState.AwaitingConfirmation:
                            uri = SettingsStore.GetInstance().FallbackUrl;
                            break;

                        case ActivationState.None:
                        case ActivationState.Subscribed:
                        case ActivationState.Trial:
                        case ActivationState.Activated:
                            uri = SettingsStore.GetInstance().MirrorUrl;
                            break;
                    }
                    return uri;
                }
                catch (Exception exception)
                {
                    throw new ErrorCodeException(2005, exception);
                }
            }
        }

        /// <summary>
        /// Checks the settings strings in a fixed priority order: Region, Channel, Signature,
        /// Token, then Branch. The first non-empty one decides the state. For example, with both
        /// Signature and Token set the result is AwaitingSms. Clearing a string therefore moves the
        /// state down to the next one that is set.
        /// </summary>
        public static ActivationState CurrentActivationState
        {
            get
            {
                SettingsStore settings = SettingsStore.GetInstance();
                if (settings.Region.Length != 0)
                {
                    return ActivationState.Activated;
                }
                if (settings.Channel.Length != 0)
                {
                    return ActivationState.Subscribed;
                }
                if (settings.Signature.Length != 0)
                {
                    return ActivationState.AwaitingSms;
                }
                if (settings.Token.Length != 0)
                {
                    return ActivationState.AwaitingConfirmation;
                }
                if (settings.Branch.Length != 0)
                {
                    return ActivationState.Trial;
                }
                return ActivationState.None;
            }
        }

        public bool IsActive
        {
            get
            {
                return this.active;
            }
        }

        public void SetActive(bool value)
        {
            this.active = value;
        }

        public bool IsSilent
        {
            get
            {
                return this.silent;
            }
        }

        public void SetSilent(bool value)
        {
            this.silent = value;
        }

        public void SetUpdateAvailable(bool value)
        {
            this.updateAvailable = value;
        }

        public bool UpdateAvailable
        {
            get
            {
                return this.updateAvailable;
            }
        }

        public UpdateInfo Info
        {
            get
            {
                return this.updateInfo;
            }
        }

        public RequestFactoryBase Requests
        {
            get
            {
                return this.requestFactory;
            }
        }

        /// <summary>
        /// Reading this has side effects. When a cancel was requested, it clears the request,
        /// pauses the transfer and asks the user to confirm, with default yes and
        /// activation-specific wording. If the user declines, it resumes the transfer, raises
        /// Resumed and returns false. It returns true only when a request was pending and the user
        /// confirmed it. A second read right after a confirmed cancel returns false, because the
        /// request flag is already consumed.
        /// </summary>
        public bool ConfirmCancel
        {
            get
            {
                bool cancel = false;
                if (this.cancelRequested)
                {
                    cancel = true;
                    this.cancelRequested = false;
                    this.Transfer.Pause();
                    if (this.controller.IsActivation())
                    {
                        if (!this.Dispatcher.RaiseQuestion(LocalizedText.GetText("M.CancelProductActivation"), LocalizedText.GetText("M.ConfirmCancel.Caption"), true))
                        {
                            cancel = false;
                        }
                    }
                    else if (!this.Dispatcher.RaiseQuestion(LocalizedText.GetText("M.CancelUpdate"), LocalizedText.GetText("M.ConfirmCancel.Caption"), true))
                    {
                        cancel = false;
                    }
                    if (!cancel)
                    {
                        // Reached only when the user declined. A confirmed cancel leaves the
                        // transfer paused, and the next CheckForUpdates call resumes it.
                        this.Transfer.Resume();
                        this.Dispatcher.RaiseState(FormEvent.Resumed);
                    }
                }
                return cancel;
            }
        }

        public void SetCancelRequested(bool value)
        {
            this.cancelRequested = value;
        }

        public bool CheckStarted
        {
            get
            {
                return this.checkStarted;
            }
        }

        public void SetCheckStarted(bool value)
        {
            this.checkStarted = value;
        }

        public bool DownloadRequired
        {
            get
            {
                return this.downloadRequired;
            }
        }

        public void SetDownloadRequired(bool value)
        {
            this.downloadRequired = value;
        }

        public bool DownloadAccepted
        {
            get
            {
                return this.downloadAccepted;
            }
        }

        public void SetDownloadAccepted(bool value)
        {
            this.downloadAccepted = value;
        }

        public WebTransfer Transfer
        {
            get
            {
                return this.transfer;
            }
        }

        public EventDispatcher Dispatcher
        {
            get
            {
                return this.dispatcher;
            }
        }

        public UpdaterApplication Controller
        {
            get
            {
                return this.controller;
            }
        }

        private int PreferredMode
        {
            get
            {
                return this.preferredMode;
            }
        }

        public void SetPreferredMode(int value)
        {
            this.preferredMode = value;
        }

        /// <summary>
        /// Returns -1 when the compression flag is off. ApplyOperatorSettings auto-applies only for
        /// mode 0, so -1 never takes that shortcut.
        /// </summary>
        public static int SmsActivationMode
        {
            get
            {
                if (FeatureFlags.ConnectionSettings.CompressionFlag.IsCompressionEnabled)
                {
                    return SubscriptionHost.GetInstance().ReadIntegerProperty(ErrorKind.SmsActivationMode);
                }
                return -1;
            }
        }

        /// <summary>
        /// Returns 0 when the compression flag is off, otherwise the value stored by the
        /// subscription host.
        /// </summary>
        public static int RegistrationState
        {
            get
            {
                if (FeatureFlags.ConnectionSettings.CompressionFlag.IsCompressionEnabled)
                {
                    return SubscriptionHost.GetInstance().ReadIntegerProperty(ErrorKind.RegistrationState);
                }
                return 0;
            }
        }

        /// <summary>
        /// Registers two progress callbacks on the transfer: the dispatcher's, which updates the
        /// view, and OnTransferProgress, which checks for cancellation. The dispatcher must be
        /// passed in non-null, because the Dispatcher property is used here.
        /// </summary>
        public UpdateController(UpdaterApplication controller, EventDispatcher dispatcher)
        {
            this.controller = controller;
            this.dispatcher = dispatcher;
            this.transfer = new WebTransfer();
            this.transfer.IsResumed(true);
            this.transfer.AddProgress(new StatusChanged(this.Dispatcher.RaiseReport));
            this.transfer.AddProgress(new StatusChanged(this.OnTransferProgress));
            this.updateInfo = new UpdateInfo();
        }

        /// <summary>
        /// Runs on every progress report, so a cancel requested during a download is confirmed with
        /// the user and then aborts the transfer.
        /// </summary>
        private void OnTransferProgress(object sender, TransferProgressEventArgs progress)
        {
            if (this.ConfirmCancel)
            {
                this.transfer.Abort();
            }
        }

        /// <summary>
        /// Calls Release(false), which only marks the object disposed. The transfer is released
        /// only through Dispose.
        /// </summary>
        ~UpdateController()
        {
            this.Release(false);
        }

        public void Dispose()
        {
            this.Release(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs one full check, download and install cycle. Every outcome, whether success,
        /// failure, cancellation or the early return on an expired subscription, passes through the
        /// finally block. Cancellation is signalled internally by throwing LicenseCheckException.
        /// </summary>
        public void CheckForUpdates()
        {
            DeviceLicense license = null;
            this.checkStarted = false;
            this.downloadAccepted = false;
            this.downloadRequired = false;
            this.failed = false;
            this.cancelled = false;
            this.updateAvailable = false;
            // Clears any pause left over from an earlier run whose cancel the user confirmed.
            this.Transfer.Resume();
            this.SetSilent(false);
            this.SetActive(false);
            this.cancelRequested = false;
            bool settingsAvailable = false;
            bool newOperator = false;
            bool tracing = FeatureFlags.LoggingFlags.IsTracingEnabled;
            bool expired = false;
            try
            {
                string accessPoints;
                string[] accessPointList;
                if (this.controller.IsInteractive() && !this.controller.IsActivation())
                {
                    this.Dispatcher.RaiseAction(ActionKind.Checking);
                }
                this.Dispatcher.RaiseStep(FormState.Checking);
                this.Dispatcher.RaiseMessage(LocalizedText.GetText("F.Update.CheckingForUpdates"));
                // Replaces the process-wide certificate policy before any request is created.
                ServicePointManager.CertificatePolicy = new PinningPolicy(FeatureFlags.LocaleSettings.LocaleAccessor.GetLocale);
                if (this.ConfirmCancel)
                {
                    throw new LicenseCheckException();
                }
                // In preview mode the server name setting holds newline-separated access points.
                // The same list is shown, joined with ", ", if a TamperException occurs.
                if (SettingsStore.GetInstance().IsPreview)
                {
                    accessPoints = SettingsStore.GetInstance().ServerName;
                    accessPointList = accessPoints.Split(new char[] { '\n' });
                    license = new DeviceLicense(accessPointList);
                }
                else
                {
                    license = new DeviceLicense();
                }
                // Created per run, after the license and with this controller. Request builders
                // such as ProxyRequestBuilder read ServiceUrl and Info from it.
                this.requestFactory = RequestFactory.Create(this);
                bool done = false;
                while (!done)
                {
                    this.downloadAccepted = false;
                    this.downloadRequired = false;
                    this.updateAvailable = false;
                    this.checkStarted = false;
                    // Cleared on every pass, so a retried pass starts with no stale
                    // operator-settings result.
                    settingsAvailable = false;
                    newOperator = false;
                    try
                    {
                        new UpdateCheckModule(this).CheckForUpdates(out settingsAvailable, out newOperator);
                        new ApplyPatchModule(this).Execute();
                        done = true;
                        continue;
                    }
                    catch (WebException exception)
                    {
                        // An activation rejected with 402 or 401 is retried only when
                        // RetryActivation clears the pending SMS step and returns true. The
                        // response is closed before the next pass.
                        bool retry = false;
                        if (this.controller.IsActivation() && (exception.Status == WebExceptionStatus.ProtocolError))
                        {
                            HttpWebResponse response = exception.Response as HttpWebResponse;
                            bool rejected = (response.StatusCode == HttpStatusCode.PaymentRequired) || (response.StatusCode == HttpStatusCode.Unauthorized);
                            if (rejected && this.RetryActivation())
                            {
                                retry = true;
                                response.Close();
                            }
                        }
                        if (!retry)
                        {
                            HttpWebResponse expiredResponse = exception.Response as HttpWebResponse;
                            // On 402 with operator settings available, the settings are applied
                            // before the error propagates. With tracing on, the method returns
                            // instead. Neither failed nor cancelled is then set, so the finally
                            // block takes the success path with result 2.
                            if ((expiredResponse != null) && (expiredResponse.StatusCode == HttpStatusCode.PaymentRequired))
                            {
                                if (settingsAvailable)
                                {
                                    this.ApplyOperatorSettings(newOperator);
                                }
                                if (tracing)
                                {
                                    return;
                                }
                            }
                            // Rethrows to the outer WebException handler, which turns the status
                            // code into a message.
                            throw;
                        }
                    }
                }
                DateTime? expiryDate = SettingsStore.GetInstance().ExpiryDate;
                DateTime universalTime = DateTime.UtcNow;
                // The run counts as expired only when an expiry date is stored and it lies before
                // the current UTC time. The flag is used later to skip the database download when
                // tracing is on.
                expired = expiryDate.HasValue && (expiryDate.GetValueOrDefault() < universalTime);
                if (settingsAvailable)
                {
                    this.ApplyOperatorSettings(newOperator);
                }
                bool askRegistration = false;
                bool sendRegistration = false;
                // Only a licensed device with a non-zero preferred mode registers. For example,
                // mode 2 sends directly, and mode 1 in a non-interactive run first asks with
                // default no.
                if (SystemIdentity.IsLicensed() && (this.PreferredMode != 0))
                {
                    if ((this.PreferredMode == 1) && !this.controller.IsInteractive())
                    {
                        askRegistration = true;
                    }
                    else
                    {
                        sendRegistration = true;
                    }
                }
                if (askRegistration && this.Dispatcher.RaiseQuestion(LocalizedText.GetText("N.ConfirmSendingMsisdnRegistrationSms"), LocalizedText.GetText("N.Confirm"), false))
                {
                    sendRegistration = true;
                }
                if (sendRegistration)
                {
                    ActivationChecker.ReportStatus(this.Info.ActivationNumber);
                }
                // The user is asked only when an update is available and nothing has set
                // CheckStarted, and never in a run that is both scheduled and an activation.
                bool askDownload = (!this.CheckStarted && this.updateAvailable) && (!this.controller.IsScheduled() || !this.controller.IsActivation());
                // With nothing to download outside activation, the run just closes the checking
                // prompt. During activation the download path below always runs.
                if ((!this.controller.IsActivation() && !this.downloadRequired) && !this.UpdateAvailable)
                {
                    if (this.controller.IsInteractive())
                    {
                        this.Dispatcher.RaiseActionWithFlag(ActionKind.Checking, true);
                    }
                }
                else
                {
                    if (this.ConfirmCancel)
                    {
                        throw new LicenseCheckException();
                    }
                    if (askDownload)
                    {
                        // The software size string is divided by 1024 to show kilobytes; for
                        // example "512000" becomes 500. A non-numeric size throws and ends in the
                        // generic internal error.
                        string question = string.Format(CultureInfo.InvariantCulture, LocalizedText.GetText("F.Update.NewSoftwareAvailable.Message"), new object[] { this.controller.StringResource.Localize("ShortApplicationName"), Convert.ToInt32(this.Info.SoftwareSize, CultureInfo.InvariantCulture) / 0x400 }) + LocalizedText.GetText("F.Update.NewSoftwareAvailable.Question");
                        if (this.Dispatcher.RaiseQuestion(question, LocalizedText.GetText("M.ConfirmDownload"), false))
                        {
                            this.downloadAccepted = true;
                        }
                        else
                        {
                            this.downloadAccepted = false;
                            this.Dispatcher.RaiseState(FormEvent.DownloadDeclined);
                        }
                    }
                    // Accepting the software download also forces the database download.
                    if (this.downloadAccepted)
                    {
                        this.downloadRequired = true;
                    }
                    this.Dispatcher.RaiseMessage("");
                    if (this.downloadRequired || this.downloadAccepted)
                    {
                        bool databaseFits;
                        bool softwareFits;
                        this.CheckFreeSpace(out databaseFits, out softwareFits);
                        // A missing database slot always fails the run, but a missing software
                        // slot fails it only when software was accepted. The run then clears both
                        // download flags and returns through the finally block as a failure.
                        if (!databaseFits || (this.downloadAccepted && !softwareFits))
                        {
                            this.Dispatcher.RaiseMessage(LocalizedText.GetText("M.Error.NotEnoughStorageSpaceToCompleteOperation"));
                            this.failed = true;
                            this.downloadRequired = false;
                            this.downloadAccepted = false;
                            return;
                        }
                    }
                    // When tracing is on and the subscription has expired, the database is not
                    // downloaded, while an accepted software download still proceeds.
                    if (tracing && expired)
                    {
                        this.downloadRequired = false;
                    }
                    // The database is downloaded before the software, but installed after it (see
                    // the install steps below).
                    if (this.downloadRequired)
                    {
                        this.Dispatcher.RaiseStep(FormState.DownloadingDatabase);
                        if (this.controller.IsInteractive() && !this.controller.IsActivation())
                        {
                            this.Dispatcher.RaiseActionWithFlag(ActionKind.Checking, true);
                            this.Dispatcher.RaiseAction(ActionKind.Downloading);
                        }
                        new DatabaseDownloadModule(this).Execute();
                    }
                    if (this.ConfirmCancel)
                    {
                        throw new LicenseCheckException();
                    }
                    if (this.downloadAccepted)
                    {
                        // Avoids raising the same prompt switch twice when the database branch
                        // above already closed Checking and opened Downloading.
                        if ((this.controller.IsInteractive() && !this.downloadRequired) && !this.controller.IsActivation())
                        {
                            this.Dispatcher.RaiseActionWithFlag(ActionKind.Checking, true);
                            this.Dispatcher.RaiseAction(ActionKind.Downloading);
                        }
                        this.Dispatcher.RaiseStep(FormState.DownloadingSoftware);
                        new SoftwareDownloadModule(this).Execute();
                    }
                    if (this.controller.IsInteractive() && (this.downloadRequired || this.downloadAccepted))
                    {
                        if (!this.controller.IsActivation())
                        {
                            this.Dispatcher.RaiseActionWithFlag(ActionKind.Downloading, true);
                        }
                    }
                    if (this.ConfirmCancel)
                    {
                        throw new LicenseCheckException();
                    }
                    // The software is installed before the database.
                    if (this.downloadAccepted)
                    {
                        this.Dispatcher.RaiseStep(FormState.InstallingSoftware);
                        new SoftwareInstallModule(this).Install();
                    }
                    if (this.downloadRequired)
                    {
                        this.Dispatcher.RaiseStep(FormState.InstallingDatabase);
                        new DatabaseInstallModule(this).Execute();
                    }
                    this.Dispatcher.RaiseMessage("");
                    if (((this.controller.IsInteractive() && !this.downloadRequired) && !this.downloadAccepted) && !this.controller.IsActivation())
                    {
                        this.Dispatcher.RaiseActionWithFlag(ActionKind.Checking, true);
                    }
                }
            }
            catch (WebException exception)
            {
                // Maps 403, 401 and 402 protocol errors to specific messages. Any other status, or
                // any non-protocol error, gets the generic connection message. The response is
                // closed here because the retry loop did not close it.
                string message = "";
                if (exception.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = exception.Response as HttpWebResponse;
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Forbidden:
                            message = LocalizedText.GetText("M.Error.UnableToTransferSubscription");
                            break;

                        case HttpStatusCode.Unauthorized:
                            message = LocalizedText.GetText("M.Error.CannotAuthenticate");
                            break;

                        case HttpStatusCode.PaymentRequired:
                            message = LocalizedText.GetText("M.Error.SubscriptionExpired");
                            break;
                    }
                }
                if (message.Length == 0)
                {
                    message = LocalizedText.GetText("M.Error.ConnectionError");
                }
                this.failed = true;
                if (exception.Response != null)
                {
                    exception.Response.Close();
                }
                this.Dispatcher.RaiseMessage(message);
            }
            catch (TamperException)
            {
                string message = string.Format(LocalizedText.Culture, LocalizedText.GetText("M.Error.MissingAccessPoint"), new object[] { SettingsStore.GetInstance().ServerName.Replace("\n", ", ") });
                this.Dispatcher.RaiseMessage(message);
                this.failed = true;
            }
            catch (SignatureException)
            {
                string message = LocalizedText.GetText("M.Error.ConnectionError");
                this.Dispatcher.RaiseMessage(message);
                this.failed = true;
            }
            catch (TimeoutException)
            {
                string message = LocalizedText.GetText("M.Error.ConnectionError");
                this.Dispatcher.RaiseMessage(message);
                this.failed = true;
            }
            catch (LicenseCheckException)
            {
                this.Dispatcher.RaiseMessage(LocalizedText.GetText("F.Update.OperationCancelled"));
                this.cancelled = true;
            }
            catch (UpdaterException exception)
            {
                string message = exception.Message;
                this.Dispatcher.RaiseMessage(message);
                this.failed = true;
            }
            catch (ErrorCodeException exception)
            {
                // The message shows the numeric code carried by the exception, for example 2005
                // from ServiceUrl or 2002 from UpdateInfo.Load.
                string message = string.Format(LocalizedText.Culture, LocalizedText.GetText("M.Error.InternalError"), new object[] { exception.ErrorCode().ToString(CultureInfo.InvariantCulture) });
                this.Dispatcher.RaiseMessage(message);
                this.failed = true;
            }
            catch (Exception)
            {
                // Any other exception is reported with the fixed internal code 1099.
                string message = string.Format(LocalizedText.Culture, LocalizedText.GetText("M.Error.InternalError"), new object[] { "1099" });
                this.Dispatcher.RaiseMessage(message);
                this.failed = true;
            }
            finally
            {
                // The result passed to ReportUpdateResult is 0 for failure, 1 for cancellation and
                // 2 for success.
                int result = 0;
                if (license != null)
                {
                    license.Dispose();
                }
                if (this.cancelled || this.failed)
                {
                    if (this.controller.IsInteractive() && !this.controller.IsActivation())
                    {
                        if (this.downloadRequired || this.downloadAccepted)
                        {
                            this.Dispatcher.RaiseActionWithFlag(ActionKind.Downloading, true);
                        }
                        else
                        {
                            this.Dispatcher.RaiseActionWithFlag(ActionKind.Checking, true);
                        }
                    }
                    // Clearing Region removes the highest-priority activation marker, so
                    // CurrentActivationState no longer reports Activated.
                    if (this.controller.IsActivation() && !this.IsSilent)
                    {
                        ClearCredentials();
                    }
                    if (this.cancelled)
                    {
                        this.Dispatcher.RaiseState(FormEvent.Cancelled);
                        result = 1;
                    }
                    else if (this.failed)
                    {
                        this.Dispatcher.RaiseState(FormEvent.Failed);
                        result = 0;
                    }
                }
                else
                {
                    // A silent run that accepted software records a pending install flag instead
                    // of prompting. Every successful run also stores the UTC completion time as an
                    // invariant-culture string.
                    if (this.downloadAccepted && this.IsSilent)
                    {
                        RegistryHelper.SetDwordValue(RegistryHelper.DefaultRootKey, RegistryValues.SettingsKey(), RegistryValues.PendingInstall(), 1u);
                        RegistryHelper.FlushKey(RegistryHelper.DefaultRootKey);
                    }
                    RegistryHelper.SetStringValue(RegistryHelper.DefaultRootKey, RegistryValues.SettingsKey(), RegistryValues.LastUpdate(), DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                    RegistryHelper.FlushKey(RegistryHelper.DefaultRootKey);
                    result = 2;
                    this.Dispatcher.RaiseStep(FormState.Finished);
                    this.Dispatcher.RaiseState(FormEvent.Succeeded);
                }
                // Skipped while the controller is marked active. The last argument tells whether
                // any download was planned.
                if (!this.IsActive)
                {
                    ScannerService.Instance().ReportUpdateResult(result, this.IsSilent, this.downloadRequired || this.downloadAccepted);
                }
            }
        }

        /// <summary>
        /// Cancels the activation, then sends the activation notice, then clears Signature, Token
        /// and FallbackUrl. The activation state then falls through to Trial or None unless Region
        /// or Channel is set. Save runs in finally, so it is called even if an assignment throws.
        /// </summary>
        public void ResetActivation()
        {
            this.CancelActivation();
            this.NotifyActivated();
            SettingsStore settings = SettingsStore.GetInstance();
            settings.Load();
            try
            {
                settings.Signature = "";
                settings.Token = "";
                settings.FallbackUrl = null;
            }
            finally
            {
                settings.Save();
            }
        }

        /// <summary>
        /// Only the disposing path disposes the transfer and sets it to null. Transfer returns null
        /// after Dispose.
        /// </summary>
        protected virtual void Release(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing && (this.transfer != null))
                {
                    this.transfer.Dispose();
                    this.transfer = null;
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Both outputs count as fitting when the free-space query fails. Otherwise each needs more
        /// than its size plus 500000 bytes of headroom, and software is checked together with the
        /// database. For example, with database "200000", software "300000" and 800000 bytes free:
        /// the software needs more than 1000000, so it does not fit, while the database needs more
        /// than 700000, so it fits.
        /// </summary>
        private void CheckFreeSpace(out bool databaseFits, out bool softwareFits)
        {
            databaseFits = true;
            softwareFits = true;
            ulong freeBytes;
            ulong totalBytes;
            ulong totalFreeBytes;
            if (Kernel.GetDiskFreeSpaceEx(AppPaths.InstallDirectory(), out freeBytes, out totalBytes, out totalFreeBytes))
            {
                ulong databaseSize = Convert.ToUInt64(this.Info.DatabaseSize, CultureInfo.InvariantCulture);
                if (freeBytes <= (((Convert.ToUInt64(this.Info.SoftwareSize, CultureInfo.InvariantCulture) + databaseSize) + 500000L)))
                {
                    softwareFits = false;
                }
                if (freeBytes <= ((databaseSize + 500000L)))
                {
                    databaseFits = false;
                }
            }
            else
            {
                databaseFits = true;
                softwareFits = true;
            }
        }

        /// <summary>
        /// Applies the settings at once when the operator is not new, during activation, or when
        /// the SMS mode is 0. Otherwise it asks only in a non-interactive run with ShowTray set. If
        /// the user declines and ticks "don't ask again", ShowTray is saved as false, so later runs
        /// neither ask nor apply. An interactive run with a new operator and a non-zero mode does
        /// neither.
        /// </summary>
        private void ApplyOperatorSettings(bool newOperator)
        {
            int mode = SmsActivationMode;
            bool apply = false;
            bool ask = false;
            if ((!newOperator || this.controller.IsActivation()) || (mode == 0))
            {
                apply = true;
            }
            else if (!this.controller.IsInteractive() && SettingsStore.GetInstance().ShowTray)
            {
                ask = true;
            }
            if (ask)
            {
                bool dontAskAgain;
                if (this.Dispatcher.RaiseQuestionWithOption(LocalizedText.GetText("F.Update.OperatorSpecificSettingsAvailable"), this.controller.StringResource.Localize("ShortApplicationName"), false, true, LocalizedText.GetText("F.Update.DontAskAgain"), out dontAskAgain))
                {
                    apply = true;
                }
                else if (dontAskAgain)
                {
                    SettingsStore settings = SettingsStore.GetInstance();
                    settings.Load();
                    settings.ShowTray = false;
                    settings.Save();
                }
            }
            if (apply)
            {
                new StartupCheckModule(this).Execute(newOperator);
            }
        }

        /// <summary>
        /// Returns true, meaning retry, only after clearing the pending SMS step. Removing
        /// Signature and ProxyUrl moves CurrentActivationState past AwaitingSms, so ServiceUrl
        /// picks a different endpoint on the next pass. AwaitingConfirmation cancels the activation
        /// and stops retrying. The other listed states stop without changes.
        /// </summary>
        private bool RetryActivation()
        {
            switch (CurrentActivationState)
            {
                case ActivationState.AwaitingSms:
                {
                    NativeValidator.ValidateUpdateFile("Anti-Virus activation:");
                    SettingsStore settings = SettingsStore.GetInstance();
                    settings.Load();
                    try
                    {
                        settings.Signature = "";
                        settings.ProxyUrl = null;
                    }
                    finally
                    {
                        settings.Save();
                    }
                    return true;
                }
                case ActivationState.AwaitingConfirmation:
                    this.CancelActivation();
                    return false;

                case ActivationState.None:
                    return false;

                case ActivationState.Subscribed:
                    return false;

                case ActivationState.Trial:
                    return false;

                case ActivationState.Activated:
                    return false;
            }
            return true;
        }

        private void CancelActivation()
        {
            ScannerService.Instance().ClearActivation();
        }

        /// <summary>
        /// Formats the localized activation message with the long application name. It passes that
        /// message to NativeValidator under the same sender label that RetryActivation uses.
        /// </summary>
        private void NotifyActivated()
        {
            NativeValidator.ValidateUpdatePackage("Anti-Virus activation:", string.Format(LocalizedText.Culture, LocalizedText.GetText("M.AntiVirusActivatedSMS"), new object[] { this.Controller.StringResource.Localize("LongApplicationName") }), true);
        }

        /// <summary>
        /// Save sits in finally, so the store is written even if clearing a field throws.
        /// </summary>
        private static void ClearCredentials()
        {
            SettingsStore settings = SettingsStore.GetInstance();
            settings.Load();
            try
            {
                settings.UserName = "";
                settings.Region = "";
            }
            finally
            {
                settings.Save();
            }
        }

        /// <summary>
        /// Reports whether the software download was accepted in the last run.
        /// </summary>
        public bool HasDownloadedFiles()
        {
            return this.downloadAccepted;
        }

        /// <summary>
        /// Reports whether the database download was required in the last run, after the disk-space
        /// check and the expiry rule have had their say.
        /// </summary>
        public bool HasInstalledFiles()
        {
            return this.downloadRequired;
        }

        /// <summary>
        /// Write-only. Setting it only records the request; nothing stops until the next
        /// ConfirmCancel read, where the user confirms.
        /// </summary>
        public bool CanceledByUser
        {
            set
            {
                this.SetCancelRequested(value);
            }
        }

        private enum ActivationPhase
        {
            Pending,
            Active,
            Finished
        }
    }
}
