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
            IAlertDialogHost theme = this;
            object[] values;
            switch (feature)
            {
                case ProtectionFeature.Home:
                    return new ProtectionStatusForm(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.Scan:
                    return new ScanView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo, argument as string);
                case ProtectionFeature.InfectedFiles:
                    return new InfectedFilesForm(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.InfectedFileDetails:
                    uint fileId = Convert.ToUInt32(argument, CultureInfo.InvariantCulture);
                    return new InfectedFileDetailsForm(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo, fileId);
                case ProtectionFeature.ScanResults:
                    List<string> items = argument as List<string>;
                    return new ScanResultsView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo, items);
                case ProtectionFeature.Info:
                    string infoText = argument as string;
                    return new InfoView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo, infoText);
                case ProtectionFeature.Settings:
                    return new SettingsView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.Alert:
                    return new AntiTheftSettingsView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.FirewallSettings:
                    return new FirewallSettingsForm(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.VirusProtectionSettings:
                    return new VirusProtectionSettingsView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.VirusProtection:
                    return new VirusProtectionMainView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.VirusProtectionStatus:
                    return new VirusProtectionStatusView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.Firewall:
                    return new FirewallMainView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.FirewallStatus:
                    return new FirewallStatusView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.AntiTheft:
                    return new AntiTheftMainView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.Restore:
                    return new AntiTheftStatusView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.Rules:
                    string ruleName = argument as string;
                    return new RulesView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo, ruleName);
                case ProtectionFeature.AddRule:
                    values = (object[])argument;
                    return new FirewallRuleEditView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo, (DeviceInfo)values[0], (string)values[1]);
                case ProtectionFeature.EditRule:
                    values = (object[])argument;
                    return new FirewallRuleEditForm(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo, (DeviceInfo)values[0], (string)values[1]);
                case ProtectionFeature.Enabled:
                    values = (object[])argument;
                    return new FirewallRuleDetailView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo, (DeviceInfo)values[0], (string)values[1]);
                case ProtectionFeature.Help:
                    return new AboutView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.BrowsingProtection:
                    return new BrowsingProtectionView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.m:
                    return new BrowsingProtectionSettingsView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
                case ProtectionFeature.BrowsingProtectionStatus:
                    return new BrowsingProtectionStatusView(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo);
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
                            dialog = new MessageDialog(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo, values[0] as string, (AboutView.DialogButtons)values[1], buttonTexts);
                        }
                        else
                        {
                            dialog = new MessageDialog(theme.Storage, theme.Updater, theme.Configuration, theme.LicenseInfo, values[0] as string, (AboutView.DialogButtons)values[1]);
                        }
                        return dialog;
                    }
                default:
                    return null;
            }
        }
    }
}
