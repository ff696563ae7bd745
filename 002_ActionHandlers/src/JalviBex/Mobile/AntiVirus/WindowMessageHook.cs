using System.Globalization;
using Microsoft.WindowsCE.Forms;
using App.Device;

namespace JalviBex.Mobile.AntiVirus
{
    internal class WindowMessageHook : App.Platform.IMessageFilter
    {
        private const int WmSettingChange = 0x1A;
        private const int WmHelp = 0x53;
        private const int WmAppRefresh = 0x8001;

        public bool FilterMessage(ref Message message)
        {
            switch (message.Msg)
            {
                case WmHelp:
                    FileMarker.LaunchHelper();
                    return true;
                case WmSettingChange:
                    CultureInfo.CurrentCulture.ClearCachedData();
                    return false;
                case WmAppRefresh:
                    Dispatcher.GetInstance().Refresh();
                    return true;
            }
            return false;
        }
    }
}
