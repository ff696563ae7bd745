namespace ActionHandlers
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using App.Platform;
    using Localizer = Common.LocalizedText;

    /// <summary>
    /// Shows the disclaimer that the user accepts (Yes) or declines (No) before the first start.
    /// </summary>
    internal class DisclaimerDialog : Form
    {
        public DisclaimerDialog(IRenderer renderer, IImageSource images, IThemeColors colors, ILayoutMetrics metrics)
        {
            this.Text = renderer.GetString("LongApplicationName");
            this.BackColor = colors.PanelColor();
            this.ForeColor = colors.ForeColor();
            this.Font = metrics.GetRegularFont;

            TextBox text = new TextBox();
            text.Multiline = true;
            text.ReadOnly = true;
            text.ScrollBars = ScrollBars.Vertical;
            text.Dock = DockStyle.Fill;
            string path = AppPaths.InstallFolder() + "\\" + AppPaths.DisclaimerFileName();
            text.Text = File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
            this.Controls.Add(text);

            MainMenu menu = new MainMenu();
            menu.MenuItems.Add(this.CreateItem(Localizer.GetText("N.B.Yes"), DialogResult.Yes));
            menu.MenuItems.Add(this.CreateItem(Localizer.GetText("N.B.No"), DialogResult.No));
            this.Menu = menu;
        }

        private MenuItem CreateItem(string text, DialogResult result)
        {
            MenuItem item = new MenuItem(text);
            item.Click += delegate(object sender, EventArgs e) { this.DialogResult = result; };
            return item;
        }
    }
}
