using System;
using Catalog;

namespace Interop.Shell
{
    internal class ActionEventArgs : EventArgs
    {
        private DeviceKind info;
        private string message;

        public DeviceKind Info
        {
            get { return info; }
            set { info = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public ActionEventArgs()
        {
        }

        public ActionEventArgs(DeviceKind info, string message)
        {
            this.info = info;
            this.message = message;
        }
    }
}
