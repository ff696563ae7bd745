using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;

using C;

namespace FileCleanup
{
	/// <summary>
	/// Adds visual button to the specified form.
	/// </summary>
	public class ButtonBar
	{
		private EventHandler button1Click;
		private EventHandler button2Click;

		private Font smallFont;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.MenuItem button1MenuItem;
		private System.Windows.Forms.MenuItem button2MenuItem;

		private Form form;

		/// <summary>
		/// Adds a handler for the first custom button click.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddPrimaryClickHandler(EventHandler value)
		{
			button1Click += value;
		}

		/// <summary>
		/// Removes a handler for the first custom button click.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemovePrimaryClickHandler(EventHandler value)
		{
			button1Click -= value;
		}

		/// <summary>
		/// Adds a handler for the second custom button click.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddSecondaryClickHandler(EventHandler value)
		{
			button2Click += value;
		}

		/// <summary>
		/// Removes a handler for the second custom button click.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveSecondaryClickHandler(EventHandler value)
		{
			button2Click -= value;
		}

        /// <summary>Size of the buttons on the button bar visualization</summary>
		public int ButtonBarHeight
		{
			get
			{
				if (DeviceInfo.B())
				{
					return button1.Height;
				}
				return 0;
			}
		}

		/// <summary>Is first custom button enabled</summary>
		public bool PrimaryEnabled
		{
			get
			{
                if (DeviceInfo.B())
                {
					return button1.Enabled;
				}
				return button1MenuItem.Enabled;
			}

			set
			{
				if (DeviceInfo.B())
				{
					button1.Enabled = value;
				}
				else
				{
					button1MenuItem.Enabled = value;
				}
			}
		}

		/// <summary>Is second custom button enabled</summary>
		public bool SecondaryEnabled
		{
			get
			{
				if (DeviceInfo.B())
				{
					return button2.Enabled;
				}
				return button2MenuItem.Enabled;
			}

			set
			{
				if (DeviceInfo.B())
				{
					button2.Enabled = value;
				}
				else
				{
					button2MenuItem.Enabled = value;
				}
			}
		}

		/// <summary>Are the custom buttons visible</summary>
		public bool Visible
		{
			get
			{
				if (DeviceInfo.B())
				{
					return button1.Visible;
				}
                else
                {
                    return form.Menu.MenuItems.Contains(button1MenuItem) &&
                        form.Menu.MenuItems.Contains(button2MenuItem);
                }
			}

			set
			{
				if (DeviceInfo.B())
				{
					button1.Visible = value;
					button2.Visible = value;
				} 
				else 
				{
                    // remove the menu items if hidden
					if(value)
					{
						form.Menu.MenuItems.Clear();
						form.Menu.MenuItems.Add(button1MenuItem);
						form.Menu.MenuItems.Add(button2MenuItem);
					}
					else
					{
						form.Menu.MenuItems.Remove(button1MenuItem);
						form.Menu.MenuItems.Remove(button2MenuItem);
					}
                }
			}
		}

		/// <summary>First custom button text</summary>
		public string PrimaryText
		{
			get
			{
				if (DeviceInfo.B())
				{
					return button1.Text;
				}
                else
                {
                    return button1MenuItem.Text;
                }
			}

			set
			{
				if (DeviceInfo.B())
				{
					button1.Text = value;
				}
                else
                {
                    button1MenuItem.Text = value;
                }
			}
		}

