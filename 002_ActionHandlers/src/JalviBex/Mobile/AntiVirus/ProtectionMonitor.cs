/*
 * Opens a named message channel to the protection driver, raises events for the notifications
 * already queued, then runs a dedicated thread that waits for each new driver message, parses it
 * into a DriverMessage and raises the matching subscriber event. Callers get the single instance
 * through GetInstance, subscribe with the Add/Remove pairs, and then call Start. Start must create
 * the channel before the reader thread begins, because the loop uses the channel at once. The
 * subscriber fields, the channel and the dispatcher are shared between caller threads and the
 * reader thread. Dispose sets the stop flag, releases the channel and dispatcher and clears the
 * static instance; ReleaseInstance goes through Dispose.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;
using App.Platform;
using Model;
using DriverMessage = Model.DriverInterface.DriverMessage;

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// Receives the notifications of the protection driver and raises the matching events.
    /// </summary>
    internal class ProtectionMonitor : IDisposable
    {
        #region Fields (28)

        /// <summary>
        /// Name under which SendControlEvent opens the DriverChannel.
        /// </summary>
        private const string CONTROL_EVENT_NAME   = "75A47EEB-9BAF-4068-974D-6C26DEBC43E0";
        private const uint CONTROL_EVENT_TIMEOUT = 10000;

        /// <summary>
        /// Each kind of notification has its own delegate chain. RaiseEvents picks the field that
        /// matches the EventCode, and a null field means there are no subscribers, so that kind of
        /// notification is dropped.
        /// </summary>
        private EventHandler m_threatFound;
        private EventHandler m_fileScanned;
        private EventHandler m_urlBlocked;
        private EventHandler m_scanStarted;
        private EventHandler m_scanFinished;
        private EventHandler m_itemQuarantined;
        private EventHandler m_updateStarted;
        private EventHandler m_statusChanged;
        private EventHandler m_updateFinished;
        private EventHandler m_serviceStarted;
        private EventHandler m_serviceStopped;
        private EventHandler m_protectionEnabled;
        private EventHandler m_protectionDisabled;
        private EventHandler m_settingsChanged;
        private EventHandler m_licenseChanged;
        private EventHandler m_connectionOpened;
        private EventHandler m_connectionClosed;
        private EventHandler m_deviceConnected;
        private EventHandler m_deviceDisconnected;
        private EventHandler m_errorRaised;

        /// <summary>
        /// The single shared instance, created lazily by GetInstance and cleared by Dispose.
        /// RaiseEvents passes it as the sender of every event.
        /// </summary>
        private static ProtectionMonitor s_instance;

        /// <summary>
        /// Channel opened in SendControlEvent and read by the reader thread. It is null before
        /// Start and after Dispose(true).
        /// </summary>
        private DriverChannel m_event;
        /// <summary>
        /// Stop flag for the reader thread. MessageLoop checks it before each wait, and
        /// Dispose(true) sets it to true before the channel is released.
        /// </summary>
        private bool m_eventsPsend;
        private bool m_disposed;
        /// <summary>
        /// Marshalled byte size of one DriverMessage. ReadNotification allocates a buffer of this
        /// size for each read, and SendControlEvent sets the same value as the channel's maximum
        /// message size, so one read holds one whole message.
        /// </summary>
        private readonly uint m_eventMsgSize =
            (uint)Marshal.SizeOf(typeof(DriverMessage));

        /// <summary>
        /// RaiseEvents sends every subscriber call through this dispatcher. Dispose(true) disposes
        /// it and sets it to null.
        /// </summary>
        private EventDispatcher m_eventInvoker = new EventDispatcher();

        #endregion Fields

        #region Events (40)

        /// <summary>
        /// Synchronized instance methods lock on this object, so concurrent Add and Remove calls
        /// cannot lose a change to the delegate field; every Add/Remove pair below follows the same
        /// pattern. RaiseEvents copies the field to a local without the lock. Because += and -=
        /// build a new delegate instead of changing the existing one, that copy stays intact while
        /// it is invoked.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddThreatFound(EventHandler value)
        {
            m_threatFound += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveThreatFound(EventHandler value)
        {
            // Removing a handler that was never added leaves the field unchanged. Removing the
            // last handler sets the field back to null, which RaiseEvents treats as having no
            // subscribers.
            m_threatFound -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddFileScanned(EventHandler value)
        {
            m_fileScanned += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveFileScanned(EventHandler value)
        {
            m_fileScanned -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddUrlBlocked(EventHandler value)
        {
            m_urlBlocked += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveUrlBlocked(EventHandler value)
        {
            m_urlBlocked -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddScanStarted(EventHandler value)
        {
            m_scanStarted += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveScanStarted(EventHandler value)
        {
            m_scanStarted -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddScanFinished(EventHandler value)
        {
            m_scanFinished += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveScanFinished(EventHandler value)
        {
            m_scanFinished -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddItemQuarantined(EventHandler value)
        {
            m_itemQuarantined += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveItemQuarantined(EventHandler value)
        {
            m_itemQuarantined -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddUpdateStarted(EventHandler value)
        {
            m_updateStarted += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveUpdateStarted(EventHandler value)
        {
            m_updateStarted -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddStatusChanged(EventHandler value)
        {
            m_statusChanged += value;
        }

        /// <summary>
        /// ProtectionStateHandler.Attach subscribes here. StatusChanged is the one event raised
        /// with ProtectionEventArgs.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveStatusChanged(EventHandler value)
        {
            m_statusChanged -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddUpdateFinished(EventHandler value)
        {
            m_updateFinished += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveUpdateFinished(EventHandler value)
        {
            m_updateFinished -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddServiceStarted(EventHandler value)
        {
            m_serviceStarted += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveServiceStarted(EventHandler value)
        {
            m_serviceStarted -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddServiceStopped(EventHandler value)
        {
            m_serviceStopped += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveServiceStopped(EventHandler value)
        {
            m_serviceStopped -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddProtectionEnabled(EventHandler value)
        {
            m_protectionEnabled += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveProtectionEnabled(EventHandler value)
        {
            m_protectionEnabled -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddProtectionDisabled(EventHandler value)
        {
            m_protectionDisabled += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveProtectionDisabled(EventHandler value)
        {
            m_protectionDisabled -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddSettingsChanged(EventHandler value)
        {
            m_settingsChanged += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveSettingsChanged(EventHandler value)
        {
            m_settingsChanged -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddLicenseChanged(EventHandler value)
        {
            m_licenseChanged += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveLicenseChanged(EventHandler value)
        {
            m_licenseChanged -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddConnectionOpened(EventHandler value)
        {
            m_connectionOpened += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveConnectionOpened(EventHandler value)
        {
            m_connectionOpened -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddConnectionClosed(EventHandler value)
        {
            m_connectionClosed += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveConnectionClosed(EventHandler value)
        {
            m_connectionClosed -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddDeviceConnected(EventHandler value)
        {
            m_deviceConnected += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveDeviceConnected(EventHandler value)
        {
            m_deviceConnected -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddDeviceDisconnected(EventHandler value)
        {
            m_deviceDisconnected += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveDeviceDisconnected(EventHandler value)
        {
            m_deviceDisconnected -= value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddErrorRaised(EventHandler value)
        {
            m_errorRaised += value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveErrorRaised(EventHandler value)
        {
            m_errorRaised -= value;
        }

        #endregion Events

        #region Methods (13)

        // Public Methods (4)

        public static ProtectionMonitor GetInstance()
        {
            // Creates the instance lazily on the first call. After Dispose clears s_instance, the
            // next call builds a fresh monitor, which needs Start again before it delivers events.
            if (s_instance == null)
            {
                s_instance = new ProtectionMonitor();
            }

            return s_instance;
        }


        public static void ReleaseInstance()
        {
            // Does nothing when no instance exists. Otherwise Dispose releases the channel and
            // clears s_instance.
            if (s_instance != null)
            {
                s_instance.Dispose();
            }
        }


        /// <summary>
        /// Runs only if Dispose was not called. Dispose(false) skips the managed members and only
        /// marks the object as disposed.
        /// </summary>
        ~ProtectionMonitor()
        {
            Dispose(false);
        }


        public void Dispose()
        {
            // Dispose(true) releases the channel and the dispatcher. Clearing s_instance
            // afterwards makes GetInstance build a new monitor, and SuppressFinalize keeps the
            // finalizer from running for this object.
            Dispose(true);
            s_instance = null;
            GC.SuppressFinalize(this);
        }


        public void Start()
        {
            // The channel must exist before the reader thread starts, because MessageLoop uses
            // m_event immediately. If SendControlEvent throws, no thread is started.
            SendControlEvent();
            StartMessageLoopReader();
        }

        private void Dispose(bool disposing)
        {
            // On a second Dispose call, m_disposed is already true, so the call does nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Set before the channel is released, so MessageLoop's next check ends the
                    // loop instead of starting another wait.
                    m_eventsPsend = true;
                    if (m_event != null)
                    {
                        m_event.Dispose();
                        m_event = null;
                    }

                    if (m_eventInvoker != null)
                    {
                        m_eventInvoker.Dispose();
                        m_eventInvoker = null;
                    }
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Private, so instances are created only through GetInstance.
        /// </summary>
        private ProtectionMonitor()
        {
        }


        private void SendControlEvent()
        {
            // Builds the options used to open the channel. Size carries the struct's own
            // marshalled size, and MaxMessageSize equals m_eventMsgSize, so each message fits the
            // buffer that ReadNotification allocates.
            App.Crypto.NativeTypes.MessageQueueOptions notData;
            notData = new App.Crypto.NativeTypes.MessageQueueOptions();
            notData.ReadAccess = 1;
            notData.Size = (uint)Marshal.SizeOf(notData);
            notData.Flags = 2;
            notData.MaxMessages = 0;
            notData.MaxMessageSize = (uint)Marshal.SizeOf(typeof(DriverMessage));

            // The channel is stored before the check below, so even when GetInfo fails, the
            // channel is held here and Dispose releases it.
            m_event = new DriverChannel(CONTROL_EVENT_NAME, ref notData);

            App.Crypto.NativeTypes.MessageQueueInfo ntfControl;
            ntfControl = new App.Crypto.NativeTypes.MessageQueueInfo();
            ntfControl.Size = (uint)Marshal.SizeOf(ntfControl);

            // Queries the channel with a sized info struct to confirm it opened. On failure, the
            // parameterless Win32Exception takes the last Win32 error code for its message.
            if (!m_event.GetInfo(ref ntfControl))
            {
                throw new Win32Exception();
            }
        }


        private void StartMessageLoopReader()
        {
            // The reader thread runs MessageLoop. No reference to the thread is kept, so it stops
            // only through m_eventsPsend or a failed wait.
            ThreadStart msgLoopReader = new ThreadStart(MessageLoop);
            Thread thread = new Thread(msgLoopReader);
            thread.Start();
        }


        private void MessageLoop()
        {
            // Reads the messages already queued before the first wait, so the loop below starts
            // from an empty channel.
            ReadAllPending();

            // One DriverMessage is reused for every read; ReadNotification overwrites it through
            // Parse.
            DriverMessage ntf = new DriverMessage(0, 0, 0);

            // Ends when the stop flag is set or WaitForMessage returns false. A message whose read
            // fails is skipped, and the loop waits again.
            while (!m_eventsPsend && m_event.WaitForMessage())
            {
                if (ReadNotification(ref ntf))
                {
                    // Fire events
                    RaiseEvents(ntf);
                }
            }
        }


        private void ReadAllPending()
        {
            DriverMessage ntf = new DriverMessage(0, 0, 0);

            // Reads until IsEmpty reports no more messages. Queued codes outside the eight listed
            // below are read and discarded, so only those eight reach subscribers from the
            // backlog.
            while (!m_event.IsEmpty())
            {
                if (ReadNotification(ref ntf))
                {
                    switch ((EventCode)ntf.Code())
                    {
                        case EventCode.ScanFinished:
                        case EventCode.StatusChanged:
                        case EventCode.ServiceStarted:
                        case EventCode.ProtectionEnabled:
                        case EventCode.ProtectionDisabled:
                        case EventCode.DeviceConnected:
                        case EventCode.DeviceDisconnected:
                        case EventCode.ErrorRaised:
                            // Fire events
                            RaiseEvents(ntf);
                            break;
                    }
                }
            }
        }


        private bool ReadNotification(ref DriverMessage ntf)
        {
            bool bResult = false;

            // A fresh buffer of one message size is allocated for each read.
            byte[] msg = new byte[m_eventMsgSize];

            uint buffer = 0;

            uint ret = 0;

            // The message is parsed into ntf only when Read succeeds. On failure, ntf keeps its
            // previous contents and false is returned, so callers raise no event.
            if (m_event.Read(msg, m_eventMsgSize, ref buffer, 0, ref ret))
            {
                ntf.Parse(msg);
                bResult = true;
            }

            return bResult;
        }


        private void RaiseEvents(DriverMessage ntf)
        {
            // Both stay null for codes without a case, such as Reserved or any value outside the
            // enum, so such messages raise nothing.
            EventHandler evtHandler = null;
            EventArgs evtArgs = null;

            switch ((EventCode)ntf.Code())
            {
                case EventCode.ThreatFound:
                    // The field is copied to a local here, so a subscriber removed on another
                    // thread after this point still receives this one notification.
                    evtHandler = m_threatFound;
                    // Item-related codes carry both message values into ItemUpdateEventArgs.
                    // ItemQuarantined uses only Value1, and codes that carry no values use
                    // EventArgs.Empty.
                    evtArgs = new ItemUpdateEventArgs(ntf.Value1(), ntf.Value2());
                    break;

                case EventCode.FileScanned:
                    evtHandler = m_fileScanned;
                    evtArgs = new ItemUpdateEventArgs(ntf.Value1(), ntf.Value2());
                    break;

                case EventCode.UrlBlocked:
                    evtHandler = m_urlBlocked;
                    evtArgs = new ItemUpdateEventArgs(ntf.Value1(), ntf.Value2());
                    break;

                case EventCode.ScanStarted:
                    evtHandler = m_scanStarted;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.ScanFinished:
                    evtHandler = m_scanFinished;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.ItemQuarantined:
                    evtHandler = m_itemQuarantined;
                    evtArgs = new ItemIdEventArgs(ntf.Value1());
                    break;

                case EventCode.UpdateStarted:
                    evtHandler = m_updateStarted;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.StatusChanged:
                    evtHandler = m_statusChanged;
                    // Value1 is cast to ExitCode and Value2 to int. ProtectionStateHandler casts
                    // the arguments back to ProtectionEventArgs, so StatusChanged must keep this
                    // type.
                    evtArgs = new ProtectionEventArgs((ExitCode)ntf.Value1(), (int)ntf.Value2());
                    break;

                case EventCode.UpdateFinished:
                    evtHandler = m_updateFinished;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.ServiceStarted:
                    evtHandler = m_serviceStarted;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.ServiceStopped:
                    evtHandler = m_serviceStopped;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.ProtectionEnabled:
                    evtHandler = m_protectionEnabled;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.ProtectionDisabled:
                    evtHandler = m_protectionDisabled;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.SettingsChanged:
                    evtHandler = m_settingsChanged;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.LicenseChanged:
                    evtHandler = m_licenseChanged;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.ConnectionOpened:
                    evtHandler = m_connectionOpened;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.ConnectionClosed:
                    evtHandler = m_connectionClosed;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.DeviceConnected:
                    evtHandler = m_deviceConnected;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.DeviceDisconnected:
                    evtHandler = m_deviceDisconnected;
                    evtArgs = EventArgs.Empty;
                    break;

                case EventCode.ErrorRaised:
                    evtHandler = m_errorRaised;
                    evtArgs = EventArgs.Empty;
                    break;
            }

            // No event is raised when the chosen field has no subscribers. The sender is the
            // static instance, which is null once Dispose has run.
            if (evtHandler != null && evtArgs != null)
            {
                m_eventInvoker.Raise(evtHandler, s_instance, evtArgs);
            }
        }

        #endregion Methods

        /// <summary>
        /// The numeric values must match the codes carried in DriverMessage, because RaiseEvents
        /// and ReadAllPending cast Code() straight to this enum.
        /// </summary>
        private enum EventCode : int
        {
            ThreatFound = 0,
            FileScanned = 1,
            UrlBlocked = 2,
            ScanStarted = 3,
            ScanFinished = 4,
            ItemQuarantined = 5,
            UpdateStarted = 6,
            StatusChanged = 7,
            UpdateFinished = 8,
            ServiceStarted = 9,
            ServiceStopped = 10,
            ProtectionEnabled = 11,
            ProtectionDisabled = 12,
            SettingsChanged = 13,
            LicenseChanged = 14,
            ConnectionOpened = 15,
            ConnectionClosed = 16,
            DeviceConnected = 17,
            DeviceDisconnected = 18,
            ErrorRaised = 19,
            /// <summary>
            /// Reserved has no case in RaiseEvents, so messages with this code raise no event.
            /// </summary>
            Reserved = 20,
        }
    }
}
