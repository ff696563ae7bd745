using System;
using System.Globalization;
using System.Reflection;
using System.Drawing;

namespace Plugins
{
    public class PluginHost : UiResources.IResourceProvider,
		IDisposable
    {
        private readonly string pluginPath;

        // Customization plugin class
        private Type pluginType = null;

        // Instance of the customization plugin class
        private object pluginInstance = null;

        private bool disposed = false;

        private int interfaceVersion;

        public PluginHost()
        {
            pluginPath = Flags.PluginSettings.s();

            interfaceVersion = GetInterfaceVersion();
        }

        public PluginHost(string dllPath)
        {
            this.pluginPath = dllPath;

            interfaceVersion = GetInterfaceVersion();
        }

        ~PluginHost()
        {
            this.ReleasePlugin(false);
        }

        public void Dispose()
        {
            this.ReleasePlugin(true);
            System.GC.SuppressFinalize((object)this);
        }

        protected virtual void ReleasePlugin(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && (pluginInstance != null))
                {
                    var dispose = this.GetMethodInfo("Dispose");
                    dispose.Invoke(pluginInstance, null);

                    pluginInstance = null;
                    pluginType = null;
                }

                this.disposed = true;
            }
        }

        public void DrawHeader(System.Drawing.Graphics graphics, System.Drawing.Point headerOrigin, int width, string companyName, bool addShadow)
        {
            switch (interfaceVersion)
            {
                case 1:
                    var parameters = new object[]
                    {
                       graphics,
                       headerOrigin,
                       width,
                       companyName,
                       addShadow
                    };
                    this.GetMethodInfo("DrawHeader").Invoke(pluginInstance, parameters);
                    break;
                default:
                    CultureInfo culture = Common.LocalizedText.GetCulture();
                    string restext = Common.LocalizedText.GetText("M.Error.InternalError");

                    throw new System.Exception(string.Format(culture, restext, "9"));
            }
        }

        public System.Drawing.Size GetHeaderSize(bool glassHorizon)
        {
            System.Drawing.Size result = Size.Empty;

            switch (interfaceVersion)
            {
                case 1:
                    var parameters = new object[]
                    {
                       glassHorizon
                    };
                    result = (Size)this.GetMethodInfo("GetHeaderSize").Invoke(pluginInstance, parameters);
                    break;
                default:
                    CultureInfo culture = Common.LocalizedText.GetCulture();
                    string restext = Common.LocalizedText.GetText("M.Error.InternalError");

                    throw new System.Exception(string.Format(culture, restext, "9")); 
            }
            return result;
        }

        public Rectangle GetLogoHyperlinkRectangle(Graphics graphics)
        {
            Rectangle result = new Rectangle();
            switch (interfaceVersion)
            {
                case 1:
                    var parameters = new object[]
                    {
                        graphics
                    };

                    result = (Rectangle)this.GetMethodInfo("GetLogoHyperlinkRectangle").Invoke(pluginInstance, parameters);
                    break;

                default:
                    CultureInfo culture = Common.LocalizedText.GetCulture();
                    string restext = Common.LocalizedText.GetText("M.Error.InternalError");

                    throw new System.Exception(string.Format(culture, restext, "9"));            
            }

            return result;
        }


        public string GetString(string key)
        {
            string result = null;

            switch (interfaceVersion)
            {
                case 1:
                    var parameters = new object[]
                    {
                        key
                    };

                    result = (string)this.GetMethodInfo("GetString").Invoke(pluginInstance, parameters);
                    break;

                default:
                    CultureInfo culture = Common.LocalizedText.GetCulture();
                    string restext = Common.LocalizedText.GetText("M.Error.InternalError");

                    throw new System.Exception(string.Format(culture, restext, "9"));	            
            }

            return result;
        }

        public Bitmap GetImage(UiResources.ImageKind bitmap, System.Drawing.Size bitmapDimensions)
        {
            Bitmap result = null;

            switch (interfaceVersion)
            {
                case 1:
                    var parameters = new object[]
                    {
                        (int)bitmap,
                        bitmapDimensions
                    };

                    result = (Bitmap)this.GetMethodInfo("GetBitmap").Invoke(pluginInstance, parameters);
                    break;

                default:
                    CultureInfo culture = Common.LocalizedText.GetCulture();
                    string restext = Common.LocalizedText.GetText("M.Error.InternalError");

                    throw new System.Exception(string.Format(culture, restext, "9"));	            
            }

            return result;
        }

        private void LoadPlugin()
        {
            try
            {
                var assembly = System.Reflection.Assembly.LoadFrom(pluginPath);

                pluginType = assembly.GetType("JalviBex.Mobile.AntiVirus.CustomizationPlugin.CustomizationPlugin");

                pluginInstance = System.Activator.CreateInstance(pluginType);
            }
            catch (Exception e) 
            {
                CultureInfo culture = Common.LocalizedText.GetCulture();
                string restext = Common.LocalizedText.GetText("M.Error.InternalError");

                throw new System.Exception(string.Format(culture, restext, "2"), e);
            }
            catch
            {
                CultureInfo culture = Common.LocalizedText.GetCulture();
                string restext = Common.LocalizedText.GetText("M.Error.InternalError");

                throw new System.Exception(string.Format(culture, restext, "2"));                
            }			
        }

        private MethodInfo GetMethodInfo(string methodName)
        {
            if (pluginInstance == null)
            {
                this.LoadPlugin();
            }

            MethodInfo method = pluginType.GetMethod(methodName);

            if (method == null)
            {
                CultureInfo culture = Common.LocalizedText.GetCulture();
                string restext = Common.LocalizedText.GetText("M.Error.InternalError");

                throw new System.Exception(string.Format(culture, restext, "3"));
            }

            return method;
        }

        private int GetInterfaceVersion()
        {
            return (int)this.GetMethodInfo("GetInterfaceVersion").Invoke(pluginInstance, null);            
        }
    }
}
