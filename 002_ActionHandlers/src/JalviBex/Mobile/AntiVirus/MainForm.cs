namespace JalviBex.Mobile.AntiVirus
{
    using System.Windows.Forms;
    using App.Platform;

    /// <summary>
    /// The program's main window, never shown: it keeps the message loop running while the screens
    /// open and close, and hands the window messages it receives to the session.
    /// </summary>
    internal class MainForm : Form
    {
        public MainForm()
        {
            this.ShowInTaskbar = false;
            // Its window exists though it is never shown: the messages for the program, and the
            // quit request that ends the message loop, are sent to it.
            this.CreateHandle();
        }

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(false);
        }

        protected override void WndProc(ref Message m)
        {
            IScanSession session = EngineHolder.GetEngine();
            Microsoft.WindowsCE.Forms.Message message = new Microsoft.WindowsCE.Forms.Message { HWnd = m.HWnd, Msg = m.Msg, WParam = m.WParam, LParam = m.LParam };
            if (session != null && session.FilterWindowMessage(ref message))
            {
                m.Result = message.Result;
                return;
            }
            base.WndProc(ref m);
        }
    }
}
