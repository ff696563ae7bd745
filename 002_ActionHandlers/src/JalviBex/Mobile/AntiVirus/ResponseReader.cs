using System;

using App.Platform;
using Localizer = Common.LocalizedText;

namespace JalviBex.Mobile.AntiVirus
{
    internal abstract class KeyValueResponseBase : IScanListener
    {
        public abstract void Apply(IScanSession messager);

        protected static string GetValue(string list, string propName)
        {
            string[] props = list.Split(';');
            for (int i = 0; i < props.Length; i++)
            {
                if (props[i].StartsWith(propName + "=", StringComparison.OrdinalIgnoreCase))
                {
                    int index = props[i].IndexOf('=') + 1;
                    if (index > 0)
                    {
                        return props[i].Substring(index);
                    }
                }
            }
            return null;
        }
    }
}

namespace JalviBex.Mobile.AntiVirus
{

    /// <summary>
    /// Handles the reception of IPC messages.
    /// </summary>
    internal class ResponseReader
    {

        // Buffer size does not affect functionality, just use something large enough.
        // Must be multiple of 4 in size
        private const int BUFFER_SIZE = 1000;

        private IScanSession _appLogic;
        private ProtectionMonitor _ipcServer;
        private EventHandler _ipcMessageReceived;

        public ResponseReader()
        {
        }


        public void Start(ProtectionService dm, ProtectionMonitor ipcServer)
        {
            Stop();

            _appLogic = dm;
            if (ipcServer != null)
            {
                _ipcServer = ipcServer;
                _ipcMessageReceived = new EventHandler(OnMessageReceived);
                ipcServer.AddServiceStarted(_ipcMessageReceived);
            }
        }


        public void Stop()
        {
            if (_ipcServer != null && _ipcMessageReceived != null)
            {
                _ipcServer.RemoveServiceStarted(_ipcMessageReceived);
                _ipcMessageReceived = null;
            }

            _appLogic = null;
            _ipcServer = null;
        }


        #region Private
        // Recieve the ipc message.
        private void OnMessageReceived(object sender, EventArgs e)
        {
            byte[] buffer;
            try
            {
                buffer = new byte[BUFFER_SIZE];
            }
            catch
            {
                return;
            }
            uint len = (uint)buffer.Length;

            if(ReadMessage(ref buffer, ref len))
            {
                HandleMessage(buffer, len);
            }
        }

        private static bool ReadMessage(ref byte[] buffer, ref uint len)
        {
            bool ret = false;
            try
            {
                ret = Model.DriverInterface.ReadMessage(buffer, ref len);
            }
            catch (Exception)
            {
                throw new Exception(String.Format(
                    Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "6"));
            }
            catch
            {
                throw new Exception(String.Format(
                    Localizer.Culture, Localizer.GetText("M.Error.InternalError"), "6"));
            }
            return ret;
        }


        private void HandleMessage(byte[] buffer, uint len)
        {
            byte[] raw;
            try
            {
                raw = new byte[len];
            }
            catch
            {
                return;
            }
            Array.Copy(buffer, 0, raw, 0, (int)len);

            // Determine which type of message we've got.

            IScanListener info = ResponseFactory.Parse(raw);

            if (info != null)
            {
                info.Apply(_appLogic);
            }
        }
        #endregion
    }
}
