/*
 * Connects the firewall rules form to the rule store. It fetches the rule collection for one
 * profile and rule set from the dispatcher on every access. It turns the form's menu actions into
 * edits, a save, a reset or requests to open editor forms through the engine session. Edits set
 * the collection's IsModified flag, which the form reads to decide when to reload and which the
 * close prompt reads to offer a save. Dispatcher failures are reported to the session as error
 * states instead of propagating.
 */
using System;
using System.Windows.Forms;
using JalviBex.Mobile.AntiVirus;
using App.Platform;
using App.Shell;
using App.Device;
using Commands;
using Model;
using Platform2;

namespace ActionHandlers
{
    internal class RulesPresenter : EngineHolder, IBackgroundWorker, IDisposable
    {
        private IFocusable view;
        private string profileName;
        /// <summary>
        /// Narrowed to a byte on every dispatcher call, so under default unchecked arithmetic a
        /// value such as 300 becomes 44.
        /// </summary>
        private int ruleSetId;
        private bool disposed;

        public RulesPresenter(IFocusable view, string profileName, int ruleSetId)
        {
            this.view = view;
            this.profileName = profileName;
            this.ruleSetId = ruleSetId;
        }

        public void Dispose()
        {
            Release(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Any dispatcher exception yields a fresh empty collection, so callers see Count 0 instead
        /// of an exception.
        /// </summary>
        public ItemCollection Rules
        {
            get
            {
                try {
                    return Dispatcher.GetInstance().GetRules(profileName, (byte)ruleSetId);
                } catch {
                    return new ItemCollection();
                }
            }
        }

        public void RequestClose()
        {
            view.CloseView();
        }

        /// <summary>
        /// The form's OnLoad focuses the first item only when this returns true.
        /// </summary>
        public bool EnsureRulesExist()
        {
            if (Rules.Count == 0) {
                EngineHolder.GetEngine().GetSession().ReportError(ScanState.NoRules);
                view.CloseView();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks only when the collection is flagged modified; answering No leaves the changes
        /// unsaved.
        /// </summary>
        public void PromptDiscardChanges()
        {
            if (Rules.IsModified && view.ConfirmSaveChanges() == DialogResult.Yes) {
                SaveRules();
            }
        }

        public void ResetProfile()
        {
            if (view.ConfirmResetChanges() == DialogResult.Yes) {
                try {
                    Dispatcher.GetInstance().ResetRules(profileName, (byte)ruleSetId);
                    // Flagging the reset collection as modified makes the form reload on
                    // activation and lets the close prompt offer to save it.
                    Rules.IsModified = true;
                    view.ReloadRules();
                } catch {
                    EngineHolder.GetEngine().GetSession().ReportError(ScanState.ResetFailed);
                }
            }
        }

        public void RemoveRule(int id)
        {
            Rules.Remove(FindRule(id));
            Rules.IsModified = true;
            view.ReloadRules();
        }

        /// <summary>
        /// Passes null in the slot where RequestEditRule passes the chosen rule, followed by the
        /// profile name.
        /// </summary>
        public void RequestAddRule()
        {
            object[] args = new object[] { null, profileName };
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.FirewallRule, args);
        }

        public void RequestAddTriggerRule()
        {
            object[] args = new object[] { null, profileName };
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.FirewallTriggerRule, args);
        }

        /// <summary>
        /// Picks the editor by flags in order: Predefined opens the Enabled feature, then the
        /// Triggered zone flag opens the trigger rule editor, else the plain rule editor. A rule
        /// with both flags therefore goes to Enabled, and an unknown id does nothing.
        /// </summary>
        public void RequestEditRule(int id)
        {
            DeviceInfo rule = FindRule(id);
            object[] args = new object[] { rule, profileName };
            if (rule == null) {
                return;
            }
            if ((rule.Station & AccessFlags.Predefined) == AccessFlags.Predefined) {
                EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.Enabled, args);
                return;
            }
            if ((rule.Zone & ScanFlags.Triggered) == ScanFlags.Triggered) {
                EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.FirewallTriggerRule, args);
                return;
            }
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.FirewallRule, args);
        }

        /// <summary>
        /// Rules whose category is not None act as a group, so every rule sharing that category
        /// switches together; for example, three rules in one category all flip. Returns false,
        /// leaving the modified flag alone, when no rule has this number.
        /// </summary>
        public bool SetRuleEnabled(int id, bool enabled)
        {
            DeviceInfo rule = FindRule(id);
            if (rule != null) {
                Rules.IsModified = true;
                if (rule.Category == Sensitivity.None) {
                    rule.IsEnabled = enabled;
                } else {
                    foreach (IConfiguration config in Rules) {
                        DeviceInfo groupRule = (DeviceInfo)config;
                        if (groupRule.Category == rule.Category) {
                            groupRule.IsEnabled = enabled;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the rule collection only on explicit disposal; the disposed flag turns later
        /// calls into no-ops.
        /// </summary>
        protected virtual void Release(bool disposing)
        {
            if (!disposed) {
                if (disposing) {
                    Rules.Clear();
                }
                disposed = true;
            }
        }

        private DeviceInfo FindRule(int id)
        {
            foreach (IConfiguration config in Rules) {
                DeviceInfo rule = (DeviceInfo)config;
                if (rule.Number == id) {
                    return rule;
                }
            }
            return null;
        }

        private void SaveRules()
        {
            try {
                Dispatcher.GetInstance().SaveRules(profileName, (byte)ruleSetId);
                // A failed save leaves IsModified set, so the next close prompt asks again.
                Rules.IsModified = false;
            } catch {
                EngineHolder.GetEngine().GetSession().ReportError(ScanState.SaveFailed);
            }
            // The apply step runs whenever the settings revision equals the custom protection
            // level, whatever the save's outcome.
            AppSettings settings = AppSettings.GetInstance();
            if (settings.Revision == ProtectionLevel.Custom()) {
                try {
                    Dispatcher.GetInstance().ApplyRules(profileName);
                } catch {
                    EngineHolder.GetEngine().GetSession().ReportError(ScanState.SaveFailed);
                }
            }
        }
    }
}
