using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Common;
using Xunit;

namespace Security.Tests.SubscriptionPlugin
{
    /// <summary>
    /// The subscription plug-in driven as its hosts drive it: loaded from bin/ by reflection, its methods
    /// looked up by name, against the licence and billing stand-in.
    /// </summary>
    public class SubscriptionPluginTests : IDisposable
    {
        // Property ids the hosts and the plug-in share.
        private const int ServerAddress = 2;
        private const int IsPreActivation = 17;

        private static readonly string Bin = Path.GetDirectoryName(typeof(SubscriptionPluginTests).Assembly.Location);
        private static readonly Type PluginType =
            Assembly.LoadFrom(Path.Combine(Bin, "fsmsspl.dll")).GetType("JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SubscriptionPlugin");

        private readonly string configPath = Path.Combine(Bin, "fsmsspl.ini");
        private readonly int port;
        private readonly LicenseServer.LicenseServer server;
        private readonly object plugin;
        private int completed;

        public SubscriptionPluginTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new LicenseServer.LicenseServer(port);
            // The host's string table, as the Updater sets it before it loads the plug-in.
            LocalizedText.AddResources(new ResourceManager("JalviBex.Mobile.AntiVirus.Updater.Resource.Common.strings", Assembly.Load("Updater")));
            PluginType.GetMethod("Initialize").Invoke(null, new object[] { false });
            plugin = Activator.CreateInstance(PluginType);
            PluginType.GetEvent("OperationCompleted").AddEventHandler(plugin, new EventHandler(delegate { completed++; }));
            Call("SetStringProperty", ServerAddress, "http://127.0.0.1:" + port + "/activate");
        }

        public void Dispose()
        {
            File.Delete(configPath);
            Call("ResetSosdemConfiguration");
            Call("Dispose");
            server.Dispose();
        }

        [Fact]
        public void HostsFindEveryMethodTheyCallAndInterfaceVersionOne()
        {
            foreach (string name in new string[] { "StartPrepareActivation", "StartChangeSubscriptionNumber", "StartPurchase",
                "StartCancelSubscription", "WasLastOperationSuccessful", "GetSubscriptionNumber", "BringUIToFront", "FilterMessage",
                "IsImsiInRange", "GetStringProperty", "SetStringProperty", "GetIntegerProperty", "SetIntegerProperty",
                "GetBooleanProperty", "SetBooleanProperty", "ResetSosdemConfiguration", "GetFlags", "Dispose" })
            {
                Assert.NotNull(PluginType.GetMethod(name));
            }
            Assert.Equal(1, Call("GetInterfaceVersion"));
        }

        [Fact]
        public void OperatorImsiRangeDecidesOnTheDeviceImsi()
        {
            string imsi = SystemIdentity.GetImsi();
            string mccMnc = imsi.Substring(0, 5);

            WriteConfig("serviceprovider.imsirange", "00101," + mccMnc + "-" + mccMnc);
            Assert.True((bool)Call("IsImsiInRange", imsi));

            WriteConfig("serviceprovider.imsirange", mccMnc == "00101" ? "00102-00199" : "00101");
            Assert.False((bool)Call("IsImsiInRange", imsi));
        }

        [Fact]
        public void PreActivationIsRefusedByTheLicenceServer()
        {
            Call("SetBooleanProperty", IsPreActivation, true);
            Call("StartPrepareActivation");
            Form request = OpenForm("ActivationRequest");
            Assert.Equal(1, server.RequestCount);
            Assert.Equal(LocalizedText.GetText("M.Error.CannotAuthenticate"), request.Controls.Find("answer", true)[0].Text);

            request.Close();
            Assert.Equal(1, completed);
            Assert.False((bool)Call("WasLastOperationSuccessful"));
            Assert.Null(Call("GetSubscriptionNumber"));
        }

        [Fact]
        public void PurchaseIsAnsweredUnpaid()
        {
            WriteConfig("purchase.url", "http://127.0.0.1:" + port + "/purchase?number=$(SubscriptionNumber)&request=$(RequestType)");
            Call("StartPurchase", "ABCD1234EFGH", 0, DateTime.Today, "1.0.0");
            Assert.Equal(1, server.RequestCount);
            Assert.Equal(1, completed);
            Assert.False((bool)Call("WasLastOperationSuccessful"));
        }

        private object Call(string name, params object[] arguments)
        {
            return PluginType.GetMethod(name).Invoke(plugin, arguments);
        }

        private void WriteConfig(string key, string value)
        {
            ConfigStore store = new ConfigStore();
            store.SetValue(key, value);
            store.SaveAs(configPath);
            Call("ResetSosdemConfiguration");
        }

        private static Form OpenForm(string typeName)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.GetType().Name == typeName)
                {
                    return form;
                }
            }
            throw new InvalidOperationException(typeName + " is not open");
        }
    }
}
