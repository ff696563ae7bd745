using JalviBex.Mobile.AntiVirus;
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Model;

namespace JalviBex.Mobile.AntiVirus
{
	internal class UpdateMessage : KeyValueResponseBase
	{
		private enum OperationKind
		{
			Check = 1,
			Apply
		}

		private UpdateMessage.OperationKind operation;

		private Version version;

		public static IScanListener Parse(byte[] data)
		{
			IScanListener result;
			if (data.Length >= 65)
			{
				string text = Encoding.ASCII.GetString(data, 40, data.Length - 40);
				Match match = Regex.Match(text, "operation=[1,2];version=.{6,}");
				if (match.Success && match.Length == text.Length)
				{
					byte[] signature = new byte[40];
					byte[] payload = new byte[data.Length - 40];
					Buffer.BlockCopy(data, 0, signature, 0, 40);
					Buffer.BlockCopy(data, 40, payload, 0, data.Length - 40);
					if (global::App.Platform.SignatureVerifier.VerifySignature(global::App.Platform.AppPaths.PublicKeyPath(), payload, signature))
					{
						int operationValue = int.Parse(KeyValueResponseBase.GetValue(text, "operation"), CultureInfo.InvariantCulture);
						Version announcedVersion = new Version(KeyValueResponseBase.GetValue(text, "version"));
						result = new UpdateMessage((UpdateMessage.OperationKind)operationValue, announcedVersion);
						return result;
					}
				}
			}
			result = null;
			return result;
		}

		public override void Apply(IScanSession session)
		{
			if (this.operation == UpdateMessage.OperationKind.Apply || this.operation == UpdateMessage.OperationKind.Check)
			{
				if (this.version > Assembly.GetExecutingAssembly().GetName().Version)
				{
					global::App.Device.Dispatcher.GetInstance().Add(ExitCode.d, null);
					global::App.Platform.AppSettings.GetInstance().Locked = true;
				}
			}
		}

		private UpdateMessage(UpdateMessage.OperationKind operation, Version version)
		{
			this.operation = operation;
			this.version = version;
		}
	}
}
