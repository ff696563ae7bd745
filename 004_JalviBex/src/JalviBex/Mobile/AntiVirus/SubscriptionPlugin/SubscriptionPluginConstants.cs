using System;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
	#region Request template of the General-Availability product

	/// <summary>
	/// A purchase command used in General-Availability customer communication protocol. String
	/// constants of this class serve as placeholders for data that will be filled into the command
	/// before actual sending.
	/// </summary>
	internal sealed class SubscriptionPluginConstants
	{
		/// <summary>
		/// Template for subscription number. 
		/// </summary>
		private const string _subScriptionNumberTemplate =	"$(SubscriptionNumber)";

		/// <summary>
		/// Template for MCC code. 
		/// </summary>
		private const string _mccTemplate =					"$(Mcc)";

		/// <summary>
		/// Template for MNC code. 
		/// </summary>
		private const string _mncTemplate =					"$(Mnc)";

		/// <summary>
		/// Template for affiliate ID.
		/// </summary>
		private const string _affTemplate =					"$(AffiliateId)";

		/// <summary>
		/// Template for system language. 
		/// </summary>
		private const string _langCodeTemplate =			"$(LanguageCode)";

		/// <summary>
		/// Template for purchase request type. 
		/// </summary>
		private const string _reqTypeTemplate =				"$(RequestType)";

		/// <summary>
		/// Defines value for PURCHASE command. 
		/// </summary>
		private const string _purchaseCommand =				"PURC";

		/// <summary>
		/// Template for article ID part of service number. 
		/// </summary>
		private const string _articleIdTemplate =			"$(ArticleId)";

		/// <summary>
		/// Alternate OEM request template to be used in activations from the GA trial (demo mode).
		/// </summary>
		private const string _alternateOemTemplate =		"000";

		/// <summary>
		/// Alternate application request template to be used in activations from the GA trial (demo mode).
		/// </summary>
		private const string _alternateAppTemplate =		"000";

		/// <summary>
		/// Alternate application version request template to be used in activations from the GA trial (demo mode).
		/// </summary>
		private const string _alternateAppVersionTemplate = "0";

		/// <summary>
		/// Defines product ID string.
		/// </summary>
		private const string _productIdTemplate =                  "FSMAV";

		/// <summary>
		/// Not instantiable.
		/// </summary>
		private SubscriptionPluginConstants()
		{
		}

		/// <summary>
		/// Sends the purchase command, the configured purchase URL with its templates filled in, to
		/// the billing server. True when the server answers that the purchase is paid.
		/// </summary>
		internal static bool StartPurchase(string articleId, string subscriptionNumber, string platform, bool isSmartphone,
			string affiliateId, string languageCode, string version)
		{
			string url = SubscriptionState.GetInstance().PurchaseURL
				.Replace(_subScriptionNumberTemplate, subscriptionNumber)
				.Replace(_affTemplate, affiliateId)
				.Replace(_langCodeTemplate, languageCode)
				.Replace(_reqTypeTemplate, _purchaseCommand)
				.Replace(_articleIdTemplate, articleId);
			return global::Activation.ServerRequest.Send(url, null) == 200;
		}
	}

	#endregion Request template of the General-Availability product
}
