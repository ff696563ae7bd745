using System;
using System.Windows.Forms;
using System.Drawing;
using App.Rendering.Com;

namespace JalviBex.Controls
{
   /// <summary>
   /// Custom text box control.
   /// </summary>
   public class CustomTextBox : UserControl
   {

      private TextBox m_textbox;

      /// <summary>
      /// Whether text box is enabled.
      /// </summary>
      public new bool Enabled
      {
         get
         {
            return base.Enabled;
         }
         set
         {
            base.Enabled = value;
            this.Invalidate();
         }
      }


      /// <summary>
      /// Maximum number of characters that the textbox can accept
      /// </summary>
      public int MaxLength
      {
         get
         {
            return m_textbox.MaxLength;
         }
         set
         {
            m_textbox.MaxLength = value;
         }
      }


      /// <summary>
      /// Font used in the text box.
      /// </summary>
      public override Font Font
      {
         get
         {
            return m_textbox.Font;
         }
         set
         {
            this.m_textbox.Font = value;
            this.Height = m_textbox.Height + 2;
         }
      }

      /// <summary>
      /// What text does text box contain.
      /// </summary>
      public override string Text
      {
         get
         {
            return m_textbox.Text;
         }
         set
         {
            m_textbox.Text = value;
         }
      }

      /// <summary>
      /// Whether text box has focus.
      /// </summary>
      public override bool Focused
      {
         get
         {
            return m_textbox.Focused;
         }
      }

      /// <summary>
      /// Passwordic character to substitute characters with.
      /// </summary> 
      public char PasswordChar
      {
         get
         {
            return m_textbox.PasswordChar;
         }
         set
         {
            m_textbox.PasswordChar = value;
         }
      }

      /// <summary>
      /// Position of the selection rectangle when selecting text
      /// </summary>
      public int SelectionStart
      {
         get
         {
            return m_textbox.SelectionStart;
         }
         set
         {
            m_textbox.SelectionStart = value;
         }
      }

      /// <summary>
      /// Number of selected characters.
      /// </summary>
      public int SelectionLength
      {
         get
         {
            return m_textbox.SelectionLength;
         }
         set
         {
            m_textbox.SelectionLength = value;
         }
      }


      /// <summary>
      /// Border color when text input is enabled.
      /// </summary>
      public Color EnabledBorderColor
      {
         get
         {
            return m_enabledBorderColor;
         }
         set
         {
            m_enabledBorderColor = value;
         }
      }


      /// <summary>
      /// Border color when text input is disabled.
      /// </summary>
      public Color DisabledBorderColor
      {
         get
         {
            return m_disabledBorderColor;
         }
         set
         {
            m_disabledBorderColor = value;
         }
      }


      /// <summary>
      /// Constructor.
      /// </summary>
      public CustomTextBox()
      {
         // Set-up internal textbox control
         m_textbox = new TextBox();
         m_textbox.Font = base.Font;
         this.m_textbox.KeyDown += new KeyEventHandler(m_textbox_KeyDown);
         this.m_textbox.GotFocus += new EventHandler(m_textbox_GotFocus);
         this.m_textbox.LostFocus += new EventHandler(m_textbox_LostFocus);
         this.m_textbox.TextChanged += new EventHandler(m_textbox_TextChanged);
         this.m_textbox.KeyPress += new KeyPressEventHandler(m_textbox_KeyPress);
         this.m_textbox.KeyUp += new KeyEventHandler(m_textbox_KeyUp);

         m_textbox.BorderStyle = BorderStyle.None;
         this.Controls.Add(m_textbox);
      }

      /// <summary>
      /// Sets Microsoft.WindowsCE.Forms.InputModeEditor input mode.
      /// </summary>
      /// <param name="state">Input mode to use.</param>
      public void SetInputMode(Microsoft.WindowsCE.Forms.InputMode state)
      {
         Microsoft.WindowsCE.Forms.InputModeEditor.SetInputMode(m_textbox, state);
      }

      /// <summary>
      /// Scrolls the text box's content
      /// so that the caret is visible.
      /// </summary>
      public void ScrollToCaret()
      {
         m_textbox.ScrollToCaret();
      }

