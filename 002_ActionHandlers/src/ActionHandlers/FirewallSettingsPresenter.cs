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

        public void GetEngine()
        {
            AppSettings protector = AppSettings.bab();
            ScanKind securityState = App.Device.E.A().A();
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
                    this.internalView.ComboEnabled = AppSettings.bab().L();
                    break;
                default:
                    this.internalView.ComboEnabled = false;
                    break;
            }

            this.internalView.ComboEnabled = this.internalView.ComboEnabled && AppSettings.bab().L();
            this.internalView.SelectedLevel = protector.A();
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

            if (App.Device.E.A().a() != selectedItem)
            {
                ScanKind state = App.Device.E.A().A();
                if (state != ScanKind.A && state != ScanKind.D && state != ScanKind.d)
                {
                    if (this.internalView.SelectedLevel == ProtectionLevel.b())
                    {
                        if (this.internalView.AskAllowAll() == DialogResult.No)
                        {
                            return true;
                        }
                    }
                    else if (this.internalView.SelectedLevel == ProtectionLevel.B())
                    {
                        this.internalView.ShowDenyAllWarning();
                    }

                    UpdateSecurityLevel();
                }
            }
            return false;
        }

        private void UpdateSecurityLevel()
        {
            AppSettings protector = AppSettings.bab();

            protector.bae();
            try
            {
                protector.A(this.internalView.SelectedLevel);
            }
            finally
            {
                protector.baf();
            }
        }
    }
}
