using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using ActionHandlers;
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using Ui = Security.Tests.Calberen.Screens.Screens;
using Xunit;
using ListView = JalviBex.Controls.MobileSecurity.ListView;

namespace Security.Tests.Calberen.Firewall
{
    /// <summary>
    /// Jobs 8-12: the firewall's screens as the program reaches them: the home screen's firewall entry opens the hub,
    /// its Settings entry the level screen, whose Edit rules link opens the rule list. The walks begin behind the
    /// licence check; a device not activated has the level locked.
    /// </summary>
    [Collection("Calberen session")]
    public class FirewallTests
    {
        /// <summary>
        /// Starts the program behind the licence check and hands on; the session ends after the check. A screen's
        /// event handler that throws fails the check (in the program's message loop it would end the program).
        /// </summary>
        private static void Behind(Action check)
        {
            List<Exception> thrown = new List<Exception>();
            ThreadExceptionEventHandler onThrown = delegate(object sender, ThreadExceptionEventArgs e) { thrown.Add(e.Exception); };
            Application.ThreadException += onThrown;
            try
            {
                Ui.Start();
                check();
            }
            finally
            {
                Program.EndSession();
                Application.ThreadException -= onThrown;
            }
            Assert.Empty(thrown);
        }

        /// <summary>From the home screen (or the firewall hub) to the hub's entry of that name.</summary>
        private static Form Open(string entry)
        {
            if (!(Ui.Top is FirewallMainView))
            {
                Ui.Tap(ThreatCategory.a);
            }
            Ui.Tap(entry, "ListViewItemClicked");
            return Ui.Top;
        }

        /// <summary>On to the rule list through the level screen's Edit rules link.</summary>
        private static RulesView OpenRules()
        {
            Control link = Ui.Field<Control>(Assert.IsType<FirewallSettingsForm>(Open("Settings")), "editRulesetLinkLabel");
            Assert.True(link.Visible);
            Ui.Call(link, "OnClick", EventArgs.Empty);
            return Assert.IsType<RulesView>(Ui.Top);
        }

        /// <summary>Runs the action, answering each message box it shows; the texts shown.</summary>
        private static List<string> Answer(DialogResult answer, Action action)
        {
            List<string> shown = new List<string>();
            using (Ui.Answer(shown, answer, answer, answer))
            {
                action();
                Program.Pump();
            }
            return shown;
        }

        private static List<string> Items(RulesView rules)
        {
            List<string> items = new List<string>();
            foreach (JalviBex.Controls.ListViewItem item in Ui.Field<ListView>(rules, "listView").Items)
            {
                items.Add(item.Text1 + "|" + item.Text2 + (item.Enabled ? "" : "|off"));
            }
            return items;
        }

        private static void Focus(RulesView rules, string name)
        {
            ListView list = Ui.Field<ListView>(rules, "listView");
            list.FocusedItemIndex = Items(rules).FindIndex(delegate(string item) { return item.StartsWith(name + "|"); });
        }

        private static void Click(Form form, string menuItem)
        {
            Ui.Field<MenuItem>(form, menuItem).PerformClick();
            Program.Pump();
        }

        private static void Fill(IScanProfile editor, string name, string startPort, string endPort)
        {
            editor.RuleName = name;
            editor.Protocol = Model.ErrorState.Tcp;
            editor.StartPort = startPort;
            editor.EndPort = endPort;
        }

