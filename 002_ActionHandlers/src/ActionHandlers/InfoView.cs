/*
 * A screen that shows one text (the factory's Info case, opened with the text as argument) and
 * closes with its only menu entry.
 */
using System;
using System.Windows.Forms;

using JalviBex.Mobile.AntiVirus;
using App.Platform;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
	internal class InfoView : PlainScreen
	{
		public InfoView(IRenderer renderer, IImageSource imageSource, IThemeColors colors, ILayoutMetrics metrics, string text)
			: base(renderer, imageSource, colors, metrics, renderer.GetString("FormTitle"))
		{
			Label label = new Label();
			label.Text = text ?? string.Empty;
			label.Dock = DockStyle.Fill;
			this.content.Controls.Add(label);
			this.AddMenuItem(Localizer.GetText("N.B.OK"), delegate(object sender, EventArgs e) { this.Close(); });
		}

		public override ProtectionFeature Kind
		{
			get { return ProtectionFeature.Info; }
		}
	}
}
