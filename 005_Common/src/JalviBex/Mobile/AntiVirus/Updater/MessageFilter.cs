/*
 * Handles window messages for the updater: two activation messages bring the UpdaterApplication
 * window forward, and the help message starts the help viewer. HandleMessage returns true for
 * these three messages and false for all others, so the caller can tell which messages were
 * handled.
 */
using System;
using System.Windows.Forms;
using Common;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	internal class MessageFilter : IWindowCallback
	{
		private const int WmUserActivate = 0x0402;
		private const int WmAppActivate = 0x8001;
		private const int WmHelp = 0x0053;

		private UpdaterApplication window;

		public MessageFilter(UpdaterApplication t)
		{
			this.window = t;
		}

		public Boolean HandleMessage(ref Microsoft.WindowsCE.Forms.Message t)
		{
			switch (t.Msg)
			{
				case WmUserActivate:
                {
                  this.window.ActivateWindow();
                  return true;
                }
				case WmAppActivate:
				{
				  this.window.ActivateWindow();
				  return true;
				}
				case WmHelp:
                {
                  PegHelperLauncher.RunPegHelper();
				  return true;
				}
			  }
			return false;
			}
	}
}
