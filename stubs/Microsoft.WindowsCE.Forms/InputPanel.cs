// Stand-in for the Compact Framework's Microsoft.WindowsCE.Forms.InputPanel (the soft input panel, SIP),
// InputModeEditor and InputMode. This machine has no soft keyboard: the panel stays hidden and input modes have nothing to switch.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : IDisposable
    {
        private bool enabled;

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value) return;
                enabled = value;
                if (EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);
            }
        }

        public Rectangle Bounds
        {
            get { return enabled ? new Rectangle(0, Screen.PrimaryScreen.Bounds.Height - 80, Screen.PrimaryScreen.Bounds.Width, 80) : Rectangle.Empty; }
        }

        public void Dispose()
        {
            EnabledChanged = null;
        }
    }

    public enum InputMode
    {
        Numeric = 4
    }

    public static class InputModeEditor
    {
        public static void SetInputMode(Control control, InputMode mode)
        {
            // Without a soft keyboard there is no mode to switch.
        }
    }
}
