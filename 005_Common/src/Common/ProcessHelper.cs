namespace Common
{
	using System.Windows.Forms;

	/// <summary>
	/// Runs the application's message loop and the filters on it.
	/// </summary>
	internal sealed class ProcessHelper
	{
		private ProcessHelper()
		{
		}

		/// <summary>
		/// Runs the message loop until the main form closes; the form shows only when its owner has shown it
		/// (a quiet update keeps it hidden).
		/// </summary>
		public static void Run(Form mainForm)
		{
			mainForm.Closed += delegate { Application.ExitThread(); };
			Application.Run();
		}

		public static void Run(IWindowCallback callback)
		{
			Application.AddMessageFilter(new Filter(callback));
		}

		/// <summary>
		/// Ends the message loop once the message in hand is handled; as on the device, the forms are not asked
		/// again whether they may close.
		/// </summary>
		public static void ExitApplication()
		{
			System.Threading.SynchronizationContext.Current.Post(delegate { Application.ExitThread(); }, null);
		}

		private class Filter : IMessageFilter
		{
			private IWindowCallback callback;

			public Filter(IWindowCallback callback)
			{
				this.callback = callback;
			}

			public bool PreFilterMessage(ref System.Windows.Forms.Message m)
			{
				Microsoft.WindowsCE.Forms.Message message = new Microsoft.WindowsCE.Forms.Message();
				message.HWnd = m.HWnd;
				message.Msg = m.Msg;
				message.WParam = m.WParam;
				message.LParam = m.LParam;
				return callback.HandleMessage(ref message);
			}
		}
	}
}
