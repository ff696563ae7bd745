using System;
using System.Drawing;
using System.Windows.Forms;
using LayoutMetrics;
using UiResources;
using Localizer = Common.LocalizedText;

namespace Activation
{
    /// <summary>
    /// The layout the activation and purchase request screens share: a header, an instruction, a
    /// number editor, the server's answer, and a menu with Cancel and the screen's action.
    /// </summary>
    public abstract class RequestView : Form, IFormView
    {
        private readonly IResourceProvider m_resources;
        private readonly IImageProvider m_images;
        private readonly IMetricsProvider m_metrics;
        private readonly JalviBex.Controls.MobileSecurity.FormHeader m_header;
        private readonly JalviBex.Controls.BackgroundPanel m_background;
        private readonly JalviBex.Controls.TransparentLabel m_description;
        private readonly JalviBex.Controls.TransparentLabel m_answer;
        private readonly JalviBex.Controls.KeyCodeEditor m_content;

        protected RequestView(IResourceProvider resources, IImageProvider images, IThemeProvider theme, IMetricsProvider metrics,
            string title, string description, JalviBex.Controls.KeyCodeEditor content, string actionText)
        {
            m_resources = resources;
            m_images = images;
            m_metrics = metrics;
            m_content = content;
            Text = resources.GetString("FormTitle");
            Font = metrics.NormalFont;
            AutoScaleMode = AutoScaleMode.None;
            m_header = new JalviBex.Controls.MobileSecurity.FormHeader();
            m_header.Dock = DockStyle.Top;
            m_header.Text = title;
            m_header.Font = metrics.NormalFont;
            m_header.ForeColor = theme.HeaderTextColor;
            m_background = new JalviBex.Controls.BackgroundPanel();
            m_background.Dock = DockStyle.Fill;
            m_background.BackColor = theme.BackgroundColor;
            m_background.Opacity = (byte)theme.Opacity;
            m_description = NewLabel(theme, description);
            m_answer = NewLabel(theme, string.Empty);
            m_answer.Name = "answer";
            Controls.Add(m_background);
            Controls.Add(m_header);
            m_background.Controls.Add(m_description);
            if (content != null)
            {
                m_background.Controls.Add(content);
            }
            m_background.Controls.Add(m_answer);
            Menu = new MainMenu();
            AddMenuItem(Localizer.GetText("C.Cancel"), delegate { Close(); });
            AddMenuItem(actionText, delegate { OnAction(); });
        }

        /// <summary>
        /// The screen's action: Next or Buy.
        /// </summary>
        protected abstract void OnAction();

        /// <summary>
        /// Shows the server's answer (or the refusal) under the screen's control.
        /// </summary>
        protected void ShowAnswer(string key)
        {
            m_answer.Text = Localizer.GetText(key);
            LayoutControls();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutControls();
        }

        private JalviBex.Controls.TransparentLabel NewLabel(IThemeProvider theme, string text)
        {
            JalviBex.Controls.TransparentLabel label = new JalviBex.Controls.TransparentLabel();
            label.Font = m_metrics.NormalFont;
            label.ForeColor = theme.TextColor;
            label.BackColor = theme.BackgroundColor;
            label.Opacity = (byte)theme.Opacity;
            label.WordWrap = true;
            label.Text = text;
            return label;
        }

        private void AddMenuItem(string text, EventHandler click)
        {
            MenuItem item = new MenuItem();
            item.Text = text;
            item.Click += click;
            Menu.MenuItems.Add(item);
        }

        private void LayoutControls()
        {
            if (m_header == null || ClientSize.Width < 1)
            {
                return;
            }
            m_header.Height = m_metrics.HeaderHeight;
            m_header.BackgroundImage = m_images.GetImage(ImageKind.Header, m_header.Size);
            Point? textPosition = m_metrics.GetHeaderTextPosition(m_header.Text, m_header.Font);
            if (textPosition.HasValue)
            {
                m_header.TextPosition = textPosition.Value;
            }
            int width = m_background.Width - 2 * m_metrics.Margin;
            Image background = m_resources.GetImage(ImageKind.Background, m_background.Size);
            m_background.ParentBackgroundImage = background;
            int top = m_metrics.Margin;
            foreach (Control control in new Control[] { m_description, m_content, m_answer })
            {
                if (control == null)
                {
                    continue;
                }
                JalviBex.Controls.TransparentLabel label = control as JalviBex.Controls.TransparentLabel;
                if (label != null)
                {
                    label.ResizeToTextSize(width);
                    label.ParentBackgroundImage = background;
                }
                else
                {
                    control.Width = width;
                    ((JalviBex.Controls.KeyCodeEditor)control).ParentBackgroundImage = background;
                }
                control.Location = new Point(m_metrics.Margin, top);
                top = control.Bottom + m_metrics.Spacing;
            }
        }

        public void AddOnClosed(EventHandler handler)
        {
            Closed += handler;
        }

        public void RemoveOnClosed(EventHandler handler)
        {
            Closed -= handler;
        }

        public IntPtr GetFlowWindowHandle()
        {
            return Handle;
        }

        public void CloseMain()
        {
            Close();
        }

        public void ShowMessage()
        {
            Show();
        }
    }
}
