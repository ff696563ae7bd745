/*
 * Picks the request factory for an UpdateController: ProxyRequestBuilder when the time-zone
 * setting equals "Tim" exactly, matched case-sensitively, and DefaultRequestFactory otherwise,
 * including when the setting is null.
 */
using System;
using System.Windows.Forms;
using Common;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	internal class RequestFactory
	{
		public static RequestFactoryBase Create(UpdateController l)
		{
			String s = FeatureFlags.RegionSettings.TimeZoneSettings.TimeZoneAccessor.GetTimeZone;
			String zone = s;
			if ((s != null && zone == "Tim"))
			{
				return new ProxyRequestBuilder(l);
			}
			else
			{
				return new DefaultRequestFactory(l);
			}
		}

		private RequestFactory()
		{
		}
	}
}
