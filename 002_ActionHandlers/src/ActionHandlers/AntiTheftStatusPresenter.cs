/*
 * Builds the anti-theft status page. The presenter keeps its view, sets the view title, and on
 * each Refresh gathers six label/value rows, which it passes to the view in one ShowItems call.
 * Two rows are ON/OFF strings read from AppSettings flags. The other four come from a single
 * Dispatcher.GetLockInfo call, whose times and lock type become localized text, with localized
 * defaults when nothing is recorded. Close asks the view to close itself.
 */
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
  /// <summary>
  /// Holds no state besides the view, so every Refresh rebuilds the whole row list from current
  /// settings and dispatcher data.
  /// </summary>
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
      IList<StatusPanelItem> statusPanelItemList = new List<StatusPanelItem>();
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.RemoteLock"), AntiTheftStatusPresenter.getEnabledStatusString()));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.RemoteWipe"), AntiTheftStatusPresenter.getWipeStatusString()));
      string lastLockTimeStr;
      string lastLockTypeStr;
      string lastUnlockTimeStr;
      string previousUnlockTimeStr;
      // The four strings come back already localized and fall back to Never or LockTypeNone when
      // no lock data exists.
      AntiTheftStatusPresenter.getAntiTheftProperties(out lastLockTimeStr, out lastLockTypeStr, out lastUnlockTimeStr, out previousUnlockTimeStr);
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.LastLockTime"), lastLockTimeStr));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.LastLockType"), lastLockTypeStr));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.LastUnlock"), lastUnlockTimeStr));
      statusPanelItemList.Add(new StatusPanelItem(Localizer.GetText("F.Status.AntiTheft.PreviousUnLock"), previousUnlockTimeStr));
      this.m_view.ShowItems(statusPanelItemList);
    }

    /// <summary>
    /// Reads AppSettings.Compact on each call, so the row reflects the setting at refresh time, not
    /// at construction.
    /// </summary>
    private static string getEnabledStatusString()
    {
      string str = "";
      if (AppSettings.GetInstance().Compact)
        str = Localizer.GetText("F.Status.AntiTheft.ON");
      else
        str = Localizer.GetText("F.Status.AntiTheft.OFF");
      return str;
    }

    /// <summary>
    /// Same pattern as getEnabledStatusString, but driven by AppSettings.Rounded.
    /// </summary>
    private static string getWipeStatusString()
    {
      string str = "";
      if (AppSettings.GetInstance().Rounded)
        str = Localizer.GetText("F.Status.AntiTheft.ON");
      else
        str = Localizer.GetText("F.Status.AntiTheft.OFF");
      return str;
    }

    /// <summary>
    /// Every out string is first set to its localized default, so the caller gets usable text even
    /// when the method returns early.
    /// </summary>
    private static void getAntiTheftProperties(out string lastLockTimeStr, out string lastLockTypeStr, out string lastUnlockTimeStr, out string previousUnlockTimeStr)
    {
      lastLockTimeStr = Localizer.GetText("F.Status.AntiTheft.Never");
      lastLockTypeStr = Localizer.GetText("F.Status.AntiTheft.LockTypeNone");
      lastUnlockTimeStr = Localizer.GetText("F.Status.AntiTheft.Never");
      previousUnlockTimeStr = Localizer.GetText("F.Status.AntiTheft.Never");
      DateTime? lastLock = new DateTime?();
      ScanAction lockType = ScanAction.None;
      DateTime? lastUnlock = new DateTime?();
      DateTime? previousUnlock = new DateTime?();
      // A false result leaves all four defaults in place; with no lock history the rows read
      // Never, LockTypeNone, Never, Never.
      if (!Dispatcher.GetInstance().GetLockInfo(out lastLock, out lockType, out lastUnlock, out previousUnlock))
        return;
      if (lastLock.HasValue)
        lastLockTimeStr = lastLock.Value.ToString(CultureInfo.CurrentCulture);
      // Only Local and Remote replace the default; ScanAction.None or any other value keeps the
      // LockTypeNone text.
      switch (lockType)
      {
        case ScanAction.Local:
          lastLockTypeStr = Localizer.GetText("F.Status.AntiTheft.LockTypeLocal");
          break;
        case ScanAction.Remote:
          lastLockTypeStr = Localizer.GetText("F.Status.AntiTheft.LockTypeRemote");
          break;
      }
      if (lastUnlock.HasValue)
        lastUnlockTimeStr = lastUnlock.Value.ToString(CultureInfo.CurrentCulture);
      // Each time is checked separately, so a recorded lock with no unlock yet shows a real lock
      // time beside Never.
      if (!previousUnlock.HasValue)
        return;
      previousUnlockTimeStr = previousUnlock.Value.ToString(CultureInfo.CurrentCulture);
    }
  }
}
