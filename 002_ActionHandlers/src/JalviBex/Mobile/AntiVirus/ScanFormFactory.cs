using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using ActionHandlers;
using App.Platform;
using App.Shell;

namespace JalviBex.Mobile.AntiVirus
{
    internal class ScanFormFactory : FormManagerBase
    {
        private IScanSession session;

        public ScanFormFactory(IScanSession session) : base(session)
        {
            this.session = session;
        }

        protected override void OnAllClosed()
        {
            base.OnAllClosed();
        }

        protected override Form CreateForm(ProtectionFeature feature, object argument)
        {
            var theme = session.GetSession();
            object[] values;
            switch (feature)
            {
                case ProtectionFeature.Home:
                    return new HomeView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.Scan:
                    return new ScanView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.InfectedFiles:
                    return new InfectedFilesForm(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.InfectedFileDetails:
                    uint fileId = Convert.ToUInt32(argument, CultureInfo.InvariantCulture);
                    return new InfectedFileDetailsForm(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics(), fileId);
                case ProtectionFeature.ScanResults:
                    List<string> items = argument as List<string>;
                    return new ScanResultsView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics(), items);
                case ProtectionFeature.Info:
                    string infoText = argument as string;
                    return new InfoView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics(), infoText);
                case ProtectionFeature.Settings:
                    return new SettingsView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.Alert:
                    return new AlertView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.FirewallSettings:
                    return new FirewallSettingsForm(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.VirusProtectionSettings:
                    return new VirusProtectionSettingsView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.AntiTheftSettings:
                    return new AntiTheftSettingsView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.VirusProtection:
                    return new VirusProtectionMainView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.VirusProtectionStatus:
                    return new VirusProtectionStatusView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.Firewall:
                    return new FirewallMainView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.FirewallStatus:
                    return new FirewallStatusView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.AntiTheft:
                    return new AntiTheftMainView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.Restore:
                    return new AntiTheftStatusView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.Rules:
                    string ruleName = argument as string;
                    return new RulesView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics(), ruleName);
                case ProtectionFeature.AddRule:
                    values = (object[])argument;
                    return new RuleAddView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics(), (DeviceInfo)values[0], (string)values[1]);
                case ProtectionFeature.EditRule:
                    values = (object[])argument;
                    return new RuleEditView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics(), (DeviceInfo)values[0], (string)values[1]);
                case ProtectionFeature.Enabled:
                    values = (object[])argument;
                    return new FirewallRuleDetailView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics(), (DeviceInfo)values[0], (string)values[1]);
                case ProtectionFeature.Help:
                    return new HelpView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.BrowsingProtection:
                    return new BrowsingProtectionView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.BrowsingProtectionStatus:
                    return new BrowsingProtectionStatusView(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics());
                case ProtectionFeature.Message:
                    {
                        values = (object[])argument;
                        bool hasButtonTexts = false;
                        if (values[2] != null && values[3] != null)
                        {
                            hasButtonTexts = true;
                        }
                        MessageDialog dialog = null;
                        if (hasButtonTexts)
                        {
                            string[] buttonTexts = new string[] { values[2] as string, values[3] as string };
                            dialog = new MessageDialog(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics(), values[0] as string, (AboutView.DialogButtons)values[1], buttonTexts);
                        }
                        else
                        {
                            dialog = new MessageDialog(theme.Renderer(), theme.Images(), theme.Colors(), theme.Metrics(), values[0] as string, (AboutView.DialogButtons)values[1]);
                        }
                        return dialog;
                    }
                default:
                    return null;
            }
        }
    }
}
