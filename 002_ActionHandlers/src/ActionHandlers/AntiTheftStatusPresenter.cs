using App.Crypto;
using App.Device;
using App.Platform;
using JalviBex.Controls.MobileSecurity;
using System;
using System.Collections.Generic;
using System.Globalization;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
  internal class AntiTheftStatusPresenter : EngineHolder, ILifecycle
  {
    private IStatusPanelHost m_view;

    public AntiTheftStatusPresenter(IStatusPanelHost view)
    {
      this.m_view = view;
      view.Title = Localizer.GetText("F.Status.AntiTheft.Title");
    }

    public void Close()
    {
      this.m_view.CloseView();
    }

    public void Refresh()
    {
      IList<StatusPanelItem> statusPanelItemList = (IList<StatusPanelItem>) new List<StatusPanelItem>();
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.RemoteLock"), AntiTheftStatusPresenter.getEnabledStatusString()));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.RemoteWipe"), AntiTheftStatusPresenter.getWipeStatusString()));
      string str1;
      string str2;
      string lastSecureLockTimeStr;
      string str3;
      AntiTheftStatusPresenter.getAntiTheftProperties(out str1, out str2, out lastSecureLockTimeStr, out str3);
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.LastLockTime"), str1));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.LastLockType"), str2));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.LastUnlock"), lastSecureLockTimeStr));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.PreviousUnLock"), str3));
      this.m_view.ShowItems(statusPanelItemList);
    }

    private static string getEnabledStatusString()
    {
      string str = "";
      if (AppSettings.GetInstance().Compact)
        str = Localizer.GetText("F.Status.AntiTheft.ON");
      else
        str = Localizer.GetText("F.Status.AntiTheft.OFF");
      return str;
    }

    private static string getWipeStatusString()
    {
      string str = "";
      if (AppSettings.GetInstance().Rounded)
        str = Localizer.GetText("F.Status.AntiTheft.ON");
      else
        str = Localizer.GetText("F.Status.AntiTheft.OFF");
      return str;
    }

    private static void getAntiTheftProperties(out string lastLockTimeStr, out string lastLockTypeStr, out string lastSecureLockTimeStr, out string lastNonSecureLockTimeStr)
    {
      lastLockTimeStr = Localizer.GetText("F.Status.AntiTheft.Never");
      lastLockTypeStr = Localizer.GetText("F.Status.AntiTheft.LockTypeNone");
      lastSecureLockTimeStr = Localizer.GetText("F.Status.AntiTheft.Never");
      lastNonSecureLockTimeStr = Localizer.GetText("F.Status.AntiTheft.Never");
      DateTime? nullable1 = new DateTime?();
      ScanAction lockType = ScanAction.None;
      DateTime? nullable2 = new DateTime?();
      DateTime? nullable3 = new DateTime?();
      if (!Dispatcher.GetInstance().GetLockInfo(out nullable1, out lockType, out nullable2, out nullable3))
        return;
      if (nullable1.HasValue)
        lastLockTimeStr = nullable1.Value.ToString((IFormatProvider) CultureInfo.CurrentCulture);
      switch (lockType)
      {
        case ScanAction.Local:
          lastLockTypeStr = Localizer.GetText("F.Status.AntiTheft.LockTypeLocal");
          break;
        case ScanAction.Remote:
          lastLockTypeStr = Localizer.GetText("F.Status.AntiTheft.LockTypeRemote");
          break;
      }
      if (nullable2.HasValue)
        lastSecureLockTimeStr = nullable2.Value.ToString((IFormatProvider) CultureInfo.CurrentCulture);
      if (!nullable3.HasValue)
        return;
      lastNonSecureLockTimeStr = nullable3.Value.ToString((IFormatProvider) CultureInfo.CurrentCulture);
    }
  }
}
