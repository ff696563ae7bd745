using System.Drawing;
using System.Windows.Forms;
using Common;
using Xunit;

namespace Security.Tests.CustomizationPlugin
{
	// libgdiplus measures text through fontconfig, which crashes when two threads use it at once.
	[CollectionDefinition("Plug-in fonts", DisableParallelization = true)]
	public class PluginFontsCollection
	{
	}

	// The customization plug-in as its hosts create it: the main program's App.Platform.PluginHost and the Updater's
	// Common.PluginHost load bin/fsmscpl.dll by reflection.
	[Collection("Plug-in fonts")]
	public class PluginHostTests
	{
		[Fact]
		public void HostLoadsPluginAndGetsNamesHeaderAndBackground()
		{
			using (App.Platform.PluginHost host = new App.Platform.PluginHost())
			{
				Assert.Equal("Mobile Security", host.GetString("ShortApplicationName"));
				Assert.Equal("JalviBex Mobile Security", host.GetString("LongApplicationName"));

				Size header = host.GetHeaderSize(true);
				Assert.Equal(Screen.PrimaryScreen.Bounds.Width, header.Width);
				Assert.True(header.Height > 0);

				Bitmap background = host.GetBitmap(App.Platform.ImageKind.Background, new Size(40, 60));
				Assert.Equal(new Size(40, 60), background.Size);
			}
		}

		[Fact]
		public void UnknownKeyAndOtherImagesGiveNullSoTheHostFallsBack()
		{
			using (PluginHost host = new PluginHost())
			{
				Assert.Null(host.Localize("M.Error.InternalError"));
				Assert.Null(host.CreateImage(Priority.Level1, new Size(40, 60)));
			}
		}
	}
}
