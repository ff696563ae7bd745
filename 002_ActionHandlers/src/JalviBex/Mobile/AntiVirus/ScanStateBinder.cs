/*
 * Forwards two protection-monitor events to the AppSettings singleton: an item-quarantined event
 * raises its Changed notification and an update-started event raises Refreshed. State lives in
 * static fields, so at most one monitor is bound at a time.
 */
using System;
using App.Platform;

namespace JalviBex.Mobile.AntiVirus
{
    internal class ScanStateBinder
    {
        private static ProtectionMonitor boundMonitor;
        private static EventHandler itemQuarantinedHandler;
        private static EventHandler updateStartedHandler;

        private ScanStateBinder()
        {
        }

        public static void Bind(ProtectionMonitor monitor)
        {
            // Unbinding first detaches any handlers on a previously bound monitor, so rebinding
            // leaves no duplicates; a null monitor just leaves the binder unbound.
            Unbind();
            if (monitor != null)
            {
                boundMonitor = monitor;
                itemQuarantinedHandler = new EventHandler(OnItemQuarantined);
                monitor.AddItemQuarantined(itemQuarantinedHandler);
                updateStartedHandler = new EventHandler(OnUpdateStarted);
                monitor.AddUpdateStarted(updateStartedHandler);
            }
        }

        public static void Unbind()
        {
            // Handlers are removed only while a monitor is recorded; calling Unbind with nothing
            // bound just clears the field.
            if (boundMonitor != null)
            {
                if (itemQuarantinedHandler != null)
                {
                    boundMonitor.RemoveItemQuarantined(itemQuarantinedHandler);
                    itemQuarantinedHandler = null;
                }
                if (updateStartedHandler != null)
                {
                    boundMonitor.RemoveUpdateStarted(updateStartedHandler);
                    updateStartedHandler = null;
                }
            }
            boundMonitor = null;
        }

        private static void OnItemQuarantined(object sender, EventArgs e)
        {
            AppSettings.GetInstance().RaiseChanged();
        }

        private static void OnUpdateStarted(object sender, EventArgs e)
        {
            AppSettings.GetInstance().RaiseRefreshed();
        }
    }
}
