/*
 * Holds the firewall settings logic for a view reached only through IRulesProvider. Load decides,
 * from the dispatcher's protection state and AppSettings.Queued, whether the level combo is
 * enabled, and selects the stored level. ConfirmDiscard, called while the form closes, saves a
 * changed level after any AllowAll or DenyAll prompt, or asks for the close to be cancelled.
 */
using System.Windows.Forms;
using App.Platform;
using JalviBex.Mobile.AntiVirus;

namespace ActionHandlers
{
    internal class FirewallSettingsPresenter : EngineHolder, IPathResolver
    {
        IRulesProvider internalView;

        public FirewallSettingsPresenter(IRulesProvider view)
        {
            this.internalView = view;
        }

        public void Load()
        {
            AppSettings protector = AppSettings.GetInstance();
            ScanKind securityState = App.Device.Dispatcher.GetInstance().GetProtectionState();
            // States A, D and d, and any unlisted state, disable the combo; a, B, b, C and c
            // enable it only when AppSettings.Queued is true.
            switch (securityState)
            {
                case ScanKind.A:
                case ScanKind.D:
                case ScanKind.d:
                    this.internalView.ComboEnabled = false;
                    break;
                case ScanKind.a:
                case ScanKind.B:
                case ScanKind.b:
                case ScanKind.C:
                case ScanKind.c:
                    this.internalView.ComboEnabled = AppSettings.GetInstance().Queued;
                    break;
                default:
                    this.internalView.ComboEnabled = false;
                    break;
            }

            // Repeats the Queued test, so the combo ends enabled only for a listed enabling state
            // with Queued true.
            this.internalView.ComboEnabled = this.internalView.ComboEnabled && AppSettings.GetInstance().Queued;
            // The selection comes from AppSettings.Revision, the same value UpdateSecurityLevel
            // writes.
            this.internalView.SelectedLevel = protector.Revision;
        }

        public void ShowLink(string ruleSetPath)
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.j, ruleSetPath);
        }

        public void Close()
        {
            this.internalView.Close();
        }

        public bool ConfirmDiscard()
        {
            ProtectionLevel selectedItem = this.internalView.SelectedLevel;

            // Nothing is saved when the selection equals the dispatcher's current firewall level,
            // or when the state is A, D or d; returning false lets the close go on.
            if (App.Device.Dispatcher.GetInstance().GetFirewallLevel() != selectedItem)
            {
                ScanKind state = App.Device.Dispatcher.GetInstance().GetProtectionState();
                if (state != ScanKind.A && state != ScanKind.D && state != ScanKind.d)
                {
                    if (this.internalView.SelectedLevel == ProtectionLevel.AllowAll())
                    {
                        if (this.internalView.AskAllowAll() == DialogResult.No)
                        {
                            // Answering No to AllowAll returns true, which the form uses to cancel
                            // its close without saving.
                            return true;
                        }
                    }
                    else if (this.internalView.SelectedLevel == ProtectionLevel.DenyAll())
                    {
                        this.internalView.ShowDenyAllWarning();
                    }

                    // DenyAll only warns; it and any other changed level fall through to the save.
                    UpdateSecurityLevel();
                }
            }
            return false;
        }

        private void UpdateSecurityLevel()
        {
            AppSettings protector = AppSettings.GetInstance();

            // Revision is written between Open and Close, with Close in finally so it runs even if
            // the assignment throws.
            protector.Open();
            try
            {
                protector.Revision = this.internalView.SelectedLevel;
            }
            finally
            {
                protector.Close();
            }
        }
    }
}
