using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using FirewallInterop;

namespace Common
{
    /// <summary>
    /// Defines a button over a control. That button itsef can be represented as a real
    /// Button or MenuItem.
    /// </summary>
    public class ActionButton
    {
        private System.Windows.Forms.Button m_button;                   // button on control
        private System.Windows.Forms.MenuItem m_menuitem;               // menuitem on control

        public ActionButton()
        {
            if (SystemIdentity.IsPocketPc())
            {
                m_button = new System.Windows.Forms.Button();
            }
            else
            {
                m_menuitem = new System.Windows.Forms.MenuItem();
            }
        }

        /// <summary>
        /// enables or disables the Button or button in MenuItem
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (m_button != null)
                {
                    return m_button.Enabled;
                }
                else
                {
                    return m_menuitem.Enabled;
                }
            }
            set
            {
                if (m_button != null)
                {
                    m_button.Enabled = value;
                }
                else
                {
                    m_menuitem.Enabled = value;
                }
            }
        }

        /// <summary>
        /// accesses the Text of the button or button in MenuItem
        /// </summary>
        public string Text
        {
            get
            {
                if (m_button != null)
                {
                    return m_button.Text;
                }
                else
                {
                    return m_menuitem.Text;
                }
            }
            set
            {
                if (m_button != null)
                {
                    m_button.Text = value;
                }
                else
                {
                    m_menuitem.Text = value;
                }
            }
        }

        public MenuItem MenuItem
        {
            get { return m_menuitem; }
        }

        public System.Windows.Forms.Button Button
        {
            get { return m_button; }
        }
    }

    /// <summary>
    /// Event arguments for the CommandReceived event of a HtmlDialog.
    /// </summary>
    public class HtmlActionEventArgs : EventArgs
    {
        private int m_commandId = 0;

        public HtmlActionEventArgs(int commandId)
        {
            m_commandId = commandId;
        }

        public int CommandId
        {
            get
            {
                return m_commandId;
            }
        }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Class representing a notification bubble with HTML content and two soft keys.
    /// </summary>
    class HtmlDialog : IDisposable
    {

        #region Private/protected constants

        private const string NOTIFICATION_CLSID = "6D949ED3-E577-48b2-BD51-D78A6B8D02B6";

        /// <summary> Update mask covering priority, duration, icon, HTML and title. </summary>
        private const uint UPDATE_ALL = 31;

        #endregion Private/protected constants


        #region Public enums

        public enum EPriority : int
        {
            Inform = 433,
            Iconic = 434
        }

        [Flags]
        public enum EFlags : uint
        {
            StraightToTray = 0x00000001,
            Critical = 0x00000002,
            ForceMessage = 0x00000008,
            DisplayOn = 0x00000010,
            Silent = 0x00000020,
        }

        #endregion Public enums


        #region Event

        #region EventHandler

        public event EventHandler<HtmlActionEventArgs> CommandReceived;

        #endregion EventHandler

        #region EventHandlerMethods

        protected void OnCommandReceived(int commandId)
        {
            if (CommandReceived != null)
            {
                CommandReceived(this, new HtmlActionEventArgs(commandId));
            }
        }

        #endregion EventHandlerMethods


        #region MessageSink

        /// <summary>
        /// Sink for the commands of the notification ... just passes on via the event handler
        /// </summary>
        internal class CCommandSink : MessageWindow
        {
            private const int WM_COMMAND = 0x0111;
            private HtmlDialog m_parent;

            public CCommandSink(HtmlDialog parent)
            {
                m_parent = parent;
            }

            protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message msg)
            {
                if (msg.Msg == WM_COMMAND)
                {
                    m_parent.OnCommandReceived((int)msg.WParam);
                }
            }
        }

        #endregion MessageSink

        #endregion Event


        #region Methods

        /// <summary>
        /// Shows the notification, or updates it if it is already shown.
        /// </summary>
        public unsafe void Show()
        {
            fixed (char* pHtml = m_html.ToCharArray(), pTitle = m_title.ToCharArray(),
                   pLeft = m_leftSoftKeyText.ToCharArray(), pRight = m_rightSoftKeyText.ToCharArray())
            {
                m_data.pszHTML = pHtml;
                m_data.pszTitle = pTitle;
                m_data.softKey1.pszTitle = pLeft;
                m_data.softKey1.skc.wpCmd = m_leftSoftKeyCommand;
                m_data.softKey2.pszTitle = pRight;
                m_data.softKey2.skc.wpCmd = m_rightSoftKeyCommand;

                if (!m_bVisible)
                {
                    if (ProvisioningNative.NotificationAdd(ref m_data) == 0)
                        m_bVisible = true;
                }
                else if (ProvisioningNative.NotificationUpdate(UPDATE_ALL, ref m_data) != 0)
                {
                    m_bVisible = false;
                }
            }
        }

        /// <summary>
        /// Removes the notification.
        /// </summary>
        public void Remove()
        {
            ProvisioningNative.NotificationRemove(ref m_data.clsid, m_data.dwID);
            m_bVisible = false;
        }

        #endregion Methods


        #region Properties

        /// <summary>
        /// Handle of the icon shown with the notification
        /// </summary>
        public IntPtr Icon
        {
            get { return m_data.hicon; }
            set { m_data.hicon = value; }
        }

        /// <summary>
        /// HTML content of the notification
        /// </summary>
        public string Html
        {
            get { return m_html; }
            set { m_html = value + '\0'; }
        }

        /// <summary>
        /// Title of the notification
        /// </summary>
        public string Caption
        {
            get { return m_title; }
            set { m_title = value + '\0'; }
        }

        /// <summary>
        /// Display duration in seconds
        /// </summary>
        public UInt32 Duration
        {
            get { return m_data.csDuration; }
            set { m_data.csDuration = value; }
        }

        /// <summary>
        /// When true, disposing removes the notification
        /// </summary>
        public bool RemoveOnDispose
        {
            get { return m_bRemoveOnDispose; }
            set { m_bRemoveOnDispose = value; }
        }

        /// <summary>
        /// Priority of the notification
        /// </summary>
        public int Priority
        {
            get { return m_data.npPriority; }
            set { m_data.npPriority = value; }
        }

        /// <summary>
        /// Display flags of the notification
        /// </summary>
        public EFlags Flags
        {
            get { return (EFlags)m_data.grfFlags; }
            set { m_data.grfFlags = (uint)value; }
        }

        /// <summary>
        /// Shows or removes the notification
        /// </summary>
        public bool Visible
        {
            get { return m_bVisible; }
            set
            {
                if (value)
                    Show();
                else
                    Remove();
            }
        }

        /// <summary>
        /// Text of the left soft key
        /// </summary>
        public string LeftSoftKeyText
        {
            get { return m_leftSoftKeyText; }
            set { m_leftSoftKeyText = value + '\0'; }
        }

        /// <summary>
        /// Text of the right soft key
        /// </summary>
        public string RightSoftKeyText
        {
            get { return m_rightSoftKeyText; }
            set { m_rightSoftKeyText = value + '\0'; }
        }

        /// <summary>
        /// Command id sent when the left soft key is pressed
        /// </summary>
        public UInt32 LeftSoftKeyCommand
        {
            get { return m_leftSoftKeyCommand; }
            set { m_leftSoftKeyCommand = value; }
        }

        /// <summary>
        /// Command id sent when the right soft key is pressed
        /// </summary>
        public UInt32 RightSoftKeyCommand
        {
            get { return m_rightSoftKeyCommand; }
            set { m_rightSoftKeyCommand = value; }
        }

        #endregion Properties


        #region Constructor

        /// <summary>
        /// Constructs a HtmlDialog with a unique id and creates the sink
        /// that receives the commands of the notification.
        /// </summary>
        public HtmlDialog()
        {   // constructor
            m_sink = new CCommandSink(this);
            m_data.cbStruct = (UInt32)Marshal.SizeOf(m_data);
            m_data.dwID = (UInt32)Interlocked.Increment(ref s_lastId);
            m_data.clsid = new Guid(NOTIFICATION_CLSID);
            m_data.npPriority = (int)EPriority.Inform;
            m_data.grfFlags = 0;
            m_data.csDuration = 0;
            m_data.hwndSink = m_sink.Hwnd;
            m_data.lParam = 0;
        }

        #endregion Constructor


        #region Dispose

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Dispose


        #region Private/protected fields

        /// <summary> Last id given to a notification. </summary>
        private static int s_lastId;

        /// <summary> The notification data passed to the shell. </summary>
        private ProvisioningNative.NotificationData m_data = new ProvisioningNative.NotificationData();

        /// <summary> HTML content, NULL terminated. </summary>
        private string m_html = "";

        /// <summary> Title, NULL terminated. </summary>
        private string m_title = "";

        /// <summary> Left soft key text, NULL terminated. </summary>
        private string m_leftSoftKeyText = "";

        /// <summary> Right soft key text, NULL terminated. </summary>
        private string m_rightSoftKeyText = "";

        private UInt32 m_leftSoftKeyCommand;

        private UInt32 m_rightSoftKeyCommand;

        /// <summary> True when the notification is shown, false otherwise. </summary>
        private bool m_bVisible;

        private bool m_bRemoveOnDispose;

        /// <summary> Whether or not the object has already been disposed. </summary>
        private Boolean m_bDisposed;

        private CCommandSink m_sink;

        #endregion Private/protected fields


        #region Private/protected methods

        /// <summary> 
        /// This Dispose() is intentionally not public.  Applications should call the parameterless version.
        /// </summary>
        protected virtual void Dispose(Boolean bDisposing)
        {
            if (!m_bDisposed)
            {
                if (bDisposing)
                {   // if this Dispose was called from the full Dispose, we'll be disposing managed objects.
                    if (m_bRemoveOnDispose)
                    {
                        Remove();
                    }
                    if (m_sink != null)
                    {
                        m_sink.Dispose();
                        m_sink = null;
                    }
                }
            }
            m_bDisposed = true;
        }
        #endregion Private/protected methods
    }

}
