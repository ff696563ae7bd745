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
      IList<StatusPanelItem> statusPanelItemList = (IList<StatusPanelItem>) new List<StatusPanelItem>();
      IList<StatusPanelItem> statusPanelItems = statusPanelItemList;
      string key = Localizer.GetText("F.Status.VirusProtection.InfectedFiles");
      CultureInfo culture = Localizer.Culture;
      string str = Localizer.GetText("F.Status.VirusProtection.FileCount");
      object[] objArray = new object[1]{ (object) this.getInfectedFilesCount() };
      string format = string.Format((IFormatProvider) culture, str, objArray);
      statusPanelItems.Add(new StatusPanelItem(key, format));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.VirusProtection.VirusProtection"), this.getUpdateStatus()));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.VirusProtection.LastUpdated"), this.getLastUpdateTime()));
      this.m_view.ShowItems(statusPanelItemList);
    }

    private string getInfectedFilesCount()
    {
      return EngineHolder.GetEngine().GetResourceGuard().GetItemCount().ToString((IFormatProvider) CultureInfo.CurrentUICulture);
    }

    private string getUpdateStatus()
    {
      if (Dispatcher.GetInstance().IsRealTimeEnabled() && Dispatcher.GetInstance().IsProtectionActive())
        return Localizer.GetText("F.Status.VirusProtection.RealTimeProtectionOn");
      return Localizer.GetText("F.Status.VirusProtection.RealTimeProtectionOff");
    }

    private string getLastUpdateTime()
    {
      DateTime? lastUpdateTime = AppSettings.GetInstance().LastUpdate;
      if (lastUpdateTime.HasValue)
        return AppSettings.GetInstance().LastUpdate.Value.ToString((IFormatProvider) CultureInfo.CurrentCulture);
      else
        return Localizer.GetText("F.Main.VirusProtection.NotUpdated");
    }
  }
}
