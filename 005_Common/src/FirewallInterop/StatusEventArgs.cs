using System;
using NativeInterop;

namespace FirewallInterop
{
    internal class StatusEventArgs : EventArgs
    {
        private UpdateCode status;

        public UpdateCode Status
        {
            get { return status; }
            set { status = value; }
        }

        public StatusEventArgs()
        {
        }

        public StatusEventArgs(UpdateCode status)
        {
            this.status = status;
        }
    }
}
