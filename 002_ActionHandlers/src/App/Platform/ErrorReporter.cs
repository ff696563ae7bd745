namespace App.Platform
{
    using System.Windows.Forms;

    /// <summary>
    /// Tells the user why a start attempt failed. A failure that another attempt follows is only
    /// written to the debug output and the error stream; the final one is shown in a message box.
    /// </summary>
    internal sealed class ErrorReporter
    {
        private ErrorReporter()
        {
        }

        public static void Report(string message, string details, bool final)
        {
            if (message == null)
            {
                return;
            }
            System.Diagnostics.Debug.WriteLine(details);
            System.Console.Error.WriteLine(details);
            if (final)
            {
                string caption = "";
                try
                {
                    using (PluginHost host = new PluginHost())
                    {
                        caption = host.GetString("ShortApplicationName");
                    }
                }
                catch
                {
                }
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }
    }
}
