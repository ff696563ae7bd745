/*
 * Runs the antivirus session. The constructor wires protection monitor events to handlers, builds
 * the subscription service, activation controller, threat tracker and optional response reader,
 * then starts the monitor; ReleaseResources undoes this after a failed start or on Dispose. The
 * flags isInitializing and isShuttingDown gate most public calls, which return false or do nothing
 * before construction completes or after Shutdown. Static helpers run before any instance exists:
 * CheckPrerequisites handles the pending disclaimer, a pending reboot and the SIM check, and
 * resets the dispatcher whenever it refuses. Dialogs go through the alert host from GetSession,
 * and closing the welcome dialog leads to TryResume.
 */
using Localizer = Common.LocalizedText;

namespace JalviBex.Mobile.AntiVirus
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows.Forms;
    using App.Platform;
    using Commands;
    using System.Net;
    using System.IO;
    using App.Device;

    internal class ProtectionService : IScanSession, System.IDisposable
    {
        /// <summary>
        /// Control code passed to KernelIoApi.IoControl in CheckPrerequisites once the user accepts
        /// the restart prompt; no input or output buffers go with it.
        /// </summary>
        private const uint IoctlHalReboot = 0x0101003C;

        /// <summary>
        /// Holds the handlers added and removed through StatusChanged and StatusChanged2; it is
        /// raised only from OnServiceStopped, with this instance as sender and empty event args.
        /// </summary>
        private System.EventHandler statusChanged;
        /// <summary>
        /// True while the constructor runs and cleared only after every startup step has succeeded,
        /// so each guarded method refuses work until construction is complete.
        /// </summary>
        private bool isInitializing;
        /// <summary>
        /// Set by Shutdown and never cleared, so TryResume, TryActivate, StartScan and the other
        /// guarded calls become no-ops returning false from then on.
        /// </summary>
        private bool isShuttingDown;
        /// <summary>
        /// Starts false and changes only through SetEnabled, so TryActivate and FilterWindowMessage
        /// refuse to act until a caller enables the session.
        /// </summary>
        private bool isEnabled;
        /// <summary>
        /// Lets Dispose4 release resources at most once, even when Dispose is called repeatedly.
        /// </summary>
        private bool isDisposed;

        private IAlertDialogHost alertHost;
        private IRefreshable subscriptionService;
        private IDataVerifier activationController;
        private ResponseReader responseReader;
        private IProtectionService threatTracker;

        /// <summary>
        /// Synchronized takes a lock on this instance, so concurrent subscribe and unsubscribe
        /// calls cannot lose a delegate while the combined list is rebuilt.
        /// </summary>
        [MethodImpl( MethodImplOptions.Synchronized )]
        public void AddStatusChanged( System.EventHandler aHandler )
        {
            this.statusChanged += aHandler;
        }

        [MethodImpl( MethodImplOptions.Synchronized )]
        public void RemoveStatusChanged( System.EventHandler aHandler )
        {
            this.statusChanged -= aHandler;
        }

        public IAlertDialogHost GetSession()
        {
            return alertHost;
        }

        public IProtectionService GetResourceGuard()
        {
            return threatTracker;
        }

        public IDataVerifier GetMonitor()
        {
            return activationController;
        }

        public int GetSecurityFlags()
        {
            // ShowWelcome tests the value-16 bit of this result.
            return JalviBex.Mobile.AntiVirus.SubscriptionPluginHost.Flags;
        }

        public string GetAppName()
        {
            return JalviBex.Mobile.AntiVirus.SubscriptionPluginHost.GetInstance().GetStringValue( global::App.Platform.PluginProperty.Slot7 );
        }

        public int GetStatusCode()
        {
            return ( JalviBex.Mobile.AntiVirus.SubscriptionPluginHost.GetInstance().GetIntegerValue( global::App.Platform.PluginProperty.Slot1 ) );
        }

        public bool IsEnabled()
        {
            return isEnabled;
        }

        public void SetEnabled( bool aEnabled )
        {
            isEnabled = aEnabled;
        }

        /// <exception cref="System.Exception">(startup failed)</exception>
        public ProtectionService( IFormFactory aFactory )
        {
            // Stays false unless the whole try block completes, so the finally block releases
            // partly built parts on every failure path, including the rethrows below.
            bool lStarted = false;
            try
            {
                // Prevent re-entrent init calls
                isInitializing = true;

                // Runs before the pairing check below, which reads Dispatcher.GetInstance().
                global::App.Device.Dispatcher.Initialize();
                // The factory receives this instance; the resulting alert host is what GetSession
                // returns and what every dialog opener in this class uses.
                alertHost = (IAlertDialogHost)aFactory.CreateFactoryObject( ResultCode.Forms, this );
                SubscriptionPluginHost.GetInstance().SetStringValue( global::App.Platform.PluginProperty.Slot14, global::App.Platform.LicenseState.TextGroupE.Title() );
                SubscriptionPluginHost.GetInstance().SetStringValue( global::App.Platform.PluginProperty.Slot15, global::App.Platform.LicenseState.TextGroupE.Subtitle() );
                // True only when the integrity checker is Visible and the device is not paired.
                // For example, Visible true with IsPaired false stores true in Slot16, and any
                // other combination stores false.
                bool lPairingDisabled = (global::App.Platform.LicenseState.IntegrityChecker.Visible() && !global::App.Device.Dispatcher.GetInstance().IsPaired());
                SubscriptionPluginHost.GetInstance().SetBooleanValue( global::App.Platform.PluginProperty.Slot16, lPairingDisabled );

                ProtectionMonitor lMonitor = JalviBex.Mobile.AntiVirus.ProtectionMonitor.GetInstance();

                // These fields are used only by the guarded methods below. ReleaseResources sets
                // the controller and service to null and disposes only the tracker.
                subscriptionService = new SubscriptionService( this );
                activationController = new ActivationController( this );
                threatTracker = new ThreatListTracker( JalviBex.Mobile.AntiVirus.ProtectionMonitor.GetInstance() );

                // Every binder and handler is attached before lMonitor.Start, and ReleaseResources
                // removes each one. A handler added here without a matching removal there would
                // stay on the monitor singleton.
                ScanStateBinder.Bind( lMonitor );
                ProtectionStateHandler.Attach( this, lMonitor );
                lMonitor.AddServiceStopped( new EventHandler( this.OnServiceStopped ) );
                lMonitor.AddProtectionEnabled( new EventHandler( this.OnProtectionEnabled ) );
                lMonitor.AddProtectionDisabled( new EventHandler( this.OnProtectionDisabled ) );
                lMonitor.AddSettingsChanged( new EventHandler( this.OnSettingsChanged ) );
                // OnDeviceConnected is static, so this delegate carries no target instance.
                lMonitor.AddDeviceConnected( new EventHandler( OnDeviceConnected ) );
                lMonitor.AddDeviceDisconnected( new EventHandler( this.OnDeviceDisconnected ) );
                lMonitor.AddErrorRaised( new EventHandler( this.OnErrorRaised ) );

                // The response reader exists only where the device supports it; elsewhere it stays
                // null, and ReleaseResources skips stopping it.
                if( global::App.Platform.DeviceEnvironment.IsReaderSupported() )
                {
                    responseReader = new ResponseReader();

                    if( responseReader != null )
                    {
                        responseReader.Start( this, lMonitor );
                    }
                }
                // The monitor starts only after all handlers and the reader are attached.
                lMonitor.Start();

                // Replaces the process-wide certificate policy that ServicePointManager applies to
                // HTTPS requests. ReleaseResources does not restore it.
                ServicePointManager.CertificatePolicy = new global::App.Platform.CertificatePolicy( global::App.Platform.LicenseState.FormatGroupF.FormatItemF.Format() );

                lStarted = true;
                isInitializing = false;
            }
            catch( global::App.Platform.StartupException lException )
            {
                global::App.Platform.PluginHost lReferenceObj = new global::App.Platform.PluginHost();
                // The error code is cast to uint and formatted with the invariant culture, so a
                // negative code prints as its unsigned value, without a minus sign. The original
                // exception is kept as the inner exception.
                throw new Exception( string.Format( Localizer.Culture, Localizer.GetText( "M.Error.StartingAvFailed" ), lReferenceObj.GetString( "ShortApplicationName" ), ((uint)lException.ErrorCode()).ToString( CultureInfo.InvariantCulture ) ), lException );
            }
            catch( System.OutOfMemoryException )
            {
                global::App.Platform.PluginHost lReferenceObj = new global::App.Platform.PluginHost();
                // Out of memory gets its own message, with no error code and no inner exception.
                throw new Exception( string.Format( Localizer.Culture, Localizer.GetText( "M.Error.NotEnoughMemoryToStartAv" ), lReferenceObj.GetString( "ShortApplicationName" ) ) );
            }
            // Catch errors, may fail due to the device resources are exhausted
            catch( System.Exception lException )
            {
                global::App.Platform.PluginHost lReferenceObj = new global::App.Platform.PluginHost();
                // Any other failure uses the startup message with the literal code -1 and keeps
                // the cause as the inner exception.
                throw new Exception( string.Format( Localizer.Culture, Localizer.GetText( "M.Error.StartingAvFailed" ), lReferenceObj.GetString( "ShortApplicationName" ), "-1" ), lException );
            }
            catch
            {
                global::App.Platform.PluginHost lReferenceObj = new global::App.Platform.PluginHost();
                // Non-CLS exceptions get the same message, but there is no exception object to
                // attach.
                throw new Exception( string.Format( Localizer.Culture, Localizer.GetText( "M.Error.StartingAvFailed" ), lReferenceObj.GetString( "ShortApplicationName" ), "-1" ) );
            }
            finally
            {
                // Runs on every exit path. When startup did not finish, ReleaseResources detaches
                // handlers and resets singletons, so it must cope with fields still null from
                // whichever step threw.
                if( !lStarted )
                {
                    ReleaseResources();
                }
            }
        }

        public void Dispose()
        {
            // Passing true makes Dispose4 run ReleaseResources before finalization is suppressed.
            this.Dispose( true );
            System.GC.SuppressFinalize( this );
        }

        public void ShowWelcome()
        {
            // Only product mode value 6 leads to any welcome step; every other mode does nothing.
            bool lPIMode = global::App.Platform.AppSettings.GetInstance().Timeout == 6;

            // Nothing happens when the nested flag accessor reports true.
            if( lPIMode && !global::App.Platform.LicenseState.BoolSettingAccessor.NestedFlagAccessor.Flag() )
            {
                // When Pinned is true, the welcome dialog opens with a single Ok button and the
                // return skips the report below. Closing the dialog calls OnWelcomeClosed, which
                // continues with TryResume.
                if( global::App.Platform.LicenseState.TextGroupE.GroupAf.ItemAf.Pinned() )
                {
                    global::App.Platform.PluginHost msgformatter = new global::App.Platform.PluginHost();

                    this.GetSession().OpenForm(
                        ProtectionFeature.WelcomeDialog,
                        new object[] { msgformatter.GetString( "N.WelcomeToAntiVirus" ), global::ActionHandlers.AboutView.DialogButtons.Ok, null, null },
                        new EventHandler( this.OnWelcomeClosed ) );
                    return;
                }

                // Turns the value-16 bit into the text True or False. For flags 19, the test 19 &
                // 16 equals 16, so the argument is True; for flags 15 it is False.
                string[] lArguments = new string[] { ( ( this.GetSecurityFlags() & 16 ) == 16 ).ToString() };
                global::App.Device.Dispatcher.GetInstance().Add( global::Model.ExitCode.WelcomeShown, lArguments );
            }
        }

        public bool IsSessionRunning()
        {
            // Defers entirely to the alert host's ConfirmExit; the session flags play no part.
            return alertHost.ConfirmExit();
        }

        public void Shutdown( bool aFullShutdown )
        {
            // Set first, so any guarded method called while forms close returns false or does
            // nothing.
            isShuttingDown = true;
            this.GetSession().CloseAll();
            // The quit request is posted only after all forms have been closed.
            global::App.Platform.MessagePump.PostQuit();

            if( aFullShutdown )
            {
                // Only a full shutdown resets the dispatcher. Any exception from Reset is
                // swallowed so that it does not escape Shutdown.
                try
                {
                    global::App.Device.Dispatcher.Reset();
                }
                catch( System.Exception ) {}
                catch {}
            }
        }

        public void TryResume()
        {
            // Shutdown is checked before memory. With enough memory, TryActivate runs; when it
            // refuses (initializing, shutting down or not enabled), the existing window is brought
            // to the front instead.
            if ( isShuttingDown )
            {
                return;
            }

            if ( global::Common.MemoryHelper.HasEnoughMemory() )
            {
                if ( !this.TryActivate() )
                {
                    alertHost.BringToFront();
                    return;
                }
            }
            // Low on memory, just notify user, but continue
            else
            {
                // With low memory, the user is only warned and no activation is attempted; the
                // message title comes from the session's storage strings.
                this.GetSession().ShowMessage( Localizer.GetText( "M.Error.NotEnoughMemoryToCompleteTheOperation" ),
                                               this.GetSession().Storage.GetString( "ShortApplicationName" ),
                                               MessageBoxButtons.OK,
                                               MessageBoxIcon.Hand,
                                               MessageBoxDefaultButton.Button1 );
            }
        }

        /// <returns>True if activation was started. False otherwise.</returns>
        public bool TryActivate()
        {
            bool lUpdateStarted = false;

            // All three conditions must hold: construction finished, no shutdown begun, and
            // enabled through SetEnabled. The plugin host's Stop is then called and true is
            // reported.
            if ( (!isInitializing) && (!isShuttingDown) && isEnabled )
            {
                SubscriptionPluginHost.GetInstance().Stop();
                lUpdateStarted = true;
            }
            return lUpdateStarted;
        }

        public bool IsReady()
        {
            // StartScan uses this as its gate, so a scan form opens only when the dispatcher says
            // an update is due.
            return ( !isInitializing && !isShuttingDown && global::App.Device.Dispatcher.GetInstance().IsUpdateDue() );
        }

        /// <summary>
        /// Ready for what the user asks: started and not shutting down.
        /// </summary>
        public bool EnsureReady()
        {
            return ( !isInitializing && !isShuttingDown );
        }

        public bool StartScan()
        {
            if ( IsReady() )
            {
                // When the signature update form fails to open, the queued state is reported as an
                // error and the dispatcher's pending update is set to false before the method
                // returns false.
                if ( !alertHost.Open( ProtectionFeature.SignatureUpdate, null ) )
                {
                    alertHost.ReportError( ScanState.Queued );
                    global::App.Device.Dispatcher.GetInstance().SetUpdatePending( false );
                    return false;
                }
                return true;
            }
            return false;
        }

        public void DisableSecurity()
        {
            global::Platform2.IFileExclusions lExclusions = global::App.Device.Dispatcher.GetInstance();
            // The dispatcher is used through its IFileExclusions interface; the ActionCenterOpened
            // entry is cleared before the action center opens.
            lExclusions.Remove( new global::Model.ExitCode[] { global::Model.ExitCode.ActionCenterOpened } );
            alertHost.Open( ProtectionFeature.ActionCenter, null );
        }

        public void ReportProgress( uint aP2pPairingMethod )
        {
            // This and the next report methods pass their argument unchanged as the form argument
            // of one feature and ignore whether Open succeeded.
            alertHost.Open( ProtectionFeature.Pairing, aP2pPairingMethod );
        }

        public void ReportDetections( ArrayList aSmsList )
        {
            alertHost.Open( ProtectionFeature.SmsSending, aSmsList );
        }

        public void ReportMessage( string aPairingCode )
        {
            alertHost.Open( ProtectionFeature.PairingByCode, aPairingCode );
        }

        public void StartBackgroundScan()
        {
            // Activate and, in StopBackgroundScan, Refresh run only outside initialization and
            // shutdown; otherwise the request is dropped without notice.
            if ( !isInitializing && !isShuttingDown )
            {
                subscriptionService.Activate();
            }
        }

        public void StopBackgroundScan()
        {
            if ( !isInitializing && !isShuttingDown )
            {
                subscriptionService.Refresh();
            }
        }

        public void NotifyScanComplete()
        {
            alertHost.Open( ProtectionFeature.Unpairing, null );
        }

        public void NotifyStatusChanged()
        {
            alertHost.Open( ProtectionFeature.StatusRefresh, null );
        }

        public bool HasActiveLicense()
        {
            return global::App.Device.Dispatcher.GetInstance().HasLicense();
        }

        public bool CheckLicense()
        {
            // IsScanQueued is asked with false, and its answer counts only outside initialization
            // and shutdown.
            return ( !isInitializing && !isShuttingDown && global::App.Device.Dispatcher.GetInstance().IsScanRunning() );
        }

        public bool StartProtection( bool aQuickScanRequested )
        {
            // Always passes false for aFromSilentSigUpdate.
            return this.StartMonitoring( aQuickScanRequested, false );
        }

        public bool StartMonitoring( bool aQuickScanRequested, bool aFromSilentSigUpdate )
        {
            // Returns false without touching the controller while starting up or shutting down;
            // otherwise it returns the controller's Activate result as is.
            if ( isInitializing || isShuttingDown )
            {
                return false;
            }
            return activationController.Activate( aQuickScanRequested, aFromSilentSigUpdate );
        }

        public bool IsScanScheduled()
        {
            // Because && short-circuits, Subscribe is called only when both flags are clear.
            return ( !isInitializing && !isShuttingDown && subscriptionService.Subscribe() );
        }

        public bool IsUpToDate()
        {
            return ( !isInitializing && !isShuttingDown && global::App.Device.Dispatcher.GetInstance().IsUpToDate() );
        }

        public bool IsMonitoring()
        {
            return activationController.CheckPreconditions();
        }

        public bool VerifyAssemblyVersion()
        {
            bool lResult = true;
            System.Version lVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            lResult = global::Common.RegistryHelper.SetDwordValue( global::Common.RegistryHelper.DefaultRootKey, global::App.Platform.RegistrySettings.RootKey(), global::App.Platform.RegistrySettings.AppVerMajor(), (uint)lVersion.Major );
            lResult = lResult && global::Common.RegistryHelper.SetDwordValue( global::Common.RegistryHelper.DefaultRootKey, global::App.Platform.RegistrySettings.RootKey(), global::App.Platform.RegistrySettings.AppVerMinor(), (uint)lVersion.Minor );
            lResult = lResult && global::Common.RegistryHelper.SetDwordValue( global::Common.RegistryHelper.DefaultRootKey, global::App.Platform.RegistrySettings.RootKey(), global::App.Platform.RegistrySettings.AppVerBuild(), (uint)lVersion.Build );
            lResult = lResult && global::Common.RegistryHelper.SetStringValue( global::Common.RegistryHelper.DefaultRootKey, global::App.Platform.RegistrySettings.RootKey(), global::App.Platform.RegistrySettings.AppCustomerName(), this.GetAppName() );
            global::Common.RegistryHelper.FlushKey( global::Common.RegistryHelper.DefaultRootKey );
            return lResult;
        }

        public bool FilterWindowMessage( ref Microsoft.WindowsCE.Forms.Message aMsg )
        {
            // Returns false without asking the plugin host while not ready or not enabled;
            // otherwise the plugin host decides and receives the message by reference.
            return !isInitializing && !isShuttingDown && isEnabled && SubscriptionPluginHost.GetInstance().FilterMessage( ref aMsg );
        }

        public static bool ShowConsentDialog()
        {
            // Defaults to true, so the app starts when no disclaimer value exists or when the
            // value is not 1.
            bool lRetValue = true;

            uint lDisclaimerPending = 0x0;

            // Only a stored value of exactly 1 counts as pending; a failed read leaves the
            // condition false.
            if ( ( global::Common.RegistryHelper.GetDwordValue( global::Common.RegistryHelper.DefaultRootKey , global::App.Platform.RegistrySettings.RootKey() , global::App.Platform.RegistrySettings.Disclaimer() , ref lDisclaimerPending ) ) &&
                    ( 1 == lDisclaimerPending ) )
            {
                // The plugin host, graphics library and dialog are disposed on leaving their using
                // blocks, whatever the user answers.
                using ( global::App.Platform.PluginHost lReferenceObj = new global::App.Platform.PluginHost() )
                {
                    using ( global::App.Platform.IconCache lGraphics = new global::App.Platform.IconCache( global::App.Platform.AppPaths.GraphicsDllName() ) )
                    {
                        global::App.Platform.ColorScheme lColorScheme = new global::App.Platform.ColorScheme();
                        global::App.Platform.MessageLayout lMessageLayout = new global::App.Platform.MessageLayout();

                        using ( global::ActionHandlers.DisclaimerDialog lDisclaimerDialog = new global::ActionHandlers.DisclaimerDialog( lReferenceObj , lGraphics , lColorScheme , lMessageLayout ) )
                        {
                            // Yes deletes and flushes the pending value, so the disclaimer is not
                            // shown on the next launch. Any other result keeps the value and makes
                            // this method return false.
                            if ( lDisclaimerDialog.ShowDialog() == System.Windows.Forms.DialogResult.Yes )
                            {
                                global::Common.RegistryHelper.DeleteValue( global::Common.RegistryHelper.DefaultRootKey , global::App.Platform.RegistrySettings.RootKey() , global::App.Platform.RegistrySettings.Disclaimer() );
                                global::Common.RegistryHelper.FlushKey( global::Common.RegistryHelper.DefaultRootKey );
                            }
                            else
                            {
                                lRetValue = false;
                            }
                        }
                    }
                }
            }
            return lRetValue;
        }

        public static bool TryInitialize()
        {
            try
            {
                // Any exception from Initialize, including non-CLS ones, becomes false and the
                // exception is discarded.
                SubscriptionPluginHost.Initialize();
            }
            catch(System.Exception)
            {
                return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <returns>True if the app should start. False otherwise.</returns>
        public static bool CheckPrerequisites()
        {
            bool lAllowAppStart = true;
            
            try
            {
                uint lDmBuild = 0;
                // A DmBuild value of exactly 1 allows the start without ShowConsentDialog being
                // called, since || short-circuits.
                bool lIsDmBuild = (global::Common.RegistryHelper.GetDwordValue( global::Common.RegistryHelper.DefaultRootKey , global::App.Platform.RegistrySettings.RootKey() , global::App.Platform.RegistrySettings.DmBuild() , ref lDmBuild ) && lDmBuild == 1);

                lAllowAppStart = lIsDmBuild || ShowConsentDialog();

                uint lRebootPending = 0;
                // The reboot step runs only when the start is still allowed and the Reboot value
                // is exactly 1. Whether or not the user accepts the restart prompt, the app does
                // not start.
                if ( lAllowAppStart &&
                     global::Common.RegistryHelper.GetDwordValue( global::Common.RegistryHelper.DefaultRootKey , global::App.Platform.RegistrySettings.RootKey() , global::App.Platform.RegistrySettings.Reboot() , ref lRebootPending ) && lRebootPending == 1)
                {
                    if ( JalviBex.Mobile.AntiVirus.FormManagerBase.PromptRestart() )
                    {
                        // UserInitiatedRestart is set to 1 and Reboot is deleted and flushed
                        // before the reboot request, so the pending state is persisted before the
                        // device goes down.
                        global::Common.RegistryHelper.SetDwordValue( global::Common.RegistryHelper.DefaultRootKey , global::App.Platform.RegistrySettings.RootKey() , global::App.Platform.RegistrySettings.UserInitiatedRestart() , 0x1u );
                        global::Common.RegistryHelper.DeleteValue( global::Common.RegistryHelper.DefaultRootKey , global::App.Platform.RegistrySettings.RootKey() , global::App.Platform.RegistrySettings.Reboot() );
                        global::Common.RegistryHelper.FlushKey( global::Common.RegistryHelper.DefaultRootKey );
                        // Collecting and waiting for pending finalizers lets finalizers run before
                        // the reboot request.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        UInt32 lBytesReturned;
                        // Neither the call's result nor lBytesReturned is read.
                        global::Commands.KernelIoApi.IoControl( IoctlHalReboot , 0 , 0 , null , 0 , out lBytesReturned );
                    }
                    lAllowAppStart = false;
                }
                
                if ( lAllowAppStart )
                {
                    string lHbSimImsi = global::App.Platform.DeviceEnvironment.GetSimImsi();
                    // A null or empty IMSI lets the start go ahead; only a non-empty IMSI that the
                    // plugin host reports as out of range blocks it and shows a warning.
                    if ( ( null != lHbSimImsi ) && ( lHbSimImsi.Length > 0 ) &&
                         !SubscriptionPluginHost.GetInstance().IsImsiInRange( lHbSimImsi ) )
                    {
                        lAllowAppStart = false;
                        global::App.Platform.PluginHost lReferenceObj = new global::App.Platform.PluginHost();
                        MessageBox.Show( string.Format( Localizer.Culture, Localizer.GetText( "M.Error.NotSupportedImsi" ), lReferenceObj.GetString( "ShortApplicationName" ) ), lReferenceObj.GetString( "LongApplicationName" ) , MessageBoxButtons.OK , MessageBoxIcon.Warning , MessageBoxDefaultButton.Button1 );
                    }
                }
            }
            catch
            {
                // Any exception blocks the start and is rethrown unchanged; the finally block
                // resets the dispatcher before the exception leaves.
                lAllowAppStart = false;
                throw;
            }
            finally
            {
                // Every refusal resets the dispatcher, whether it came from the disclaimer, a
                // pending reboot, the SIM check or an exception.
                if( !lAllowAppStart )
                {
                    global::App.Device.Dispatcher.Reset();
                }
            }
            return lAllowAppStart;
        }

        public static bool IsSetupDone()
        {
            bool lIsRunning = false;
            try
            {
                uint lDisclaimerPending = 0;
                // Returns true only when the disclaimer value exists and equals 1, the same test
                // ShowConsentDialog uses; any read error gives false.
                if ( ( global::Common.RegistryHelper.GetDwordValue( global::Common.RegistryHelper.DefaultRootKey , global::App.Platform.RegistrySettings.RootKey() , global::App.Platform.RegistrySettings.Disclaimer() , ref lDisclaimerPending ) &&
                      ( 1 == lDisclaimerPending ) ) )
                {
                    lIsRunning = true;
                }
            }
            catch(System.Exception)
            {
            }
            catch
            {
            }
            return lIsRunning;
        }

        public static void LaunchLauncher()
        {
            // The provisioning uninstall is called with a fixed name string, and only when the
            // launcher executable exists.
            if ( System.IO.File.Exists( global::App.Platform.AppPaths.LauncherExePath() ) )
            {
                global::App.Platform.WceloadInstaller.UninstallProvisioning( "JalviBex Mobile Security Launcher" );
            }
        }
        
        protected virtual void Dispose( bool disposing )
        {
            if( !isDisposed )
            {
                // With disposing false, ReleaseResources is skipped but the instance is still
                // marked disposed.
                if( disposing )
                {
                    ReleaseResources();
                }

                isDisposed = true;
            }
        }

        /// <summary>
        /// Free any pending resource consumers and destroy class singleton components
        /// </summary>
        private void ReleaseResources()
        {
            // Make sure the forms are closed
            try
            {
                // GetSession is null when the constructor threw before the alert host was created.
                // Failures while closing forms are ignored so that the rest of the release still
                // runs.
                if( this.GetSession() != null )
                {
                    this.GetSession().CloseAll();
                }
            }
            catch( System.Exception ) {}
            catch {}

            // Each removal builds a new delegate for the same method on this instance. Delegates
            // with equal target and method compare equal, which is how each removal matches its
            // registration in the constructor.
            JalviBex.Mobile.AntiVirus.ProtectionMonitor.GetInstance().RemoveProtectionEnabled( new EventHandler( this.OnProtectionEnabled ) );
            JalviBex.Mobile.AntiVirus.ProtectionMonitor.GetInstance().RemoveServiceStopped( new EventHandler( this.OnServiceStopped ) );
            JalviBex.Mobile.AntiVirus.ProtectionMonitor.GetInstance().RemoveProtectionDisabled( new EventHandler( this.OnProtectionDisabled ) );
            JalviBex.Mobile.AntiVirus.ProtectionMonitor.GetInstance().RemoveSettingsChanged( new EventHandler( this.OnSettingsChanged ) );
            JalviBex.Mobile.AntiVirus.ProtectionMonitor.GetInstance().RemoveDeviceConnected( new EventHandler( OnDeviceConnected ) );
            JalviBex.Mobile.AntiVirus.ProtectionMonitor.GetInstance().RemoveDeviceDisconnected( new EventHandler( this.OnDeviceDisconnected ) );
            JalviBex.Mobile.AntiVirus.ProtectionMonitor.GetInstance().RemoveErrorRaised( new EventHandler( this.OnErrorRaised ) );

            ScanStateBinder.Unbind();
            ProtectionStateHandler.Detach();

            // The reader is stopped and dropped only if it was created.
            if( responseReader != null )
            {
                responseReader.Stop();
                responseReader = null;
            }

            activationController = null;
            subscriptionService = null;

            if( threatTracker != null )
            {
                threatTracker.Dispose();
                threatTracker = null;
            }

            // The settings and licence singletons are reset on every release, including after a
            // failed startup.
            global::App.Platform.AppSettings.ResetInstance();
            global::App.Platform.LicenseState.ResetInstance();
        }

        private void OnServiceStopped( object sender , System.EventArgs e )
        {
            // Notify application components of status changes.
            System.EventHandler lHandler;
            lock( this )
            {
                lHandler = statusChanged;
            }
            if( lHandler != null )
            {
                // Raised with this instance as sender rather than the monitor's sender.
                lHandler( this , System.EventArgs.Empty );
            }
        }

        private void OnProtectionEnabled( object sender , System.EventArgs e )
        {
            bool lRecovered;
            // The recovered flag is discarded.
            activationController.TryRecoverFiles( out lRecovered );
        }

        private void OnProtectionDisabled( object sender , System.EventArgs e )
        {
            activationController.SetDecodedProperty();
        }

        private void OnSettingsChanged( object sender , System.EventArgs e )
        {
            activationController.ShowAutomaticUpdatesInfo();
        }

        private static void OnDeviceConnected( object sender , System.EventArgs e )
        {
            // The result of IsRegistered is discarded.
            global::App.Platform.StatusProbe.IsAvailable();
        }

        private void OnDeviceDisconnected( object sender , System.EventArgs e )
        {
            // StartScan still checks IsReady, so a disconnect opens nothing during startup or
            // shutdown, or when no update is due.
            StartScan();
        }

        private void OnErrorRaised( object sender , System.EventArgs e )
        {
            // An error event rewrites the version values in the registry; the success result is
            // ignored.
            this.VerifyAssemblyVersion();
        }

        private void OnWelcomeClosed( object sender , System.EventArgs e )
        {
            // TryResume does nothing once shutdown has begun.
            this.TryResume();
        }
    }
}
