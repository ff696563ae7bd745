/*
 * Drives the main screen by copying two dates from the shared AppSettings instance into the
 * injected date tracker, and by passing each navigation request to the engine from EngineHolder as
 * a ProtectionFeature value with a null argument. Dates are pushed at construction and again on
 * each RefreshStatus.
 */
using JalviBex.Mobile.AntiVirus;
using App.Platform;
using System.Windows.Forms;

namespace ActionHandlers
{
    class MainPresenter : EngineHolder, IServiceRunner
    {
        private IDateTracker dateTracker;

        public bool RealTimeEnabled
        {
            get 
            {
                return App.Device.Dispatcher.GetInstance().IsRealTimeEnabled();
            }
        }

        public MainPresenter( IDateTracker dateTracker )
            : base()
        {
            this.dateTracker = dateTracker;
            // Fills both dates at construction, so the tracker has values before any RefreshStatus
            // call.
            UpdateLastUpdateDate();
            UpdateLastScanDate();
        }

        public void CloseView()
        {
            this.dateTracker.Close();
        }

        public void OpenScanner()
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.B, null);
        }

        public void OpenQuarantine()
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.d, null);
        }

        public void ExitApplication()
        {
            EngineHolder.GetEngine().IsMonitoring();
        }

        public void OpenSettings()
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.E, null);
        }

        public void ShowNotImplemented()
        {
            // MessageBox.Show blocks until it is dismissed, so the engine call below runs only
            // after the user closes the message.
            MessageBox.Show( "Not yet implemented." );
            
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.I, null);
        }

        public void OpenUpdates()
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.H, null);
        }

        public void RefreshStatus()
        {
            // Reads AppSettings again on each call, so values saved since construction show up.
            UpdateLastUpdateDate();
            UpdateLastScanDate();
        }

        private void UpdateLastUpdateDate()
        {
            this.dateTracker.SetLastUpdateDate(AppSettings.GetInstance().LastUpdate);
        }
        private void UpdateLastScanDate()
        {
            this.dateTracker.SetLastScanDate(AppSettings.GetInstance().Expiry);
        }
    }
}
