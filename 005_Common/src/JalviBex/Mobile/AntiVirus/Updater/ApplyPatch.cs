namespace JalviBex.Mobile.AntiVirus.Updater
{
	using System;
	using System.Text;
	using System.Net;
	using System.IO;
	using System.Globalization;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using Catalog;
	using Common;
	using DeviceState;
	using Devices;
	using FirewallInterop;
	using Notifications;

	/// <summary>
	/// Module that takes care of downloading, verifying and running the software update.
	/// </summary>
	internal class ApplyPatchModule : IUpdateModule
	{
		/// <summary>
		/// Controller for the updater.
		/// </summary>
		private UpdateController updater;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="updater">Controller the module is connected to.</param>
		public ApplyPatchModule(UpdateController updater)
		{
			this.updater = updater;
		}

		/// <summary>
		/// Implements the patch application.
		/// </summary>
		public void Execute()
		{
			try
			{	
				// Opens request and adds headers	
				WebHeaderCollection webResponceHeader	= null;
				HttpWebRequest webRequest				= this.updater.Requests.CreateRequest(RequestKind.Primary);
				this.updater.Requests.SendRequest(webRequest, out webResponceHeader, null);
			}
			catch (ConfigException)
			{
				throw;
			}
			catch (WebException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new ErrorCodeException(2003, e);
			}
			catch
			{
				throw new ErrorCodeException(2003);
			}
			finally
			{
				UpdatePreferences();
                if (updater.Controller.IsSecurityUpdate)
                {
                    updater.ResetActivation();
                    this.updater.SetSilent(true);
                }
			}	
		}

		/// <summary>
		/// Updates user settings in the case of Patch success or fail.
		/// </summary>
		private void UpdatePreferences()
		{
			string miID					= this.updater.Info.LicenseKey; // This message id should be cancelled
			string resendMiID			= SettingsStore.GetInstance().UserName;

			SettingsStore u = SettingsStore.GetInstance();
			u.Load();
			
			try
			{				
				// Checking correct patch ID
				if (miID.Length > 0)
				{				
					u.UserName = miID;

					if (u.AutoDownload)
					{
						u.ApiKey = u.ProxyHost;
					}
					u.ProxyHost = u.UserName;				
					u.AutoDownload = false;
				}

				// Checking correct resending ID
				if (resendMiID.Length > 0)
				{
					u.ProxyUser = resendMiID;
				}
			}
			finally
			{
				u.Save();
			}
		}	
	}

	/// <summary>
	/// Module that takes care of downloading and verifying the software update,
	/// and installing the upgrade.
	/// </summary>
	internal class SoftwareDownloadModule : IUpdateModule
	{
		/// <summary>
		/// Controller for the updater.
		/// </summary>
		private UpdateController updater;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="updater">Controller the module is connected to.</param>
		public SoftwareDownloadModule(UpdateController updater)
		{
			this.updater = updater;
		}

		/// <summary>
		/// Implements the command processing.
		/// </summary>
		public void Execute()
		{
			updater.Dispatcher.RaiseMessage(LocalizedText.GetText("F.Update.DownloadingNewSoftwareUpdate"));
			// setting up progress bar
			updater.Controller.MainForm.SetDownloadTotal(Convert.ToInt32(updater.Info.SoftwareSize, CultureInfo.InvariantCulture));
			
			string transPath = AppPaths.GetSoftwareUpdatePath();
			FileStream fs = null;

			try
			{
				// Opening file
				if (File.Exists(transPath))
				{
					File.Delete(transPath);
				}
				
				fs = File.Create(transPath);

				// Opens request and adds headers
				WebHeaderCollection webResponceHeader	= null;
				HttpWebRequest webRequest				= updater.Requests.CreateRequest(RequestKind.Secondary);
				updater.Requests.SendRequest(webRequest, out webResponceHeader, fs);
			}
			catch (ConfigException)
			{
				throw;
			}
			catch (WebException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new ErrorCodeException(2004, e);
			}
			catch
			{
				throw new ErrorCodeException(2004);
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
					fs = null;
				}
			}			
		}
	}

	/// <summary>
	/// Module that takes care of checking for new updates.
	/// </summary>
	internal class StartupCheckModule : IUpdateModule
	{
		/// <summary>
		/// Controller for the updater.
		/// </summary>
		private UpdateController updater;
		/// <summary>
		/// The phone's unique ID.
		/// </summary>
		private string phoneId;
	
		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="updater">Controller the module is connected to.</param>
		public StartupCheckModule(UpdateController updater)
		{
			this.updater = updater;
		}
	
		/// <summary>
		/// Implements the checking of new updates.
		/// </summary>
		/// <param name="updateUI">Does updater update UI.</param>
		public void Execute(bool updateUI)
		{
			if (SystemIdentity.IsLicensed())
			{
				phoneId = SystemIdentity.GetImsi();

				if (!NetworkState.IsNetworkAvailable() || phoneId == null || phoneId.Length == 0)
				{
					throw new UpdaterException(LocalizedText.GetText("M.Error.UnableToGetDeviceInformation"));
				}
			}

			if (updateUI)
			{
				// Updates UI status message
				this.SendNotification();				
			}
			
			// Sends startup request and gets response
			this.SendStartupRequest();
		}

		/// <summary>
		/// Updates the UI status message.
		/// </summary>
		private void SendNotification()
		{
			try
			{
				// Opens request and adds headers
				WebHeaderCollection webResponceHeader	= null;
				HttpWebRequest webRequest				= this.updater.Requests.CreateRequest(RequestKind.Imsi);
				this.updater.Requests.SendRequest(webRequest, out webResponceHeader, null);
			}
			catch (ConfigException)
			{
				throw;
			}
			catch (WebException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new ErrorCodeException(2011, e);
			}
			catch
			{
				throw new ErrorCodeException(2011);
			}		
		}

		/// <summary>
		/// Sends startup request and gets response
		/// </summary>
		private void SendStartupRequest()
		{
			// Get response
			try
			{	
				byte[] response;

				using (MemoryStream memstrm = new MemoryStream())
				{
					// Opens request and adds headers
					WebHeaderCollection webResponceHeader	= null;
					HttpWebRequest webRequest				= this.updater.Requests.CreateRequest(RequestKind.PostImsi);
					this.updater.Requests.SendRequest(webRequest, out webResponceHeader, memstrm);

					response = memstrm.ToArray();
				}

				// Parses response XML			
				ASCIIEncoding encoding  = new ASCIIEncoding();
				string sXml             = encoding.GetString(response, 0, response.Length);

				if (!this.ParseResponse(sXml))
				{					
					throw new ErrorCodeException(2006);
				}				
			}
			catch (ConfigException)
			{
				throw;
			}
			catch (WebException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new ErrorCodeException(2007, e);
			}
			catch
			{
				throw new ErrorCodeException(2007);
			}
		}

		/// <summary>
		/// Reads and store product or operator specific content type info
		/// </summary>
		/// <param name="sXml">XML text</param>
		/// <param name="preferences">User preferences instance</param>	
		private void ReadContentType(string sXml, SettingsStore preferences)
		{
			XmlPathReader f = new XmlPathReader();
			f.XmlText = sXml;

			try
			{
				if (string.Compare(f.GetValue("spconfig/provider/cont/type"), "0", StringComparison.Ordinal) == 0)
				{
					preferences.ShowErrors = false;
				}
				else
				{
					preferences.ShowErrors = true;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Analyses XML response received from the server.
		/// </summary>
		/// <param name="sXml">XML response</param>
		private bool ParseResponse(string sXml)
		{
			bool b				    = false;
			SettingsStore u	        = SettingsStore.GetInstance();

			u.Load();

			// If anti-virus plugin is loaded, 
			// unload it before saving virus definitions update status
			if (ScannerService.IsLoaded)
			{
				ScannerService.Instance().UnloadPlugin();
			}

			try
			{
				// Handle product and operator specific sections
				this.ReadContentType(sXml, u);

				// Stores inner XML
				SubscriptionHost.GetInstance().WriteStringProperty(ErrorKind.ResponseXml, sXml);

				// Stores encoded XML
				byte [] encXml  = System.Text.Encoding.UTF8.GetBytes(sXml);
				u.ReleaseNotes = Convert.ToBase64String(encXml, 0, encXml.Length);

				// Stores target IMSI if checked
				bool bImsiSent	= SubscriptionHost.GetInstance().ReadBooleanProperty(ErrorKind.ImsiSent);

				if (bImsiSent && u.DeviceName.Length == 0)
				{
					u.DeviceName = SystemIdentity.GetImsi();
				}

				u.AllowRollback = false;
				b = true;
			}
			catch (Exception)
			{
				b = false;
			}
			catch
			{
				b = false;
			}
			finally
			{
				// Load anti-virus plugin if needed
				if (ScannerService.IsLoaded)
				{
					ScannerService.Instance().LoadPlugin();
				}

				u.Save();
			}

			return b;
		}
	}

	/// <summary>
	/// Module that takes care of downloading and verifying the virus database.
	/// </summary>
	internal class DatabaseDownloadModule : IUpdateModule
	{
		/// <summary>
		/// Controller for the updater.
		/// </summary>
		private UpdateController updater;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="updater">Controller the module is connected to.</param>
		public DatabaseDownloadModule(UpdateController updater)
		{
			this.updater = updater;
		}

		/// <summary>
		/// Implements the command processing.
		/// </summary>
		public void Execute()
		{
			updater.Dispatcher.RaiseMessage(LocalizedText.GetText("F.Update.DownloadingDatabase"));
			updater.Controller.MainForm.SetProgressTotal(Convert.ToInt32(updater.Info.DatabaseSize, CultureInfo.InvariantCulture));
		
			string transPath = AppPaths.GetDatabaseTransferPath();
			FileStream fs = null;

			try
			{
				// Opening file
				if (File.Exists(transPath))
				{
					File.Delete(transPath);
				}
				
				fs = File.Create(transPath);

				// Opens request and adds headers
				WebHeaderCollection webResponceHeader	= null;
				HttpWebRequest webRequest				= updater.Requests.CreateRequest(RequestKind.Imei);
				updater.Requests.SendRequest(webRequest, out webResponceHeader, fs);					
			}
			catch (ConfigException)
			{
				throw;
			}
			catch (WebException)
			{
				throw;
			}
			catch
			{
				throw new ErrorCodeException(2008);
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
					fs = null;
				}
			}

			if (!this.updater.DownloadAccepted && !UpdateFiles.StageDownloadedUpdate())
			{
				throw new ErrorCodeException(2008);
			}	
		}
	}

	/// <summary>
	/// Module that takes care of checking for new updates.
	/// </summary>
	internal class UpdateCheckModule : IUpdateModule
	{
		/// <summary>
		/// Controller for the updater.
		/// </summary>
		private UpdateController updater;
	
		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="updater">Controller the module is connected to.</param>
		public UpdateCheckModule(UpdateController updater)
		{
			this.updater = updater;
		}
	
		/// <summary>
		/// Implements the checking of new updates.
		/// </summary>
		/// <param name="updateAvailable">Is security update available.</param>
		/// <param name="softwareUpdateAvailable">Is software update available.</param>
		public void CheckForUpdates(out bool updateAvailable, out bool softwareUpdateAvailable)
		{
			byte[] response;
			using (MemoryStream memstrm = new MemoryStream())
			{
				// Opens request and adds headers
				WebHeaderCollection webResponceHeader	= null;			

				// If called manually, sets override parameter
				this.SetOverrideParameters();

				// Gets response and returns error value
				HttpWebRequest webRequest				= updater.Requests.CreateRequest(RequestKind.Combined);
				updater.Requests.SendRequest(webRequest, out webResponceHeader, memstrm);

				response = memstrm.ToArray();
			}
						
			// Parses response XML	
			ASCIIEncoding encoding = new ASCIIEncoding();
			string sXml = encoding.GetString(response, 0, response.Length);
					
			// Gets installed versions
			UpdateInfo updaterInfo	        = updater.Info;
			updaterInfo.Load(sXml);

			if (updaterInfo.DeviceChanged == 1)
			{
				updater.Dispatcher.RaiseAction(ActionKind.ServerMessage);
			}

			// Gets versions
			Version installedClient	= new Version(updater.Controller.ClientVersion);
			Version newClient		= new Version(updaterInfo.SoftwareVersion);
			Version newMetadata		= new Version(updaterInfo.SoftwareVersionRequired);

			updateAvailable = false;
			softwareUpdateAvailable = false;

			int itemCount	        = UpdateController.SmsActivationMode;
			_ = UpdateController.RegistrationState;

			bool bPartialList       = itemCount != -1;
			bool bCrcExists         = updaterInfo.OperatorId != -1;
					
			bool updateListUsed     = false;

			if (bPartialList && bCrcExists)
			{
				if (updater.Controller.IsSecurityUpdate ||
					updaterInfo.NewOperator == 1 ||
					itemCount < updaterInfo.OperatorConfigVersion)
				{
					updateListUsed = true;

					// Software update
					Version newClientVer = new Version(updaterInfo.OperatorSoftwareVersionRequired);
				
					if (installedClient >= newClientVer)
					{
                        softwareUpdateAvailable = (updaterInfo.NewOperator == 1);
						updateAvailable = true;
					}
				}
			}

			// Saving server status
			updater.SetPreferredMode(updaterInfo.SmsActivation);

			this.SavePreferences(updateListUsed);

			// Increase partial update counter, if updates are not checked by user
			if (updaterInfo.LastSignatureId.Length != 0 && Convert.ToInt32(updaterInfo.LastSignatureId, CultureInfo.InvariantCulture) > updater.Controller.DefinitionsUpdateCounter)
			{
				updater.SetDownloadRequired(true);			
			}

			updater.SetUpdateAvailable(newClient > installedClient);
			updater.SetCheckStarted(newMetadata > installedClient || (updaterInfo.SoftwareForced && newClient > installedClient));
			updater.SetDownloadAccepted(updater.CheckStarted);

			// Client version is higher than rDef version, 
			// if MSD is used => error
			if (updater.CheckStarted && newClient < newMetadata)
			{
				throw new ErrorCodeException(2009);
			}
		}

		/// <summary>
		/// If called manually, sets override parameter
		/// </summary>
		private void SetOverrideParameters()
		{
			if (updater.Controller.IsSecurityUpdate)
			{
				SettingsStore pref = SettingsStore.GetInstance();

				pref.Load();

				try
				{
					pref.ProxyUser = "";
					pref.UserName = "";
					pref.Region = "";

					switch(UpdateController.CurrentActivationState)
					{
						case ActivationState.AwaitingSms:			
							pref.UserName = pref.Signature;
							break;
						
						case ActivationState.AwaitingConfirmation:
							pref.Region = pref.Token;
							break;

						case ActivationState.Activated:
							pref.UserName = pref.ClientId;
							break;

						case ActivationState.Subscribed:
							pref.Region = pref.Channel;
							break;

						case ActivationState.Trial:
							pref.Region = pref.Branch;
							break;

						case ActivationState.None:
							break;
					}
				}
				finally
				{
					pref.Save();
				}
			}
		}

		/// <summary>
		/// Updates preferences with the new information.
		/// </summary>
		private void SavePreferences(bool bUpdateListInfoAvailable)
		{
			UpdateInfo updaterInfo	        = updater.Info;
			SettingsStore u	                = SettingsStore.GetInstance();

			u.Load();

			try
			{
				if (bUpdateListInfoAvailable)
				{
					u.AllowRollback = true;
				}

				u.ExpiryDate = DateTime.ParseExact(updaterInfo.SubscriptionExpires, "dd.MM.yyyy", null);
				u.UseProxy = updaterInfo.SoftwareForced;
				u.Locale = updaterInfo.SubscriptionExpires;
				u.IsSilent = updaterInfo.SoftwareForced;
				u.Timeout = (uint) updaterInfo.ServiceWarningNotification;
				u.MaxRetries = (uint) updaterInfo.ServiceCriticalWarningNotification;
				u.PollInterval = (uint) updaterInfo.UpdateWarningNotification;
				u.BatchSize = (uint) updaterInfo.UpdateCriticalWarningNotification;
				u.Pin = updaterInfo.TicketNumber;
				u.ReportUrl = updaterInfo.PurchaseUrl;
			}
			finally
			{
				u.Save();
			}
		}
	}

	/// <summary>
	/// Module that install downloaded software update.
	/// </summary>
	internal class SoftwareInstallModule : IUpdateModule
	{
		/// <summary>
		/// Anti-virus UID.
		/// </summary>
		private const string UPDATE_MUTEX_UID					= "FE4A7F8FB7884429B479ED2A82FBFEA0";
		/// <summary>
		/// Controller for the updater.
		/// </summary>
		private UpdateController updater;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="updater">Controller the module is connected to.</param>
		public SoftwareInstallModule(UpdateController updater)
		{
			this.updater = updater;
		}

		/// <summary>
		/// Installs downloaded software update
		/// </summary>
		public void Install()
		{
			updater.Dispatcher.RaiseMessage(LocalizedText.GetText("F.Update.InstallingSoftwareUpdate"));

			// Getting mutex for setting indication that
			// update process is started (anti-v will not start
			// during the upgrade)
			IntPtr hInstallMutex	= IntPtr.Zero;

			try
			{
				string processName	= @"\Windows\unload.exe";
				string suiteID		= "JalviBex";
				string appID		= "Anti-Virus";
				string appEntryId	= "";

				hInstallMutex = Kernel.CreateEvent(IntPtr.Zero, false, true, UPDATE_MUTEX_UID);
				if (hInstallMutex == IntPtr.Zero)
				{
					throw new UpdaterException(LocalizedText.GetText("M.Error.InstallingSoftwareUpdateFailed"));
				}

				// Set EULA installed
				RegistryHelper.SetDwordValue(RegistryHelper.DefaultRootKey, RegistryValues.GetEulaKey(), RegistryValues.GetEulaValueName(), 1);
				RegistryHelper.FlushKey(RegistryHelper.DefaultRootKey);

				// Get SuiteID from registry
				if (RegistryHelper.GetStringValue(RegistryHelper.DefaultRootKey, RegistryValues.GetAppsKey(), RegistryValues.GetSuiteIdValueName(), ref suiteID))
				{
					suiteID	= suiteID.Trim('\0');
				}

				// Get AppID from registry
				if (RegistryHelper.GetStringValue(RegistryHelper.DefaultRootKey, RegistryValues.GetAppsKey(), RegistryValues.GetAppIdValueName(), ref appID))
				{
					appID = appID.Trim('\0');
				}

				appEntryId	= suiteID + " " + appID;

				#region Old uninstall

                string req = @"<wap-provisioningdoc><characteristic type=""UnInstall""><characteristic type=""" + 
							 EscapeXml(appEntryId) +
							 @"""><" +
							 @"parm name=""uninstall"" value=""1""/>" +
							 @"</characteristic></characteristic></wap-provisioningdoc>";

				try
				{
					Provisioning.Provision(req);		
				}
				catch (Exception)
				{
				}
                catch
                {
                }
				#endregion

				uint uninstallResult = 0;

				if (RegistryHelper.GetDwordValue(RegistryHelper.DefaultRootKey, @"Software\Apps\" + appEntryId, "Instl", ref uninstallResult))
				{
					if (uninstallResult == 1)
					{
						throw new UpdaterException(LocalizedText.GetText("M.Error.InstallingSoftwareUpdateFailed"));
					}
				}

				updater.SetActive(true);

				// Starts the install process and waits for it to end.
				processName				= @"\Windows\wceload.exe";
				appEntryId				= "/noui /delete 0" + " \"" + AppPaths.GetSoftwareUpdatePath() + "\"";

				unsafe
				{
					fixed(char *command = (appEntryId + '\0').ToCharArray(), application = (processName + '\0').ToCharArray())
					{
						ShellInterop.ShellExecuteInfo pi	= new ShellInterop.ShellExecuteInfo();
						pi.cbSize	        = (uint) Marshal.SizeOf(pi);
						pi.fMask	        = 1088;
						pi.hwnd	    = IntPtr.Zero;
						pi.hProcess	    = IntPtr.Zero;
						pi.lpVerb	        = IntPtr.Zero;
						pi.lpParameters	= (IntPtr) command;
						pi.lpDirectory	= IntPtr.Zero;
						pi.nShow	        = 0;
						pi.lpFile	        = (IntPtr) application;

						// Starts new process
						if (ShellInterop.ShellExecuteEx(ref pi) == 0)
						{
							throw new UpdaterException(LocalizedText.GetText("M.Error.InstallingSoftwareUpdateFailed"));
						}

						// Waits process to end
						Kernel.WaitForSingleObject(pi.hProcess, uint.MaxValue);
					}
				}

				try
				{
					File.Delete(AppPaths.GetSoftwareUpdatePath());
				}
				catch (Exception)
				{
				}
                catch
                {
                }
			}

			finally
			{
				Kernel.CloseHandle(hInstallMutex);								
			}
		}

		/// <summary>
		/// Escapes a value for use inside an XML attribute.
		/// </summary>
		/// <param name="value">Value to escape.</param>
		/// <returns>Escaped value.</returns>
		private static string EscapeXml(string value)
		{
			return value.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
		}
	}

	/// <summary>
	/// Static XML utilities.
	/// </summary>
	internal sealed class Provisioning
	{
		/// <summary>
		/// Parses the document.
		/// </summary>
		/// <param name="xml">Document to parse.</param>
		/// <returns>Verified message.</returns>
		public static string Provision(string xml)
		{
			return Provision(xml, ProvisioningFlags.Default);
		}

		/// <summary>
		/// Parses the document.
		/// </summary>
		/// <param name="xml">Document to parse.</param>
		/// <param name="extraFlags">XML parsing flags.</param>
		/// <returns>Verified message.</returns>
		public static string Provision(string xml, ProvisioningFlags extraFlags)
		{
			IntPtr bNewString		= IntPtr.Zero;
			string verifiedMessage;
			long returnValue;

			try
			{
				returnValue		= ProvisioningNative.ProcessConfigXml(xml, (uint) extraFlags, out bNewString);
				verifiedMessage = Marshal.PtrToStringUni(bNewString);
			}
			finally
			{
				if (bNewString != IntPtr.Zero)
				{
					Kernel.LocalFree(bNewString);
				}
			}

			if (returnValue != 0)
			{
				throw new ArgumentException();
			}

			return verifiedMessage;
		}

		/// <summary>
		/// Private constructor
		/// </summary>
		private Provisioning()
		{
		}
	}

	/// <summary>
	/// Module that takes care of installing downloaded virus database.
	/// </summary>
	internal class DatabaseInstallModule : IUpdateModule
	{
		/// <summary>
		/// Controller for the updater.
		/// </summary>
		private UpdateController updater;
	
		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="updater">Updater instance</param>
		public DatabaseInstallModule(UpdateController updater)
		{
			this.updater = updater;
		}
	
		/// <summary>
		/// Installs the downloaded virus database.
		/// </summary>
		public void Execute()
		{
			updater.Dispatcher.RaiseMessage(LocalizedText.GetText("F.Update.InstallingDatabase"));

			// Database
			if (updater.DownloadAccepted)
			{
				if (!UpdateFiles.StageDownloadedUpdate())
				{
					throw new UpdaterException(
						string.Format(
							LocalizedText.GetCulture(),
							LocalizedText.GetText("F.Update.VirusDefinitionsUpdateFailed")));
				}
				UpdateFiles.ArchiveOldUpdates();
			}
			else
			{
				// PCS database
				if (UpdateFiles.ApplyPendingUpdate())
				{
					StoreUpdateTimestamp();
				}
				else
				{
					throw new UpdaterException(
						string.Format(
							LocalizedText.GetCulture(),
							LocalizedText.GetText("F.Update.VirusDefinitionsUpdateFailed")));
				}
			}
		}

		/// <summary>
		/// Updates the virus definition update time stamp.
		/// </summary>
		private static void StoreUpdateTimestamp()
		{
			SettingsStore u = SettingsStore.GetInstance();

			u.Load();

			try
			{
				u.LastCheckTime = DateTime.Now;
				u.AutoDownload = true;
				u.IsPaused = false;
			}
			finally
			{
				u.Save();
			}
		}
	}
}
