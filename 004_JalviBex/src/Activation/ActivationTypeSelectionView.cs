/*
 * Shows a form where the user picks between a free evaluation and a subscription-number
 * activation, and records the choice in two mutually exclusive flags. Next hands control to a
 * controller built around this view, while Cancel closes the form. The constructor builds the
 * controls, applies resource texts, theme colours and fonts, and creates the menu items. Only
 * after that does it wire the events and set m_initialized, so resize and key handlers ignore
 * anything raised during construction. Each real size change stacks the controls, grows the
 * background to fit, and refreshes the header image and text position. m_disposing makes the
 * overridden handlers return early once teardown starts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DeviceSupport;
using FileCleanup;
using Flags;
using LayoutMetrics;
using Plugins;
using UiResources;
using DisplayInfo = App.Rendering.Flags.DpiHelper;
using Localizer = Common.LocalizedText;
using TextMeasurer = App.Rendering.Flags.TextMetrics;

namespace Activation
{
    public class ActivationTypeSelectionView : Form, IFormView
    {
        /// <summary>
        /// Built around this view and called only from Next; Cancel closes the form without going
        /// through it.
        /// </summary>
        private IActivationTypeSelectionController m_controller;
        private IResourceProvider m_resources;
        private IImageProvider m_images;
        private IThemeProvider m_theme;
        private IMetricsProvider m_metrics;
        /// <summary>
        /// Size at the last layout pass. It starts as an empty size, so the first resize after
        /// construction always triggers a layout.
        /// </summary>
        private Size m_lastSize;
        private MenuItem m_cancelMenuItem;
        private MenuItem m_nextMenuItem;
        /// <summary>
        /// When false, the combo box is disabled and the choice stays fixed on evaluation.
        /// </summary>
        private bool m_typeSelectionEnabled;
        private bool m_disposed;
        /// <summary>
        /// Set at the start of Dispose so OnLoad, OnResize and OnKeyUp stop touching controls
        /// during teardown.
        /// </summary>
        private bool m_disposing;
        /// <summary>
        /// Stays false until the constructor has wired everything, which turns resize and key
        /// events raised from InitializeComponent into no-ops.
        /// </summary>
        private bool m_initialized;
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu;
        private JalviBex.Controls.MobileSecurity.FormHeader formHeader;
        private JalviBex.Controls.BackgroundPanel panelBackground;
        private JalviBex.Controls.TransparentLabel descriptionLabel;
        private JalviBex.Controls.TransparentLabel activationTypeLabel;
        private JalviBex.Controls.ComboBox activationTypeComboBox;
        private Panel panel;
        private bool m_activating;
        private string m_subscriptionNumber;
        /// <summary>
        /// Together with m_evaluationSelected, only OnActivationTypeChanged and InitializeTexts
        /// change this, keeping at most one of the two true.
        /// </summary>
        private bool m_subscriptionSelected;
        private bool m_evaluationSelected;

        public bool GetActivating()
        {
            return m_activating;
        }

        public void SetActivating(bool value)
        {
            m_activating = value;
        }

        public string GetSubscriptionNumber()
        {
            return m_subscriptionNumber;
        }

        public void SetSubscriptionNumber(string value)
        {
            m_subscriptionNumber = value;
        }

        public bool GetSubscriptionSelected()
        {
            return m_subscriptionSelected;
        }

        public void SetSubscriptionSelected(bool value)
        {
            m_subscriptionSelected = value;
        }

        public bool GetEvaluationSelected()
        {
            return m_evaluationSelected;
        }

        public void SetEvaluationSelected(bool value)
        {
            m_evaluationSelected = value;
        }

        /// <summary>
        /// Shows a modal Yes/No question with Yes as the default button; any result other than Yes
        /// returns false.
        /// </summary>
        public bool ConfirmActivation()
        {
            return MessageBox.Show(Localizer.GetText("M.ConfirmProductActivation"), Localizer.GetText("M.ConfirmProductActivation.Caption"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }

        /// <summary>
        /// Always reports true once the close has been requested.
        /// </summary>
        public bool CloseView()
        {
            Close();
            return true;
        }

        public ActivationTypeSelectionView(IResourceProvider resources, IImageProvider images, IThemeProvider theme, IMetricsProvider metrics, bool typeSelectionEnabled)
        {
            m_resources = resources;
            m_images = images;
            m_theme = theme;
            m_metrics = metrics;
            m_typeSelectionEnabled = typeSelectionEnabled;
            m_controller = new ActivationTypeSelectionController(this);
            InitializeComponent();
            InitializeTexts();
            Localizer.LocalizeControls("F.Activation", this);
            // Handlers are attached after InitializeTexts, so its SelectedIndex assignment raises
            // no change event, which is why InitializeTexts sets the evaluation flag itself. The
            // menu items also exist only after InitializeTexts, so these subscriptions must come
            // after it.
            activationTypeComboBox.SelectedIndexChanged += new EventHandler(OnActivationTypeChanged);
            m_cancelMenuItem.Click += new EventHandler(OnCancelClick);
            m_nextMenuItem.Click += new EventHandler(OnNextClick);
            KeyPreview = true;
            m_initialized = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            if (m_disposing)
            {
                return;
            }
            try
            {
                // Removes the title-bar minimize and control box, leaving the menu items as the
                // way out of the form.
                MinimizeBox = false;
                ControlBox = false;
            }
            finally
            {
                base.OnLoad(e);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            if (m_disposing || !m_initialized)
            {
                return;
            }
            // An unchanged size skips the relayout but still lets the base raise Resize.
            if (Size == m_lastSize)
            {
                base.OnResize(e);
                return;
            }
            try
            {
                m_lastSize = Size;
                // Layout runs first so the header has its final height before the header image is
                // requested at that size.
                LayoutControls();
                UpdateHeaderImage();
                UpdateHeaderTextPosition();
            }
            finally
            {
                base.OnResize(e);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (m_disposing || !m_initialized)
            {
                return;
            }
            if (e.KeyCode == Keys.Up)
            {
                // AutoScrollPosition reads back negative offsets but is set with positive ones, so
                // the value is negated. For example, a reading of (0,-32) with Up pressed sets
                // (0,16), scrolling 16 pixels up.
                panel.AutoScrollPosition = new Point(-panel.AutoScrollPosition.X, -panel.AutoScrollPosition.Y - 16);
            }
            if (e.KeyCode == Keys.Down)
            {
                panel.AutoScrollPosition = new Point(-panel.AutoScrollPosition.X, -panel.AutoScrollPosition.Y + 16);
            }
            base.OnKeyUp(e);
        }

        private void OnNextClick(object sender, EventArgs e)
        {
            m_controller.Next();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnActivationTypeChanged(object sender, EventArgs e)
        {
            // Index -1, meaning no selection, or any other index leaves both flags as they were.
            if (activationTypeComboBox.SelectedIndex == 0)
            {
                SetEvaluationSelected(true);
                SetSubscriptionSelected(false);
                return;
            }
            if (activationTypeComboBox.SelectedIndex == 1)
            {
                SetSubscriptionSelected(true);
                SetEvaluationSelected(false);
            }
        }

        private void InitializeTexts()
        {
            Text = m_resources.GetString("FormTitle");
            Font = m_metrics.NormalFont;
            formHeader.Text = m_resources.GetString("F.Activation.Title");
            formHeader.Font = m_metrics.NormalFont;
            formHeader.ForeColor = m_theme.HeaderTextColor;
            panelBackground.BackColor = m_theme.BackgroundColor;
            panelBackground.Opacity = (byte)m_theme.Opacity;
            descriptionLabel.Opacity = (byte)m_theme.Opacity;
            descriptionLabel.BackColor = m_theme.BackgroundColor;
            descriptionLabel.Font = m_metrics.NormalFont;
            descriptionLabel.Text = m_resources.GetString("F.Activation.Instructions");
            descriptionLabel.WordWrap = true;
            descriptionLabel.ForeColor = m_theme.TextColor;
            activationTypeLabel.Text = m_resources.GetString("F.Activation.ActivationType");
            activationTypeLabel.Font = m_metrics.BoldFont;
            activationTypeLabel.Opacity = (byte)m_theme.Opacity;
            activationTypeLabel.BackColor = m_theme.BackgroundColor;
            activationTypeLabel.ForeColor = m_theme.TextColor;
            activationTypeComboBox.Items.Add(m_resources.GetString("F.Activation.ActivationTypeFreeEvaluation"));
            activationTypeComboBox.Items.Add(m_resources.GetString("F.Activation.ActivationTypeSubscriptionNumber"));
            // Width fits the wider of the two option texts plus padding. For example, text widths
            // of 120 and 150 with a padding of 20 give 170.
            activationTypeComboBox.Width = (TextMeasurer.TextSize(m_resources.GetString("F.Activation.ActivationTypeFreeEvaluation"), Font).Width > TextMeasurer.TextSize(m_resources.GetString("F.Activation.ActivationTypeSubscriptionNumber"), Font).Width
                ? TextMeasurer.TextSize(m_resources.GetString("F.Activation.ActivationTypeFreeEvaluation"), Font).Width
                : TextMeasurer.TextSize(m_resources.GetString("F.Activation.ActivationTypeSubscriptionNumber"), Font).Width) + m_metrics.ComboBoxPadding;
            // Both branches preselect evaluation. The disabled case also locks the combo box so
            // evaluation is the only possible choice.
            if (m_typeSelectionEnabled)
            {
                activationTypeComboBox.SelectedIndex = 0;
                SetEvaluationSelected(true);
            }
            else
            {
                activationTypeComboBox.SelectedIndex = 0;
                activationTypeComboBox.Enabled = false;
                SetEvaluationSelected(true);
            }
            // The menu items are created here rather than in InitializeComponent, and the
            // constructor subscribes their Click handlers afterwards.
            m_cancelMenuItem = new MenuItem();
            m_cancelMenuItem.Text = Localizer.GetText("C.Cancel");
            m_nextMenuItem = new MenuItem();
            m_nextMenuItem.Text = Localizer.GetText("C.Next");
            mainMenu.MenuItems.Add(m_cancelMenuItem);
            mainMenu.MenuItems.Add(m_nextMenuItem);
        }

        private void UpdateHeaderImage()
        {
            formHeader.BackgroundImage = m_images.GetImage(ImageKind.Header, formHeader.Size);
        }

        private void UpdateHeaderTextPosition()
        {
            // A null position means the title cannot be placed, so the header text is cleared
            // instead of being drawn at a stale position.
            Point? textPosition = m_metrics.GetHeaderTextPosition(formHeader.Text, formHeader.Font);
            if (textPosition.HasValue)
            {
                formHeader.TextPosition = textPosition.Value;
                return;
            }
            formHeader.Text = null;
        }

        private void LayoutControls()
        {
            formHeader.Height = m_metrics.HeaderHeight;
            // The panel fills the area under the header, so its height is the form height minus
            // its top.
            panel.Height = Height - panel.Top;
            descriptionLabel.ResizeToTextSize(panelBackground.Width - 2 * m_metrics.Margin);
            // Adds 10 pixels below the description on non-smartphone devices at 96 DPI.
            if (!DeviceInfo.IsSmartphone() && DisplayInfo.GetDpi() == 96)
            {
                descriptionLabel.Height = descriptionLabel.Height + 10;
            }
            activationTypeLabel.ResizeToTextSize(panelBackground.Width - 2 * m_metrics.Margin);
            // Example: description 80, label 20, combo 22, margin 8 and spacing 6 give
            // 80+20+22+16+12=150. A 215-pixel panel makes the background 215, while a 120-pixel
            // panel makes it 150 and the auto-scrolling panel then scrolls.
            int contentHeight = descriptionLabel.Height + activationTypeLabel.Height + activationTypeComboBox.Height + 2 * m_metrics.Margin + 2 * m_metrics.Spacing;
            if (panel.Height >= contentHeight)
            {
                panelBackground.Height = panel.Height;
            }
            else
            {
                panelBackground.Height = contentHeight;
            }
            // Positions are set after the heights so each control stacks from the bottom of the
            // one above it.
            descriptionLabel.Location = new Point(m_metrics.Margin, panelBackground.Top + m_metrics.Margin);
            activationTypeLabel.Location = new Point(m_metrics.Margin, descriptionLabel.Bottom + m_metrics.Spacing);
            activationTypeComboBox.Location = new Point(m_metrics.Margin, activationTypeLabel.Bottom + m_metrics.Spacing);
            // The background image is fetched at the final background size and shared with both
            // transparent labels, so their backgrounds match what lies behind them.
            panelBackground.ParentBackgroundImage = m_resources.GetImage(ImageKind.Background, panelBackground.Size);
            activationTypeLabel.ParentBackgroundImage = panelBackground.ParentBackgroundImage;
            descriptionLabel.ParentBackgroundImage = panelBackground.ParentBackgroundImage;
        }

        protected override void Dispose(bool disposing)
        {
            // m_disposed turns repeated Dispose calls into no-ops, and base.Dispose runs in the
            // finally block even if disposing the components throws.
            if (!m_disposed)
            {
                m_disposing = true;
                try
                {
                    if (disposing && components != null)
                    {
                        components.Dispose();
                        components = null;
                    }
                    m_disposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Creates and docks the controls with initial sizes and texts. InitializeTexts later
        /// replaces the texts and fonts, and LayoutControls replaces the heights and positions.
        /// </summary>
        private void InitializeComponent()
        {
            mainMenu = new MainMenu();
            panel = new Panel();
            activationTypeComboBox = new JalviBex.Controls.ComboBox();
            activationTypeLabel = new JalviBex.Controls.TransparentLabel();
            descriptionLabel = new JalviBex.Controls.TransparentLabel();
            panelBackground = new JalviBex.Controls.BackgroundPanel();
            formHeader = new JalviBex.Controls.MobileSecurity.FormHeader();
            panel.SuspendLayout();
            SuspendLayout();
            // 
            // panel
            // 
            panel.AutoScroll = true;
            panel.Controls.Add(activationTypeComboBox);
            panel.Controls.Add(activationTypeLabel);
            panel.Controls.Add(descriptionLabel);
            panel.Controls.Add(panelBackground);
            panel.Dock = DockStyle.Fill;
            panel.Location = new Point(0, 51);
            panel.Name = "panel";
            panel.Size = new Size(240, 215);
            // 
            // activationTypeComboBox
            // 
            activationTypeComboBox.Location = new Point(13, 144);
            activationTypeComboBox.Name = "activationTypeComboBox";
            activationTypeComboBox.Size = new Size(58, 22);
            activationTypeComboBox.TabIndex = 0;
            // 
            // activationTypeLabel
            // 
            activationTypeLabel.DisabledControlTextColor = Color.Gray;
            activationTypeLabel.Font = new Font("Tahoma", 9f, FontStyle.Bold);
            activationTypeLabel.Location = new Point(13, 109);
            activationTypeLabel.Name = "activationTypeLabel";
            activationTypeLabel.ParentBackgroundImage = null;
            activationTypeLabel.Size = new Size(190, 29);
            activationTypeLabel.TabIndex = 4;
            activationTypeLabel.TabStop = false;
            activationTypeLabel.Text = "SelectActivationTypeQuestion";
            activationTypeLabel.TextAlign = ContentAlignment.TopLeft;
            activationTypeLabel.WordWrap = false;
            // 
            // descriptionLabel
            // 
            descriptionLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            descriptionLabel.DisabledControlTextColor = Color.Gray;
            descriptionLabel.Location = new Point(13, 7);
            descriptionLabel.Name = "descriptionLabel";
            descriptionLabel.ParentBackgroundImage = null;
            descriptionLabel.Size = new Size(209, 87);
            descriptionLabel.TabIndex = 3;
            descriptionLabel.TabStop = false;
            descriptionLabel.TextAlign = ContentAlignment.TopLeft;
            descriptionLabel.WordWrap = false;
            // 
            // panelBackground
            // 
            panelBackground.BackColor = Color.White;
            panelBackground.Dock = DockStyle.Top;
            panelBackground.EdgeWidth = 1;
            panelBackground.Location = new Point(0, 0);
            panelBackground.Name = "panelBackground";
            panelBackground.ParentBackgroundImage = null;
            panelBackground.Size = new Size(240, 212);
            // 
            // formHeader
            // 
            formHeader.BackColor = Color.FromArgb(192, 224, 255);
            formHeader.BackgroundImage = null;
            formHeader.Dock = DockStyle.Top;
            formHeader.ForeColor = SystemColors.Window;
            formHeader.Location = new Point(0, 0);
            formHeader.Logo = null;
            formHeader.LogoPosition = new Point(0, 0);
            formHeader.Name = "formHeader";
            formHeader.ProductName = null;
            formHeader.ProductNamePosition = new Point(0, 0);
            formHeader.Size = new Size(240, 51);
            formHeader.TabIndex = 0;
            formHeader.TabStop = false;
            formHeader.Text = "ActivationTypeSelection";
            formHeader.TextPosition = new Point(64, 30);
            // 
            // ActivationTypeSelectionView
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(240, 266);
            Controls.Add(panel);
            Controls.Add(formHeader);
            KeyPreview = true;
            Menu = mainMenu;
            Name = "ActivationTypeSelectionView";
            panel.ResumeLayout(false);
            ResumeLayout(false);
        }

        void IFormView.AddOnClosed(EventHandler handler)
        {
            Closed += handler;
        }

        void IFormView.RemoveOnClosed(EventHandler handler)
        {
            Closed -= handler;
        }

        IntPtr IFormView.GetFlowWindowHandle()
        {
            // Reading Handle creates the native window if it does not exist yet.
            return Handle;
        }

        void IFormView.CloseMain()
        {
            Close();
        }

        void IFormView.ShowMessage()
        {
            // Show is non-modal, so this returns at once and the end of the flow is observed
            // through the Closed handlers.
            base.Show();
        }
    }
}
