using App.Device;
using App.Platform;

namespace ActionHandlers
{
    internal class ScanController : EngineHolder, IRequestHandler
    {
        private IEngineSelector selector;

        public ScanController(IEngineSelector selector)
        {
            this.selector = selector;
        }

        public void Load()
        {
            switch (Dispatcher.GetInstance().GetProtectionState())
            {
                case ScanKind.Kind1:
                case ScanKind.Kind2:
                case ScanKind.Kind3:
                case ScanKind.Kind4:
                case ScanKind.Kind5:
                    selector.SetRealTimeEnabled(AppSettings.GetInstance().Sticky);
                    break;
                default:
                    selector.SetRealTimeEnabled(false);
                    break;
            }
            selector.SetRealTimeChecked(Dispatcher.GetInstance().IsRealTimeEnabled());
            if (LicenseState.IntegrityChecker.Enabled() && Dispatcher.GetInstance().GetProtectionState() == ScanKind.Kind0)
            {
                selector.SetUpdatesEnabled(AppSettings.GetInstance().Bookmarked);
            }
            else
            {
                selector.SetUpdatesEnabled(selector.GetRealTimeEnabled() && AppSettings.GetInstance().Bookmarked);
            }
            if (Dispatcher.GetInstance().UpdatesEnabled())
            {
                if (Dispatcher.GetInstance().RoamingUpdatesEnabled())
                    selector.SetSelectedMode(AutomaticUpdatesMode.All());
                else
                    selector.SetSelectedMode(AutomaticUpdatesMode.InHomeNetwork());

                return;
            }
            selector.SetSelectedMode(AutomaticUpdatesMode.Never());
        }

        public void Stop()
        {
            selector.Close();
        }

        public void Evaluate()
        {
            bool flag = false;
            AutomaticUpdatesMode mode = selector.GetSelectedMode();
            if (mode == AutomaticUpdatesMode.Never())
            {
                if (Dispatcher.GetInstance().UpdatesEnabled() || Dispatcher.GetInstance().RoamingUpdatesEnabled())
                {
                    flag = true;
                }
            }
            else
            {
                if (mode == AutomaticUpdatesMode.All())
                {
                    if (!Dispatcher.GetInstance().UpdatesEnabled() || !Dispatcher.GetInstance().RoamingUpdatesEnabled())
                    {
                        flag = true;
                    }
                }
                else
                {
                    if (mode == AutomaticUpdatesMode.InHomeNetwork())
                    {
                        if (!Dispatcher.GetInstance().UpdatesEnabled() || Dispatcher.GetInstance().RoamingUpdatesEnabled())
                        {
                            flag = true;
                        }
                    }
                }
            }
            if (Dispatcher.GetInstance().IsRealTimeEnabled() != selector.GetRealTimeChecked() || flag)
            {
                ScanKind kind = Dispatcher.GetInstance().GetProtectionState();
                if (LicenseState.IntegrityChecker.Enabled() && kind == ScanKind.Kind0)
                {
                    ApplySettings();
                }
                else
                {
                    bool apply;
                    switch (kind)
                    {
                        case ScanKind.Kind0:
                        case ScanKind.Kind6:
                        case ScanKind.Kind7:
                            apply = false;
                            break;
                        default:
                            apply = true;
                            break;
                    }
                    if (apply)
                    {
                        ApplySettings();
                    }
                }
            }
        }

        private void ApplySettings()
        {
            AppSettings settings = AppSettings.GetInstance();

            settings.Open();
            try
            {
                settings.Enabled = selector.GetRealTimeChecked();
                if (AppSettings.GetInstance().Bookmarked)
                {
                    if (selector.GetSelectedMode() == AutomaticUpdatesMode.All())
                    {
                        settings.Dirty = true;
                        settings.Selected = true;
                    }
                    else if (selector.GetSelectedMode() == AutomaticUpdatesMode.InHomeNetwork())
                    {
                        settings.Dirty = true;
                        settings.Selected = false;
                    }
                    else if (selector.GetSelectedMode() == AutomaticUpdatesMode.Never())
                    {
                        settings.Dirty = false;
                        settings.Selected = false;
                    }
                }
            }
            finally
            {
                settings.Close();
            }
        }
    }
}
