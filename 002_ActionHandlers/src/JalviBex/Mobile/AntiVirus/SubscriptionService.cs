using System;
using System.Windows.Forms;

using App.Device;
using App.Platform;
using Localizer = Common.LocalizedText;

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
            if (!Dispatcher.GetInstance().IsOnline())
                return false;

            Cursor oldC = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (!Dispatcher.GetInstance().Detect())
                    return false;

                // Do not allow this operation unless subsciption URL is present
                if (AppSettings.GetInstance().Website == (Uri)null)
                {
                    _session.GetSession().ShowMessage(Localizer.GetText("M.UpdateRequiredBeforeSubscription.Msg"), _session.GetSession().Storage.GetString("FormTitle"), MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                    Reset();
                    return false;
                }

                // Clear the title of the current form
                if (_session.GetSession().TopForm != null)
                    _session.GetSession().TopForm.Text = String.Empty;
                    
                SubscriptionPluginHost.GetInstance().ScanStateChanged += new EventHandler(OnOperationCompleted);
                _session.TryResume();
                AppSettings s = AppSettings.GetInstance();
                if (type == SubscriptionOperation.Subscribe)
                {
                    SubscriptionPluginHost.GetInstance().ChangeSubscriptionNumber(s.Category);
                }
                else if (type == SubscriptionOperation.Activate)
                {
                    SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.e, s.Owner);
                    SubscriptionPluginHost.GetInstance().Record(s.Category, Dispatcher.GetInstance().GetProtectionState(), s.LastSync.Value);
                }
                else
                {
                    SubscriptionPluginHost.GetInstance().CancelSubscription(s.Category);
                }
                _session.SetEnabled(true);

                return true;

            }
            catch (Exception)
            {
                _session.GetSession().ReportError(ScanState.B);
                Reset();
                return false;
            }
            catch
            {
                _session.GetSession().ReportError(ScanState.B);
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
            _session.SetEnabled(false);

            bool isRestartNeeded = true;

            if (SubscriptionPluginHost.GetInstance().LastOperationSucceeded())
            {
                // Get the ID of the device
                string deviceId = SubscriptionPluginHost.GetInstance().GetStringValue(PluginProperty.e);
                if (!string.IsNullOrEmpty(deviceId))
                {
                    AppSettings.GetInstance().Owner = deviceId;
                }

                string xmlText = SubscriptionPluginHost.GetInstance().ReadSubscriptionNumber();
                if (xmlText != null)
                {
                    AppSettings.GetInstance().Keyword = xmlText;
                    if (_session.StartMonitoring(false, true))
                    {
                        isRestartNeeded = false;
                    }

                }
                else
                {
                    AppSettings.GetInstance().Keyword = "";
                }

            }

            // Do necessary actions based on the result of requested action.
            if (isRestartNeeded)
            {
                if (SubscriptionPluginHost.GetInstance().GetBooleanValue(PluginProperty.g))
                {
                    _session.TryResume();
                }
                
                Reset();
            }

            // Restore the Event handler to its previous value.
            SubscriptionPluginHost.GetInstance().ScanStateChanged -= new EventHandler(OnOperationCompleted);
        }

        private void Reset()
        {
            _session.SetEnabled(false);
            SubscriptionPluginHost.ReleaseInstance();
            Dispatcher.GetInstance().Refresh();
        }

        #region Enums
        private enum SubscriptionOperation { Activate, Refresh, Subscribe };
        #endregion
    }
}
