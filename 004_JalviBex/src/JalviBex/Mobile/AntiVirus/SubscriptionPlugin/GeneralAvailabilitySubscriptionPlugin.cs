/*
 * Drives the activation step of general-availability subscription plug-ins. StartPrepareActivation
 * checks the subscription data. When the data is valid, it clears the previous result, opens an
 * activation request form and brings it to the front. Otherwise it marks the operation successful
 * and goes straight to PostActivation. HandleActivationResult later takes the outcome, stores the
 * success flag and subscription number, then calls PostActivation, so both paths end there.
 */
using System;
using System.Windows.Forms;
using Activation;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
	#region Base class

	/// <summary>
	/// Base class for various case-specific GA subscription plugins.
	/// </summary>
	public abstract class GeneralAvailabilitySubscriptionPlugin : BaseSubscriptionPlugin
	{
		/// <summary>
		/// Backing field of <see cref="ActivationForm"/>.
		/// </summary>
		private Form m_ActivationForm;

		#region Events

		public override void StartPrepareActivation()
		{
			// Validate Subscriptions.xml file
			if(SubscriptionState.GetInstance().IsSubscriptionsDataValid())
			{
				// Clears the previous outcome so that only HandleActivationResult sets it; this
				// also means the subscription number passed to the form below is always null.
				OperationSuccessful = false;
				SubscriptionNumber = null;
				UIForm = new ActivationRequest(LicenseRequest, ActivationUrl, TargetXmlNodeXPathQuery, PluginName, SubscriptionNumber, true);
				// The handler clears ActivationForm when this form closes; it is attached before
				// Startup runs.
				UIForm.Closed += new	EventHandler( HandleFormClosed );
				UIForm.Startup();
				ShowNetworkLogo( UIForm.CurrentState);
				BringUIToFront();
			}
			else
			{
				// When the subscription data is not valid, no form is shown and the step is still
				// reported as successful.
				OperationSuccessful = true;
				PostActivation();
			}
		}
		#endregion Events


		#region Private properties

		/// <summary>
		/// Form shown when the plug-in is performing activation.
		/// </summary>
		protected Form ActivationForm
		{
			get
			{
				return m_ActivationForm;
			}
			set
			{
				m_ActivationForm = value;
			}
		}

		#endregion
		#region Constructor

		/// <summary>
		/// Creates a new instance of GA subscription plugin. Only visible to subclasses.
		/// </summary>
		protected GeneralAvailabilitySubscriptionPlugin(string dependentPluginName) : base(dependentPluginName)
		{
		}

		#endregion Constructor

		#region Callbacks
		/// <summary>
		/// Clears reference to the activation form, when it has been closed.
		/// </summary>
		/// <param name="sender">Received but unused argument.</param>
		/// <param name="e">Received but unused argument.</param>
		protected internal void HandleFormClosed( object sender, EventArgs e )
		{
			ActivationForm = null;
		}

		
		/// <summary>
		/// Finalizes the subscription process according to the activation result.
		/// </summary>
		/// <param name="sender">Identifies the origin of the event, not needed.</param>
		/// <param name="e">Data that identifies the result of the activation.</param>
		protected internal void HandleActivationResult( object sender, SubscriptionResultEventArgs e )
		{
			// Only evaluation results keep the F_IAP flag; every other result sets it to false.
			if ( !e.IsEvaluation )
			{
				SetBooleanProperty(PluginProperty.F_IAP, false);
			}
			// Both values are stored before PostActivation is called.
			OperationSuccessful = e.ClientSuccess;
            SubscriptionNumber = e.SubscriptionNumber;
			PostActivation();
		} // HandleActivationResult
	

		#endregion Callbacks

		#region Obsolete members

		/// <summary>
		/// Initialize GA plugin with specific settings. No longer used.
		/// </summary>
		/// <param name="captionInAboutPanel">No longer used.</param>
		public static void Initialize( bool captionInAboutPanel ) {}

		#endregion Obsolete members
	} // GeneralAvailabilitySubscriptionPlugin

	#endregion Base class
}
