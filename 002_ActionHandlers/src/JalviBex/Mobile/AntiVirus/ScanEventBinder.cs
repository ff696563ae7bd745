/*
 * Holds one scan session and one protection monitor in static fields and ties the session to the
 * monitor's scan-started and scan-finished events. A scan start shuts the session down, or posts a
 * quit to the message pump when no session is set, and a scan finish asks the session to resume.
 * Unbind detaches whichever handlers are recorded and clears the stored references.
 */
using System;
using App.Platform;

namespace JalviBex.Mobile.AntiVirus
{
    internal class ScanEventBinder
    {
        private static IScanSession session;
        private static ProtectionMonitor monitor;
        private static EventHandler scanStartedHandler;
        private static EventHandler scanFinishedHandler;

        private ScanEventBinder()
        {
        }

        public static void Bind(IScanSession scanSession, ProtectionMonitor protectionMonitor)
        {
            session = scanSession;
            monitor = protectionMonitor;
            scanStartedHandler = new EventHandler(OnScanStarted);
            monitor.AddScanStarted(scanStartedHandler);
            scanFinishedHandler = new EventHandler(OnScanFinished);
            monitor.AddScanFinished(scanFinishedHandler);
        }

        public static void Unbind()
        {
            if (scanStartedHandler != null)
            {
                monitor.RemoveScanStarted(scanStartedHandler);
                scanStartedHandler = null;
            }
            if (scanFinishedHandler != null)
            {
                monitor.RemoveScanFinished(scanFinishedHandler);
                scanFinishedHandler = null;
            }
            session = null;
            monitor = null;
        }

        /// <summary>
        /// Shutdown is called with false; with no session stored, the whole message loop is asked
        /// to quit instead.
        /// </summary>
        private static void OnScanStarted(object sender, EventArgs e)
        {
            if (session != null)
            {
                session.Shutdown(false);
            }
            else
            {
                MessagePump.PostQuit();
            }
        }

        /// <summary>
        /// With no session stored, a finished scan is ignored.
        /// </summary>
        private static void OnScanFinished(object sender, EventArgs e)
        {
            if (session != null)
            {
                session.TryResume();
            }
        }
    }
}
