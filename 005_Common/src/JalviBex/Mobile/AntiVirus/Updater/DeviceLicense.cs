namespace JalviBex.Mobile.AntiVirus.Updater
{
    using System;
    using System.Runtime.InteropServices;
    using Common;
    using Devices;

    /// <summary>
    /// Holds the data connection the update runs over: the Internet, or the preview service's access points.
    /// </summary>
    internal class DeviceLicense : IDisposable
    {
        private const uint ConnectTimeout = 60000;
        private static readonly Guid InternetNetwork = new Guid("436EF144-B4FB-4863-A041-8F905A62C572");
        private IntPtr connection = IntPtr.Zero;

        public DeviceLicense()
        {
            this.Connect(InternetNetwork);
        }

        /// <summary>
        /// Connects through the first of the named access points; TamperException when one is not on the device.
        /// </summary>
        public DeviceLicense(string[] accessPoints)
        {
            Guid[] networks = new Guid[accessPoints.Length];
            for (int i = 0; i < accessPoints.Length; i++)
            {
                if (ConnectionManager.MapConRef(0, accessPoints[i], out networks[i]) != 0)
                {
                    throw new TamperException(accessPoints[i]);
                }
            }
            this.Connect(networks[0]);
        }

        public void Dispose()
        {
            if (this.connection != IntPtr.Zero)
            {
                ConnectionManager.ReleaseConnection(this.connection, 0);
                this.connection = IntPtr.Zero;
            }
        }

        private void Connect(Guid network)
        {
            ConnectionManager.ConnectionInfo info = new ConnectionManager.ConnectionInfo();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.dwParams = (uint)ConnectionManager.CONNMGR_PARAM_GUIDDESTNET;
            info.dwPriority = (uint)ConnectionManager.CONNMGR_PRIORITY_USERINTERACTIVE;
            info.guidDestNet = network;
            uint status = 0;
            ConnectionManager.EstablishConnectionSync(ref info, ref this.connection, ConnectTimeout, ref status);
        }
    }
}
