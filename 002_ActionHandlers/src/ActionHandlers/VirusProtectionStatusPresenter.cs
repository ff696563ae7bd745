using App.Device;
using App.Platform;
using JalviBex.Controls.MobileSecurity;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ActionHandlers
{
  public class VirusProtectionStatusPresenter : EngineHolder, ILifecycle
  {
    private IStatusPanelHost m_view;

    public VirusProtectionStatusPresenter(IStatusPanelHost view)
    {
      this.m_view = view;
      view.Title = Localizer.A("F.Status.VirusProtection.Title");
    }

    public void GetEngine()
    {
      this.m_view.B();
    }

    public void Refresh()
    {
      IList<StatusPanelItem> statusPanelItemList = (IList<StatusPanelItem>) new List<StatusPanelItem>();
      IList<StatusPanelItem> statusPanelItems = statusPanelItemList;
      string key = Localizer.A("F.Status.VirusProtection.InfectedFiles");
      CultureInfo culture = Localizer.A();
      string str = Localizer.A("F.Status.VirusProtection.FileCount");
      object[] objArray = new object[1]{ (object) this.getInfectedFilesCount() };
      string format = string.Format((IFormatProvider) culture, str, objArray);
      statusPanelItems.Add(new StatusPanelItem(key, format));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.A("F.Status.VirusProtection.VirusProtection"), this.getUpdateStatus()));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.A("F.Status.VirusProtection.LastUpdated"), this.getLastUpdateTime()));
      this.m_view.ShowItems(statusPanelItemList);
    }

    private string getInfectedFilesCount()
    {
      return EngineHolder.GetEngine().b().E().ToString((IFormatProvider) CultureInfo.CurrentUICulture);
    }

    private string getUpdateStatus()
    {
      if (RuleStore.A().E() && RuleStore.A().A())
        return Localizer.A("F.Status.VirusProtection.RealTimeProtectionOn");
      return Localizer.A("F.Status.VirusProtection.RealTimeProtectionOff");
    }

    private string getLastUpdateTime()
    {
      DateTime? lastUpdateTime = AppSettings.bab().a();
      if (lastUpdateTime.HasValue)
        return AppSettings.bab().a().Value.ToString((IFormatProvider) CultureInfo.CurrentCulture);
      else
        return Localizer.A("F.Main.VirusProtection.NotUpdated");
    }
  }
}
