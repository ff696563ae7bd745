using System;
using System.Windows.Forms;

using App.Device;
using App.Platform;

namespace JalviBex.Mobile.AntiVirus
{
    internal class SubscriptionService : IRefreshable
    {
        IScanSession _session;

        public SubscriptionService(IScanSession form)
        {
            _session = form;
        }


        public void Activate()
        {
            Execute(SubscriptionOperation.Activate);
        }


        public void Refresh()
        {
            Execute(SubscriptionOperation.Refresh);
        }


        public bool Subscribe()
        {
            return Execute(SubscriptionOperation.Subscribe);
        }


        private bool Execute(SubscriptionOperation type)
        {
            if (!Dispatcher.A().e())
                return false;

            Cursor oldC = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (!Dispatcher.A().F())
                    return false;

                // Do not allow this operation unless subsciption URL is present
                if (AppSettings.bab().C() == (Uri)null)
                {
                    _session.B().ShowMessage(Localizer.A("M.UpdateRequiredBeforeSubscription.Msg"), _session.B().Storage.GetString("FormTitle"), MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                    Reset();
                    return false;
                }

                // Clear the title of the current form
                if (_session.B().TopForm != null)
                    _session.B().TopForm.Text = String.Empty;
                    
                SubscriptionPluginHost.GetInstance().ScanStateChanged += new EventHandler(OnOperationCompleted);
                _session.g();
                AppSettings s = AppSettings.bab();
                if (type == SubscriptionOperation.Subscribe)
                {
                    SubscriptionPluginHost.GetInstance().ChangeSubscriptionNumber(s.E());
                }
                else if (type == SubscriptionOperation.Activate)
                {
                    SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.e, s.fo());
                    SubscriptionPluginHost.GetInstance().Record(s.E(), Dispatcher.A().A(), s.A().Value);
                }
                else
                {
                    SubscriptionPluginHost.GetInstance().CancelSubscription(s.E());
                }
                _session.e(true);

                return true;

            }
            catch (Exception)
            {
                _session.B().ReportError(ScanState.B);
                Reset();
                return false;
            }
            catch
            {
                _session.B().ReportError(ScanState.B);
                Reset();
                return false;
            }
            finally
            {
                Cursor.Current = oldC;
            }
        }
        
        // Called when the requested operation has completed.
        private void OnOperationCompleted(Object sender, EventArgs e)
        {
            _session.e(false);

            bool isRestartNeeded = true;

            if (SubscriptionPluginHost.GetInstance().LastOperationSucceeded())
            {
                // Get the ID of the device
                string deviceId = SubscriptionPluginHost.GetInstance().GetStringValue(PluginProperty.e);
                if (!string.IsNullOrEmpty(deviceId))
                {
                    AppSettings.bab().fo(deviceId);
                }

                string xmlText = SubscriptionPluginHost.GetInstance().ReadSubscriptionNumber();
                if (xmlText != null)
                {
                    AppSettings.bab().e(xmlText);
                    if (_session.O(false, true))
                    {
                        isRestartNeeded = false;
                    }

                }
                else
                {
                    AppSettings.bab().e("");
                }

            }

            // Do necessary actions based on the result of requested action.
            if (isRestartNeeded)
            {
                if (SubscriptionPluginHost.GetInstance().GetBooleanValue(PluginProperty.g))
                {
                    _session.g();
                }
                
                Reset();
            }

            // Restore the Event handler to its previous value.
            SubscriptionPluginHost.GetInstance().ScanStateChanged -= new EventHandler(OnOperationCompleted);
        }

        private void Reset()
        {
            _session.e(false);
            SubscriptionPluginHost.ReleaseInstance();
            Dispatcher.A().f();
        }

        #region Enums
        private enum SubscriptionOperation { Activate, Refresh, Subscribe };
        #endregion
    }
}
