/*
 * Presenter for one firewall rule's detail screen. It keeps the view, layout metrics, group id and
 * rule given at construction, and fetches the group's rule list from the Dispatcher singleton on
 * every GetRules call. When the view closes, SaveEnabledState compares the view's check box with
 * the rule's stored flag. Only if they differ does it apply the new state through SetRuleEnabled
 * and then save a freshly fetched list.
 */
using System;

using App.Device;
using App.Platform;
using App.Shell;
using Commands;
using JalviBex.Mobile.AntiVirus;

namespace ActionHandlers
{
    /// <summary>
    /// Firewall rule details presenter.
    /// </summary>
    internal class FirewallRuleController : EngineHolder, IRetryable
    {
        #region Fields
        /// <summary>
        /// Manages the view.
        /// </summary>
        private IEnablable view;

        /// <summary>
        /// Device specific settings.
        /// </summary>
        private ILayoutMetrics layoutMetrics;

        /// <summary>
        /// Rule group UID.
        /// </summary>
        private String groupId;

        /// <summary>
        /// Rule to be shown.
        /// </summary>
        private IConfiguration rule;
        #endregion

        #region Properties
        /// <summary>
        /// Each call asks the Dispatcher again, and nothing is cached. MaxTextWidth is narrowed to
        /// a byte, so in the default unchecked context a width above 255 keeps only its low eight
        /// bits. Any exception is swallowed and an empty collection is returned, so callers that
        /// enumerate it see no rules rather than an error.
        /// </summary>
        public ItemCollection GetRules()
        {
            try
            {
                return Dispatcher.GetInstance().GetRules(this.groupId, (byte)layoutMetrics.MaxTextWidth);
            }
            catch
            {
                return new ItemCollection();
            }
        }
        #endregion

        /// <summary>
        /// <see cref="FirewallRuleController"/>
        /// </summary>
        public FirewallRuleController(IEnablable view, ILayoutMetrics layoutMetrics, String groupId, IConfiguration rule)
        {
            this.view = view;
            this.groupId = groupId;
            this.rule = rule;
            this.layoutMetrics = layoutMetrics;
        }

        #region Functions
        /// <summary>
        /// <see cref="IRetryable"/>
        /// </summary>
        public void SaveEnabledState()
        {
            // Nothing is written when the check box already matches the rule's flag, so closing
            // without toggling triggers no save.
            if (this.view.IsEnabled() != this.rule.IsEnabled)
            {
                this.SetRuleEnabled(this.rule, this.view.IsEnabled());
                this.GetRules().Save(true);
            }
        }

        /// <summary>
        /// <see cref="IRetryable"/>
        /// </summary>
        public void RequestClose()
        {
            this.view.CloseView();
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// Updates either group rule or firewall wide rule.
        /// </summary>
        public void SetRuleEnabled(IConfiguration configuration, bool enabled)
        {
            // A null configuration is ignored.
            if (configuration != null)
            {
                // For category 0 only the passed object is changed. For any other category, every
                // item in the fetched group list with the same category gets the new state.
                if (configuration.Category == 0) configuration.IsEnabled = enabled;
                else
                {
                    // The foreach casts each item to DeviceInfo, so an item of another type throws
                    // InvalidCastException.
                    foreach (DeviceInfo ci in this.GetRules())
                    {
                        if (ci.Category == configuration.Category)
                            ci.IsEnabled = enabled;
                    }
                }
            }
        }
        #endregion
    }
}
