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

        public void GetEngine()
        {
            switch (DeviceSettings.Instance().Kind())
            {
                case ScanKind.Kind1:
                case ScanKind.Kind2:
                case ScanKind.Kind3:
                case ScanKind.Kind4:
                case ScanKind.Kind5:
                    selector.SetRealTimeEnabled(AppSettings.Instance().RealTimeSupported());
                    break;
                default:
                    selector.SetRealTimeEnabled(false);
                    break;
            }
            selector.SetRealTimeChecked(DeviceSettings.Instance().RealTimeEnabled());
            if (LicenseState.IntegrityChecker.IsActive() && DeviceSettings.Instance().Kind() == ScanKind.Kind0)
            {
                selector.SetUpdatesEnabled(AppSettings.Instance().UpdatesSupported());
            }
            else
            {
                selector.SetUpdatesEnabled(selector.GetRealTimeEnabled() && AppSettings.Instance().UpdatesSupported());
            }
            if (DeviceSettings.Instance().UpdatesEnabled())
            {
                if (DeviceSettings.Instance().RoamingUpdatesEnabled())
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
                if (DeviceSettings.Instance().UpdatesEnabled() || DeviceSettings.Instance().RoamingUpdatesEnabled())
                {
                    flag = true;
                }
            }
            else
            {
                if (mode == AutomaticUpdatesMode.All())
                {
                    if (!DeviceSettings.Instance().UpdatesEnabled() || !DeviceSettings.Instance().RoamingUpdatesEnabled())
                    {
                        flag = true;
                    }
                }
                else
                {
                    if (mode == AutomaticUpdatesMode.InHomeNetwork())
                    {
                        if (!DeviceSettings.Instance().UpdatesEnabled() || DeviceSettings.Instance().RoamingUpdatesEnabled())
                        {
                            flag = true;
                        }
                    }
                }
            }
            if (DeviceSettings.Instance().RealTimeEnabled() != selector.GetRealTimeChecked() || flag)
            {
                ScanKind kind = DeviceSettings.Instance().Kind();
                if (LicenseState.IntegrityChecker.IsActive() && kind == ScanKind.Kind0)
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
            AppSettings settings = AppSettings.Instance();

            settings.BeginUpdate();
            try
            {
                settings.SetRealTimeScan(selector.GetRealTimeChecked());
                if (AppSettings.Instance().UpdatesSupported())
                {
                    if (selector.GetSelectedMode() == AutomaticUpdatesMode.All())
                    {
                        settings.SetAutoUpdates(true);
                        settings.SetRoamingUpdates(true);
                    }
                    else if (selector.GetSelectedMode() == AutomaticUpdatesMode.InHomeNetwork())
                    {
                        settings.SetAutoUpdates(true);
                        settings.SetRoamingUpdates(false);
                    }
                    else if (selector.GetSelectedMode() == AutomaticUpdatesMode.Never())
                    {
                        settings.SetAutoUpdates(false);
                        settings.SetRoamingUpdates(false);
                    }
                }
            }
            finally
            {
                settings.EndUpdate();
            }
        }
    }
}
