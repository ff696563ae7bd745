/*
 * Implements IViewController by passing each request on. Close goes to the parent given to the
 * constructor. ShowPrimary and ShowSecondary open a feature on the engine's session. LaunchBrowser
 * reports an error to that session when OpenLink returns false.
 */
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ActionHandlers
{
    internal class BrowserActions : EngineHolder, IViewController
    {
        /// <summary>
        /// Set only by the constructor and read only by Close. A null parent makes Close throw
        /// NullReferenceException.
        /// </summary>
        private IRevealable parent; //This is the reference to the parent.
        public BrowserActions(IRevealable parent)
        {
            //initialize parent varable
            this.parent = parent;
        }


        #region IViewController Members

        public void Close()
        {
            this.parent.CloseView();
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
            // The device's shell starts the browser, as the device's Process.Start does.
            if (!OpenLink("IExplore.exe"))
            {
                // Runs only when OpenLink returns false. The engine and session are fetched again
                // here, not reused from an earlier call.
                EngineHolder.GetEngine().GetSession().ReportError(ScanState.F);
            }
        }

        #endregion
    }
}
