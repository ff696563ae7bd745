using System;
using System.Text.RegularExpressions;
using System.Globalization;

using App.Device;
using App.Platform;
using Model;
using DateTime = System.DateTime;

namespace JalviBex.Mobile.AntiVirus
{

    internal class ActivationResponse : EncodedResponseBase
    {

        int _operation;
        int _state;
        int _result;

        DateTime expirationTime;
        string activationKey;
        Uri purchaseURL;

        public static ActivationResponse TryParse(byte[] raw)
        {
            try
            {
                byte[] messageContents = DecodePayload(raw);

                if (messageContents != null)
                {
                    // Make a string of the null terminated buffer
                    string message = System.Text.Encoding.ASCII.GetString(messageContents, 0, messageContents.Length);

                    // Validate the information according to the protocol syntax.
                    Match match = Regex.Match(message, "operation=[1-9][0-9]*;state=[1-9][0-9]*;result=[1-9][0-9]*;expires=[0-3][0-9]\\.[0-1][0-9]\\.[0-9]{4};Key=.{28};URL=.+", RegexOptions.IgnoreCase);
                    if (!match.Success || match.Length != message.Length)
                        return null;

                    // Extract information from the message.                    
                    int operation = Int32.Parse(GetValue(message, "operation"), CultureInfo.InvariantCulture);
                    int state = Int32.Parse(GetValue(message, "state"), CultureInfo.InvariantCulture);
                    int result = Int32.Parse(GetValue(message, "result"), CultureInfo.InvariantCulture);
                    DateTime expirationTime = DateTime.ParseExact(GetValue(message, "expires"), "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    string activationKey = GetValue(message, "Key");
                    Uri purchaseURL = new Uri(GetValue(message, "URL"));

                    // make the info
                    return new ActivationResponse(operation, state, result, expirationTime, activationKey, purchaseURL);
                }
            }
            catch
            {
            }
            return null;
        }


        public override void Apply(IScanSession wm)
        {
            AppSettings s = AppSettings.GetInstance();
            s.Open();
            try
            {
                // Set the new DB expiration time. Must be done first
                s.LastSync = expirationTime;

                // Save the returned state.
                s.Timeout = _state;

                // Update the activation key.
                s.Title = activationKey;

                // Update the purchase URL.
                s.Website = purchaseURL;
            }
            finally
            {
                s.Close();
            }

            if (_operation == (int)ResponseAction.Block)
	        {
                if( _result == (int)OperationKind.Restart)
		        {
                    Dispatcher.GetInstance().Add(ExitCode.I, null);
                    return;
		        }
                else if( _result == (int)OperationKind.Clean)
		        {
                    Dispatcher.GetInstance().Add(ExitCode.e, null);
                    return;
		        }
	        }
            else if (_operation == (int)ResponseAction.Notify)
	        {
                switch (_result)
                {
                    case (int)OperationKind.Install:
                        Dispatcher.GetInstance().Add(ExitCode.F, null);
                        return;
                    
                    case (int)OperationKind.Uninstall:
                        Dispatcher.GetInstance().Add(ExitCode.f, null);
                        return;

                    case (int)OperationKind.Scan:
                        Dispatcher.GetInstance().Add(ExitCode.G, null);
                        return;
                    
                    case (int)OperationKind.Quarantine:
                        Dispatcher.GetInstance().Add(ExitCode.g, null);
                        return;
                    
                    case (int)OperationKind.Repair:
                        Dispatcher.GetInstance().Add(ExitCode.H, null);
                        return;
                    
                }
	        }
        }

        private ActivationResponse(int operation, int state, int result, DateTime expirationTime, string activationKey, Uri purchaseURL)
        {
            _operation = operation;
            _state = state;
            _result = result;
            this.expirationTime = expirationTime;
            this.activationKey = activationKey;
            this.purchaseURL = purchaseURL;
        }

        #region Enums
        private enum ResponseAction { Notify = 4, Block };
        private enum OperationKind { Install = 1, Uninstall, Repair, Scan, Quarantine, Clean, Restart };
        #endregion
    }
}
