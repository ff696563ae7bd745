using System;

using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using App.Device;
using App.Platform;
using Model;
using Localizer = Common.LocalizedText;


namespace JalviBex.Mobile.AntiVirus
{
    internal abstract class FormManagerBase : IAlertDialogHost, IDisposable
    {
        // Creates the appropriate form
        protected abstract Form CreateForm(ProtectionFeature type, object param);

        private bool _isDisposed;

        private IRenderer _textManager;
        private IImageSource _notifierLib;
        private IThemeColors _settingsManager;
        private ILayoutMetrics _platformServices;

        private IScanSession appLogic;

        private ArrayList _forms = new ArrayList();
        private Form activeForm;  //The form in focus

        // Hybrid hash table for storing the order of program windows.
        private readonly HybridDictionary _windowPriorities = new HybridDictionary();

        private string _formTitle; // The caption of the form 


        public IRenderer Storage
        {
            get
            {
                if (_textManager == null)
                {
                    _textManager = new PluginHost();
                }
                return _textManager;
            }
        }

        public IImageSource Updater
        {
            get
            {
                if (_notifierLib == null)
                {
                    _notifierLib = new IconCache(AppPaths.GraphicsDllName());
                }
                return _notifierLib;
            }
        }

        public IThemeColors Configuration
        {
            get
            {
                if (_settingsManager == null)
                {
                    _settingsManager = OperatorThemeFactory.Create(LicenseState.TextGroupE.Title());
                }
                return _settingsManager;
            }
        }

        public ILayoutMetrics LicenseInfo
        {
            get
            {
                if (_platformServices == null)
                {
                    _platformServices = OperatorFactory.Create(LicenseState.TextGroupE.Subtitle());
                }
                return _platformServices;
            }
        }


        public Form TopForm
        {
            get
            {
                if (_forms.Count < 1)
                    return null;
                return (Form)_forms[_forms.Count - 1];
            }
        }


        #region Static functions

        #region Public functions

        public static bool PromptRestart()
        {
            PluginHost messager = new PluginHost();
            string appname = messager.GetString("ShortApplicationName");
            DialogResult result = MessageBox.Show(
                string.Format(Localizer.Culture, Localizer.GetText("M.ConfirmDeviceRestart"), appname),
                appname,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button1);

            return (result == DialogResult.Yes);
        }

        #endregion

        #endregion

        #region Public functions

        public void Dispose()
        {
            Release(true);
            GC.SuppressFinalize(this);
        }

        public void BringToFront()
        {
            // Activates the visible form first in the   priority list. 
            if (Dispatcher.GetInstance().IsServiceRunning())
            {
                if (_forms.Count < 1)
                {
                    Open(ProtectionFeature.A, null);
                }
                else
                {
                    Form form = (Form)_forms[_forms.Count - 1];    //The visible form on the top of the z-order
                    DeviceState.NativeMethods.SetForegroundWindow((IntPtr)((int)form.Handle | 1));
                }
            }
            else
            {
                Dispatcher.GetInstance().StartService();
            }
        }

        public bool ConfirmExit()
        {
            string text;
            string shortAppName = appLogic.GetSession().Storage.GetString("ShortApplicationName");

            // true if device has infected items
            bool infections = appLogic.GetResourceGuard().GetItemCount() > 0;
            bool oldUdaDatabase = Dispatcher.GetInstance().IsProtectionActive();
            bool oldDbWhileRoaming = 
                (Dispatcher.GetInstance().IsProtectionActive() && Dispatcher.GetInstance().IsProtectionActive() && (object)Dispatcher.GetInstance().GetFirewallLevel() != (object)ProtectionLevel.AllowAll());

            if (oldDbWhileRoaming || oldUdaDatabase)
            {
                text = infections ? 
                    Localizer.GetText("M.ConfirmExit.Infections") : 
                    Localizer.GetText("M.ConfirmExit.Protection");
            }
            else if (infections)
            {
                text = Localizer.GetText("M.ConfirmExit.Infections");
            }
            else
            {
                return true;
            }
            
            text = string.Format(Localizer.Culture, text, shortAppName, shortAppName);
            
            DialogResult result = this.ShowMessage(
                text,
                Localizer.GetText("M.ConfirmExit.Caption"),
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Asterisk,
                MessageBoxDefaultButton.Button2);

            return (result == DialogResult.Yes);
        }

