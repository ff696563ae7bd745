namespace App.Platform
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Provides support for a form which automatically decreases the font size
	/// of its child controls to prevent that some controls appear to be cut off at the
	/// edges.
	/// </summary>	
	internal class ControlFontScaler : IDisposable
	{
		/// <summary>
		/// Whether this manager has been disposed or not.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Whether we are performing autosizing right now.
		/// </summary>
		private bool isRescaling = false;

		/// <summary>
		/// Maintains a reference to the monitored form.
		/// </summary>
		private Form form;

		/// <summary>
		/// The space to reserve below the controls.
		/// </summary>
		private int bottomMargin;

		/// <summary>
		/// The space to reserve after the rightmost control.
		/// </summary>
		private int rightMargin;

		/// <summary>
		/// A delegate method to invoke after the fonts have been changed.
		/// </summary>
		private ScanCallback clippingCallback;

		/// <summary>
		/// The smallest font size that may be used.
		/// </summary>
		private float minimumFontSize;

		/// <summary>
		/// The step used to decrease the font size.
		/// </summary>
		private float scaleIncrement;

		/// <summary>
		/// The delegate invoked when the text of a control changes.
		/// </summary>
		private EventHandler textChangedHandler;

		/// <summary>
		/// The delegate invoked when a control is about to be disposed.
		/// </summary>
		private EventHandler disposedHandler;

		/// <summary>
		/// Keeps track of whether we have been enabled or not.
		/// </summary>
		private bool enabled;

		/// <summary>
		/// Gets or sets whether the manager is enabled. Based on the setting the
		/// event handlers of the controls are registered or removed.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return (this.enabled);
			}
			set
			{
				if (this.enabled != value)
				{
					this.enabled = value;
					if (!value)
					{
						this.DisableHandlers();
					}
					else
					{
						this.EnableHandlers();
					}
				}
			}
		}

		/// <summary>
		/// An array containing all controls in the form.
		/// </summary>
		private ArrayList controls = new ArrayList();

		/// <summary>
		/// Contains a map from control to font size.
		/// </summary>
		private Hashtable savedFontSizes = new Hashtable();

		#region Constructor

		/// <summary>
		/// Creates a new instance of <c>ControlFontScaler</c>.
		/// </summary>
		/// <param name="form">The form to manage.</param>
		/// <param name="clippingCallback">The delegate method to invoke after the fonts have been rescaled.</param>
		/// <param name="bottomMargin">The bottom vertical space to reserve.</param>
		/// <param name="rightMargin">The right margin.</param>
		/// <param name="minimumFontSize">The smallest font size to use.</param>
		/// <param name="scaleIncrement">The font decrement level.</param>
		public ControlFontScaler(Form form, ScanCallback clippingCallback, int bottomMargin, int rightMargin, float minimumFontSize, float scaleIncrement)
		{
			//// Save members
			this.form = form;
			this.bottomMargin = bottomMargin;
			this.rightMargin = rightMargin;
			this.clippingCallback = clippingCallback;
			this.minimumFontSize = minimumFontSize;
			this.scaleIncrement = scaleIncrement;

			// Create event handlers
			this.textChangedHandler = new EventHandler(this.OnTextChanged);
			this.disposedHandler = new EventHandler(this.OnControlDisposed);
		}

		#endregion Constructor

		#region Destructor

		~ControlFontScaler()
		{
			this.ReleaseResources(false);
		}

		#endregion

		#region Implementation of IDisposable

		public void Dispose()
		{
			this.ReleaseResources(true);
			System.GC.SuppressFinalize(this);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Checks if clipping is occurring, and if so decreases the font sizes until
		/// the controls fit or the minimum size is reached.
		/// </summary>		
		/// <returns><c>False</c> if we are not done rescaling, <c>true</c> otherwise.</returns>
		public bool FitControls()
		{
			//// If no children, nothing to do
			if (this.controls.Count == 0)
			{
				return (true);
			}

			if (!this.isRescaling)
			{
				Hashtable newSizes; // Stores the new sizes

				try
				{
					this.isRescaling = true;

					// Test to see if we are clipping
					while (!this.IsWithinBounds(this.controls))
					{
						//// Yes, we are clipping, so build a new set of font sizes
						newSizes = GetFontSizes(this.controls);

						// Iterate through the controls
						foreach (Control control in this.controls)
						{
							// Try diminishing with the scaling factor
							if ((float)newSizes[control] >= this.minimumFontSize + this.scaleIncrement)
							{
								newSizes[control] = (float)newSizes[control] - this.scaleIncrement;
							}
							else
							{
								// Cancel the operation we have reached our minimum size!
								this.isRescaling = false;
								return (false);
							}
						}

						//// Apply the new sizes
						this.ApplyFontSizes(newSizes);
						newSizes.Clear();

						//// Invoke the user delegate
						this.clippingCallback();
					}

					// We are done rescaling
					this.isRescaling = false;
					return (true);
				}
				catch
				{
					this.isRescaling = false;
					throw;
				}
			}
			else
			{
				// A rescale is already in progress, cancel the operation
				return (false);
			}
		}

		/// <summary>
		/// Adds a control to the manager.
		/// </summary>
		/// <param name="control">The control to add.</param>
		public void AddControl(Control control)
		{
			if ((control != null) && !this.controls.Contains(control))
			{
				//// Add the control
				this.controls.Add(control);

				//// If we're enabled register event handlers
				if (this.Enabled)
				{
					control.TextChanged += this.textChangedHandler;
					control.Disposed += this.disposedHandler;
				}
			}
		}

		/// <summary>
		/// Adds all controls of the specified type in the managed form.
		/// </summary>
		/// <param name="types">The types to look for.</param>
		public void AddControlsOfTypes(Type[] types)
		{
			foreach (Control control in this.form.Controls)
			{
				foreach (Type type in types)
				{
					if (type.IsInstanceOfType(control) ||
						control.GetType().IsSubclassOf(type))
					{
						this.AddControl(control);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Adds all controls in <paramref name="controls"/>.
		/// </summary>
		/// <param name="controls">The controls to add.</param>
		public void AddControls(ArrayList controls)
		{
			foreach (Control control in controls)
			{
				this.AddControl(control);
			}
		}

		/// <summary>
		/// Takes a snapshot of the font sizes of the managed controls
		/// and stores them.
		/// </summary>
		public void SaveFontSizes()
		{
			this.savedFontSizes.Clear();
			this.savedFontSizes = GetFontSizes(this.controls);
		}

		/// <summary>
		/// Restores the stored font sizes.
		/// </summary>
		public void RestoreFontSizes()
		{
			this.ApplyFontSizes(this.savedFontSizes);
		}

		/// <summary>
		/// Saves a snapshot of font sizes for all controls.
		/// </summary>
		/// <param name="controls">The controls to get sizes for.</param>
		/// <returns>A hashtable containing the font sizes for all controls.</returns>
		private static Hashtable GetFontSizes(ArrayList controls)
		{
			Hashtable sizes = new Hashtable();

			// Iterate through the controls
			foreach (Control control in controls)
			{
				if (control.Font != null)
				{
					// Save size
					sizes.Add(control, control.Font.Size);
				}
			}

			return (sizes);
		}

		/// <summary>
		/// Resizes the fonts of the form's controls found in a given table.
		/// </summary>
		/// <param name="sizes">A hashtable containing font sizes.</param>
		private void ApplyFontSizes(Hashtable sizes)
		{
			// Iterate through the managed controls
			foreach (Control control in this.controls)
			{
				if (sizes.Contains(control))
				{
					// Swap fonts - .NET CF does not support setting size or style
					// directly.
					Font oldFont = control.Font;

					// Create new font
					control.Font = new Font(oldFont.Name, (float)sizes[control], oldFont.Style);

					// Dispose old one unless it is shared with the parent
					if (control.Parent == null || !object.ReferenceEquals(oldFont, control.Parent.Font))
					{
						oldFont.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Removes the event handlers.
		/// </summary>
		private void DisableHandlers()
		{
			foreach (Control control in this.controls)
			{
				if (control != null)
				{
					control.TextChanged -= this.textChangedHandler;
					control.Disposed -= this.disposedHandler;
				}
			}
		}

		/// <summary>
		/// Registers the event handlers.
		/// </summary>
		private void EnableHandlers()
		{
			foreach (Control control in this.controls)
			{
				if (control != null)
				{
					control.TextChanged += this.textChangedHandler;
					control.Disposed += this.disposedHandler;
				}
			}
		}

		/// <summary>
		/// Releases resources used by this object.
		/// </summary>
		/// <param name="disposing">
		/// Whether this method is invoked through the GC or through <see cref="Dispose"/>.
		/// </param>
		protected virtual void ReleaseResources(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					this.DisableHandlers();

					//// Clean up managed resources
					this.controls.Clear();
					this.savedFontSizes.Clear();
				}

				this.disposed = true;
			}
		}

		/// <summary>
		/// A control's textchanged event fired. See if we need to resize.
		/// </summary>
		/// <param name="sender">The control that invoked the event.</param>
		/// <param name="e">Not used in this context.</param>
		protected void OnTextChanged(object sender, EventArgs e)
		{
			this.FitControls();
		}

		/// <summary>
		/// Is invoked when a control is about to be disposed of - removes all references
		/// to it.
		/// </summary>
		/// <param name="sender">The sender that triggered the event.</param>
		/// <param name="e">The event args.</param>
		protected void OnControlDisposed(object sender, EventArgs e)
		{
			Control control = sender as Control;
			if (this.controls.Contains(control))
			{
				this.controls.Remove(control);
				this.FitControls();
			}
		}

		/// <summary>
		/// Returns whether the controls fit inside the monitored form, i.e. whether
		/// no clipping occurs.
		/// </summary>
		/// <param name="controls">The controls to check.</param>	
		/// <returns><c>True</c> if no clipping is occurring, <c>False</c> otherwise.</returns>
		private bool IsWithinBounds(System.Collections.ArrayList controls)
		{
			// Get total client rectangle
			Rectangle bounds = GetControlBounds(controls);

			// If there are no visible controls, no rescaling is
			// needed.
			if (bounds.IsEmpty)
			{
				return (true);
			}

			bool fitsHorizontally = ((bounds.Right + this.rightMargin) <= this.form.ClientRectangle.Right);
			bool fitsVertically = ((bounds.Bottom + this.bottomMargin) <= this.form.ClientRectangle.Bottom);

			if (fitsHorizontally)
			{
				return (fitsVertically);
			}

			return (false);
		}

		/// <summary>
		/// Returns the union of the bounds of the visible controls.
		/// </summary>
		/// <param name="controls">The controls to include.</param>
		/// <returns>The union of all rectangles.</returns>
		private static Rectangle GetControlBounds(ArrayList controls)
		{
			// Get total client rectangle
			Rectangle bounds = Rectangle.Empty;

			foreach (Control control in controls)
			{
				if (control.Visible)
				{
					bounds = Rectangle.Union(bounds, control.Bounds);
				}
			}
			return (bounds);
		}

		#endregion
	}
}
