/*
 * Keeps the startup hook given at construction and runs it on demand, and shows messages by
 * opening the engine's session with the scanner feature.
 */
using App.Platform;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;

namespace ActionHandlers
{
	internal class ScanNotifier : EngineHolder, IMessageSink
	{
		private IStartupHook startupHook;

		public ScanNotifier(IStartupHook hook)
		{
			startupHook = hook;
		}

		public void Run()
		{
			startupHook.Run();
		}

		public void ShowMessage(string message)
		{
			EngineHolder.GetEngine().GetSession().Open(JalviBex.Mobile.AntiVirus.ProtectionFeature.Scanner, message);
		}
	}
}
