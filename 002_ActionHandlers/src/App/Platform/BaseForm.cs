/*
 * Hides the form and disposes its whole control tree, children before parents, at most once per
 * instance, then always passes on to Form's own disposal. RecDispose walks the tree and also
 * releases the fonts of a few text-bearing control types.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using JalviBex.Controls;

namespace App.Platform
{
    public abstract class BaseForm : Form
    {
        /// <summary>
        /// Set to true as soon as Dispose(bool) begins; derived forms read or change it through
        /// Disposing.
        /// </summary>
        private Boolean disposing = false;
        protected Boolean Disposing
        {
            get
            {
                return disposing;
            }
            set
            {
                disposing = value;
            }
        }

        private Boolean disposed = false;

        protected BaseForm()
        {
        }

        public new void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(Boolean disposing)
        {
            this.disposing = true;

            try
            {
                if (!this.disposed)
                {
                    this.Hide();

                    if (disposing)
                    {
                        Control control;

                        // The loop depends on disposing a control removing it from Controls, so
                        // index 0 then holds the next remaining child.
                        while (this.Controls.Count > 0)
                        {
                            control = this.Controls[0];
                            if (control != null)
                                RecDispose(control);
                        }
                    }

                    this.disposed = true;
                }
            }
            finally
            {
                // Runs even when teardown throws, and on repeated calls.
                base.Dispose(disposing);
            }
        }

        private void RecDispose(Control ctrl)
        {
            while (ctrl.Controls.Count > 0)
            {
                Control con = ctrl.Controls[0];
                if(con != null)
                    RecDispose(con);    //  Recursive.
            }

            // Only these control types have their own (not inherited) Font disposed and cleared; any
            // other control is disposed with its font left as it is.
            if (ctrl is System.Windows.Forms.Label
                || ctrl is System.Windows.Forms.TextBox
                || ctrl is System.Windows.Forms.CheckBox
                || ctrl is System.Windows.Forms.Button
                || ctrl is IconTreeView)
            {
                if (ctrl.Font != null
                    && !Object.ReferenceEquals(ctrl.Font, Control.DefaultFont)
                    && (ctrl.Parent == null || !Object.ReferenceEquals(ctrl.Font, ctrl.Parent.Font)))
                {
                    ctrl.Font.Dispose();
                    ctrl.Font = null;
                }
            }

            ctrl.Dispose();
        }
    }
}
