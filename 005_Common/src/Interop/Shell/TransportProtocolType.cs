/*
 * Wraps one ExitCode protocol value and renders it as "TCP" or "UDP", or as an empty string for
 * any other value.
 */
using NativeInterop;

namespace Interop.Shell
{
    public class TransportProtocolType
    {
        private ExitCode protocol; //ProtocolUsed

        public ExitCode Protocol() { return protocol; }
        public void SetProtocol(ExitCode value) { protocol = value; }
        
        /// <summary>
        /// SetProtocol can change the value later, and ToString always reflects the current one.
        /// </summary>
        public TransportProtocolType(ExitCode value) 
        {
            SetProtocol(value);
        }

        public override string ToString()
        {
            switch (Protocol())
            {
                case ExitCode.Tcp:
                    return "TCP";
                case ExitCode.Udp:
                    return "UDP";
                default:
                    return "";
            }
        }
    }    
}
