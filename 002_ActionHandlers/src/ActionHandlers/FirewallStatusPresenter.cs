/*
 * Builds the firewall status page. Refresh shows the security level read from
 * AppSettings.Revision, then two totals from one Dispatcher.GetStatistics call, each the sum of a
 * local-app counter and a connection counter, and passes the three rows to the view. Close asks
 * the view to close itself.
 */
using App.Device;
using App.Platform;
using JalviBex.Controls.MobileSecurity;
using System;
using System.Collections.Generic;
using System.Globalization;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
  internal class FirewallStatusPresenter : EngineHolder, ILifecycle
  {
    private IStatusPanelHost m_view;

    public FirewallStatusPresenter(IStatusPanelHost view)
    {
      this.m_view = view;
      view.Title = Localizer.GetText("F.Status.Firewall.Title");
    }

    public void Close()
    {
      this.m_view.CloseView();
    }

    public void Refresh()
    {
      IList<StatusPanelItem> statusPanelItemList = new List<StatusPanelItem>();
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.Firewall.SecurityLevel"), this.getFirewallSecurityLevel()));
      uint localAppsOpened;
      uint connectionsOpened;
      uint localAppsBlocked;
      uint connectionsBlocked;
      uint localAppsWarned;
      uint unverifiedVpn;
      uint deniedVpn;
      uint connectionsWarned;
      // Only the opened and blocked counters are used below; the other out values are filled but
      // not shown.
      Dispatcher.GetInstance().GetStatistics(out localAppsOpened, out connectionsOpened, out localAppsBlocked, out connectionsBlocked, out localAppsWarned, out deniedVpn, out unverifiedVpn, out connectionsWarned);
      // Adds the two uint counters; 3 local apps opened plus 5 connections opened shows "8" in
      // current-culture format.
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.Firewall.OpenedConnections"), (localAppsOpened + connectionsOpened).ToString(CultureInfo.CurrentCulture)));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.Firewall.BlockedConnections"), (localAppsBlocked + connectionsBlocked).ToString(CultureInfo.CurrentCulture)));
      this.m_view.ShowItems(statusPanelItemList);
    }

    /// <summary>
    /// Uses Revision's default ToString, with no culture or localized text applied.
    /// </summary>
    private string getFirewallSecurityLevel()
    {
      return AppSettings.GetInstance().Revision.ToString();
    }
  }
}
