/*
 * The outcome of a scan (the factory's ScanResults case, opened with the list of infected files
 * as argument): one line per infected file, or a line saying nothing was found. The menu leads
 * to the infected files screen, where they are handled, or back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using JalviBex.Mobile.AntiVirus;
using App.Platform;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
	internal class ScanResultsView : PlainScreen
	{
		private readonly List<string> infected;

		public ScanResultsView(IRenderer renderer, IImageSource imageSource, IThemeColors colors, ILayoutMetrics metrics, List<string> infected)
			: base(renderer, imageSource, colors, metrics, Localizer.GetText("F.Scan.Results.Title"))
		{
			this.infected = infected ?? new List<string>();
			this.AddLine(string.Format(Localizer.GetText("F.Scan.Results.Found"), this.infected.Count), true);
			ListBox list = new ListBox();
			list.Dock = DockStyle.Fill;
			foreach (string path in this.infected)
			{
				list.Items.Add(path);
			}
			if (this.infected.Count == 0)
			{
				list.Items.Add(Localizer.GetText("F.Scan.Results.NoneFound"));
			}
			Panel holder = new Panel();
			holder.Dock = DockStyle.Fill;
			holder.Controls.Add(list);
			this.Controls.Add(holder);
			holder.BringToFront();
			this.content.Dock = DockStyle.Top;
			this.content.Height = this.NextTop();
			this.AddMenuItem(Localizer.GetText("F.Scan.Done"), delegate(object sender, EventArgs e) { this.Close(); });
			if (this.infected.Count > 0)
			{
				this.AddMenuItem(Localizer.GetText("F.Scan.Results.Handle"), this.OnHandleClick);
			}
		}

		public override ProtectionFeature Kind
		{
			get { return ProtectionFeature.ScanResults; }
		}

		/// <summary>The infected files found, as the scan reported them.</summary>
		public List<string> Infected
		{
			get { return this.infected; }
		}

		private void OnHandleClick(object sender, EventArgs e)
		{
			EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.InfectedFiles, null);
		}
	}
}
