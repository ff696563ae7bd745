using App.Platform;
using JalviBex.Mobile.AntiVirus;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ActionHandlers
{
    internal class BrowserActions : EngineHolder, IViewController
    {
        private IRevealable parent; //This is the reference to the parent.
        public BrowserActions(IRevealable parent)
        {
            //initialize parent varable
            this.parent = parent;
        }


        #region IViewController Members

        public void GetEngine()
        {
            this.parent.A();
        }

        public void ShowPrimary()
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.m, null);
        }

        public void ShowSecondary()
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.N, null);
        }

        public void LaunchBrowser()
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = "IExplore.exe";
                process.Start();
            }
            catch (LaunchFailedException)
            {
                EngineHolder.GetEngine().GetSession().ReportError(ScanState.F);
            }
        }

        #endregion
    }
}
