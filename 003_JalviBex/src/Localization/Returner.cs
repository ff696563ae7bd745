/*
 * Builds a ResourceManager for a component's localized strings, choosing the embedded .resources
 * file for the current application culture or for the nearest parent culture that exists.
 */
using System.Reflection;
using System.Resources;
using System.Globalization;
using Localization2;


namespace Localization
{
	public sealed class ResourceLocator
	{
		private ResourceLocator()
		{
		}

        public static ResourceManager GetResourceManager(string namespaceName, string componentName)
		{
			AppCulture bb = AppCulture.Current();
			CultureInfo culture = new CultureInfo(bb.Name);

			string[] sources = Assembly.GetExecutingAssembly().GetManifestResourceNames();

			string baseName = ResolveResourceName(sources, namespaceName, componentName, culture);
			// Strips the 10-character ".resources" suffix because ResourceManager takes a base
			// name.
			baseName = baseName.Substring(0, baseName.Length - 10); // Remove '.resources'

			return new ResourceManager(baseName, Assembly.GetExecutingAssembly());
		}
		
		// Resolve the previous/inherited culture for the resources...
		private static string ResolveResourceName(string[] resourceNames, string namespaceName, string componentName, CultureInfo culture)
		{
			bool val = false;
			string restorer = "JalviBex.Mobile.AntiVirus" + '.' + componentName + ".Common." + namespaceName + ".Resource" + ".strings";

			if(culture.Name.Length != 0)
				restorer += "-" + culture.Name;

			restorer += ".resources";

			foreach(string str in resourceNames)
			{
				if(str == restorer)
				{
					val = true;
					break;
				}
			}

			// For namespace N, component C and culture de-DE it tries
			// JalviBex.Mobile.AntiVirus.C.Common.N.Resource.strings-de-DE.resources, then
			// strings-de, then returns the neutral strings.resources name even if no such resource
			// is found.
			if(val || culture.Name.Length == 0)
				return restorer;

			return ResolveResourceName(resourceNames, namespaceName, componentName, culture.Parent);
		}
	}
}

namespace JalviBex.Mobile.AntiVirus.CustomizationPlugin
{
	public enum LogoDensity {Logo96, Logo128, Logo192}
}

namespace PluginLayout
{
	/// <summary>
	/// BrandedPluginBase.GetBitmap serves only Slot0.
	/// </summary>
	public enum LayoutSlot {Slot0, Slot0Variant, Slot1, Slot1Variant, Slot2, Slot2Variant, Slot3, Slot3Variant, Slot4, Slot4Variant, Slot5, Slot5Variant, Slot6, Slot6Variant, Slot7, Slot7Variant, Slot8, Slot8Variant, Slot9}
}
