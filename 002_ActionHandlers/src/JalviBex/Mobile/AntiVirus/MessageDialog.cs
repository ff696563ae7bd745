namespace JalviBex.Mobile.AntiVirus
{
    using System;
    using System.Windows.Forms;
    using ActionHandlers;
    using App.Platform;
    using Localizer = Common.LocalizedText;

    /// <summary>
    /// A message with one or two answers, shown as a screen above the others; the answer is its
    /// DialogResult when it closes.
    /// </summary>
    internal class MessageDialog : Form, IScanSource
    {
        public MessageDialog(IRenderer renderer, IImageSource images, IThemeColors colors, ILayoutMetrics metrics, string text, AboutView.DialogButtons buttons)
            : this(renderer, images, colors, metrics, text, buttons, null)
        {
        }

        /// <param name="buttonTexts">The texts of the two answers, or null for Yes and No.</param>
        public MessageDialog(IRenderer renderer, IImageSource images, IThemeColors colors, ILayoutMetrics metrics, string text, AboutView.DialogButtons buttons, string[] buttonTexts)
        {
            this.Text = renderer.GetString("FormTitle");
            this.BackColor = colors.PanelColor();
            this.ForeColor = colors.ForeColor();
            this.Font = metrics.GetRegularFont;

            Label message = new Label();
            message.Text = text;
            message.Dock = DockStyle.Fill;
            message.Padding = new Padding(metrics.SideMargin);
            this.Controls.Add(message);

            this.Menu = new MainMenu();
            if (buttons == AboutView.DialogButtons.Ok)
            {
                this.AddAnswer(Localizer.GetText("N.B.OK"), DialogResult.OK);
            }
            else
            {
                this.AddAnswer(buttonTexts != null ? buttonTexts[0] : Localizer.GetText("N.B.Yes"), DialogResult.Yes);
                this.AddAnswer(buttonTexts != null ? buttonTexts[1] : Localizer.GetText("N.B.No"), DialogResult.No);
            }
        }

        public ProtectionFeature Kind
        {
            get { return ProtectionFeature.Message; }
        }

        private void AddAnswer(string text, DialogResult result)
        {
            MenuItem item = new MenuItem(text);
            item.Click += delegate(object sender, EventArgs e)
            {
                this.DialogResult = result;
                this.Close();
            };
            this.Menu.MenuItems.Add(item);
        }
    }
}
