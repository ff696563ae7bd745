using JalviBex.Mobile.AntiVirus;
using System;
using System.Windows.Forms;
using App.Platform;

namespace ActionHandlers
{
	internal class FormProtector : EngineHolder, IPageNavigator
	{
		private IDismissable target;

		public FormProtector(IDismissable target)
		{
			this.target = target;
		}

		public void Dismiss()
		{
			this.target.Dismiss();
		}

		public void CheckWindow()
		{
			uint dwFlags = (Environment.OSVersion.Version.Build >= 21234) ? 16u : 0u;
			if (global::Platform.NativeMethods.ShowConfirmation(global::Platform.NativeMethods.Signature.ToByteArray(), "", (this.target as Form).Handle, dwFlags, IntPtr.Zero) != 0)
			{
				EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.Alert, null);
			}
		}

		public void Stop()
		{
			EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.Restore, null);
		}
	}
}
