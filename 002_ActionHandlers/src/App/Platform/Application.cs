using System.Windows.Forms;
using JalviBex.Controls;
using Localizer = Common.LocalizedText;


namespace App.Platform
{
    class ColorScheme : IThemeColors
    {
        public System.Drawing.Color FrameColor() { return System.Drawing.Color.FromArgb(222, 219, 222); }
        public int Opacity() { return 255; }
        public System.Drawing.Color BorderColor() { return System.Drawing.Color.FromArgb(81, 82, 82); }
        public System.Drawing.Color ShadowColor() { return System.Drawing.Color.Black; }
        public virtual System.Drawing.Color AccentColor() { return System.Drawing.Color.FromArgb(123, 139, 195); }
        public System.Drawing.Color SeparatorColor() { return System.Drawing.Color.FromArgb(81, 82, 82); }
        public virtual System.Drawing.Color HighlightColor() { return System.Drawing.Color.White; }
        public virtual System.Drawing.Color LightTextColor() { return System.Drawing.Color.White; }
        public System.Drawing.Color ForeColor() { return System.Drawing.Color.Black; }
        public System.Drawing.Color DisabledColor() { return System.Drawing.Color.Gray; }
        public int HeaderHeight() { return 75; }
        public int ToolbarHeight() { return 80; }
        public System.Drawing.Color PanelColor() { return System.Drawing.Color.FromArgb(222, 219, 222); }
        public virtual System.Drawing.Color GridColor() { return System.Drawing.Color.FromArgb(153, 153, 153); }
        public System.Drawing.Color HoverColor() { return System.Drawing.Color.FromArgb(70, 62, 63); }
        public System.Drawing.Color PressedColor() { return System.Drawing.Color.FromArgb(110, 110, 110); }
        public System.Drawing.Color FocusColor() { return System.Drawing.Color.FromArgb(181, 181, 181); }
        public System.Drawing.Color WarningColor() { return System.Drawing.Color.FromArgb(202, 132, 11); }
        public System.Drawing.Color ErrorColor() { return System.Drawing.Color.FromArgb(245, 28, 37); }
    }

