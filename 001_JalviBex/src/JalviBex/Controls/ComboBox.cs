/*
 * Extends the standard combo box with a read-only DroppedDown that asks the native control for its
 * open state, and with arrow-key focus movement on key-navigation devices.
 */
using System.Windows.Forms;
using App.Rendering.Com;
using App.Rendering.Scaling;

namespace JalviBex.Controls
{
    public class ComboBox : System.Windows.Forms.ComboBox
	{
        private const uint CB_GETDROPPEDSTATE = 0x0157;

		/// <summary>
        /// Is the combo box rolled open.
        /// </summary>
        public bool DroppedDown
        {
            get
            {
                // Sends the Win32 CB_GETDROPPEDSTATE message; any nonzero reply counts as open.
                return (DeviceState.NativeMethods.SendMessage(this.Handle, CB_GETDROPPEDSTATE, 0, 0) != 0);
            }
        }
        
		
		/// <summary>
        /// To capture arrow keys.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            try
            {
                if (DpiScaling.UsesKeyNavigation())
                {
                    // Up and Down move focus only while the list is closed, leaving them to the
                    // open list; Left and Right always move focus, with wrapping.
                    if (!this.DroppedDown)
                    {
                        if (e.KeyCode == Keys.Up)
                        {
                            Parent.SelectNextControl(this, false, true, true, true);
                            e.Handled = true;
                        }
                        if (e.KeyCode == Keys.Down)
                        {
                            Parent.SelectNextControl(this, true, true, true, true);
                            e.Handled = true;
                        }
                    }
                    if (e.KeyCode == Keys.Left)
                    {
                        Parent.SelectNextControl(this, false, true, true, true);
                        e.Handled = true;
                    }
                    if (e.KeyCode == Keys.Right)
                    {
                        Parent.SelectNextControl(this, true, true, true, true);
                        e.Handled = true;
                    }
                }
            }
            finally
            {
                base.OnKeyDown(e);
            }

        }
	}
}
