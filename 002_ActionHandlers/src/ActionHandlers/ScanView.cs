/*
 * The scan screen (the factory's Scan case). Opening it starts a scan of the whole device, or of
 * the folder given as argument, through the engine's scanner; it shows the file being scanned and
 * the counts, and Cancel stops the scan. When the scan ends the results screen opens with the
 * infected files found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

using JalviBex.Mobile.AntiVirus;
using App.Crypto;
using App.Device;
using App.Platform;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
	internal class ScanView : PlainScreen
	{
		/// <summary>
		/// The device's root folder, above its documents folder: "Scan all" scans everything below
		/// it ("\" on the device).
		/// </summary>
		public static string DeviceRoot()
		{
			string root = System.IO.Path.GetDirectoryName(AppPaths.DocumentsFolder());
			return string.IsNullOrEmpty(root) ? "\\" : root;
		}

		private readonly string path;
		private readonly List<string> infected = new List<string>();
		private readonly Label currentLabel;
		private readonly Label countLabel;
		private readonly Label stateLabel;
		private readonly MenuItem actionItem;
		private IScanController scanner;
		private EventHandler fileHandler;
		private EventHandler completedHandler;
		private int scanned;
		private bool running;
		private bool finished;
		private bool resultsPending;
		private bool activated;

		public ScanView(IRenderer renderer, IImageSource imageSource, IThemeColors colors, ILayoutMetrics metrics)
			: this(renderer, imageSource, colors, metrics, null)
		{
		}

		public ScanView(IRenderer renderer, IImageSource imageSource, IThemeColors colors, ILayoutMetrics metrics, string path)
			: base(renderer, imageSource, colors, metrics, Localizer.GetText("F.Scan.Title"))
		{
			this.path = string.IsNullOrEmpty(path) ? DeviceRoot() : path;
			this.stateLabel = this.AddLine(Localizer.GetText("F.Scan.Scanning"), true);
			this.currentLabel = this.AddLine(string.Empty, false);
			this.countLabel = this.AddLine(string.Empty, false);
			this.actionItem = this.AddMenuItem(Localizer.GetText("F.Scan.Cancel"), this.OnActionClick);
			this.UpdateCounts();
		}

		public override ProtectionFeature Kind
		{
			get { return ProtectionFeature.Scan; }
		}

		/// <summary>True once the scan has ended, however it ended.</summary>
		public bool Finished
		{
			get { return this.finished; }
		}

		public List<string> Infected
		{
			get { return this.infected; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.Start();
		}

		private void Start()
		{
			this.scanner = Dispatcher.GetInstance().GetScanner();
			this.fileHandler = new EventHandler(this.OnFile);
			this.completedHandler = new EventHandler(this.OnCompleted);
			this.scanner.AddStarted(this.fileHandler);
			this.scanner.AddCompleted(this.completedHandler);
			this.running = true;
			this.scanner.BeginScanAsync(this.path, true);
		}

		private void OnFile(object sender, EventArgs e)
		{
			Platform2.DeviceEventArgs args = e as Platform2.DeviceEventArgs;
			if (args == null)
			{
				return;
			}
			switch (args.Target)
			{
				case MessageQueue.Stage.Scanning:
					this.currentLabel.Text = args.Label;
					break;
				case MessageQueue.Stage.Infected:
					this.scanned++;
					this.infected.Add(args.Label);
					break;
				default:
					this.scanned++;
					break;
			}
			this.UpdateCounts();
		}

		private void OnCompleted(object sender, EventArgs e)
		{
			Model.SessionEventArgs args = e as Model.SessionEventArgs;
			if (args == null || args.Owner == Model.Priority.Started)
			{
				return;
			}
			this.running = false;
			this.finished = true;
			this.Detach();
			this.currentLabel.Text = string.Empty;
			if (args.Owner == Model.Priority.Completed)
			{
				// The scanner tells the engine the scan completed (SetCapture), which keeps the
				// last scan date.
				this.stateLabel.Text = Localizer.GetText("F.Scan.Completed");
			}
			else if (args.Owner == Model.Priority.Aborted)
			{
				this.stateLabel.Text = Localizer.GetText("F.Scan.Cancelled");
			}
			else
			{
				this.stateLabel.Text = Localizer.GetText("F.Scan.Failed");
			}
			this.actionItem.Text = Localizer.GetText("F.Scan.Done");
			if (args.Owner == Model.Priority.Completed || this.infected.Count > 0)
			{
				this.resultsPending = true;
				this.OpenResults();
			}
		}

		/// <summary>
		/// The results screen opens over this one once this one has been activated: the focus that
		/// its activation gives it would otherwise come after the results and close them.
		/// </summary>
		private void OpenResults()
		{
			if (this.resultsPending && this.activated)
			{
				this.resultsPending = false;
				EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.ScanResults, new List<string>(this.infected));
			}
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			this.activated = true;
			this.OpenResults();
		}

		private void UpdateCounts()
		{
			this.countLabel.Text = string.Format(CultureInfo.CurrentCulture, Localizer.GetText("F.Scan.Counts"), this.scanned, this.infected.Count);
		}

		private void OnActionClick(object sender, EventArgs e)
		{
			if (this.running)
			{
				this.scanner.Abort();
			}
			else
			{
				this.Close();
			}
		}

		private void Detach()
		{
			if (this.scanner != null)
			{
				this.scanner.RemoveStarted(this.fileHandler);
				this.scanner.RemoveCompleted(this.completedHandler);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			if (this.running)
			{
				this.scanner.Abort();
			}
			this.Detach();
			base.OnClosed(e);
		}
	}
}
