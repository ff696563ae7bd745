/*
 * Keeps a status view in step with the protection engine. The constructor subscribes five stored
 * handlers to settings, engine and monitor events, and each handler recomputes part of the display
 * and pushes it to the view until DetachHandlers sets detached. RefreshView is the shared full
 * repaint: it builds the status level and three captions with the static helpers, sets
 * per-category enable flags and scan modes, then calls view.RefreshStatus(). HandleAction turns a tapped
 * category into a feature form, a purchase dialog, a view prompt or a confirmed link. Dispose must
 * run so that the same delegate instances are removed from the singletons that still hold them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using App.Device;
using App.Platform;
using App.Shell;
using JalviBex.Mobile.AntiVirus;
using Model;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
    internal partial class ProtectionStatusPresenter : EngineHolder, IVirusSignatureLoader, IDisposable
    {
        /// <summary>
        /// The only place results go; it is set once in the constructor and every handler and
        /// refresh path writes to it.
        /// </summary>
        private IConfigurationView view;
        private bool disposed;
        /// <summary>
        /// Set at the start of DetachHandlers so handlers still being invoked after disposal return
        /// without touching the view.
        /// </summary>
        private bool detached;
        /// <summary>
        /// Delegates are kept in fields so DetachHandlers removes exactly the instances the
        /// constructor added.
        /// </summary>
        private System.EventHandler settingsHandler;
        private System.EventHandler engineHandler;
        /// <summary>
        /// One delegate is attached to two events on EngineHolder.GetEngine().GetResourceGuard(), through B and A,
        /// and is removed from both through b and a.
        /// </summary>
        private System.EventHandler engineStateHandler;
        private System.EventHandler licenseHandler;
        private System.EventHandler updateHandler;

        public ProtectionStatusPresenter(IConfigurationView view)
        {
            this.view = view;
            settingsHandler = new EventHandler(SSEapi_OnStarted);
            engineHandler = new EventHandler(SSEapi_ValueChanged);
            engineStateHandler = new EventHandler(PackageManager_NotificationCountChanged);
            licenseHandler = new EventHandler(IsInitialized_Changed);
            updateHandler = new EventHandler(PackageManager_SubscriptionStatusUpdated);

            // EngineHolder.GetEngine() must return an instance at construction, because these
            // calls dereference it without a check.
            AppSettings.GetInstance().AddChanged(settingsHandler);
            EngineHolder.GetEngine().AddStatusChanged(engineHandler);
            EngineHolder.GetEngine().GetResourceGuard().AddItemsChanged(engineStateHandler);
            EngineHolder.GetEngine().GetResourceGuard().AddRefreshed(engineStateHandler);
            ProtectionMonitor.GetInstance().AddLicenseChanged(licenseHandler);
            ProtectionMonitor.GetInstance().AddUpdateFinished(updateHandler);
        }

        /// <summary>
        /// Update finished: does a full repaint, so RefreshView's engine and view.IsActive() gates apply.
        /// </summary>
        private void PackageManager_SubscriptionStatusUpdated(object sender, EventArgs e)
        {
            if (!detached)
            {
                this.RefreshView();
            }
        }

        /// <summary>
        /// License changed: repaints the status level, all three captions and the scan modes, but
        /// leaves the per-category enable flags alone. Unlike RefreshView, it does not check
        /// view.IsActive() or the engine for null.
        /// </summary>
        private void IsInitialized_Changed(object sender, EventArgs e)
        {
            if (!detached)
            {
                view.SetScanDepth(GetStatusLevel());
                view.SetProtectionStyle(GetStatusCaption());
                view.SetUpdateStyle(GetUpdateCaption());
                view.SetSubscriptionStyle(GetSubscriptionCaption());
                UpdateScanModes();
                view.RefreshStatus();
            }
        }

        /// <summary>
        /// Engine state change: only the status level and the status caption can depend on it here,
        /// so only those two are refreshed before view.RefreshStatus().
        /// </summary>
        private void PackageManager_NotificationCountChanged(object sender, EventArgs e)
        {
            if (!detached)
            {
                view.SetScanDepth(GetStatusLevel());
                view.SetProtectionStyle(GetStatusCaption());
                view.RefreshStatus();
            }
        }

        private void SSEapi_ValueChanged(object sender, EventArgs e)
        {
            if (!detached)
            {
                // Forwards the engine's current m() value straight to view.B.
                view.SetControlsEnabled(EngineHolder.GetEngine().HasActiveLicense());
            }
        }

        /// <summary>
        /// Settings changed: takes the full RefreshView path, since thresholds read from
        /// AppSettings feed the level, captions and scan modes.
        /// </summary>
        private void SSEapi_OnStarted(object sender, EventArgs e)
        {
                if (!detached)
                {
                    this.RefreshView();
                }
        }

        /// <summary>
        /// Sends view.E a value from LicenseState, then gives view.h the eight categories in a
        /// fixed order (A, a, B, b, C, c, D, d). The view receives them in that order.
        /// </summary>
        public void Load()
        {
            view.SetShowEnabledBy(LicenseState.TextGroupE.Dirty());
            IList<ThreatCategory> items;
            List<ThreatCategory> list = new List<ThreatCategory>();
            list.Add(ThreatCategory.A);
            list.Add(ThreatCategory.a);
            list.Add(ThreatCategory.B);
            list.Add(ThreatCategory.b);
            list.Add(ThreatCategory.C);
            list.Add(ThreatCategory.c);
            list.Add(ThreatCategory.D);
            list.Add(ThreatCategory.d);
            items = list;
            this.view.Initialize(items);
        }

        public void RefreshView()
        {
            // Both conditions must hold or nothing is repainted. The order of the calls below
            // matters only in that view.RefreshStatus() comes last, after every value has been pushed.
            if (EngineHolder.GetEngine() != null && view.IsActive())
            {
                this.view.SetScanDepth(GetStatusLevel());
                this.view.SetProtectionStyle(GetStatusCaption());
                this.view.SetUpdateStyle(GetUpdateCaption());
                this.view.SetSubscriptionStyle(GetSubscriptionCaption());
                UpdateActionStates();
                UpdateScanModes();
                view.RefreshStatus();
            }
        }

        /// <summary>
        /// When the state from Dispatcher.GetInstance().IsProtectionActive() is ScanKind.g, view.g is given ThreatCategory.D before the
        /// normal repaint.
        /// </summary>
        public void CheckSubscriptionState()
        {
            ScanKind gC = Dispatcher.GetInstance().GetProtectionState();
            if (gC == ScanKind.g)
                view.SelectItem(ThreatCategory.D);

            this.RefreshView();
        }

        public void HandleAction(ThreatCategory buyButton, bool isSubscribeSelected)
        {
            // flag comes from IntegrityChecker.Visible() and gates the purchase dialogs. flag1
            // comes from Count() and gates the ScanKind.g handling and case c.
            bool flag = LicenseState.IntegrityChecker.Visible();
            bool flag1 = LicenseState.IntegrityChecker.Enabled();
            
            // When Dispatcher.IsAvailable() is false, no tap is handled at all.
            if (Dispatcher.IsAvailable())
            {
                // This pre-step runs only for non-subscribe taps. In state ScanKind.D, every
                // category collapses to n(true) and the switch is skipped.
                if (!isSubscribeSelected)
                {
                    ScanKind gC = Dispatcher.GetInstance().GetProtectionState();
                    if (gC == ScanKind.D)
                    {
                        EngineHolder.GetEngine().StartProtection(true);
                        return;
                    }
                    // In state ScanKind.g, with flag false and flag1 true, two calls with
                    // ExitCode.p are made and control then continues into the switch for the
                    // tapped category.
                    if (!flag && gC == ScanKind.g)
                    {
                        if (flag1)
                        {
                            Dispatcher.GetInstance().Add(ExitCode.p, null);
                            Dispatcher.GetInstance().Disable(new ExitCode[] { ExitCode.p });
                        }
                    }
                }
                switch (buyButton)
                {
                    // Cases A, a and b share one pattern. With subscribe selected they open the
                    // matching feature. Otherwise, when flag is true, they show the purchase
                    // dialog. Otherwise they do nothing.
                    case ThreatCategory.A:
                        if (isSubscribeSelected)
                        {
                            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.a, null);
                            return;
                        }
                        else if (flag)
                        {
                            IAlertDialogHost dialogHost = EngineHolder.GetEngine().GetSession();
                            object[] dialogArgs = new object[4];
                            // The four dialog arguments are the message, the button set and the
                            // two button labels. The message fills the localized format from
                            // Localizer.Culture with the feature's info text and the stored short
                            // application name.
                            dialogArgs[0] = string.Format(Localizer.Culture, Localizer.GetText("F.Main.VirusProtectionInfo"), EngineHolder.GetEngine().GetSession().Storage.GetString("ShortApplicationName"));
                            dialogArgs[1] = AboutView.DialogButtons.YesNo;
                            dialogArgs[2] = Localizer.GetText("B.Buy");
                            dialogArgs[3] = Localizer.GetText("B.Cancel");
                            // The dialog reports back through OnPurchaseDialogClosed, which acts
                            // only on a Yes answer.
                            dialogHost.OpenForm(ProtectionFeature.PurchaseInfo, dialogArgs, new EventHandler(OnPurchaseDialogClosed));
                            return;
                        }
                        else
                        {
                            return;
                        }
                    case ThreatCategory.a:
                        if (isSubscribeSelected)
                        {
                            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.b, null);
                            return;
                        }
                        else if (flag)
                        {
                            IAlertDialogHost dialogHost = EngineHolder.GetEngine().GetSession();
                            object[] dialogArgs = new object[4];
                            dialogArgs[0] = string.Format(Localizer.Culture, Localizer.GetText("F.Main.FirewallInfo"), EngineHolder.GetEngine().GetSession().Storage.GetString("ShortApplicationName"));
                            dialogArgs[1] = AboutView.DialogButtons.YesNo;
                            dialogArgs[2] = Localizer.GetText("B.Buy");
                            dialogArgs[3] = Localizer.GetText("B.Cancel");
                            dialogHost.OpenForm(ProtectionFeature.PurchaseInfo, dialogArgs, new EventHandler(OnPurchaseDialogClosed));
                            return;
                        }
                        else
                        {
                            return;
                        }
                    // Case B ignores isSubscribeSelected. It opens ProtectionFeature.c when
                    // Dispatcher.GetInstance().IsProtectionActive() is true; otherwise it asks the view through view.ShowAntiTheftNotSupported().
                    case ThreatCategory.B:
                        if (Dispatcher.GetInstance().IsProtectionActive())
                        {
                            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.c, null);
                            return;
                        }
                        else
                        {
                            view.ShowAntiTheftNotSupported();
                            return;
                        }
                    case ThreatCategory.b:
                        // When Dispatcher.GetInstance().IsBrowsingProtectionSupported() is false, view.ShowAntiTheftSettingsNotSupported() runs before the subscribe check, so
                        // neither the feature nor the dialog is reached.
                        if (!Dispatcher.GetInstance().IsBrowsingProtectionSupported())
                        {
                            view.ShowAntiTheftSettingsNotSupported();
                            return;
                        }
                        else if (isSubscribeSelected)
                        {
                            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.M, null);
                            return;
                        }
                        else if (flag)
                        {
                            IAlertDialogHost dialogHost = EngineHolder.GetEngine().GetSession();
                            object[] dialogArgs = new object[4];
                            dialogArgs[0] = string.Format(Localizer.Culture, Localizer.GetText("F.Main.BrowsingProtectionInfo"), EngineHolder.GetEngine().GetSession().Storage.GetString("ShortApplicationName"));
                            dialogArgs[1] = AboutView.DialogButtons.YesNo;
                            dialogArgs[2] = Localizer.GetText("B.Buy");
                            dialogArgs[3] = Localizer.GetText("B.Cancel");
                            dialogHost.OpenForm(ProtectionFeature.PurchaseInfo, dialogArgs, new EventHandler(OnPurchaseDialogClosed));
                            return;
                        }
                        else
                        {
                            return;
                        }
                    case ThreatCategory.c:
                        // In state ScanKind.A with flag1 true, case c opens the same
                        // ProtectionFeature.c as case B, whatever isSubscribeSelected is.
                        // Otherwise only a subscribe tap opens ProtectionFeature.G.
                        if (Dispatcher.GetInstance().GetProtectionState() == ScanKind.A && flag1)
                        {
                            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.c, null);
                            return;
                        }
                        if (!isSubscribeSelected)
                        {
                            return;
                        }
                        else
                        {
                            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.G, null);
                            return;
                        }
                    case ThreatCategory.D:
                        // Case D makes the same engine call k() that a Yes in the purchase dialog
                        // makes.
                        EngineHolder.GetEngine().StartBackgroundScan();
                        return;
                    case ThreatCategory.d:
                        // The message box defaults to Yes (Button1). Only a Yes opens the link,
                        // whose text comes from a localized key resolved against the engine's
                        // storage.
                        if (MessageBox.Show(Localizer.GetText("M.ConfirmConnection"), Localizer.GetText("M.ConfirmConnection.Caption"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            OpenLink(EngineHolder.GetEngine().GetSession().Storage.GetString("F.Main.Carousel.LearnMore.Link") ?? Localizer.GetText("F.Main.Carousel.LearnMore.Link"));
                            return;
                        }
                        else {
                            return;
                        }
                }
            }
        }

        private void OnPurchaseDialogClosed(object sender, EventArgs e)
        {
            // The sender is cast to JalviBex.Mobile.AntiVirus.D to read its DialogResult. Any
            // answer other than Yes does nothing.
            if ((sender as JalviBex.Mobile.AntiVirus.MessageDialog).DialogResult == DialogResult.Yes)
            {
                EngineHolder.GetEngine().StartBackgroundScan();
            }
        }

        /// <summary>
        /// Categories C, D, d, B and b each map to one flag. A, a and c fall to the default and
        /// always report true.
        /// </summary>
        public bool IsActionEnabled(ThreatCategory category)
        {
            ThreatCategory selected = category;
            switch (selected)
            {
                case ThreatCategory.C:
                    {
                        return LicenseState.FlagD.Hidden();
                    }
                case ThreatCategory.D:
                    {
                        return AppSettings.GetInstance().Exported;
                    }
                case ThreatCategory.d:
                    {
                        return LicenseState.FlagLowerD.Frozen();
                    }
                case ThreatCategory.B:
                    {
                        return LicenseState.FlagC.Ready();
                    }
                case ThreatCategory.b:
                    {
                        return LicenseState.FlagLower.Locked();
                    }
                default:
                    {
                        return true;
                    }
            }
        }

        public void RunDeviceCommand()
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.i, null);
        }

        public void EnableProtection()
        {
            EngineHolder.GetEngine().StartProtection(true);
        }

        public void RequestSync()
        {
            EngineHolder.GetEngine().IsMonitoring();
        }

        public void RunSecondaryCommand()
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.d, null);
        }

        /// <summary>
        /// Calls F(true) only when G() returns true, and returns that same outcome to the caller.
        /// </summary>
        public bool TryEnableDeviceProtection()
        {
            if (EngineHolder.GetEngine().IsSessionRunning())
            {
                EngineHolder.GetEngine().Shutdown(true);
                return true;
            }
            else {
                return false;
            }
        }

        public void Dispose()
        {
            // Passing true is what makes DetachHandlers remove the subscriptions; this is the only
            // call that does so.
            DetachHandlers(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed guard makes repeated calls harmless. With disposing false, only detached is
        /// set and every subscription stays in place.
        /// </summary>
        protected void DetachHandlers(bool disposing)
        {
            if (!disposed)
            {
                detached = true;
                if (disposing)
                {
                    // Each removal mirrors an addition in the constructor and uses the same stored
                    // delegate. The engine-state delegate is removed from both events it was added
                    // to.
                    AppSettings.GetInstance().RemoveChanged(settingsHandler);
                    EngineHolder.GetEngine().RemoveStatusChanged(engineHandler);
                    EngineHolder.GetEngine().GetResourceGuard().RemoveItemsChanged(engineStateHandler);
                    EngineHolder.GetEngine().GetResourceGuard().RemoveRefreshed(engineStateHandler);
                    ProtectionMonitor.GetInstance().RemoveLicenseChanged(licenseHandler);
                    ProtectionMonitor.GetInstance().RemoveUpdateFinished(updateHandler);
                }
                this.disposed = true;
            }
        }

        private static ScanDepth GetStatusLevel()
        {
            // Starts at ScanDepth.A and is lowered only when a condition below matches, so A is
            // the result when nothing is wrong.
            ScanDepth gY = ScanDepth.A;
            uint num;
            // num is filled through the out parameter and compared against AppSettings thresholds
            // B() and b().
            Dispatcher.GetInstance().GetUpdateLevel(out num);
            ScanKind gC = Dispatcher.GetInstance().GetProtectionState();
            bool flag = LicenseState.IntegrityChecker.Enabled() || LicenseState.IntegrityChecker.Visible();
            int num1 = EngineHolder.GetEngine().GetResourceGuard().GetItemCount();
            bool flag1 = (!Dispatcher.IsAvailable() ? false : Dispatcher.GetInstance().IsUpToDate());
            // The first branch covers no Dispatcher.IsAvailable(), E() false, and states D and g. Here the result is
            // ScanDepth.B unless flag is set in state g. In that case it is ScanDepth.a when none
            // of the four AppSettings checks holds, and ScanDepth.A otherwise.
            if (!Dispatcher.IsAvailable() || !Dispatcher.GetInstance().IsRealTimeEnabled() || gC == ScanKind.D || gC == ScanKind.g)
            {
                if (!flag || gC != ScanKind.g)
                {
                    gY = ScanDepth.B;
                }
                else
                {
                    AppSettings modeFullUpdateThreshold = AppSettings.GetInstance();
                    if (!(modeFullUpdateThreshold.Compact || modeFullUpdateThreshold.Rounded) && !modeFullUpdateThreshold.Shadowed && !modeFullUpdateThreshold.Muted)
                    {
                        gY = ScanDepth.a;
                    }
                }
            }
            else
            {
                // TimeSpan.Days truncates and Math.Max floors the result at 0. For example, a
                // stored value 36 hours ahead gives days 1, and one already past gives 0.
                int days = Math.Max((AppSettings.GetInstance().LastSync.Value - DateTime.Now).Days, 0);
                // Failing the first set of thresholds, or having fewer days than AppSettings a(),
                // gives ScanDepth.a directly.
                if (num > AppSettings.GetInstance().PageCount || AppSettings.GetInstance().Hidden || AppSettings.GetInstance().Locked || days < AppSettings.GetInstance().Rank)
                {
                    gY = ScanDepth.a;
                }
                else if (EngineHolder.GetEngine().GetResourceGuard().GetUnresolvedCount() > 0 || (Dispatcher.GetInstance().GetFirewallLevel() == ProtectionLevel.AllowAll() && LicenseState.TextGroupE.TextGroupB.TextFlagAh.Exported()) || (!Dispatcher.GetInstance().IsProtectionActive() || num > AppSettings.GetInstance().PageSize || days < AppSettings.GetInstance().Timeout || num1 > 0 || AppSettings.GetInstance().Enabled && !flag1 || LicenseState.FlagLower.Locked() && Dispatcher.GetInstance().IsBrowsingProtectionSupported() && !Dispatcher.GetInstance().IsBrowsingProtectionEnabled()))
                {
                    gY = ScanDepth.a;
                }
            }
            return gY;
        }

        private static ThemeStyle GetStatusCaption()
        {
            // Every caption built here uses a black tint; only the text varies.
            ThemeStyle fd1 = new ThemeStyle();
            fd1.SetTint(System.Drawing.Color.Black);
            if (Dispatcher.IsAvailable())
            {
                bool flag = LicenseState.IntegrityChecker.Enabled() || LicenseState.IntegrityChecker.Visible();
                ScanKind gC = Dispatcher.GetInstance().GetProtectionState();
                AppSettings modeFullUpdateThreshold = AppSettings.GetInstance();
                // In states other than D and g, three "off" conditions are computed. All three
                // true gives the combined not-protected text. Otherwise the first true one wins,
                // in the order virus, firewall, browsing.
                if (gC != ScanKind.D && gC != ScanKind.g)
                {
                    bool firewallOff = Dispatcher.GetInstance().GetFirewallLevel() == ProtectionLevel.AllowAll() && LicenseState.TextGroupE.TextGroupB.TextFlagAh.Exported();
                    bool virusOff = !Dispatcher.GetInstance().IsRealTimeEnabled() || !Dispatcher.GetInstance().IsProtectionActive();
                    bool browsingOff = LicenseState.FlagLower.Locked() && Dispatcher.GetInstance().IsBrowsingProtectionSupported() && !Dispatcher.GetInstance().IsBrowsingProtectionEnabled();
                    if (firewallOff && virusOff && browsingOff)
                    {
                        fd1.SetCaption(Localizer.GetText("F.Main.DeviceIsNotProtected"));
                    }
                    else if (virusOff)
                    {
                        fd1.SetCaption(Localizer.GetText("F.Main.VirusProtectionDisabled"));
                    }
                    else if (firewallOff)
                    {
                        fd1.SetCaption(Localizer.GetText("F.Main.FirewallDisabled"));
                    }
                    else if (browsingOff)
                    {
                        fd1.SetCaption(Localizer.GetText("F.Main.BrowsingProtectionDisabled"));
                    }
                    else
                    {
                        fd1.SetCaption(Localizer.GetText("F.Main.DeviceIsProtected"));
                    }
                }
                else if (gC == ScanKind.g)
                {
                    if (flag)
                    {
                        if (modeFullUpdateThreshold.Compact || modeFullUpdateThreshold.Rounded || modeFullUpdateThreshold.Shadowed)
                        {
                            fd1.SetCaption(Localizer.GetText("F.Main.AntiTheftEnabled"));
                        }
                        else
                        {
                            fd1.SetCaption(Localizer.GetText("F.Main.AntiTheftNotConfigured"));
                        }
                    }
                }

            }
            // For state D, and for state g without flag, no SetCaption runs above, so this check
            // supplies the not-protected text.
            if (fd1.GetCaption() == null)
            {
                fd1.SetCaption(Localizer.GetText("F.Main.DeviceIsNotProtected"));
            }
            return fd1;
        }

        private static ThemeStyle GetUpdateCaption()
        {
            ThemeStyle fd1 = new ThemeStyle();
            fd1.SetTint(System.Drawing.Color.Black);
            uint num;
            Level level = Dispatcher.GetInstance().GetUpdateLevel(out num);
            // Level.a yields the "updated never" wording. Any other level shows the stored date in
            // the current culture's short date pattern, or a not-updated text when no date is
            // stored.
            if (level != Level.a)
            {
                DateTime value = System.DateTime.Now;
                if (AppSettings.GetInstance().LastUpdate.HasValue)
                {
                    value = AppSettings.GetInstance().LastUpdate.Value;
                    fd1.SetCaption(string.Format(Localizer.Culture, Localizer.GetText("F.Main.UpdatedX"), value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture)));
                }
                else
                {
                    fd1.SetCaption(Localizer.GetText("F.Main.VirusProtection.NotUpdated"));
                }
            }
            else
            {
                fd1.SetCaption(string.Format(Localizer.Culture, Localizer.GetText("F.Main.UpdatedX"), Localizer.GetText("F.Main.UpdatedNever")));
            }
            return fd1;
        }

        private static ThemeStyle GetSubscriptionCaption()
        {
            ThemeStyle fd1 = new ThemeStyle();
            fd1.SetTint(System.Drawing.Color.Black);
            ScanKind gC = Dispatcher.GetInstance().GetProtectionState();
            bool flag = LicenseState.IntegrityChecker.Visible();
            // State D always reads as not activated, and state g reads anti-theft-only or expired
            // depending on IntegrityChecker.Visible(). Only the remaining states look at the
            // remaining days.
            if (gC == ScanKind.D)
            {
                fd1.SetCaption(Localizer.GetText("F.Main.NotActivated"));
            }
            else if (gC != ScanKind.g)
            {
                int days = Math.Max((AppSettings.GetInstance().LastSync.Value - System.DateTime.Now).Days, 0);
                // More than 3650 days, state b, or the Active() flag all show plain "Valid". For
                // example, 4000 days left shows no date.
                if (gC == ScanKind.b || LicenseState.IntegrityChecker.FlagAccessorAe.Active() || days > 3650)
                {
                    fd1.SetCaption(Localizer.GetText("F.Main.Valid"));
                }
                else if (days <= 365)
                {
                    fd1.SetCaption(string.Format(CultureInfo.InvariantCulture, Localizer.GetText("F.Main.SubscribedXDaysLeft"), days));
                }
                else
                {
                    // From 366 to 3650 days, the date shown is today plus the truncated day count.
                    // For example, 400 days gives today's date moved 400 days ahead.
                    DateTime value = System.DateTime.Now;
                    value = value.AddDays((double)days);
                    fd1.SetCaption(string.Format(Localizer.Culture, Localizer.GetText("F.Main.ValidUntil"), value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture)));
                }
            }
            else if (flag)
            {
                fd1.SetCaption(Localizer.GetText("F.Main.AntiTheftOnly"));
            }
            else
            {
                fd1.SetCaption(Localizer.GetText("F.Main.Expired"));
            }
            return fd1;
        }

        private void UpdateActionStates()
        {
            // flag is false only in state ScanKind.A, and flag1 is false only in state ScanKind.D.
            // When Dispatcher.IsAvailable() is false, both end up false and every category below is disabled.
            bool flag = true;
            bool flag1 = false;
            
        if (!Dispatcher.IsAvailable())
            {
                flag = false;
            }
            else
            {
                flag = !(Dispatcher.GetInstance().GetProtectionState() == ScanKind.A);
                flag1 = !(Dispatcher.GetInstance().GetProtectionState() == ScanKind.D);
            }
            
            // Most categories need both flags. For example, in state ScanKind.A, A, a, b and C are
            // disabled while D stays enabled.
            view.SetItemEnabled(ThreatCategory.A, (!flag1 ? false : flag));
            view.SetItemEnabled(ThreatCategory.a, (!flag1 ? false : flag));
            bool flag2 = LicenseState.IntegrityChecker.Enabled() || LicenseState.IntegrityChecker.Visible();
            // When Count() or Visible() is true, B and c need only flag1, so in state ScanKind.A
            // they stay enabled alongside D.
            if (flag2)
            {
                view.SetItemEnabled(ThreatCategory.B, flag1);
                view.SetItemEnabled(ThreatCategory.c, flag1);
            }
            else
            {
                view.SetItemEnabled(ThreatCategory.B, (!flag1 ? false : flag));
                view.SetItemEnabled(ThreatCategory.c, (!flag1 ? false : flag));
            }
            view.SetItemEnabled(ThreatCategory.b, (!flag1 ? false : flag));
            view.SetItemEnabled(ThreatCategory.C, (!flag1 ? false : flag));
            // D depends only on flag1. ThreatCategory.d is never passed to view.H here, so its
            // enable state is left as it was.
            view.SetItemEnabled(ThreatCategory.D, flag1);
        }

        private void UpdateScanModes()
        {
            // flag is true only when Dispatcher.IsAvailable() holds and the state is not ScanKind.D.
            bool flag = (!Dispatcher.IsAvailable() ? false : !(Dispatcher.GetInstance().GetProtectionState() == ScanKind.D));
            bool flag1 = LicenseState.IntegrityChecker.Visible();
            // When flag is false, view.e gets ScanMode.a and F(true). view.f gets B when Visible()
            // is true and b otherwise, and G is always set to false.
            if (!flag)
            {
                this.view.SetPrimaryAction(ScanMode.a);
                this.view.SetPrimaryActionEnabled(true);
                if (!flag1)
                {
                    this.view.SetSecondaryAction(ScanMode.b);
                    this.view.SetSecondaryActionEnabled(false);
                    return;
                }
                else
                {
                    this.view.SetSecondaryAction(ScanMode.B);
                    this.view.SetSecondaryActionEnabled(false);
                    return;
                }
            }
            else {
                ScanKind eStatus = Dispatcher.GetInstance().GetProtectionState();
                uint num;
                Dispatcher.GetInstance().GetUpdateLevel(out num);
                // When Visible() is true, view.e gets B and view.f gets b. G is true only when E()
                // holds and the state is not ScanKind.A.
                if (flag1)
                {
                    this.view.SetPrimaryAction(ScanMode.B);
                    this.view.SetPrimaryActionEnabled(true);
                    this.view.SetSecondaryAction(ScanMode.b);
                    this.view.SetSecondaryActionEnabled((!Dispatcher.GetInstance().IsRealTimeEnabled() ? false : !(eStatus == ScanKind.A)));
                    return;
                }
                else if (num <= AppSettings.GetInstance().PageSize && !AppSettings.GetInstance().Hidden && !AppSettings.GetInstance().Locked)
                {
                    this.view.SetPrimaryAction(ScanMode.b);
                    this.view.SetPrimaryActionEnabled((!Dispatcher.GetInstance().IsRealTimeEnabled() ? false : !(eStatus == ScanKind.A)));
                    this.view.SetSecondaryAction(ScanMode.B);
                    this.view.SetSecondaryActionEnabled(true);
                    return;
                }
                else
                {
                    // Any other active case falls back to the same assignments as the Visible()
                    // branch above.
                    this.view.SetPrimaryAction(ScanMode.B);
                    this.view.SetPrimaryActionEnabled(true);
                    this.view.SetSecondaryAction(ScanMode.b);
                    this.view.SetSecondaryActionEnabled((!Dispatcher.GetInstance().IsRealTimeEnabled() ? false : !(eStatus == ScanKind.A)));
                    return;
                }
            }

        }
    }
}
