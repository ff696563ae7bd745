using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ActionHandlers;
using App.Platform;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using Xunit;
using ListView = JalviBex.Controls.MobileSecurity.ListView;

namespace Security.Tests.Calberen.Firewall
{
    /// <summary>
    /// Jobs 8-12: the firewall's screens as the session opens them, in the state the program reaches (not
    /// activated). The home screen disables the firewall in that state, so each walk begins behind it.
    /// </summary>
    [Collection("Calberen session")]
    public class FirewallTests
    {
        /// <summary>The rule set the level screen's link opens: ProtectionLevel.Custom().Name().</summary>
        private const string RuleSet = "Custom";

        private static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>
        /// Starts the session, opens the screen and hands it on; the session ends after the check. A screen's event
        /// handler that throws fails the check (in the program's message loop it would end the program).
        /// </summary>
        private static void With<T>(ProtectionFeature feature, object argument, Action<IAlertDialogHost, T> check) where T : Form
        {
            List<Exception> thrown = new List<Exception>();
            ThreadExceptionEventHandler onThrown = delegate(object sender, ThreadExceptionEventArgs e) { thrown.Add(e.Exception); };
            Application.ThreadException += onThrown;
            IScanSession session = Program.StartSession(null, null);
            try
            {
                Assert.NotNull(session);
                IAlertDialogHost host = session.GetSession();
                Assert.True(host.Open(feature, argument));
                Program.Pump();
                check(host, Assert.IsType<T>(host.TopForm));
            }
            finally
            {
                Program.EndSession();
                Application.ThreadException -= onThrown;
            }
            Assert.Empty(thrown);
        }

        /// <summary>Runs the action, answering each message box it shows; the texts shown.</summary>
        private static List<string> Answer(DialogResult answer, Action action)
        {
            List<string> shown = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == "MessageBoxForm" && form.Visible)
                    {
                        shown.Add(Field<string>(form, "msgbox_text"));
                        form.DialogResult = answer;
                        break;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
                Program.Pump();
            }
            finally
            {
                timer.Dispose();
            }
            return shown;
        }

        private static List<string> Items(RulesView rules)
        {
            List<string> items = new List<string>();
            foreach (JalviBex.Controls.ListViewItem item in Field<ListView>(rules, "listView").Items)
            {
                items.Add(item.Text1 + "|" + item.Text2 + (item.Enabled ? "" : "|off"));
            }
            return items;
        }

        private static void Focus(RulesView rules, string name)
        {
            ListView list = Field<ListView>(rules, "listView");
            list.FocusedItemIndex = Items(rules).FindIndex(delegate(string item) { return item.StartsWith(name + "|"); });
        }

        private static void Click(Form form, string menuItem)
        {
            Field<MenuItem>(form, menuItem).PerformClick();
            Program.Pump();
        }

        private static void Fill(IScanProfile editor, string name, string startPort, string endPort)
        {
            editor.RuleName = name;
            editor.Protocol = Model.ErrorState.Tcp;
            editor.StartPort = startPort;
            editor.EndPort = endPort;
        }

