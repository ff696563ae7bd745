namespace App.Platform
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Raises events on the thread that created it (the user interface thread), whichever thread
    /// asks.
    /// </summary>
    internal sealed class EventDispatcher : IDisposable
    {
        private Control target = new Control();

        public EventDispatcher()
        {
            // Creates the window now, so that it belongs to this thread.
            IntPtr handle = this.target.Handle;
        }

        public void Raise(EventHandler handler, object sender, EventArgs args)
        {
            if (this.target.InvokeRequired)
            {
                this.target.BeginInvoke(handler, sender, args);
            }
            else
            {
                handler(sender, args);
            }
        }

        public void Raise(EventHandler handler)
        {
            this.Raise(handler, this, EventArgs.Empty);
        }

        public void Dispose()
        {
            this.target.Dispose();
        }
    }
}
