/*
 * Builds the browsing protection status page. On each Refresh the presenter collects whether
 * protection is on, which operator network is used, the last verification time and a two-line
 * statistics row, then passes them to the view in one ShowItems call. The enabled flag comes from
 * the Dispatcher and the network choice from AppSettings.Synced. The time and counts come from one
 * Dispatcher.GetBrowsingStatistics call, with localized or zero defaults. Close asks the view to
 * close itself.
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
  internal class BrowsingProtectionStatusPresenter : EngineHolder, ILifecycle
  {
    private IStatusPanelHost m_view;

    public BrowsingProtectionStatusPresenter(IStatusPanelHost view)
    {
      this.m_view = view;
      view.Title = Localizer.GetText("F.Status.BrowsingProtection.Title");
    }

    public void Close()
    {
      this.m_view.CloseView();
    }

    public void Refresh()
    {
      IList<StatusPanelItem> statusPanelItemList = new List<StatusPanelItem>();
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.BrowsingProtection.Title"), BrowsingProtectionStatusPresenter.getEnabledStatusString()));
      string lastVerificationTimeString;
      string blockedUrlCountString;
      string verifiedUrlCountString;
      // Out arguments are passed as verified then blocked, matching the method's
      // query-then-blocked parameter order.
      BrowsingProtectionStatusPresenter.getBrowserSecurityStatistics(out lastVerificationTimeString, out verifiedUrlCountString, out blockedUrlCountString);
      // Each statistics line is its label, a space and the count; a verified count of 12 gives the
      // label followed by " 12".
      string str1 = Localizer.GetText("F.Status.BrowsingProtection.VerifiedWebAddresses") + " " + verifiedUrlCountString;
      string str2 = Localizer.GetText("F.Status.BrowsingProtection.BlockedWebAddresses") + " " + blockedUrlCountString;
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.BrowsingProtection.NetworkToUse"), BrowsingProtectionStatusPresenter.getVerificationNetworkStatus()));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.BrowsingProtection.LastVerification"), lastVerificationTimeString));
      List<string> stringList = new List<string>();
      stringList.Add(str1);
      stringList.Add(str2);
      // This row takes a list of strings instead of a single value, so both statistics lines sit
      // under one label.
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.BrowsingProtection.Statistics"), (IList<string>) stringList));
      this.m_view.ShowItems(statusPanelItemList);
    }

    private static string getEnabledStatusString()
    {
      string str = "";
      if (Dispatcher.GetInstance().IsBrowsingProtectionEnabled())
        str = Localizer.GetText("F.Status.BrowsingProtection.ON");
      else
        str = Localizer.GetText("F.Status.BrowsingProtection.OFF");
      return str;
    }

    /// <summary>
    /// Disabled protection wins: the row reads None whatever Synced holds. Only when protection is
    /// enabled does Synced choose MyOperator over AllOperators.
    /// </summary>
    private static string getVerificationNetworkStatus()
    {
      string str = "";
      if (!Dispatcher.GetInstance().IsBrowsingProtectionEnabled())
        str = Localizer.GetText("F.Status.BrowsingProtection.None");
      else if (AppSettings.GetInstance().Synced)
        str = Localizer.GetText("F.Status.BrowsingProtection.MyOperator");
      else
        str = Localizer.GetText("F.Status.BrowsingProtection.AllOperators");
      return str;
    }

    /// <summary>
    /// Defaults of Never, "0" and "0" stay when the dispatcher call returns false, so the page
    /// still shows every row.
    /// </summary>
    private static void getBrowserSecurityStatistics(out string lastVerificationTimeString, out string queryCountString, out string blockedCountString)
    {
      lastVerificationTimeString = Localizer.GetText("F.Status.BrowsingProtection.Never");
      queryCountString = "0";
      blockedCountString = "0";
      DateTime? lastVerification = new DateTime?();
      uint reserved = 0;
      uint queryCount = 0;
      uint blockedCount = 0;
      if (!Dispatcher.GetInstance().GetBrowsingStatistics(out lastVerification, out reserved, out queryCount, out blockedCount))
        return;
      if (lastVerification.HasValue)
        lastVerificationTimeString = lastVerification.Value.ToString(CultureInfo.CurrentCulture);
      // A zero count keeps the literal "0" default; queryCount 0 and blockedCount 3 give "0" and a
      // current-culture "3".
      if (queryCount > 0U)
        queryCountString = queryCount.ToString(CultureInfo.CurrentCulture);
      if (blockedCount <= 0U)
        return;
      blockedCountString = blockedCount.ToString(CultureInfo.CurrentCulture);
    }
  }
}
