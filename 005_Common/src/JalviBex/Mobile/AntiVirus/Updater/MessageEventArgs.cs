/*
 * Holds one status-line text, which EventDispatcher passes to the view's SetStatusText. An empty
 * string is posted to clear the line.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
    using System;

    public class MessageEventArgs : EventArgs
    {
        private string message;

        protected MessageEventArgs()
        {
        }

        public MessageEventArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }
    }
}