        [Fact]
        public void TheHubOpensTheStatusWithLevelAndConnections()
        {
            With<FirewallMainView>(ProtectionFeature.Firewall, null, delegate(IAlertDialogHost host, FirewallMainView hub)
            {
                typeof(FirewallMainView).GetMethod("ListViewItemClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hub, new object[] { hub, 0 });
                Program.Pump();
                FirewallStatusView status = Assert.IsType<FirewallStatusView>(host.TopForm);
                List<string> items = new List<string>();
                foreach (StatusPanelItem item in Field<IList<StatusPanelItem>>(Field<StatusPanel>(status, "m_listView"), "m_StatusItemList"))
                {
                    items.Add(item.Name + " " + string.Join(",", new List<string>(item.ValueList).ToArray()));
                }
                Assert.Equal(new[] { "Security level: Normal", "Opened connections: 0", "Blocked connections: 0" }, items);
            });
        }

        [Fact]
        public void TheLevelIsLockedUnlessLicensedAndThePacketLogChoiceIsKept()
        {
            bool logged = false;
            for (int i = 0; i < 2; i++)
            {
                With<FirewallSettingsForm>(ProtectionFeature.FirewallSettings, null, delegate(IAlertDialogHost host, FirewallSettingsForm settings)
                {
                    Assert.False(settings.ComboEnabled);
                    Assert.Same(ProtectionLevel.Normal(), settings.SelectedLevel);
                    Assert.False(Field<Control>(settings, "editRulesetLinkLabel").Visible);
                    JalviBex.Controls.CheckBox log = Field<JalviBex.Controls.CheckBox>(settings, "enablePacketLogCheckBox");
                    if (i == 1)
                    {
                        Assert.Equal(logged, log.Checked);
                    }
                    logged = !log.Checked;
                    log.Checked = logged;
                    settings.Close();
                    Assert.False(host.IsOpen(ProtectionFeature.FirewallSettings));
                });
            }
        }

        [Fact]
        public void RulesAddedEditedAndRemovedAreSavedWhenTheListCloses()
        {
            With<RulesView>(ProtectionFeature.FirewallRules, RuleSet, delegate(IAlertDialogHost host, RulesView rules)
            {
                Answer(DialogResult.Yes, delegate { Click(rules, "resetRulesMenuItem"); });
                // The firewall's predefined rules, the web group as one item.
                Assert.Equal(new[] { "Web browsing|", "Name service|" }, Items(rules));

                Click(rules, "addRuleMenuItem");
                FirewallRuleEditView editor = Assert.IsType<FirewallRuleEditView>(host.TopForm);
                Assert.True(host.IsOpen(ProtectionFeature.FirewallRules));
                Fill(editor, "", "8000", "8080");
                Assert.Equal(new[] { "Specify a name for the rule." }, Answer(DialogResult.OK, editor.Close));
                Assert.Same(editor, host.TopForm);
                editor.RuleName = "Game";
                editor.Close();
                Program.Pump();

                // A trigger rule: allowed while a connection on the other port exists.
                Click(rules, "addTriggerRuleMenuItem");
                FirewallRuleEditForm trigger = Assert.IsType<FirewallRuleEditForm>(host.TopForm);
                Fill(trigger, "Chat", "5222", "5222");
                trigger.ExistingStartPort = trigger.ExistingEndPort = "5223";
                trigger.Close();
                Program.Pump();
                Assert.Same(rules, host.TopForm);
                Assert.Equal(new[] { "Web browsing|", "Name service|", "Game|Port: 8000-8080", "Chat|Port: 5222" }, Items(rules));

                Focus(rules, "Game");
                Click(rules, "editMenuItem");
                editor = Assert.IsType<FirewallRuleEditView>(host.TopForm);
                Assert.Equal("8080", editor.EndPort);
                Fill(editor, "Games", "8000", "9000");
                editor.Close();
                Program.Pump();
                Focus(rules, "Chat");
                Click(rules, "editMenuItem");
                Assert.Equal("5223", Assert.IsType<FirewallRuleEditForm>(host.TopForm).ExistingStartPort);
                ((Form)host.TopForm).Close();
                Program.Pump();
                Click(rules, "removeRuleMenuItem");
                Assert.Equal(new[] { "Web browsing|", "Name service|", "Games|Port: 8000-9000" }, Items(rules));

                Assert.NotEmpty(Answer(DialogResult.Yes, rules.Close));
            });
            With<RulesView>(ProtectionFeature.FirewallRules, RuleSet, delegate(IAlertDialogHost host, RulesView rules)
            {
                Assert.Equal(new[] { "Web browsing|", "Name service|", "Games|Port: 8000-9000" }, Items(rules));
            });
        }

        [Fact]
        public void APredefinedRuleSwitchedOffStaysOff()
        {
            With<RulesView>(ProtectionFeature.FirewallRules, RuleSet, delegate(IAlertDialogHost host, RulesView rules)
            {
                Answer(DialogResult.Yes, delegate { Click(rules, "resetRulesMenuItem"); });
                Focus(rules, "Web browsing");
                Click(rules, "editMenuItem");
                FirewallRuleDetailView detail = Assert.IsType<FirewallRuleDetailView>(host.TopForm);
                Assert.True(detail.IsEnabled());
                detail.SetEnabled(false);
                detail.Close();
                Program.Pump();
                Assert.Equal(new[] { "Web browsing||off", "Name service|" }, Items(rules));
                Assert.NotEmpty(Answer(DialogResult.Yes, rules.Close));
            });
            With<RulesView>(ProtectionFeature.FirewallRules, RuleSet, delegate(IAlertDialogHost host, RulesView rules)
            {
                Assert.Equal(new[] { "Web browsing||off", "Name service|" }, Items(rules));
            });
        }

        /// <summary>
        /// The level set (as the level screen stores it) is the level the firewall works at; stored text that names
        /// no level reads as the default, Normal, which is stored in its place.
        /// </summary>
        [Fact]
        public void TheLevelSetIsTheFirewallsLevelAndUnknownTextReadsAsNormal()
        {
            IScanSession session = Program.StartSession(null, null);
            try
            {
                AppSettings.GetInstance().Revision = ProtectionLevel.High();
                Assert.Same(ProtectionLevel.High(), App.Device.Dispatcher.GetInstance().GetFirewallLevel());
                new Commands.DeviceCommands().WriteText(StatusCode.Revision, "Medium");
                Assert.Same(ProtectionLevel.Normal(), AppSettings.GetInstance().Revision);
                Assert.Same(ProtectionLevel.Normal(), App.Device.Dispatcher.GetInstance().GetFirewallLevel());
            }
            finally
            {
                AppSettings.GetInstance().Revision = ProtectionLevel.Normal();
                Program.EndSession();
            }
        }
    }
}
