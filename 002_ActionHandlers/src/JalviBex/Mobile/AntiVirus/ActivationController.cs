/*
 * Drives product activation and license installation on top of a scan session, the singleton
 * Dispatcher and SubscriptionPluginHost. Activate takes one of two paths. When the plug-in flags
 * ask for registration and AppSettings holds no subscription data, it enables the session,
 * subscribes RefreshLicense to the plug-in's ScanStateChanged event and starts the plug-in.
 * Otherwise it starts an update through Dispatcher. InstallLicense writes a received license
 * through LicenseFileStore and may then recover pending packet files. ShowAutomaticUpdatesInfo and
 * OnAutomaticUpdatesInfoClosed work as a pair: the first removes open Scan, Quarantine and
 * Settings entries before the dialog opens, and the second restores them when it closes.
 */
using System;
using System.Text;
using System.Windows.Forms;
using App.Device;
using App.Platform;
using Commands;
using Model;
using Localizer = Common.LocalizedText;

namespace JalviBex.Mobile.AntiVirus
{
    internal class ActivationController : IDataVerifier
    {
        /// <summary>
        /// Session supplied at construction; every method reaches the form host, enabling and
        /// status notifications through it.
        /// </summary>
        private IScanSession m_session;
        /// <summary>
        /// Set by ShowAutomaticUpdatesInfo only when it removed the matching Dispatcher entry, and
        /// read by OnAutomaticUpdatesInfoClosed to add that entry back; all three are reset each
        /// time the dialog is shown.
        /// </summary>
        private bool m_reopenScan;
        private bool m_reopenQuarantine;
        private bool m_reopenSettings;

        public ActivationController(IScanSession session)
        {
            m_session = session;
        }

