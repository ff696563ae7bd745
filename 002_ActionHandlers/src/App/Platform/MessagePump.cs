namespace App.Platform
{
    using System.Windows.Forms;

    /// <summary>
    /// Runs the program's message loop and hands each window message to the added filters.
    /// </summary>
    internal sealed class MessagePump
    {
        private MessagePump()
        {
        }

        public static void RunWithForm(Form form)
        {
            // The form is never shown, so never loads, and a loop whose main form has not loaded ticks no timer but
            // spins on their expiry: the loop runs without a main form (the form gets its messages all the same).
            Application.Run();
        }

        public static void AddFilter(IMessageFilter filter)
        {
            Application.AddMessageFilter(new FilterAdapter(filter));
        }

        public static void PostQuit()
        {
            Application.ExitThread();
        }

        /// <summary>
        /// Passes a desktop message to a filter that takes the device's message type.
        /// </summary>
        private sealed class FilterAdapter : System.Windows.Forms.IMessageFilter
        {
            private readonly IMessageFilter filter;

            public FilterAdapter(IMessageFilter filter)
            {
                this.filter = filter;
            }

            public bool PreFilterMessage(ref Message m)
            {
                Microsoft.WindowsCE.Forms.Message msg = new Microsoft.WindowsCE.Forms.Message { HWnd = m.HWnd, Msg = m.Msg, WParam = m.WParam, LParam = m.LParam };
                bool handled = this.filter.FilterMessage(ref msg);
                m.Result = msg.Result;
                return handled;
            }
        }
    }
}
