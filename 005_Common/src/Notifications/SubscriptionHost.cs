/*
 * Wraps a separately shipped subscription plugin assembly, loaded by reflection from the
 * application's directory, behind a lazily created singleton. Each public operation looks up a
 * plugin method by name on every call, loading and creating the plugin first if needed, and
 * invokes it on the plugin object. Most operations turn any failure into an exception with the
 * localized internal-error text and code "104". Before starting a plugin action, several
 * operations first write current settings into the plugin through the property setters, which use
 * ErrorKind values as int keys. The plugin's OperationCompleted event is forwarded to this class's
 * own event, and saving settings resets the plugin configuration when the compression flag is on.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.CompilerServices;
using Common;
using Devices;

namespace Notifications
{
  internal sealed class SubscriptionHost : INotificationSource, IDisposable
  {
	  /// <summary>
	  /// Reading this goes through the singleton, so it creates the host and loads the plugin if
	  /// needed.
	  /// </summary>
	  public static int Flags
	  {
		  get { return GetInstance().GetFlags(); }
	  }
	  
    /// <summary>
    /// Synchronized on an instance method locks on the object itself, so concurrent add and remove
    /// calls cannot lose a handler.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddOperationCompleted(EventHandler handler)
    {
      this.operationCompleted = (EventHandler)Delegate.Combine(this.operationCompleted, handler);
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveOperationCompleted(EventHandler handler)
    {
      this.operationCompleted = (EventHandler)Delegate.Remove(this.operationCompleted, handler);
    }

    /// <summary>
    /// This creates the host on first use. The constructor only subscribes to the settings store;
    /// the plugin itself loads on the first method lookup.
    /// </summary>
    public static SubscriptionHost GetInstance()
    {
      if (SubscriptionHost.instance == null)
      {
        SubscriptionHost.instance = new SubscriptionHost();
      }
      return SubscriptionHost.instance;
    }

    /// <summary>
    /// Dispose removes the Saved subscription and calls the plugin's Dispose; clearing the field
    /// makes the next GetInstance build a new host.
    /// </summary>
    public static void ReleaseInstance()
    {
      if (SubscriptionHost.instance != null)
      {
        SubscriptionHost.instance.Dispose();
        SubscriptionHost.instance = null;
      }
    }

    public static void StartPlugin()
    {
      SubscriptionHost.InitializePlugin(false);
    }

    /// <summary>
    /// This calls the plugin type's static Initialize directly, without creating a host or plugin
    /// instance. A missing type or method gives a null lookup result and a NullReferenceException,
    /// which is not caught here.
    /// </summary>
    public static void InitializePlugin(bool value)
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      String appName = Path.Combine(Path.GetDirectoryName(new Uri(executingAssembly.GetName().CodeBase).LocalPath), AppPaths.SubscriptionPluginFile());
      Assembly assembly = Assembly.LoadFrom(appName);
      Type type = assembly.GetType("JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SubscriptionPlugin");
      object[] initializeParams = new object[] { value };
      type.GetMethod("Initialize").Invoke(null, initializeParams);
    }

    /// <summary>
    /// Runs once before the class is first used. It loads the plugin, reads GetInterfaceVersion and
    /// then disposes the singleton. Because the instance field stays set, later GetInstance calls
    /// return that disposed host: it reloads the plugin on demand but no longer has a Saved
    /// subscription. Any failure, including LoadPlugin's code "2", is rethrown with code "104", and
    /// a version other than 1 throws with code "1". An exception here makes the type unusable for
    /// the rest of the application domain.
    /// </summary>
    static SubscriptionHost()
    {
      try
      {
        SubscriptionHost.GetInstance().LoadPlugin();
        MethodInfo method = SubscriptionHost.GetInstance().GetPluginMethod("GetInterfaceVersion");
        SubscriptionHost.interfaceVersion = (int)method.Invoke(SubscriptionHost.GetInstance().plugin, null);
        SubscriptionHost.GetInstance().Dispose();
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
      if (SubscriptionHost.interfaceVersion != 1)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "1"));
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// This is the settings-store Saved handler; it calls the plugin's reset only when the
    /// compression flag is enabled, and its exceptions are not wrapped.
    /// </summary>
    public void OnSubscriptionReset(object sender, EventArgs e)
    {
      if (FeatureFlags.ConnectionSettings.CompressionFlag.IsCompressionEnabled)
      {
        this.GetPluginMethod("ResetSosdemConfiguration").Invoke(this.plugin, null);
      }
    }

    /// <summary>
    /// Visibility is sent as bool.ToString, so as "True" or "False". The setters go through
    /// GetInstance while the start call uses this; both refer to the same plugin only when this is
    /// the singleton.
    /// </summary>
    public void Initialize()
    {
		SettingsStore settings = SettingsStore.GetInstance();
      GetInstance().WriteBooleanProperty(ErrorKind.Preview, settings.IsPreview);
      GetInstance().WriteStringProperty(ErrorKind.Visible, settings.IsVisible.ToString());
      GetInstance().WriteBooleanProperty(ErrorKind.ScannerEnabled, ScannerService.Instance().IsEnabled());
      this.GetPluginMethod("StartPrepareActivation").Invoke(this.plugin, null);
    }

    public void ChangeSubscriptionNumber(String number)
    {
      GetInstance().WriteBooleanProperty(ErrorKind.ScannerEnabled, ScannerService.Instance().IsEnabled());
      object[] array = new object[]
      {
        number
      };
      this.GetPluginMethod("StartChangeSubscriptionNumber").Invoke(this.plugin, array);
    }

    public void StartPurchase(String number, UpdatePhase type, DateTime t)
    {
      if (FeatureFlags.ConnectionSettings.CompressionFlag.IsCompressionEnabled)
      {
		SettingsStore settings = SettingsStore.GetInstance();
        GetInstance().WriteStringProperty(ErrorKind.DeviceName, settings.DeviceName);
      }
	  SettingsStore settings1 = SettingsStore.GetInstance();
      GetInstance().WriteStringProperty(ErrorKind.ApiKey, settings1.ApiKey.ToString());
      GetInstance().WriteBooleanProperty(ErrorKind.Preview, settings1.IsPreview);
      GetInstance().WriteStringProperty(ErrorKind.Visible, settings1.IsVisible.ToString());
      GetInstance().WriteStringProperty(ErrorKind.Region, FeatureFlags.RegionSettings.GetRegion);
      GetInstance().WriteBooleanProperty(ErrorKind.ScannerEnabled, ScannerService.Instance().IsEnabled());
      Version version = Assembly.GetExecutingAssembly().GetName().Version;
      String clientVersion = String.Concat(new String[]
      {
        version.Major.ToString(CultureInfo.InvariantCulture),
        ".",
        version.Minor.ToString(CultureInfo.InvariantCulture),
        ".",
        version.Build.ToString(CultureInfo.InvariantCulture)
      });
      object[] array = new object[]
      {
        number,
        (int)type,
        t,
        clientVersion
      };
      this.GetPluginMethod("StartPurchase").Invoke(this.plugin, array);
    }

    /// <summary>
    /// This pushes the same settings as StartPurchase except preview and visibility, then passes
    /// the number and version string.
    /// </summary>
    public void CancelSubscription(String number)
    {
      if (FeatureFlags.ConnectionSettings.CompressionFlag.IsCompressionEnabled)
      {
	      SettingsStore settings = SettingsStore.GetInstance();
        GetInstance().WriteStringProperty(ErrorKind.DeviceName, settings.DeviceName);
      }
	  SettingsStore settings1 = SettingsStore.GetInstance();
      GetInstance().WriteStringProperty(ErrorKind.ApiKey, settings1.ApiKey.ToString());
      GetInstance().WriteStringProperty(ErrorKind.Region, FeatureFlags.RegionSettings.GetRegion);
      GetInstance().WriteBooleanProperty(ErrorKind.ScannerEnabled, ScannerService.Instance().IsEnabled());
      Version version = Assembly.GetExecutingAssembly().GetName().Version;
      String clientVersion = String.Concat(new String[]
      {
        version.Major.ToString(CultureInfo.InvariantCulture),
        ".",
        version.Minor.ToString(CultureInfo.InvariantCulture),
        ".",
        version.Build.ToString(CultureInfo.InvariantCulture)
      });
      object[] array = new object[]
      {
        number,
        clientVersion
      };
      this.GetPluginMethod("StartCancelSubscription").Invoke(this.plugin, array);
    }

    /// <summary>
    /// If the method lookup returns null, or the result does not cast to bool, the failure is also
    /// reported as code "104".
    /// </summary>
    public bool LastOperationSucceeded()
    {
      bool result;
      try
      {
        result = (bool)this.GetPluginMethod("WasLastOperationSuccessful").Invoke(this.plugin, null);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
      return result;
    }

    public String ReadSubscriptionNumber()
    {
      String result;
      try
      {
        result = (String)this.GetPluginMethod("GetSubscriptionNumber").Invoke(this.plugin, null);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
      return result;
    }

    public void BringToFront()
    {
      try
      {
        this.GetPluginMethod("BringUIToFront").Invoke(this.plugin, null);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
    }

    /// <summary>
    /// The message is boxed into the argument array, so the plugin gets a copy; nothing it changes
    /// is copied back into the ref parameter.
    /// </summary>
    public bool FilterWindowMessage(ref Microsoft.WindowsCE.Forms.Message message)
    {
      bool result;
      try
      {
        object[] parameters = new object[]
        {
          message
        };
        result = (bool)this.GetPluginMethod("FilterMessage").Invoke(this.plugin, parameters);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
      return result;
    }

    public bool CheckImsiInRange(String imsi)
    {
      bool result;
      try
      {
        object[] array = new object[]
        {
          imsi
        };
        result = (bool)this.GetPluginMethod("IsImsiInRange").Invoke(this.plugin, array);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
      return result;
    }

    /// <summary>
    /// The property is passed to the plugin as its int value; the other typed readers and writers
    /// below follow the same pattern.
    /// </summary>
    public String ReadStringProperty(ErrorKind property)
    {
      String result;
      try
      {
        object[] array = new object[]
        {
          (int)property
        };
        result = (String)this.GetPluginMethod("GetStringProperty").Invoke(this.plugin, array);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
      return result;
    }

    public void WriteStringProperty(ErrorKind property, String value)
    {
      try
      {
        object[] array = new object[]
        {
          (int)property,
          value
        };
        this.GetPluginMethod("SetStringProperty").Invoke(this.plugin, array);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
    }

    public int ReadIntegerProperty(ErrorKind property)
    {
      int result;
      try
      {
        object[] array = new object[]
        {
          (int)property
        };
        result = (int)this.GetPluginMethod("GetIntegerProperty").Invoke(this.plugin, array);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
      return result;
    }

    public void WriteIntegerProperty(ErrorKind property, int value)
    {
      try
      {
        object[] array = new object[]
        {
          (int)property,
          value
        };
        this.GetPluginMethod("SetIntegerProperty").Invoke(this.plugin, array);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
    }

    public bool ReadBooleanProperty(ErrorKind property)
    {
      bool result;
      try
      {
        object[] array = new object[]
        {
          (int)property
        };
        result = (bool)this.GetPluginMethod("GetBooleanProperty").Invoke(this.plugin, array);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
      return result;
    }

    public void WriteBooleanProperty(ErrorKind property, bool value)
    {
      try
      {
        object[] array = new object[]
        {
          (int)property,
          value
        };
        this.GetPluginMethod("SetBooleanProperty").Invoke(this.plugin, array);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
    }

    /// <summary>
    /// Re-raises the plugin's completion event with this host as the sender.
    /// </summary>
    private void OnPluginOperationCompleted(object sender, EventArgs e)
    {
      this.RaiseOperationCompleted();
    }

    /// <summary>
    /// A false argument does nothing, and no finalizer is declared, so only the public Dispose
    /// releases anything.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.resetHandler != null)
        {
		  SettingsStore settings = SettingsStore.GetInstance();
          settings.Saved -= this.resetHandler;
          this.resetHandler = null;
        }
        // GetPluginMethod reloads the plugin when it is null, so a second Dispose creates a new
        // plugin instance only to dispose it.
        this.GetPluginMethod("Dispose").Invoke(this.plugin, null);
        this.plugin = null;
      }
    }

    /// <summary>
    /// The delegate is kept in a field so Dispose can remove the same instance from Saved.
    /// </summary>
    private SubscriptionHost()
    {
		SettingsStore settings = SettingsStore.GetInstance();
      this.resetHandler = new EventHandler(this.OnSubscriptionReset);
      settings.Saved += this.resetHandler;
    }

    private int GetFlags()
    {
      int result;
      try
      {
        result = (int)this.GetPluginMethod("GetFlags").Invoke(this.plugin, null);
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "104"));
      }
      return result;
    }

    /// <summary>
    /// The plugin path is the executing assembly's CodeBase directory combined with the plugin file
    /// name. CreateInstance needs a public parameterless constructor. Each load creates a new
    /// plugin object with its own forwarding subscription, and any failure is reported with code
    /// "2".
    /// </summary>
    private void LoadPlugin()
    {
      try
      {
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        String appName = Path.Combine(Path.GetDirectoryName(new Uri(executingAssembly.GetName().CodeBase).LocalPath), AppPaths.SubscriptionPluginFile());
        Assembly assembly = Assembly.LoadFrom(appName);
        this.pluginType = assembly.GetType("JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SubscriptionPlugin");
        this.plugin = Activator.CreateInstance(this.pluginType);
        this.AddPluginEventHandler("OperationCompleted", new EventHandler(this.OnPluginOperationCompleted));
      }
      catch (Exception innerException)
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "2"), innerException);
      }
      catch
      {
        throw new Exception(String.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.InternalError"), "2"));
      }
    }

    /// <summary>
    /// GetMethod matches by name only: it returns null when the method is missing and throws
    /// AmbiguousMatchException when the name is overloaded.
    /// </summary>
    private MethodInfo GetPluginMethod(String name)
    {
      if (this.plugin == null)
      {
        this.LoadPlugin();
      }
      return this.pluginType.GetMethod(name);
    }

    private void AddPluginEventHandler(String name, EventHandler handler)
    {
      if (this.plugin == null)
      {
        this.LoadPlugin();
      }
      EventInfo eventInfo = this.pluginType.GetEvent(name);
      eventInfo.AddEventHandler(this.plugin, handler);
    }

    private void RaiseOperationCompleted()
    {
      // With no subscribers nothing is raised.
      if (this.operationCompleted != null)
      {
        this.operationCompleted(this, EventArgs.Empty);
      }
    }

    public event EventHandler OperationCompleted
    {
      add { this.AddOperationCompleted(value); }
      remove { this.RemoveOperationCompleted(value); }
    }

    private EventHandler operationCompleted;
    /// <summary>
    /// Set only by the static constructor, which requires it to equal 1.
    /// </summary>
    private static int interfaceVersion;
    private static SubscriptionHost instance;
    private Type pluginType;
    /// <summary>
    /// This is null before the first load and after Dispose; a null value makes the next method
    /// lookup load a new plugin.
    /// </summary>
    private Object plugin;
    private EventHandler resetHandler;
  }
}