        public virtual bool ConfirmProductActivation()
        {
            return ShowMessage(Localizer.GetText("M.ConfirmUpdate"), Localizer.GetText("M.ConfirmProductActivation.Caption"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }

        public bool ConfirmUpdate()
        {
            return ShowMessage(Localizer.GetText("M.ConfirmUpdate"), Localizer.GetText("M.ConfirmUpdate.Caption"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }

        public virtual DialogResult ShowMessage(string infoText, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            Cursor oldCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.Default;
                appLogic.TryResume();
                return MessageBox.Show(infoText, caption, buttons, icon, defaultButton);
            }
            finally
            {
                Cursor.Current = oldCursor;
            }
        }


        public virtual void ReportError(ScanState type)
        {
            Dispatcher.GetInstance().Add(ExitCode.N, new string[] { ((int)type).ToString(CultureInfo.InvariantCulture) });
        }

        public bool IsOpen(ProtectionFeature type)
        {
            if (GetOpenForm(type) == null)
                return false;
            return true;
        }

        #endregion

        #region Private functions

        // Displays the window of the given type.
        public bool Open(ProtectionFeature type, object param)
        {

            return OpenForm(type, param, null);
        }

        public bool OpenForm(ProtectionFeature type, object param, EventHandler OnClose)
        {
            try
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                // First close the previous instance of the window.
                if (param != null)
                    CloseInstance(type);

                // Close all the windows which should not be visible anymore
                CloseFormsAbove(type);

                // See whether there is already an instance of this type in the app window list.
                Form oldform = GetOpenForm(type);
                if (oldform == null)
                {
                    try
                    {
                        oldform = CreateForm(type, param);
                        if (oldform == null)
                            throw new Exception();
                        AddForm(oldform);
                        // Register the event for closing the window.
                        if (OnClose != null)
                            oldform.Disposed += OnClose;
                        // Display the window; it fills the screen, as a window does on the device.
                        oldform.StartPosition = FormStartPosition.Manual;
                        oldform.Bounds = Screen.PrimaryScreen.WorkingArea;
                        oldform.Show();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    _forms.Remove(oldform);
                    _forms.Add(oldform);
                }

                // Activate the visible window which is now on top.
                BringToFront();

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        // There may in theory be some problems if there are multiple windows of a certain type.
        public void CloseFormsAbove(ProtectionFeature type)
        {

            int w = (int)_windowPriorities[type];
            // Run the iteration backwards to avoid a problem with removing the windows in the iteration
            for (int i = _forms.Count - 1; i >= 0; i--)
            {
                IScanSource win = (IScanSource)_forms[i];
                if ((int)_windowPriorities[win.Kind] > w)
                { // Close the window with lower priority.

                    RemoveForm((Form)win);
                }
            }
        }

        public void CloseAll()
        {
            try
            {
                if (Dispatcher.GetInstance() != null)
                    Dispatcher.GetInstance().Clear();
            }
            catch (Exception)
            {
            }
            catch
            {
            }

            // Close each open form
            int count = _forms.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                RemoveForm((Form)_forms[i]);
            }
        }

        public void DismissDialog()
        {
            if (TopForm == null)
                return;

            // Some level dialog may be open - close it if so
            StringBuilder str = new StringBuilder(255);
            IntPtr hwndPopup = DeviceState.NativeMethods.GetWindow(TopForm.Handle, DeviceState.NativeMethods.WindowRelation.First);

            while (hwndPopup != IntPtr.Zero)
            {
                // Get the class name of the window.
                int len = DeviceState.NativeMethods.GetClassName(hwndPopup, str, 255);
                if (len > 0)
                {
                    // Is it a dialog window
                    if (string.Compare(str.ToString(), "Dialog", StringComparison.Ordinal) == 0)
                    {
                        // Is it the subwindow of the form
                        if (DeviceState.NativeMethods.GetParent(hwndPopup).Equals(TopForm.Handle))
                        {
                            // Close the dialog                        
                            DeviceState.NativeMethods.DestroyWindow(hwndPopup);
                            break;
                        }
                    }
                }
                hwndPopup = DeviceState.NativeMethods.GetWindow(hwndPopup, DeviceState.NativeMethods.WindowRelation.Next);
            }
        }

        // Close the instance of the form.
        public void CloseForm(ProtectionFeature type)
        {
            {
                // Run the iteration backwards to avoid a problem with removing the windows in the iteration
                for (int k = _forms.Count - 1; k >= 0; k--)
                {
                    IScanSource win = (IScanSource)_forms[k];
                    if (win.Kind == type)
                    { // Close the window with lower priority.
                        RemoveForm((Form)win);
                    }
                }
            }
        }

        #endregion


        // Returns the caption for the active form
        protected string GetFormTitle()
        {
            return _formTitle;
        }

        protected FormManagerBase(IScanSession dm)
        {
            appLogic = dm;

            _windowPriorities[ProtectionFeature.A] = 0; // Lowest priority

            // Level 1
            _windowPriorities[ProtectionFeature.i] = 1;
            _windowPriorities[ProtectionFeature.c] = 1;
            _windowPriorities[ProtectionFeature.b] = 1;
            _windowPriorities[ProtectionFeature.G] = 1;
            _windowPriorities[ProtectionFeature.a] = 1;
            _windowPriorities[ProtectionFeature.l] = 1;
            _windowPriorities[ProtectionFeature.M] = 1;
            _windowPriorities[ProtectionFeature.d] = 1;

            // Level 2
            _windowPriorities[ProtectionFeature.Alert] = 2;
            _windowPriorities[ProtectionFeature.Restore] = 2;
            _windowPriorities[ProtectionFeature.g] = 2;
            _windowPriorities[ProtectionFeature.C] = 2;
            _windowPriorities[ProtectionFeature.I] = 2;
            _windowPriorities[ProtectionFeature.H] = 2;
            _windowPriorities[ProtectionFeature.B] = 2;
            _windowPriorities[ProtectionFeature.m] = 2;
            _windowPriorities[ProtectionFeature.N] = 2;

            // Level 3
            _windowPriorities[ProtectionFeature.E] = 3;
            _windowPriorities[ProtectionFeature.F] = 3;
            _windowPriorities[ProtectionFeature.j] = 3;

            // Level 4
            _windowPriorities[ProtectionFeature.K] = 4;
            _windowPriorities[ProtectionFeature.k] = 4;
            _windowPriorities[ProtectionFeature.Enabled] = 4;
            _windowPriorities[ProtectionFeature.e] = 4;
            _windowPriorities[ProtectionFeature.f] = 4;

            // Topmost windows
            _windowPriorities[ProtectionFeature.J] = 5;
            _windowPriorities[ProtectionFeature.n] = 5;

            _formTitle = this.Storage.GetString("FormTitle");
        }

        #region Protected functions

        protected virtual void Release(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {

                    // Close open forms
                    CloseAll();
                    // Release the notifier library
                    if (_notifierLib != null)
                    {
                        _notifierLib.Dispose();
                        _notifierLib = null;
                    }
                    // Dispose the text manager
                    if (_textManager != null)
                    {
                        _textManager.Dispose();
                        _textManager = null;
                    }
                }

                _isDisposed = true;
            }

        }

        protected virtual void OnAllClosed()
        {
        }

        #endregion

        #region Private functions

        private void AddForm(Form form)
        {
            form.Text = String.Empty;
            form.Closed += new EventHandler(OnFormClosed);
            form.GotFocus += new EventHandler(OnFormGotFocus);
            form.Activated += new EventHandler(OnFormActivated);
            form.Deactivate += new EventHandler(OnFormDeactivated); ;
            _forms.Add(form);
        }

        private void OnFormClosed(object sender, EventArgs e)
        {
            IScanSource form = sender as IScanSource;
            // Remove the window from the app window list.
            _forms.Remove(sender);
            // Close all the windows which have lower priority than this
            CloseFormsAbove(form.Kind);

            // Activate the visible window which is now on top.
            bool formSakuClosed = (sender == activeForm);

            if (formSakuClosed && _forms.Count > 0 && form.Kind != ProtectionFeature.J)
            {
                BringToFront();
            }

            // All the windows are gone.
            if (_forms.Count == 0)
            {
                OnAllClosed();
            }
        }

        // Triggered when any window gets focus through user action
        // or when a window is made focused unless it  was the focused window.
        private void OnFormGotFocus(object sender, EventArgs e)
        {
            IScanSource win = sender as IScanSource;
            if (win != null)
            {
                activeForm = (Form)win;
                activeForm.Text = GetFormTitle(); // Set the active form name
                if (_forms.Contains(activeForm) && activeForm != TopForm)
                { // set the window to focused position
                    _forms.Remove(activeForm);
                    _forms.Add(activeForm);
                }
                CloseFormsAbove(((IScanSource)activeForm).Kind);
            }

            appLogic.TryActivate();
        }


        // Triggered when any window gets focus by adding it or making it focused.
        private void OnFormActivated(object sender, EventArgs e)
        {
            activeForm = (Form)sender;
            // The active window carries the program's title, also when the focus went to one of
            // its controls and the form itself got none.
            activeForm.Text = GetFormTitle();
        }

        /// <summary>
        /// Form gets deactivated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFormDeactivated(object sender, EventArgs e)
        {
            if (sender == activeForm)
                activeForm = null;
        }

        // GetOpenForm: If there is already a window of the given type open
        // it returns the window.  Otherwise it returns null.
        private Form GetOpenForm(ProtectionFeature type)
        {
            {
                foreach (IScanSource win in _forms)
                {
                    if (win.Kind == type)
                        return (Form)win;
                }
            }
            return null;
        }

        // Close the window brutally by closing it
        private void CloseInstance(ProtectionFeature type)
        {
            {
                foreach (Form win in _forms)
                {
                    if (((IScanSource)win).Kind == type)
                    {
                        win.Close();
                        // Found it. No need to look for more.
                        break;
                    }
                }
            }
        }

        // Close the window brutally by closing it
        private void RemoveForm(Form form)
        {
            _forms.Remove(form);
            // Deregsiter events from the target form
            form.Closed -= new EventHandler(OnFormClosed);
            form.GotFocus -= new EventHandler(OnFormGotFocus);
            form.Activated -= new EventHandler(OnFormActivated);
            form.Deactivate -= new EventHandler(OnFormDeactivated); ;

            form.Close();
        }
        #endregion
    }
}
