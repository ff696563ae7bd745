/*
 * Links protection status changes to actions on a ProtectionService. Attach stores the service and
 * the monitor in static fields and subscribes to the monitor's StatusChanged event; Detach
 * unsubscribes and clears the fields. Each StatusChanged notification first removes its own status
 * code from the device dispatcher. Then, for the listed codes and usually only when the reported
 * operation number matches, it clears the dispatcher, dismisses the session dialog and calls the
 * matching service method. The handler uses whatever service Attach last stored, so Attach must
 * come before the first notification.
 */
using System;
using ActionHandlers;
using App.Platform;
using Model;
using Platform2;

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// Reacts to the status change notifications of the protection monitor.
    /// </summary>
    class ProtectionStateHandler
    {
        #region Fields (5)

        /// <summary>
        /// Operation numbers compared against FromOperation in the b and h branches.
        /// </summary>
        private const int UPDATE_INSTALL_INFO = 12;
        private const int UPDATE_CANCEL_INSTALL = 13;

        /// <summary>
        /// Static state shared by Attach, Detach and the handler. The handler dereferences
        /// s_keyViewerMonitor, so it must be set while the subscription is live.
        /// </summary>
        private static ProtectionService s_keyViewerMonitor;
        private static ProtectionMonitor s_keyViewerHandler;
        private static EventHandler s_keyViewerEventHandler;

        #endregion Fields

        #region Methods (4)

        // Public Methods (2)

        public static void Attach(ProtectionService keyViewerMonitor, ProtectionMonitor keyViewerHandler)
        {
            s_keyViewerMonitor = keyViewerMonitor;
            s_keyViewerHandler = keyViewerHandler;

            // The delegate is kept so Detach can pass the same instance to RemoveStatusChanged.
            s_keyViewerEventHandler = new EventHandler(KeyViewerMessageHandler);
            keyViewerHandler.AddStatusChanged(s_keyViewerEventHandler);
        }


        public static void Detach()
        {
            // Skips the removal when Attach never ran, which is also when s_keyViewerHandler is
            // null.
            if (s_keyViewerEventHandler != null)
            {
                s_keyViewerHandler.RemoveStatusChanged(s_keyViewerEventHandler);
                s_keyViewerEventHandler = null;
            }

            s_keyViewerHandler = null;
            s_keyViewerMonitor = null;
        }

        private ProtectionStateHandler()
        {
        }

        // Private Methods (1)

        // Status change notification of the protection monitor
        private static void KeyViewerMessageHandler(object sender, EventArgs evtArgs)
        {
            // A direct cast. ProtectionMonitor raises StatusChanged with ProtectionEventArgs, and
            // any other argument type would throw InvalidCastException here.
            ProtectionEventArgs eventArgs = (ProtectionEventArgs)evtArgs;

            IFileExclusions exclusions = App.Device.Dispatcher.GetInstance();
            // Every notification first removes its own code from the dispatcher, even for codes
            // that have no case below.
            exclusions.Remove(new ExitCode[] { eventArgs.EvtType });

            switch (eventArgs.EvtType)
            {
                case ExitCode.A:
                    // Each branch acts only for one operation number; otherwise handling ends
                    // after the removal above. Example: code A with FromOperation 6 clears the
                    // dispatcher, dismisses the dialog and starts protection with true when the
                    // security flags include the 16 bit, so flags 18 give 18 & 16 = 16, which is
                    // true.
                    if (eventArgs.FromOperation == 6)
                    {
                        App.Device.Dispatcher.GetInstance().Clear();
                        s_keyViewerMonitor.GetSession().DismissDialog();
                        s_keyViewerMonitor.StartProtection((s_keyViewerMonitor.GetSecurityFlags() & 16) == 16);
                    }
                    break;

                case ExitCode.a:
                    if (eventArgs.FromOperation == 6)
                    {
                        App.Device.Dispatcher.GetInstance().Clear();
                        s_keyViewerMonitor.GetSession().DismissDialog();
                        s_keyViewerMonitor.DisableSecurity();
                    }
                    break;

                case ExitCode.C:
                case ExitCode.k:
                case ExitCode.l:
                    if (eventArgs.FromOperation == 6)
                    {
                        App.Device.Dispatcher.GetInstance().Clear();
                        s_keyViewerMonitor.GetSession().DismissDialog();
                        s_keyViewerMonitor.StartScan();
                    }
                    break;

                case ExitCode.d:
                case ExitCode.E:
                case ExitCode.M:
                case ExitCode.j:
                case ExitCode.K:
                    if (eventArgs.FromOperation == 6)
                    {
                        App.Device.Dispatcher.GetInstance().Clear();
                        s_keyViewerMonitor.GetSession().DismissDialog();
                        s_keyViewerMonitor.IsMonitoring();
                    }
                    break;

                case ExitCode.b:
                    if (eventArgs.FromOperation == UPDATE_INSTALL_INFO)
                    {
                        App.Device.Dispatcher.GetInstance().Clear();
                        s_keyViewerMonitor.GetSession().DismissDialog();
                        s_keyViewerMonitor.NotifyScanComplete();
                    }
                    break;

                case ExitCode.h:
                    // Runs only when the operation matches and the Exported setting is also true.
                    if (eventArgs.FromOperation == UPDATE_CANCEL_INSTALL && AppSettings.GetInstance().Exported)
                    {
                        App.Device.Dispatcher.GetInstance().Clear();
                        s_keyViewerMonitor.GetSession().DismissDialog();
                        s_keyViewerMonitor.StartBackgroundScan();
                    }
                    break;

                case ExitCode.I:
                    // Operation 6 acts only when Exported is true. Operation 7 takes the second
                    // branch, which clears the dispatcher and adds ExitCode.p when the integrity
                    // checker is enabled. With operation 6 and Exported false, neither branch
                    // runs, because 6 is not 7.
                    if (eventArgs.FromOperation == 6 && AppSettings.GetInstance().Exported)
                    {
                        App.Device.Dispatcher.GetInstance().Clear();
                        s_keyViewerMonitor.GetSession().DismissDialog();
                        s_keyViewerMonitor.StartBackgroundScan();
                    }
                    else if (eventArgs.FromOperation == 7)
                    {
                        App.Device.Dispatcher.GetInstance().Clear();
                        if (LicenseState.IntegrityChecker.Enabled())
                        {
                            App.Device.Dispatcher.GetInstance().Add(ExitCode.p, null);
                        }
                    }
                    break;

                case ExitCode.Q:
                    // Unlike the other branches, Q clears the dispatcher for any operation number.
                    // Only operation 1 also dismisses the dialog and opens the alert feature.
                    App.Device.Dispatcher.GetInstance().Clear();
                    if (eventArgs.FromOperation == 1)
                    {
                        s_keyViewerMonitor.GetSession().DismissDialog();
                        s_keyViewerMonitor.GetSession().Open(ProtectionFeature.Alert, null);
                    }
                    break;

                case ExitCode.R:
                    if (eventArgs.FromOperation == 6)
                    {
                        App.Device.Dispatcher.GetInstance().Clear();
                        s_keyViewerMonitor.GetSession().DismissDialog();
                        s_keyViewerMonitor.StartBackgroundScan();
                    }
                    break;

                case ExitCode.r:
                    if (eventArgs.FromOperation == 7)
                    {
                        // Only this branch leaves both the dispatcher and the dialog untouched.
                        DefaultBrowser.ApplyAssociations();
                    }
                    break;
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// An immutable pair filled from a DriverMessage: EvtType comes from Value1 and FromOperation
    /// from Value2, as built in ProtectionMonitor.RaiseEvents.
    /// </summary>
    public class ProtectionEventArgs : EventArgs
    {
        private ExitCode m_evtType;
        private int m_fromOperation;

        public ExitCode EvtType
        {
            get { return m_evtType; }
        }

        public int FromOperation
        {
            get { return m_fromOperation; }
        }

        public ProtectionEventArgs(ExitCode evtType, int operation)
        {
            m_evtType = evtType;
            m_fromOperation = operation;
        }
    }
}
