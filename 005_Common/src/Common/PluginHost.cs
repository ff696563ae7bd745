/*
 * Loads a customization plugin assembly through reflection and forwards IPanelRenderer calls to
 * its methods by name. Both constructors query the plugin's interface version, and that query
 * loads the assembly and creates the plugin object, so construction fails if the plugin cannot be
 * loaded. Each forwarding method switches on the stored version. Only version 1 is handled, and
 * any other version throws a localized internal error with code "9". Dispose calls the plugin's
 * own Dispose through reflection, while the finalizer only marks the host as released.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using System.Reflection;

namespace Common
{
	public class PluginHost : IPanelRenderer, IDisposable
	{

		private readonly string FPluginPath;
		private Type FPluginType;
		private object FPluginObject;
		private bool FDisposed;
		/// <summary>
		/// Cached once at construction, so every forwarding call picks its argument layout from
		/// this value without asking the plugin again.
		/// </summary>
		private int FInterfaceVersion;

		public PluginHost()
		{
			this.FPluginPath = Device.CustomizationPluginPath;
			this.FInterfaceVersion = this.GetInterfaceVersion();
		}

		public PluginHost(string customizationPluginPath)
		{
			this.FPluginPath = customizationPluginPath;
			this.FInterfaceVersion = this.GetInterfaceVersion();
		}

		~PluginHost()
		{
			// Passes false so that finalization never invokes plugin code, because the plugin
			// object may already have been finalized.
			this.ReleasePlugin(false);
		}

		public void Dispose()
		{
			this.ReleasePlugin(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void ReleasePlugin(bool disposing)
		{
			// FDisposed makes repeated Dispose calls, or a Dispose followed by the finalizer, do
			// nothing the second time.
			if (!FDisposed)
			{
				if (disposing)
				{
					if (this.FPluginObject != null)
					{
						// The plugin type must expose a public method named Dispose, otherwise
						// GetMethodInfo throws error "3".
						this.GetMethodInfo("Dispose").Invoke(FPluginObject, null);
						this.FPluginObject = null;
						this.FPluginType = null;
					}
				}
				FDisposed = true;
			}
		}


		public void Draw(Graphics pGraphics, Point pLocation, int pWidth, string pProductVersion, bool pHomeNetwork)
		{
			switch (this.FInterfaceVersion)
			{
				case 1:
					// The array order must match the plugin's DrawHeader parameter order exactly,
					// because Invoke binds arguments by position.
					object[] parameters = new object[5];
					parameters[0] = pGraphics;
					parameters[1] = pLocation;
					parameters[2] = pWidth;
					parameters[3] = pProductVersion;
					parameters[4] = pHomeNetwork;
					this.GetMethodInfo("DrawHeader").Invoke(this.FPluginObject, parameters);
					break;
				default:
					throw new System.Exception(string.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "9"));
			}
		}

		public Size GetPreferredSize(bool pHomeNetwork)
		{
			Size result;
			switch (this.FInterfaceVersion)
			{
				case 1:
					object[] parameters = new object[1];
					parameters[0] = pHomeNetwork;
					// The unboxing cast needs the plugin to return exactly a Size, and any
					// exception the plugin throws arrives wrapped in a TargetInvocationException.
					result = (Size)this.GetMethodInfo("GetHeaderSize").Invoke(this.FPluginObject, parameters);
					break;
				default:
					throw new System.Exception(string.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "9"));
			}
			return result;
		}


		public Rectangle GetBounds(Graphics pGraphics)
		{
			Rectangle result;
			switch (this.FInterfaceVersion)
			{
				case 1:
					object[] parameters = new object[1];
					parameters[0] = pGraphics;
					result = (Rectangle)this.GetMethodInfo("GetLogoHyperlinkRectangle").Invoke(this.FPluginObject, parameters);
					break;
				default:
					throw new System.Exception(string.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "9"));
			}
			return result;
		}

		public string Localize(string pId)
		{
			string result = null;
			switch (this.FInterfaceVersion)
			{
				case 1:
					object[] parameters = new object[1];
					parameters[0] = pId;
					result = (string)this.GetMethodInfo("GetString").Invoke(this.FPluginObject, parameters);
					break;
				default:
					throw new System.Exception(string.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "9"));
			}
			return result;
		}

		public Bitmap CreateImage(Priority pThemeGraphics, Size pLogoSize)
		{
			Bitmap result = null;
			switch (this.FInterfaceVersion)
			{
				case 1:
					object[] parameters = new object[2];
					// Sent as an int rather than as the Priority enum, so the plugin's GetBitmap
					// is expected to take an int there.
					parameters[0] = (int)pThemeGraphics;
					parameters[1] = pLogoSize;
					result = (Bitmap)this.GetMethodInfo("GetBitmap").Invoke(this.FPluginObject, parameters);
					break;
				default:
					throw new System.Exception(string.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "9"));
			}
			return result;
		}

		private void CreatePluginInstance()
		{
			try
			{
				Assembly PluginAssembly = Assembly.LoadFrom(FPluginPath);
				FPluginType = PluginAssembly.GetType("JalviBex.Mobile.AntiVirus.CustomizationPlugin.CustomizationPlugin");
				FPluginObject = Activator.CreateInstance(FPluginType);
			}
			catch (System.Exception e)
			{
				// Load, type lookup or construction failures become error code "2", with the cause
				// kept as the inner exception. The general catch below covers thrown objects that
				// are not System.Exception.
				throw new System.Exception(string.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "2"), e);
			}
			catch
			{
				throw new System.Exception(string.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "2"));
			}
		}

		private MethodInfo GetMethodInfo(string name)
		{
			// Creates the plugin lazily on the first method lookup. This is how the constructor's
			// version query ends up loading the assembly.
			if (this.FPluginObject == null) this.CreatePluginInstance();
			// GetMethod finds public methods by name only, so an overloaded plugin method makes
			// this throw AmbiguousMatchException, and a missing one gives error "3".
			MethodInfo result = this.FPluginType.GetMethod(name);
			if (result == null)
				throw new System.Exception(string.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "3"));
			return result;
		}

		private int GetInterfaceVersion()
		{
			return (int)this.GetMethodInfo("GetInterfaceVersion").Invoke(this.FPluginObject, null);
		}
	}
}
