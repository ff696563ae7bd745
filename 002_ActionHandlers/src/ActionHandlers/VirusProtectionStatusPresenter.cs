/*
 * Builds the virus protection status page. Refresh fills a localized template with the infected
 * file count from the engine's resource guard. It adds a real-time protection on/off line from the
 * dispatcher and the last update time from AppSettings, then passes the three rows to the view.
 * Close asks the view to close itself.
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
  internal class VirusProtectionStatusPresenter : EngineHolder, ILifecycle
  {
    private IStatusPanelHost m_view;

    public VirusProtectionStatusPresenter(IStatusPanelHost view)
    {
      this.m_view = view;
      view.Title = Localizer.GetText("F.Status.VirusProtection.Title");
    }

    public void Close()
    {
      this.m_view.CloseView();
    }

    public void Refresh()
    {
      IList<StatusPanelItem> statusPanelItemList = new List<StatusPanelItem>();
      string key = Localizer.GetText("F.Status.VirusProtection.InfectedFiles");
      // The count is inserted as a string already formatted with CurrentUICulture; a count of 3
      // fills the template's placeholder with "3".
      string format = string.Format(Localizer.Culture, Localizer.GetText("F.Status.VirusProtection.FileCount"), this.getInfectedFilesCount());
      statusPanelItemList.Add(new StatusPanelItem(key, format));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.VirusProtection.VirusProtection"), this.getUpdateStatus()));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.VirusProtection.LastUpdated"), this.getLastUpdateTime()));
      this.m_view.ShowItems(statusPanelItemList);
    }

    private string getInfectedFilesCount()
    {
      // Queries the engine on each call, so every Refresh shows the current count.
      return EngineHolder.GetEngine().GetResourceGuard().GetItemCount().ToString(CultureInfo.CurrentUICulture);
    }

    private string getUpdateStatus()
    {
      // Reports on only when real-time scanning is enabled and protection is active; if either is
      // false, the off text is shown.
      if (Dispatcher.GetInstance().IsRealTimeEnabled() && Dispatcher.GetInstance().IsProtectionActive())
        return Localizer.GetText("F.Status.VirusProtection.RealTimeProtectionOn");
      return Localizer.GetText("F.Status.VirusProtection.RealTimeProtectionOff");
    }

    private string getLastUpdateTime()
    {
      // A null LastUpdate shows the NotUpdated text instead of a date.
      DateTime? lastUpdateTime = AppSettings.GetInstance().LastUpdate;
      if (lastUpdateTime.HasValue)
        return AppSettings.GetInstance().LastUpdate.Value.ToString(CultureInfo.CurrentCulture);
      else
        return Localizer.GetText("F.Main.VirusProtection.NotUpdated");
    }
  }
}
