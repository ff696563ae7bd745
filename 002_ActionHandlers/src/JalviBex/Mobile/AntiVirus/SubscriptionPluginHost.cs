/*
 * Wraps a subscription plug-in assembly, loaded by reflection from the application folder, in a
 * lazily created process-wide singleton. Every call goes through GetMethod, which creates the
 * plug-in instance on first use or after Dispose. Each getter, setter and query wraps failures in
 * an internal-error exception carrying code "104". The static constructor creates a temporary
 * instance, checks that its interface version is 1 and disposes it, so a missing plug-in or
 * version mismatch surfaces the first time the type is touched. The plug-in's OperationCompleted
 * event is forwarded to ScanStateChanged subscribers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.WindowsCE.Forms;
using JalviBex.Mobile.AntiVirus;
using App.Device;
using App.Platform;
using Localizer = Common.LocalizedText;

namespace JalviBex.Mobile.AntiVirus
{
	internal sealed class SubscriptionPluginHost : IScanService, IDisposable
	{
        /// <summary>
        /// Subscribers of ScanStateChanged, called when the plug-in raises OperationCompleted.
        /// </summary>
        private EventHandler m_OperationCompleted;
        /// <summary>
        /// Interface version read once in the static constructor; only 1 is accepted.
        /// </summary>
        private static int s_nInterfaceVersion;
	    /// <summary>
	    /// Created by GetInstance on its first call and cleared by ReleaseInstance; GetInstance
	    /// takes no lock when creating it.
	    /// </summary>
	    private static SubscriptionPluginHost _subscriptionPluginProxy;
        /// <summary>
        /// Plug-in type and instance, both set by CreatePluginInstance; a null instance makes the
        /// next GetMethod create a new one.
        /// </summary>
        private Type m_PluginType;
        private object m_InstanceObject;
        /// <summary>
        /// Delegate registered with AppSettings refresh in the constructor, kept so Dispose can
        /// unregister the same delegate.
        /// </summary>
        private EventHandler m_currentConfigurationHandler;

        /// <summary>
        /// Errors during the probe become an internal error with code "104", keeping the inner
        /// exception when one is available. A version other than 1 throws with code "1". Because
        /// this is a static constructor, the runtime wraps such an exception in
        /// TypeInitializationException and the type cannot be used afterwards.
        /// </summary>
        static SubscriptionPluginHost()
		{
	        try
	        {
	            GetInstance().CreatePluginInstance();
	            MethodInfo m = GetInstance().GetMethod("GetInterfaceVersion");
	            s_nInterfaceVersion = (int)m.Invoke(GetInstance().m_InstanceObject, null);
	            // Dispose releases the probe instance but leaves the singleton in place; later
	            // calls create a fresh plug-in instance on demand.
	            GetInstance().Dispose();
	        }
        
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }

	        if (s_nInterfaceVersion != 1)
	        {
	            throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "1"));
	        }
        }
        
		/// <summary>
		/// Add and remove are marked Synchronized, so each runs under a lock on this instance.
		/// </summary>
		public event EventHandler ScanStateChanged
		{ 
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{
				m_OperationCompleted += value;
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
				remove
			{
				m_OperationCompleted -= value;
			}
		}
		
		/// <summary>
		/// Read from the plug-in on every access; callers test single bits, such as 16 and 64.
		/// </summary>
		public static int Flags 
		{
			get 
			{
                return GetInstance().GetFlags();
			}
		}
        
        public static SubscriptionPluginHost GetInstance()
		{
			if (_subscriptionPluginProxy == null)
			{
                _subscriptionPluginProxy = new SubscriptionPluginHost();
			}

			return _subscriptionPluginProxy;
		}

        /// <summary>
        /// Disposes the plug-in instance and drops the singleton; the next GetInstance builds a new
        /// wrapper, which registers the AppSettings handler again.
        /// </summary>
        public static void ReleaseInstance() 
		{
			if (_subscriptionPluginProxy != null)
			{
				_subscriptionPluginProxy.Dispose();
				_subscriptionPluginProxy = null;
			}
		}

        #region Static Methods
		
		public static void Initialize()
		{
			LoadPlugin(false);
		}
        
        /// <summary>
        /// The plug-in beside the exe. CodeBase is a file: address; its local path names the exe.
        /// </summary>
        private static string PluginPath()
        {
            string exe = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;
            return Path.Combine(Path.GetDirectoryName(exe), AppPaths.SplashDllName());
        }

        /// <summary>
        /// Loads the plug-in assembly and calls the static Initialize of the plug-in type with
        /// runInstalled. This is separate from the instance that GetMethod creates. Initialize
        /// passes false.
        /// </summary>
        public static void LoadPlugin(bool runInstalled)
        {
            Assembly assembly = Assembly.LoadFrom(SubscriptionPluginHost.PluginPath());
            Type pluginType = assembly.GetType("JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SubscriptionPlugin");
            object[] methodParamsIsDevice = new object[1] { runInstalled };
            // Invoked with a null target, so Initialize has to be a public static method of the
            // plug-in type.
            pluginType.GetMethod("Initialize").Invoke(null, methodParamsIsDevice);
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private & Protected Methods

        #region Event Listeners

        /// <summary>
        /// Called on each AppSettings refresh; resets the plug-in configuration only when the
        /// LicenseState flag is true.
        /// </summary>
        public void HandleResetConfiguration(object sender, EventArgs e)
        {
            if (LicenseState.BoolSettingAccessor.Flag() == true)
            {
                GetMethod("ResetSosdemConfiguration").Invoke(m_InstanceObject, null);
            }
        }

        #endregion

        /// <summary>
        /// Pushes the server choice, server address and device flag into the plug-in, then calls
        /// StartPrepareActivation. Activate subscribes to ScanStateChanged before calling this.
        /// </summary>
        public void Start()
        {
            // Properties are set through GetInstance rather than this; both are the same object
            // whenever this instance came from GetInstance.
            SubscriptionPluginHost.GetInstance().SetBooleanValue(PluginProperty.UseDefaultServer, AppSettings.GetInstance().Archived);
            SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.ServerAddress, AppSettings.GetInstance().Endpoint);
            SubscriptionPluginHost.GetInstance().SetBooleanValue(PluginProperty.IsDevice, DeviceEnvironment.IsDevice());
            
            // Engage:
            GetMethod("StartPrepareActivation").Invoke(m_InstanceObject, null);
        }
        
        /// <summary>
        /// Refreshes only the device flag, then passes the activation code to
        /// StartChangeSubscriptionNumber.
        /// </summary>
        public void ChangeSubscriptionNumber(string activationCode)
        {
            SubscriptionPluginHost.GetInstance().SetBooleanValue(PluginProperty.IsDevice, DeviceEnvironment.IsDevice());
            object[] methodParamsActivationCode = new object[1] { activationCode };
            GetMethod("StartChangeSubscriptionNumber").Invoke(m_InstanceObject, methodParamsActivationCode);
        }
        
        public void Record(string subscriptionNumber, ScanKind type, DateTime orderDate)
        {
            if (LicenseState.BoolSettingAccessor.Flag() == true) 
            {
                SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.AgentGuid, AppSettings.GetInstance().Tag);
            }
            
            SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.SubscriptionNumber, AppSettings.GetInstance().Category.ToString());
            SubscriptionPluginHost.GetInstance().SetBooleanValue(PluginProperty.UseDefaultServer, AppSettings.GetInstance().Archived);
            SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.ServerAddress, AppSettings.GetInstance().Endpoint);
            SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.SerialNumber, LicenseState.BoolSettingAccessor.StringSettingAccessor.Text());
            SubscriptionPluginHost.GetInstance().SetBooleanValue(PluginProperty.IsDevice, DeviceEnvironment.IsDevice());
            Version appVer = Assembly.GetExecutingAssembly().GetName().Version;
            object[] methodParamsCvmAskRnw = new object[4] { subscriptionNumber, (int)type, orderDate, appVer.Major.ToString(CultureInfo.InvariantCulture) + "." + appVer.Minor.ToString(CultureInfo.InvariantCulture) + "." + appVer.Build.ToString(CultureInfo.InvariantCulture) };
            GetMethod("StartPurchase").Invoke(m_InstanceObject, methodParamsCvmAskRnw);
        }

        /// <summary>
        /// Same property setup as Record without the server settings; StartCancelSubscription
        /// receives the number and the version string.
        /// </summary>
        public void CancelSubscription(string subscriptionNumber)
        {
            if (LicenseState.BoolSettingAccessor.Flag() == true) 
            {
                SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.AgentGuid, AppSettings.GetInstance().Tag);
            }

            SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.SubscriptionNumber, AppSettings.GetInstance().Category.ToString());
            SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.SerialNumber, LicenseState.BoolSettingAccessor.StringSettingAccessor.Text());
            SubscriptionPluginHost.GetInstance().SetBooleanValue(PluginProperty.IsDevice, DeviceEnvironment.IsDevice());
            Version appVer = Assembly.GetExecutingAssembly().GetName().Version;
            object[] methodParamsCvmAskRnw = new object[2] { subscriptionNumber, appVer.Major.ToString(CultureInfo.InvariantCulture) + "." + appVer.Minor.ToString(CultureInfo.InvariantCulture) + "." + appVer.Build.ToString(CultureInfo.InvariantCulture) };
            GetMethod("StartCancelSubscription").Invoke(m_InstanceObject, methodParamsCvmAskRnw);
        }
        
        /// <summary>
        /// Queries the plug-in's result for its last operation; RefreshLicense calls this from the
        /// completion handler.
        /// </summary>
        public bool LastOperationSucceeded()
        {
            try
            {
                return (bool)GetMethod("WasLastOperationSuccessful").Invoke(m_InstanceObject, null);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }
        }

        /// <summary>
        /// Returns the plug-in's string unchanged, which may be null; RefreshLicense stores null as
        /// an empty Category.
        /// </summary>
        public string ReadSubscriptionNumber()
        {
            try
            {
                return (string)GetMethod("GetSubscriptionNumber").Invoke(m_InstanceObject, null);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }
        }
        
        /// <summary>
        /// Invokes the plug-in's BringUIToFront method.
        /// </summary>
        public void Stop()
        {
            try
            {
                GetMethod("BringUIToFront").Invoke(m_InstanceObject, null);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }
        }

        /// <summary>
        /// Message is a value type boxed into the argument array, so msg is not updated from that
        /// array on return; only the boolean result comes back.
        /// </summary>
        public bool FilterMessage(ref Message msg)
        {
            try
            {
                object[] methodParams = new object[1] { msg };
                bool r = (bool)GetMethod("FilterMessage").Invoke(m_InstanceObject, methodParams);
                return r;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }
        }
        
        /// <summary>
        /// Forwards the IMSI string to the plug-in and returns its answer.
        /// </summary>
        public bool IsImsiInRange(string imsi)
        {
            try
            {
                object[] methodParams = new object[1] { imsi };
                bool r = (bool)GetMethod("IsImsiInRange").Invoke(m_InstanceObject, methodParams);
                return r;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }
        }

        /// <summary>
        /// Properties are addressed by the enum's integer value. The property getters and setters
        /// share this pattern and throw code "104" on any failure, including a missing method (null
        /// MethodInfo) or a return value of the wrong type.
        /// </summary>
        public string GetStringValue(PluginProperty propertyID)
        {
            try
            {
                object[] methodParams = new object[1] { (int)propertyID };
                string r = (string)GetMethod("GetStringProperty").Invoke(m_InstanceObject, methodParams);
                return r;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }
        }
        
        public void SetStringValue(PluginProperty propertyID, string value)
        {
            try
            {
                object[] methodParams = new object[2] { (int)propertyID, value };
                GetMethod("SetStringProperty").Invoke(m_InstanceObject, methodParams);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }
        }
        
        public int GetIntegerValue(PluginProperty propertyID)
        {
            try
            {
                object[] methodParams = new object[1] { (int)propertyID };
                int r = (int)GetMethod("GetIntegerProperty").Invoke(m_InstanceObject, methodParams);
                return r;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }            
        }

        public void SetIntegerValue(PluginProperty propertyID, int value)
        {
            try
            {
                object[] methodParams = new object[2] { (int)propertyID, value };
                GetMethod("SetIntegerProperty").Invoke(m_InstanceObject, methodParams);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }      
        }

        public bool GetBooleanValue(PluginProperty propertyID)
        {
            try
            {
                object[] methodParams = new object[1] { (int)propertyID };
                bool r = (bool)GetMethod("GetBooleanProperty").Invoke(m_InstanceObject, methodParams);
                return r;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }
        }
        
        public void SetBooleanValue(PluginProperty propertyID, bool value)
        {
            try
            {
                object[] methodParams = new object[2] { (int)propertyID, value };
                GetMethod("SetBooleanProperty").Invoke(m_InstanceObject, methodParams);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }      
        }

        /// <summary>
        /// Attached to OperationCompleted by CreatePluginInstance; re-raises the event with this
        /// wrapper as sender.
        /// </summary>
        private void OnPluginOperationCompleted(object sender, EventArgs e)
        {
            SendOperationCompletedEvent();
        }

        #endregion

        #region Private and Protected Methos

        /// <summary>
        /// Unregisters the AppSettings handler once and disposes the plug-in instance. GetMethod
        /// runs first, so if no instance exists, one is created just to be disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_currentConfigurationHandler != null)
                {
                    AppSettings.GetInstance().RemoveRefreshed(m_currentConfigurationHandler);
                    m_currentConfigurationHandler = null;
                }

                // .Net:
                GetMethod("Dispose").Invoke(m_InstanceObject, null);
                m_InstanceObject = null;
            }
        }

        /// <summary>
        /// Private, so instances come only from GetInstance; each new wrapper adds one refresh
        /// handler to AppSettings.
        /// </summary>
        SubscriptionPluginHost()
        {
            m_currentConfigurationHandler = HandleResetConfiguration;
            AppSettings.GetInstance().AddRefreshed(m_currentConfigurationHandler);
        }

        private int GetFlags()
        {
            try
            {
                return (int)GetMethod("GetFlags").Invoke(m_InstanceObject, null);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"), e);
            }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "104"));
            }
        }
        
        /// <summary>
        /// Loads the assembly from PluginPath, creates an instance with the default constructor and
        /// hooks OperationCompleted; failures become internal error code "2". Each new instance
        /// gets the forwarding handler, so ScanStateChanged keeps working after an instance is
        /// recreated.
        /// </summary>
        private void CreatePluginInstance()
        {
		    try
		    {
                Assembly assembly = Assembly.LoadFrom(SubscriptionPluginHost.PluginPath());
                m_PluginType = assembly.GetType("JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SubscriptionPlugin");
                m_InstanceObject = Activator.CreateInstance(m_PluginType);

		        GetMethod("OperationCompleted", OnPluginOperationCompleted);
		    }
		    catch (Exception e)
		    {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "2"), e);
		    }
            catch
            {
                throw new Exception(String.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "2"));
            }
        }

        /// <summary>
        /// Looks up a public method by name on the plug-in type, returning null if there is none;
        /// callers then fail inside their own try.
        /// </summary>
        private MethodInfo GetMethod(string methodName)
		{
			if (m_InstanceObject == null)
			{
				CreatePluginInstance();
			}

            // .Net:
            return m_PluginType.GetMethod(methodName);            
        }

        /// <summary>
        /// Overload that subscribes handler to a plug-in event instead of returning a method.
        /// </summary>
        private void GetMethod(string eventName, EventHandler handler)
        {
            if (m_InstanceObject == null)
            {
                CreatePluginInstance();
            }

            // .Net:
            EventInfo addEvent = m_PluginType.GetEvent(eventName);
            addEvent.AddEventHandler(m_InstanceObject, handler);
        }

        /// <summary>
        /// Raises ScanStateChanged with empty arguments when there are subscribers.
        /// </summary>
        private void SendOperationCompletedEvent()
        {
			if (m_OperationCompleted != null)
			{
				m_OperationCompleted(this, EventArgs.Empty);
			}
        }

	    #endregion
	}
}