    public class PluginHost : object, IRenderer, System.IDisposable
    {
        public PluginHost()
        {
            this.pluginPath = AppPaths.ControlPanelDllPath();
            this.interfaceVersion = this.GetInterfaceVersion();
        }
        public PluginHost(string s)
        {
            this.pluginPath = s;
            this.interfaceVersion = this.GetInterfaceVersion();
        }
        ~PluginHost()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool b)
        {
            if (!this.disposed)
            {
                if (b && pluginInstance != null)
                {
                    this.GetPluginMethod("Dispose").Invoke(this.pluginInstance, null);
                    this.pluginInstance = null;
                    this.pluginType = null;
                }
                this.disposed = true;
            }
        }
        public void DrawHeader(System.Drawing.Graphics g, System.Drawing.Point point, int minHeight, string icon, bool aluMask)
        {
            switch (this.interfaceVersion)
            {
                case 1:
                    object[] args = new object[] {g, point, minHeight, icon, aluMask};
                    this.GetPluginMethod("DrawHeader").Invoke(this.pluginInstance, args);
                    break;

                default:
                    throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Localizer.GetText("M.Error.InternalError"), new object[] {"9"}));
            }
        }
        public System.Drawing.Size GetHeaderSize(bool isStatusbar)
        {
            System.Drawing.Size size;
            switch (this.interfaceVersion)
            {
                case 1:
                    object[] args = new object[1];
                    args[0] = isStatusbar;
                    size = (System.Drawing.Size)this.GetPluginMethod("GetHeaderSize").Invoke(this.pluginInstance, args);
                    break;

                default:
                    throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Localizer.GetText("M.Error.InternalError"), new object[] {"9"}));
            }
            return size;
        }
        public System.Drawing.Rectangle GetLogoHyperlinkRectangle(System.Drawing.Graphics g)
        {
            System.Drawing.Rectangle rectangle;
            switch (this.interfaceVersion)
            {
                case 1:
                    object[] args = new object[] {g};
                    rectangle = (System.Drawing.Rectangle)this.GetPluginMethod("GetLogoHyperlinkRectangle").Invoke(this.pluginInstance, args);
                    break;

                default:
                    throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Localizer.GetText("M.Error.InternalError"), new object[] {"9"}));
            }
            return rectangle;
        }
        public string GetString(string id)
        {
            string tempString = null;
            switch (this.interfaceVersion)
            {
                case 1:
                    object[] args = new object[] {id};
                    tempString = (string)this.GetPluginMethod("GetString").Invoke(this.pluginInstance, args);
                    break;

                default:
                    throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Localizer.GetText("M.Error.InternalError"), new object[] {"9"}));
            }
            return tempString;
        }
        public System.Drawing.Bitmap GetBitmap(ImageKind id, System.Drawing.Size size)
        {
            System.Drawing.Bitmap tempIcon = null;
            switch (this.interfaceVersion)
            {
                case 1:
                    // The plug-in numbers its bitmaps itself: its bitmap 0 is the background behind the
                    // screens, the one bitmap the screens ask the plug-in for.
                    int bitmapId = (id == ImageKind.Background) ? 0 : (int) id;
                    object[] args = new object[] {bitmapId, size};
                    tempIcon = (System.Drawing.Bitmap)this.GetPluginMethod("GetBitmap").Invoke(this.pluginInstance, args);
                    break;

                default:
                    throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Localizer.GetText("M.Error.InternalError"), new object[] {"9"}));
            }
            return tempIcon;
        }
        private void LoadPlugin()
        {
            try
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(this.pluginPath);
                this.pluginType = assembly.GetType("JalviBex.Mobile.AntiVirus.CustomizationPlugin.CustomizationPlugin");
                this.pluginInstance = System.Activator.CreateInstance(this.pluginType);
            }
            catch (System.Exception e)
            {
                throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Localizer.GetText("M.Error.InternalError"), new object[] {"2"}), e);
            }
            catch
            {
                throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Localizer.GetText("M.Error.InternalError"), new object[] {"2"}));
            }
        }
        private System.Reflection.MethodInfo GetPluginMethod(string mn)
        {
            if (this.pluginInstance == null)
            {
                this.LoadPlugin();
            }
            System.Reflection.MethodInfo methodInfo = this.pluginType.GetMethod(mn);
            if (methodInfo == null)
            {
                throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Localizer.GetText("M.Error.InternalError"), new object[] {"3"}));
            }
            return methodInfo;
        }
        private int GetInterfaceVersion()
        {
            int iface = (int)this.GetPluginMethod("GetInterfaceVersion").Invoke(this.pluginInstance, null);
            return iface;
        }
        private readonly string pluginPath;
        private System.Type pluginType;
        private object pluginInstance;
        private bool disposed = false;
        private int interfaceVersion = 0;
    }

    public class ProtectionLevel
    {
        private enum Level : int
        {
            DenyAll = 0,
            High = 1,
            Normal = 2,
            AllowAll = 3,
            Custom = 4
        }
        public static ProtectionLevel Normal() { return ProtectionLevel.FromLevel(Level.Normal); }
        public static ProtectionLevel High() { return FromLevel(Level.High); }
        public static ProtectionLevel DenyAll() { return FromLevel(Level.DenyAll); }
        public static ProtectionLevel AllowAll() { return FromLevel(Level.AllowAll); }
        public static ProtectionLevel Custom() { return FromLevel(Level.Custom); }
        private ProtectionLevel(Level s)
        {
            this.level = s;
        }
        private static System.Collections.ArrayList CreateValues()
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            for (int i = 0; System.Enum.IsDefined(typeof(Level), (Level)i); i++)
            {
                list.Add(new ProtectionLevel((Level)i));
            }
            return list;
        }
        public static System.Collections.ArrayList Values() { return values; }
        public string Name()
        {
            string text = null;
            switch (this.level)
            {
                case Level.Normal:
                    text = "Normal";
                    break;
                case Level.High:
                    text = "High";
                    break;
                case Level.DenyAll:
                    text = "DenyAll";
                    break;
                case Level.AllowAll:
                    text = "AllowAll";
                    break;
                case Level.Custom:
                    text = "Custom";
                    break;
                default:
                    text = "";
                    break;
            }
            return text;
        }
        public static ProtectionLevel Parse(string s)
        {
            ProtectionLevel result = null;
            foreach(ProtectionLevel candidate in ProtectionLevel.Values())
            {
                if(string.Compare(s, candidate.Name(), System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    result = candidate;
                    break;
                }
            }
            if(result == null)
            {
                throw new SettingParseException();
            }
            return result;
        }
        private static ProtectionLevel FromLevel(Level s)
        {
            return (ProtectionLevel)values[(int)s];
        }
        public override string ToString()
        {
            string to = "Common.FP." + this.Name();
            string ti = Localizer.GetText(to);
            return ti;
        }
        private static System.Collections.ArrayList values = CreateValues();
        private Level level;

        /// <summary>
        /// The level when the firewall does not tell it.
        /// </summary>
        public static ProtectionLevel Unknown() { return unknown; }
        private static ProtectionLevel unknown = new ProtectionLevel((Level)(-1));
    }

    public class PositionPair
    {
        private ScanOptions x;
        private ScanOptions y;
        public ScanOptions X() { return this.x; }
        public void X(ScanOptions value) { this.x = value; }
        public ScanOptions Y() { return this.y; }
        public void Y(ScanOptions value) { this.y = value; }
        private PositionPair()
        {
        }
        public static PositionPair Parse(string s)
        {
            if (s == null)
            {
                throw new System.ArgumentNullException("setting");
            }
            string[] parts = s.Split(new char[] { ',' });
            if (parts.Length != 2)
            {
                throw new System.ArgumentException("setting");
            }
            int val1 = System.Int32.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
            int val2 = System.Int32.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
            PositionPair temp = new PositionPair();
            temp.X((ScanOptions)val1);
            temp.Y((ScanOptions)val2);
            return temp;
        }
        public string Setting()
        {
            string val1 = ((int)this.X()).ToString(System.Globalization.CultureInfo.InvariantCulture);
            string val2 = ((int)this.Y()).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return val1 + "," + val2;
        }
    }

    static class OperatorFactory
    {
        public static ILayoutMetrics Create(string operatorSetting)
        {
            switch (operatorSetting)
            {
                case "ElviRex":
                    return new MessageLayout();
                case "Lorrolia":
                    return new App.Crypto.LorroliaLayout();
                default:
                    return new MessageLayout();
            }
        }
    }

    public class TrafficFilter
    {
        private enum Mode : int
        {
            All = 0,
            Passed = 1,
            Blocked = 2
        }
        public static TrafficFilter All() { return FromMode(Mode.All); }
        public static TrafficFilter Passed() { return FromMode(Mode.Passed); }
        public static TrafficFilter Blocked() { return FromMode(Mode.Blocked); }
        private TrafficFilter(Mode type)
        {
            this.mode = type;
        }
        private static System.Collections.ArrayList CreateValues()
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            for (int i = 0; System.Enum.IsDefined(typeof(Mode), (Mode)i); i++)
            {
                list.Add(new TrafficFilter((Mode)i));
            }
            return list;
        }
        public static System.Collections.ArrayList Values() { return values; }
        public string Name()
        {
            string text = null;
            switch (this.mode)
            {
                case Mode.All:
                    text = "All";
                    break;
                case Mode.Passed:
                    text = "Passed";
                    break;
                case Mode.Blocked:
                    text = "Blocked";
                    break;
                default:
                    text = "";
                    break;
            }
            return text;
        }
        public static TrafficFilter Parse(string s)
        {
            TrafficFilter member = null;
            foreach (TrafficFilter temp in Values())
            {
                if (string.Compare(s, temp.Name(), System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    member = temp;
                    break;
                }
            }
            if (member == null)
            {
                throw new SettingParseException();
            }
            return member;
        }
        private static TrafficFilter FromMode(Mode type)
        {
            return (TrafficFilter)values[(int)type];
        }
        public override string ToString()
        {
            return this.Name();
        }
        private static System.Collections.ArrayList values = CreateValues();
        private Mode mode;
    }
}