        /// <summary>
        /// Returns true when activation was started, by either the plug-in path or a Dispatcher
        /// update. Returns false when the user declines, when the update does not start, or on any
        /// exception; an exception also disables the session and reports ActivationError. silent is
        /// passed on to StartUpdate.
        /// </summary>
        public bool Activate(bool confirm, bool silent)
        {
            // The previous cursor is restored in finally, so every return path, including the
            // exception paths, puts it back.
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (m_session.GetSession().TopForm != null)
                {
                    m_session.GetSession().TopForm.Text = string.Empty;
                }

                // An invalid license file only shows a warning; activation continues after it.
                if (CheckLicenseFile() == LogLevel.Invalid)
                {
                    m_session.GetSession().ShowMessage(Localizer.GetText("M.Error.LicenseFileIsInvalid"), m_session.GetSession().Storage.GetString("LongApplicationName"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }

                // Bit value 16 of the plug-in flags is tested; reading Flags calls into the
                // plug-in, so any failure there is caught below as an activation error.
                bool registeringNeeded = (SubscriptionPluginHost.Flags & 16) == 16;
                bool noSubscriptionData = false;

                if (registeringNeeded)
                {
                    AppSettings settings = AppSettings.GetInstance();

                    // Subscription data counts as missing only when all five settings are empty;
                    // any non-empty one sends activation down the update path. When the flag bit
                    // is off this check is skipped and noSubscriptionData stays false.
                    if (settings.Title.Length == 0 && settings.Label.Length == 0 && settings.Footer.Length == 0 && settings.Locale.Length == 0 && settings.Region.Length == 0)
                    {
                        noSubscriptionData = true;
                    }
                }

                // Confirmation is skipped on the plug-in path, so a first registration starts
                // without asking even when confirm is true.
                if (confirm && !noSubscriptionData && !m_session.GetSession().ConfirmProductActivation())
                {
                    return false;
                }

                if (noSubscriptionData)
                {
                    // The session stays enabled while the plug-in runs; RefreshLicense disables it
                    // when completion is reported. The handler is attached before Start so that a
                    // completion raised during Start still reaches it.
                    m_session.SetEnabled(true);
                    SubscriptionPluginHost.GetInstance().ScanStateChanged += RefreshLicense;
                    SubscriptionPluginHost.GetInstance().Start();
                    // true here only means the plug-in was started; the outcome is handled later
                    // in RefreshLicense.
                    return true;
                }

                if (!Dispatcher.GetInstance().StartUpdate(silent))
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                m_session.SetEnabled(false);
                m_session.GetSession().ReportError(ScanState.ActivationError);
                return false;
            }
            catch
            {
                m_session.SetEnabled(false);
                m_session.GetSession().ReportError(ScanState.ActivationError);
                return false;
            }
            finally
            {
                Cursor.Current = previousCursor;
            }
        }

        /// <summary>
        /// Returns false when the session is not ready, the user declines the update, or
        /// PrepareActivation fails. An exception inside the try reports UpdateError and returns
        /// false. EnsureReady runs outside the try, so an exception from it reaches the caller.
        /// </summary>
        public bool CheckPreconditions()
        {
            if (!m_session.EnsureReady())
            {
                return false;
            }

            try
            {
                if (!m_session.GetSession().ConfirmUpdate())
                {
                    return false;
                }

                if (m_session.GetSession().TopForm != null)
                {
                    m_session.GetSession().TopForm.Text = string.Empty;
                }

                if (!Dispatcher.GetInstance().PrepareActivation())
                {
                    return false;
                }
            }
            catch (Exception)
            {
                m_session.GetSession().ReportError(ScanState.UpdateError);
                return false;
            }
            catch
            {
                m_session.GetSession().ReportError(ScanState.UpdateError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// PrepareLicenseInstall picks the target folder and says whether recovery should follow;
        /// if it returns false, nothing is written and the result is false. After a successful save
        /// with recover set, the result becomes the outcome of TryRecoverFiles, that is, whether
        /// the pending packets were imported.
        /// </summary>
        public bool InstallLicense(byte[] license)
        {
            bool saved = false;
            bool useTempDatabaseFolder = false;
            bool recover = false;

            if (Dispatcher.GetInstance().PrepareLicenseInstall(out useTempDatabaseFolder, out recover))
            {
                saved = LicenseFileStore.SaveLicenseFile(license, useTempDatabaseFolder);
            }

            if (saved)
            {
                if (recover)
                {
                    bool filesFound;
                    saved = TryRecoverFiles(out filesFound);
                }
            }

            return saved;
        }

        /// <summary>
        /// filesFound is true when a packet was moved out of the temp folder or was already waiting
        /// in the incoming folder.
        /// </summary>
        public bool TryRecoverFiles(out bool filesFound)
        {
            LicenseFileStore store = new LicenseFileStore();
            return store.RecoverPendingFiles(out filesFound);
        }

        /// <summary>
        /// The close callback passed to OpenForm is OnAutomaticUpdatesInfoClosed, which re-adds
        /// exactly the entries removed here.
        /// </summary>
        public void ShowAutomaticUpdatesInfo()
        {
            m_reopenScan = false;
            m_reopenQuarantine = false;
            m_reopenSettings = false;

            if (Dispatcher.GetInstance().Contains(ExitCode.Scan))
            {
                Dispatcher.GetInstance().Remove(new ExitCode[1] { ExitCode.Scan });
                m_reopenScan = true;
            }

            if (Dispatcher.GetInstance().Contains(ExitCode.Quarantine))
            {
                Dispatcher.GetInstance().Remove(new ExitCode[1] { ExitCode.Quarantine });
                m_reopenQuarantine = true;
            }

            if (Dispatcher.GetInstance().Contains(ExitCode.Settings))
            {
                Dispatcher.GetInstance().Remove(new ExitCode[1] { ExitCode.Settings });
                m_reopenSettings = true;
            }

            PluginHost pluginHost = new PluginHost();
            string message = null;

            // The wording with the user setting is used only when the LicenseState condition holds
            // and AppSettings is Dirty; it takes the long application name, the other wording the
            // short one. A string from the plug-in host wins, and the localized text is the
            // fallback when it returns null.
            if (LicenseState.TextGroupE.GroupAf.FlagsAf.Tag() && AppSettings.GetInstance().Dirty)
            {
                message = string.Format(Localizer.Culture, (pluginHost.GetString("N.AutomaticUpdatesInfoWithUserSetting") ?? Localizer.GetText("N.AutomaticUpdatesInfoWithUserSetting")), pluginHost.GetString("LongApplicationName"));
            }
            else
            {
                message = string.Format(Localizer.Culture, (pluginHost.GetString("N.AutomaticUpdatesInfo") ?? Localizer.GetText("N.AutomaticUpdatesInfo")), pluginHost.GetString("ShortApplicationName"));
            }

            // Argument array of four slots: the message, the OK button set and two nulls.
            object[] arguments = new object[4] { message, ActionHandlers.AboutView.DialogButtons.Ok, null, null };
            m_session.GetSession().OpenForm(ProtectionFeature.AutomaticUpdatesInfo, arguments, OnAutomaticUpdatesInfoClosed);
        }

        /// <summary>
        /// Decodes the Base64 Body setting as UTF-8 and hands it to the plug-in as its
        /// Configuration property; an invalid Base64 Body makes FromBase64String throw, and nothing
        /// here catches it.
        /// </summary>
        public void SetDecodedProperty()
        {
            AppSettings settings = AppSettings.GetInstance();
            byte[] decoded = Convert.FromBase64String(settings.Body);
            string configuration = Encoding.UTF8.GetString(decoded, 0, decoded.Length);
            SubscriptionPluginHost.GetInstance().SetStringValue(PluginProperty.Configuration, configuration);
        }

        private static LogLevel CheckLicenseFile()
        {
            return Dispatcher.GetInstance().CheckLicenseFile();
        }

        #region Processing Subscription

        /// <summary>
        /// Completion handler attached by Activate. It detaches itself first, so it runs once per
        /// Activate, and it disables the session. On success it stores the subscription number in
        /// Category, storing an empty string when the plug-in returns null.
        /// </summary>
        void RefreshLicense(object sender, EventArgs e)
        {
            SubscriptionPluginHost.GetInstance().ScanStateChanged -= RefreshLicense;

            m_session.SetEnabled(false);

            bool io = false;

            try
            {
                if (SubscriptionPluginHost.GetInstance().LastOperationSucceeded() == true)
                {
                    // Save subscription number:
                    string n = SubscriptionPluginHost.GetInstance().ReadSubscriptionNumber();

                    if (n != null)
                    {
                        AppSettings.GetInstance().Category = n;
                    }
                    else
                    {
                        AppSettings.GetInstance().Category = "";
                    }
                    
                    // io becomes true only if the LicenseState check is false and a non-silent
                    // update actually started.
                    if (!LicenseState.GroupB.BoolGroupA.Selected() && Dispatcher.GetInstance().StartUpdate(false) == true)
                    {
                        io = true;
                    }

                    // Pinned is set when bit 64 of the flags is on or no update started; for
                    // example, flags 80 (16 + 64) set Pinned even after an update started.
                    if ((SubscriptionPluginHost.Flags & 64) == 64 || !io)
                    {
                        AppSettings.GetInstance().Pinned = true;
                    }
                }
            }
            catch (Exception)
            {
                // Failures are reported, not rethrown, and the session stays disabled.
                m_session.GetSession().ReportError(ScanState.ActivationError);
            }
            catch
            {
                m_session.GetSession().ReportError(ScanState.ActivationError);
            }
            finally
            {
                // When an update was started, no status notification is sent here. Otherwise the
                // session is notified only if the plug-in reports Activated; this also runs after
                // an error.
                if (io == false)
                {
                    if (SubscriptionPluginHost.GetInstance().GetBooleanValue(PluginProperty.Activated))
                    {
                        m_session.NotifyStatusChanged();
                    }
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Re-adds only the entries ShowAutomaticUpdatesInfo removed, then notifies a status change
        /// in every case.
        /// </summary>
        private void OnAutomaticUpdatesInfoClosed(object sender, EventArgs e)
        {
            if (m_reopenScan)
            {
                Dispatcher.GetInstance().Add(ExitCode.Scan, null);
            }

            if (m_reopenQuarantine)
            {
                Dispatcher.GetInstance().Add(ExitCode.Quarantine, null);
            }

            if (m_reopenSettings)
            {
                Dispatcher.GetInstance().Add(ExitCode.Settings, null);
            }

            m_session.NotifyStatusChanged();
        }
    }
}