        /// <summary>
        /// Each level chosen on the level screen is kept after a restart, where the level screen and the firewall's
        /// status show it; the walk ends back at the default, Normal.
        /// </summary>
        [Fact]
        public void EachLevelChosenIsKeptAndShowsOnTheStatus()
        {
            List<ProtectionLevel> levels = new List<ProtectionLevel>();
            foreach (ProtectionLevel level in ProtectionLevel.Values())
            {
                levels.Add(level);
            }
            levels.Add(ProtectionLevel.Normal());
            ProtectionLevel chosen = null;
            foreach (ProtectionLevel level in levels)
            {
                Behind(delegate
                {
                    if (chosen != null)
                    {
                        Assert.IsType<FirewallStatusView>(Open("Status"));
                        Assert.Equal(new[] { chosen.ToString(), "0", "0" }, new[] { Ui.StatusOf("Security level:"), Ui.StatusOf("Opened connections:"), Ui.StatusOf("Blocked connections:") });
                        Ui.Top.Close();
                        Program.Pump();
                    }
                    FirewallSettingsForm settings = Assert.IsType<FirewallSettingsForm>(Open("Settings"));
                    Assert.True(settings.ComboEnabled);
                    Assert.Same(chosen ?? ProtectionLevel.Normal(), settings.SelectedLevel);
                    settings.SelectedLevel = level;
                    // Allow all asks first, Deny all warns.
                    Answer(DialogResult.Yes, settings.Close);
                    Assert.IsType<FirewallMainView>(Ui.Top);
                });
                chosen = level;
            }
        }

        [Fact]
        public void TheLevelIsLockedUnlessActivatedAndThePacketLogChoiceIsKept()
        {
            bool logged = false;
            for (int i = 0; i < 2; i++)
            {
                IScanSession session = Program.StartSession(null, null);
                try
                {
                    // A device not activated reaches no feature from the home screen; the screen is checked as it opens.
                    IAlertDialogHost host = session.GetSession();
                    Assert.True(host.Open(ProtectionFeature.FirewallSettings, null));
                    Program.Pump();
                    FirewallSettingsForm settings = Assert.IsType<FirewallSettingsForm>(host.TopForm);
                    Assert.False(settings.ComboEnabled);
                    Assert.False(Ui.Field<Control>(settings, "editRulesetLinkLabel").Visible);
                    JalviBex.Controls.CheckBox log = Ui.Field<JalviBex.Controls.CheckBox>(settings, "enablePacketLogCheckBox");
                    if (i == 1)
                    {
                        Assert.Equal(logged, log.Checked);
                    }
                    logged = !log.Checked;
                    log.Checked = logged;
                    settings.Close();
                    Assert.False(host.IsOpen(ProtectionFeature.FirewallSettings));
                }
                finally
                {
                    Program.EndSession();
                }
            }
        }

        /// <summary>
        /// On the rule list: a rule and a trigger rule added, one edited, one removed, a predefined rule switched off,
        /// a rule without a name refused; all kept after a restart.
        /// </summary>
        [Fact]
        public void RulesChangedOnTheRuleListAreKeptAfterARestart()
        {
            Behind(delegate
            {
                RulesView rules = OpenRules();
                IAlertDialogHost host = Ui.Host;
                Answer(DialogResult.Yes, delegate { Click(rules, "resetRulesMenuItem"); });
                // The firewall's predefined rules, the web group as one item.
                Assert.Equal(new[] { "Web browsing|", "Name service|" }, Items(rules));

                Click(rules, "addRuleMenuItem");
                FirewallRuleEditView editor = Assert.IsType<FirewallRuleEditView>(host.TopForm);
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
                host.TopForm.Close();
                Program.Pump();
                Click(rules, "removeRuleMenuItem");

                Focus(rules, "Web browsing");
                Click(rules, "editMenuItem");
                FirewallRuleDetailView detail = Assert.IsType<FirewallRuleDetailView>(host.TopForm);
                Assert.True(detail.IsEnabled());
                string details = Ui.Field<Control>(detail, "textLabel").Text;
                Assert.Contains("Protocol: Tcp", details);
                Assert.Contains("Direction: Outgoing", details);
                detail.SetEnabled(false);
                detail.Close();
                Program.Pump();
                Assert.Equal(new[] { "Web browsing||off", "Name service|", "Games|Port: 8000-9000" }, Items(rules));
                Assert.NotEmpty(Answer(DialogResult.Yes, rules.Close));
            });
            Behind(delegate
            {
                Assert.Equal(new[] { "Web browsing||off", "Name service|", "Games|Port: 8000-9000" }, Items(OpenRules()));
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