		/// <summary>Second custom button text</summary>
		public string SecondaryText
		{
			get
			{
				if (DeviceInfo.B())
				{
					return button2.Text;
				}
                else
                {
                    return button2MenuItem.Text;
                }
			}

			set
			{
				if (DeviceInfo.B())
				{
					button2.Text = value;	
				}
                else
                {
                    button2MenuItem.Text = value;
                }
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parentForm">Parent form reference</param>
		/// <param name="button1Text">First custom button text</param>
		/// <param name="button2Text">Second custom button text</param>
		/// <param name="barHeight">Small device: Height of the custom buttons on the buttons bar visualization</param>
		/// <param name="alignment">Small device: Custom button alignment on the button bar visualization</param>
		public ButtonBar(Form parentForm, string button1Text, string button2Text, int barHeight, HorizontalAlignment alignment)
		{
			form = parentForm;

			if (DeviceInfo.B())
			{
				smallFont = new Font("Tahoma", 8, FontStyle.Bold);

				button1 = new Button();
				button1.Font = smallFont;
				button1.Size = new Size(80, 20);
				button1.Text = button1Text;
				button1.Click += new EventHandler(btn1_Click);

				button2 = new Button();
				button2.Font = smallFont;
				button2.Size = new Size(80, 20);
				button2.Text = button2Text;
				button2.Click += new EventHandler(btn2_Click);

				this.RepositionCustomButtons(barHeight, alignment);

				parentForm.Controls.Add(button1);
				parentForm.Controls.Add(button2);
			}
            else
            {
                button1MenuItem = new MenuItem();
			    button1MenuItem.Text = button1Text;
			    button1MenuItem.Click += new EventHandler(btn1_Click);

			    button2MenuItem = new MenuItem();
			    button2MenuItem.Text = button2Text;
			    button2MenuItem.Click += new EventHandler(btn2_Click);

			    MainMenu mainMenu = new MainMenu();
			    mainMenu.MenuItems.Add(button1MenuItem);
			    mainMenu.MenuItems.Add(button2MenuItem);
			    parentForm.Menu = mainMenu;
            }
		}


		/// <summary>
		/// Resposition the custom buttons on the button bar (only for small devices)
		/// </summary>
		/// <param name="barHeight">Size of the buttons</param>
		/// <param name="alignment">Button alignment</param>
		public void AlignButtons(int barHeight, HorizontalAlignment alignment)
		{
			if (DeviceInfo.B())
			{
				this.RepositionCustomButtons(barHeight, alignment);
			}
		}


		/// <summary>
		/// Set the given button texts for the first custom button and second custom button
		/// </summary>
		/// <param name="Button1Text">First button text</param>
		/// <param name="Button2Text">Second button text</param>
		public void SetButtonTexts(string Button1Text, string Button2Text)
		{
			if (DeviceInfo.B())
			{
				button1.Text = Button1Text;
				button2.Text = Button2Text;
			}
			else
			{
                button1MenuItem.Text = Button1Text;
			    button2MenuItem.Text = Button2Text;
            }
		}


		/// <summary>
		/// Reposition the custom buttons on the button bar
		/// </summary>
		/// <param name="barHeight">Button size in pixels</param>
		/// <param name="alignment">Button alignment</param>
		private void RepositionCustomButtons(int barHeight, HorizontalAlignment alignment)
		{
			int width;
			int xPos = 0;
			switch (alignment)
			{
				case HorizontalAlignment.Center:
					width = button1.Width + 8 + button2.Width;
					xPos = (form.ClientRectangle.Width - width) / 2;
					button1.Location = new Point(xPos, barHeight);
					xPos += button1.Width + 8;
					button2.Location = new Point(xPos, barHeight);
					break;
				case HorizontalAlignment.Right:
					xPos = form.ClientRectangle.Width - 4 - button2.Width;
					button2.Location = new Point(xPos, barHeight);
					xPos -= button1.Width + 4;
					button1.Location = new Point(xPos, barHeight);
					break;
				case HorizontalAlignment.Left:
					xPos = 4;
					button1.Location = new Point(xPos, barHeight);
					xPos += button1.Width + 4;
					button2.Location = new Point(xPos, barHeight);
					break;
				default:
					// Unknown alignment option
					break;
			}
		}


		/// <summary>
		/// Handle the click event for the first custom button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btn1_Click(object sender, EventArgs e)
		{
            if (button1Click != null)
			{
				button1Click(this, e);
			}
        }


		/// <summary>
		/// Handle the click event for the second custom button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btn2_Click(object sender, EventArgs e)
		{
            if (button2Click != null)
			{
				button2Click(this, e);
			}
		}
    }
}
