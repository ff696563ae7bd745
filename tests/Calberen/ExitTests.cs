using System;
using System.Reflection;
using ActionHandlers;
using App.Device;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Security.Tests.Calberen
{
    /// <summary>Job 2: Exit from the home screen, behind the device's password prompt.</summary>
    [Collection("Calberen session")]
    public class ExitTests
    {
        private static void ClickExit(ProtectionStatusForm home)
        {
            typeof(ProtectionStatusForm).GetMethod("OnExitClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(home, new object[] { home, EventArgs.Empty });
        }

        /// <summary>Answers Yes to the message boxes that open while it runs (the exit confirmation).</summary>
        private static System.Windows.Forms.Timer AnswerYes()
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                {
                    if (form.Modal && form.GetType().Name.Contains("MessageBox"))
                    {
                        form.DialogResult = System.Windows.Forms.DialogResult.Yes;
                        break;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void ExitClosesTheScreensOnlyAfterTheRightPassword()
        {
            IScanSession session = Program.StartSession(null, null);
            System.Windows.Forms.Timer answer = AnswerYes();
            try
            {
                Assert.True(Dispatcher.GetInstance().SetPassword("s3cretcode"));
                IAlertDialogHost host = session.GetSession();
                ProtectionStatusForm home = Assert.IsType<ProtectionStatusForm>(host.TopForm);

                // What the owner types at the device's prompt.
                Environment.SetEnvironmentVariable("CE_PASSWORD", "guess");
                ClickExit(home);
                Assert.True(host.IsOpen(ProtectionFeature.Home));

                Environment.SetEnvironmentVariable("CE_PASSWORD", "s3cretcode");
                ClickExit(home);
                Assert.False(host.IsOpen(ProtectionFeature.Home));
                Assert.Null(host.TopForm);
            }
            finally
            {
                answer.Dispose();
                Environment.SetEnvironmentVariable("CE_PASSWORD", null);
                Program.EndSession();
            }
        }
    }
}
