using System;
using System.IO;
using ActionHandlers;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Security.Tests.Calberen
{
    /// <summary>Job 4: a scan from the scan screen, and its results screen.</summary>
    [Collection("Calberen session")]
    public class ScanTests
    {
        private const string TestFile = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

        [Fact]
        public void AScanOfAFolderListsTheOneInfectedFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "CalberenScan" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "eicar.com"), TestFile);
            File.WriteAllText(Path.Combine(folder, "clean1.txt"), "hello");
            File.WriteAllText(Path.Combine(folder, "clean2.txt"), "EICAR in words is no test file");
            IScanSession session = Program.StartSession(DateTime.Now.AddDays(100), DateTime.Now);
            try
            {
                IAlertDialogHost host = session.GetSession();
                Assert.True(host.Open(ProtectionFeature.Scan, folder));
                // The results screen opens over the scan screen when the scan ends.
                for (int i = 0; i < 200 && !host.IsOpen(ProtectionFeature.ScanResults); i++)
                {
                    Program.Pump();
                }
                Assert.True(host.IsOpen(ProtectionFeature.Scan));
                ScanResultsView results = Assert.IsType<ScanResultsView>(host.TopForm);
                // The program writes device paths (backslashes); on this host they name the same file.
                Assert.Single(results.Infected);
                Assert.Equal(Path.Combine(Path.Combine(folder, "sub"), "eicar.com"), results.Infected[0].Replace('\\', '/').Replace("//", "/"));
            }
            finally
            {
                Program.EndSession();
                Directory.Delete(folder, true);
            }
        }
    }
}