      /// <summary>
      /// OnResize override, updates textbox position.
      /// </summary>
      /// <param name="e">Event Arguments</param>
      protected override void OnResize(EventArgs e)
      {
         try
         {
            m_textbox.Width = this.Width - 2;
            m_textbox.Location = new Point(1, 1); 
            this.Invalidate();
         }
         finally
         {
            base.OnResize(e);
         }
      }

      /// <summary>
      /// OnPaint override, draws frame around the textbox.
      /// </summary>
      /// <param name="e">Event Arguments</param>
      protected override void OnPaint(PaintEventArgs e)
      {
         // Do not draw border if in design mode
         if (this.IsDesignerModeOn)
            return;
         // Can't draw border if too small
         if (this.Width < 1 || this.Height < 1)
            return;
         if (Enabled)
            using (Pen pen = new Pen(m_enabledBorderColor, 1))
               e.Graphics.DrawRectangle(pen, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
         else
            using (Pen pen = new Pen(m_disabledBorderColor, 1))
               e.Graphics.DrawRectangle(pen, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
      }

      /// <summary>
      /// On focus event override, makes textbox catch the focus.
      /// </summary>
      /// <param name="e">Event Arguments</param>
      protected override void OnGotFocus(EventArgs e)
      {
         try
         {
            m_textbox.Focus();
         }
         finally
         {
            base.OnGotFocus(e);
         }
      }

      #region Event handlers

      /// <summary>
      /// Handles internal TextBox event.
      /// </summary>
      /// <param name="sender">Sender object.</param>
      /// <param name="e">Event arguments.</param>
      private void m_textbox_TextChanged(object sender, EventArgs e)
      {
         this.OnTextChanged(e);
      }

      /// <summary>
      /// Handles internal TextBox event.
      /// </summary>
      /// <param name="sender">Sender object.</param>
      /// <param name="e">Event arguments.</param>
      private void m_textbox_GotFocus(object sender, EventArgs e)
      {
         this.OnGotFocus(e);
      }

      /// <summary>
      /// Handles internal TextBox event.
      /// </summary>
      /// <param name="sender">Sender object.</param>
      /// <param name="e">Event arguments.</param>
      private void m_textbox_LostFocus(object sender, EventArgs e)
      {
         this.OnLostFocus(e);
      }

      /// <summary>
      /// Handles internal TextBox event.
      /// </summary>
      /// <param name="sender">Sender object.</param>
      /// <param name="e">Event arguments.</param>
      void m_textbox_KeyPress(object sender, KeyPressEventArgs e)
      {
         this.OnKeyPress(e);
      }

      /// <summary>
      /// Handles internal TextBox event.
      /// </summary>
      /// <param name="sender">Sender object.</param>
      /// <param name="e">Event arguments.</param>
      void m_textbox_KeyUp(object sender, KeyEventArgs e)
      {
         this.OnKeyUp(e);
      }

      /// <summary>
      /// Handles Up-Arrow and Down-Arrow keyevents.
      /// </summary>
      /// <param name="sender">Sender object.</param>
      /// <param name="e">Event arguments.</param>
      void m_textbox_KeyDown(object sender, KeyEventArgs e)
      {
         if (DpiScaling.UsesKeyNavigation() == true)
         {
            if (e.KeyCode == System.Windows.Forms.Keys.Up)
            {
               if (this.Parent.SelectNextControl(this, false, true, true, true))
               {
                  e.Handled = true;
               }
            }
            if (e.KeyCode == System.Windows.Forms.Keys.Down)
            {
               if (this.Parent.SelectNextControl(this, true, true, true, true))
               {
                  e.Handled = true;
               }
            }
         }
      }
      #endregion

      /// <summary>
      /// Border colors of the component.
      /// </summary>
      private Color m_disabledBorderColor = System.Drawing.Color.Gray;
      private Color m_enabledBorderColor = System.Drawing.Color.Black;

      /// <summary>
      /// Whether component is in the designer mode.
      /// </summary>
      private bool IsDesignerModeOn
      {
         get
         {
            for (Control c = this; c != null; c = c.Parent)
            {
               if (c.Site == null)
                  return false;
               if (c.Site.DesignMode == true)
                  return true;
            }
            return false;
         }
      }
   }
}
