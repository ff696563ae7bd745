namespace JalviBex.Mobile.AntiVirus.Updater
{
	using System;
	using System.Threading;
	using System.Runtime.InteropServices;
	using System.Resources;
	using System.Reflection;
	using System.Windows.Forms;
	using System.IO;
	using Common;
	using DeviceState;
	using Devices;
	using Notifications;

	/// <summary>
	/// Contains all logic related to updater main class
	/// </summary>
	internal class UpdaterApplication : IDisposable
	{
		/// <summary>
		/// Product ID.
		/// </summary>
		private string productId;			
		/// <summary>
		/// Is main form shown.
		/// </summary>
		private bool formShown;				
		/// <summary>
		/// Is security update.
		/// </summary>
		private bool securityUpdate;				
		/// <summary>
		/// Is quiet mode.
		/// </summary>
		private bool quietMode;				
		/// <summary>
		/// Is software update.
		/// </summary>
		private bool softwareUpdate;				
		/// <summary>
		/// Main form.
		/// </summary>
		private IUpdateView mainForm;			
		/// <summary>
		/// Virus definitions update counter.
		/// </summary>
		private int definitionsUpdateCounter;			
		/// <summary>
		/// Main controller.
		/// </summary>
		private UpdateController controller;			
		/// <summary>
		/// Disposed indicator.
		/// </summary>
		private bool disposed;			
		/// <summary>
		/// IStringResource implementation.
		/// </summary>
		private IPanelRenderer stringResource;			
		/// <summary>
		/// Current client version.
		/// </summary>
		private string clientVersion = "";		
		/// <summary>
		/// Product version.
		/// </summary>
		private string productVersion = "";				
	
		/// <summary>
		/// Default constructor
		/// </summary>
		public UpdaterApplication()
		{
		}

		/// <summary>
		/// Gets the product ID.
		/// </summary>
		public string ProductId
		{
			get
			{
				return productId;
			}
		}

		/// <summary>
		/// Gets the virus definition update counter.
		/// </summary>
		public int DefinitionsUpdateCounter
		{
			get
			{
				return definitionsUpdateCounter;
			}
		}
		
		/// <summary>
		/// Gets the current client version.
		/// </summary>
		public string ClientVersion
		{
			get
			{
				return clientVersion;
			}
		}

		/// <summary>
		/// Gets the product version.
		/// </summary>
		public string ProductVersion
		{
			get
			{
				return productVersion;
			}
		}

		/// <summary>
		/// Gets the security update status.
		/// </summary>
		public bool IsSecurityUpdate
		{
			get
			{
				return securityUpdate;		
			}
		}		

		/// <summary>
		/// Gets the quiet mode status.
		/// </summary>
		public bool IsQuietMode
		{
			get
			{
				return quietMode;		
			}
		}		

		/// <summary>
		/// Gets the software update status.
		/// </summary>
		public bool IsSoftwareUpdate
		{
			get
			{
				return softwareUpdate;		
			}
		}				

		/// <summary>
		/// Gets the main controller.
		/// </summary>
		public UpdateController Controller
		{
			get
			{
				return controller;		
			}
		}

        /// <summary>
        /// Gets or sets the main form.
        /// </summary>
        public IUpdateView MainForm
        {
            get
            {
                return mainForm;		
            }
            set
            {
                mainForm = value;		
            }
        }

		/// <summary>
		/// String resource manager.
		/// </summary>
		public IPanelRenderer StringResource
		{
			get
			{
				if (stringResource == null)
				{
					stringResource = new PluginHost(AppPaths.GetTargetDirectory() + "\\" + AppPaths.GetResourceFileName());
				}
				return stringResource;
			}
		}

		public bool IsActivation()
		{
			return securityUpdate;
		}

		public bool IsProductActivated()
		{
			return securityUpdate;
		}

		/// <summary>
		/// The update runs in the background, reporting in notifications.
		/// </summary>
		public bool IsInteractive()
		{
			return softwareUpdate;
		}

		public bool IsScheduled()
		{
			return quietMode;
		}

		/// <summary>
		/// The main form stays hidden.
		/// </summary>
		public bool AutoUpdateMode
		{
			get
			{
				return softwareUpdate || quietMode;
			}
		}

		public UpdateController GetUpdater()
		{
			return controller;
		}

		public bool SubscriptionTransferFinished
		{
			get
			{
				return controller.IsSilent;
			}
		}

		/// <summary>
		/// Disposes all resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Shows main form.
		/// </summary>
		public void ActivateWindow()
		{
			if (mainForm != null)
			{
				if (!formShown)
				{
					((Form) mainForm).Show();
					formShown = true;
				}

				if (mainForm.AcquireIconHandle() != (IntPtr) 0)
				{
					NativeMethods.SetForegroundWindow((IntPtr) ((int) mainForm.AcquireIconHandle() | 0x00000001));
				}
			}
		}		

		/// <summary>
		/// Starts the application, retrying the initialization when it fails.
		/// </summary>
		public void RunWithRetry()
		{
			int tryCount	        = 4;
			bool bInitOk	        = false;

			do
			{			
				IntPtr hMutex		= IntPtr.Zero;
				string errMsg		= null;
				string stackTrace	= null;

				try
				{
					hMutex = Kernel.CreateEvent(IntPtr.Zero, false, false, "4308EWJGO435JO345H93094EWEG577SD");

					if (Marshal.GetLastWin32Error() == 183)
					{
						break;
					}			

					// Copy update files to the device
					CopyPlugin();
					CopyUpdaterResources();
					CopySyncComponent();

					// Creates and initializes application
					bool created = CreateApplication();
					bInitOk = true;

					if (created)
					{
						// Creates update main form								
						ProcessHelper.Run((Form) mainForm);
					}
					else
					{
						ScannerService.Instance().ReportUpdateResult(0, false, false);
					}
				}
				catch (OutOfMemoryException e)
				{
					errMsg			= LocalizedText.GetText("M.Error.NotEnoughMemoryToCompleteTheOperation");
					stackTrace		= e.ToString();
				}
				catch (Exception e)
				{
					errMsg			= e.Message;
					stackTrace		= e.ToString();
				}
				catch
				{
					errMsg			= "Application terminated abnormally";
					stackTrace		= errMsg;
				}
				finally
				{
					if (errMsg != null && (bInitOk || tryCount == 0))
					{
						string appName	= null;

						try
						{
							appName		= StringResource.Localize("ShortApplicationName");
						}
						catch
						{
							appName		= AppPaths.GetApplicationDirectory() + "\\" + AppPaths.GetExecutableName();
						}
						
						MessageBox.Show(errMsg, appName);
					}
					Kernel.CloseHandle(hMutex);
				}

				if (bInitOk)
				{
					break;
				}
			} while(--tryCount >= 0);
		}

		/// <summary>
		/// Dispose method.
		/// </summary>
		/// <param name="disposing">True if call explicitly, false if called by the garbage collector.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Clean up managed objects
					if (mainForm != null)
					{
						mainForm.Dispose();
						mainForm = null;
					}				

					if (controller != null)
					{
						controller.Dispose();
						controller = null;
					}

					SubscriptionHost.ReleaseInstance();

					if (stringResource != null)
					{
						stringResource.Dispose();
						stringResource = null;
					}

					SettingsStore.ReleaseInstance();
					FeatureFlags.Reset();
				}
				
				disposed = true;
			}
		}

		/// <summary>
		/// Creates and initializes main form.
		/// </summary>
		private bool CreateApplication()
		{			
			// Adds updater resources to the main resource manager	
			ResourceManager resourceManager = new ResourceManager("JalviBex.Mobile.AntiVirus.Updater.Resource.Common.strings", System.Reflection.Assembly.GetExecutingAssembly());
			LocalizedText.AddResources(resourceManager);
	
			// Initializes all databases
			InitializeDatabases();
			InitializePlugins();

			// Gets version info and update status
			ReadVersionInfo();		

			// Unloads updated anti-virus agent
			if (IsQuietMode)
			{
				ScannerService.Instance().UnloadAgent();
			}

			// Gets target IMSI 
			if (!IsImsiSupported(SystemIdentity.GetImsi(), securityUpdate || !softwareUpdate))
			{
				return false;
			}

            // Creates and initializes main form
            mainForm = new UpdateForm(this);

            // Creates controller
            controller = new UpdateController(this, new EventDispatcher(mainForm));

            if (!softwareUpdate && !quietMode)
            {
				// Show form
				((Form) mainForm).Show();
				formShown = true;
            }

            ProcessHelper.Run(new MessageFilter(this));
			
			return true;
		}

		/// <summary>
		/// Starts update work thread.
		/// </summary>
		public void StartWorker()
		{
			ThreadStart threadStart = new ThreadStart(controller.CheckForUpdates);
			Thread thread = new Thread(threadStart);
			thread.Start();
		}
					
		/// <summary>
		/// Copies updater to the device
		/// </summary>
		private void CopyUpdaterResources()
		{
			try
			{
				File.Copy(AppPaths.GetUpdaterResourcePath(), AppPaths.GetTargetDirectory() + "\\" + AppPaths.GetResourceFileName(), true);
				stringResource = null;			
			}
			catch (Exception e)
			{
				throw new ErrorCodeException(2010, e);
			}
			catch
			{
				throw new ErrorCodeException(2010);
			}
		}
	
		/// <summary>
		/// Copies ActiveSync components to the device
		/// </summary>
		private static void CopySyncComponent()
		{
			try
			{
				File.Copy(AppPaths.GetSyncComponentPath(), AppPaths.GetTargetDirectory() + "\\" + AppPaths.GetSyncComponentFileName(), true);
			}
			catch (Exception e)
			{
				throw new ErrorCodeException(2012, e);
			}
			catch
			{
				throw new ErrorCodeException(2012);
			}
		}			

		/// <summary>
		/// Copies updater plugIn to the device
		/// </summary>
		private static void CopyPlugin()
		{
			try
			{
				// Creates directory
				if(!Directory.Exists(AppPaths.GetTargetDirectory()))
				{
					Directory.CreateDirectory(AppPaths.GetTargetDirectory());
				}

				// Copies updater plugIn
				File.Copy(AppPaths.GetApplicationDirectory() + "\\" + AppPaths.GetPluginFileName(), AppPaths.GetTargetDirectory() + "\\" + AppPaths.GetPluginFileName(), true);

				// Copies ActiveSync component satellite assembly
				CopySatelliteAssembly();

				// Copies uninstall.xml
				File.Copy(AppPaths.GetApplicationDirectory() + "\\" + AppPaths.GetUninstallSourceFileName(), AppPaths.GetTargetDirectory() + "\\" + AppPaths.GetUninstallFileName(), true);
			}
			catch (Exception e)
			{
				throw new ErrorCodeException(2013, e);
			}
			catch
			{
				throw new ErrorCodeException(2013);
			}
		}

		/// <summary>
		/// Copies ActiveSync component satellite assembly
		/// </summary>
		private static void CopySatelliteAssembly()
		{
			string sourceFile					= "";
			System.Globalization.CultureInfo ci	= Language.GetCurrentLanguage();

			// Gets satellite assembly that fits best to the current culture
			while (ci.Name.Length != 0)
			{
				sourceFile = AppPaths.GetApplicationDirectory() + "\\" + ci.Name + "\\" + AppPaths.GetSatelliteAssemblyName();

				if (File.Exists(sourceFile))
				{
					break;
				}

				sourceFile	= "";
				ci			= ci.Parent;
			};

			// Asembly found
			if (sourceFile.Length != 0)
			{
				string destFolder	= AppPaths.GetTargetDirectory() + "\\" + ci.Name;
				string destFile		= destFolder + "\\" + AppPaths.GetSatelliteAssemblyName();

				// Creates directory if it isn't there yet
				if (!Directory.Exists(destFolder))
				{
					Directory.CreateDirectory(destFolder);
				}

				// Copies file to the device
				File.Copy(sourceFile, destFile, true);
			}
		}

		/// <summary>
		/// Inits Sista Deployment Manager and Sista Updater DLL
		/// </summary>
		private static bool InitializePlugins()
		{
			try
			{
				SubscriptionHost.InitializePlugin(true);
			}
			catch (Exception)
			{
				return false;
			}
			catch
			{
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Inits virus definitions and user preferences databases 
		/// </summary>
		private static void InitializeDatabases()
		{
			try
			{
				ScannerService.InitializeDatabases();
			}
			catch (Exception e)
			{
				throw new ErrorCodeException(2014, e);
			}
			catch
			{
				throw new ErrorCodeException(2014);
			}
		}		

		/// <summary>
		/// Checks if IMSI is supported.
		/// </summary>
		/// <param name="imsi">IMSI</param>
		/// <param name="displayNotSupportedImsiMsg">Display IMSI not supported msg true/false</param>
		/// <returns>Returns true if support, otherwise false.</returns>
		private bool IsImsiSupported(string imsi, bool displayNotSupportedImsiMsg)
		{
			if (!SubscriptionHost.GetInstance().CheckImsiInRange(imsi))
			{
				if (displayNotSupportedImsiMsg)
				{
					MessageBox.Show(string.Format(LocalizedText.GetCulture(), LocalizedText.GetText("M.Error.NotSupportedImsi"), StringResource.Localize("ShortApplicationName")), StringResource.Localize("LongApplicationName"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				}

				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets product ID and version info
		/// </summary>
		private void ReadVersionInfo()
		{
			uint majorVer, minorVer, buildVer, vDUpdateCounter;
			ScannerService.Instance().GetVersion(out majorVer, out minorVer, out buildVer, out vDUpdateCounter);
			this.definitionsUpdateCounter	        = (int) vDUpdateCounter;
			this.productVersion			= majorVer.ToString(System.Globalization.CultureInfo.InvariantCulture) + "." + minorVer.ToString(System.Globalization.CultureInfo.InvariantCulture)  + "." + buildVer.ToString(System.Globalization.CultureInfo.InvariantCulture);
			ScannerService.Instance().GetUpdateStatus(out securityUpdate, out quietMode, out softwareUpdate);

			// Gets client version			
			Version version	= Assembly.GetExecutingAssembly().GetName().Version;
			this.clientVersion			= (version.Major).ToString(System.Globalization.CultureInfo.InvariantCulture) + "." + (version.Minor).ToString(System.Globalization.CultureInfo.InvariantCulture) + "." + (version.Build).ToString(System.Globalization.CultureInfo.InvariantCulture);

			// Gets product ID
			productId = FeatureFlags.RegionSettings.GetRegion;
		}
	}
}
