/*
 * Drives the activation step of general-availability subscription plug-ins. StartPrepareActivation
 * checks the subscription data. When the data is valid, it clears the previous result, opens an
 * activation request form and brings it to the front. Otherwise it marks the operation successful
 * and goes straight to NotifyOperationCompleted. HandleActivationResult later takes the outcome, stores the
 * success flag and subscription number, then calls NotifyOperationCompleted, so both paths end there.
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
				ActivationRequestUI = new ActivationRequest(ResourceProvider, ImageProvider, ThemeProvider, MetricsProvider, SubscriptionNumber, true);
				// The handler clears ActivationForm when this form closes; it is attached before
				// the pre-activation runs.
				ActivationRequestUI.AddOnClosed(new	EventHandler( HandleFormClosed ));
				ActivationRequestUI.StartPreActivation();
				UIContainer = ActivationRequestUI.GetFlowWindowHandle();
				BringUIToFront();
			}
			else
			{
				// When the subscription data is not valid, no form is shown and the step is still
				// reported as successful.
				OperationSuccessful = true;
				NotifyOperationCompleted();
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
			if ( !e.GetIsEvaluation() )
			{
				SetBooleanProperty(PluginProperty.F_IAP, false);
			}
			// Both values are stored before NotifyOperationCompleted is called.
			OperationSuccessful = e.GetSuccess();
            SubscriptionNumber = e.GetSubscriptionNumber();
			NotifyOperationCompleted();
		} // HandleActivationResult

		/// <summary>
		/// The activation type selection closed: a subscription number goes on to the screen where
		/// it is entered; the evaluation, or a cancel, is the result.
		/// </summary>
		protected void OnActivationTypeSelectionFlowClosed( object sender, EventArgs e )
		{
			ActivationTypeSelectionView view = (ActivationTypeSelectionView)sender;
			if ( view.GetActivating() && view.GetSubscriptionSelected() )
			{
				StartChangeSubscriptionNumber( view.GetSubscriptionNumber() );
				return;
			}
			HandleActivationResult( sender, new SubscriptionResultEventArgs( view.GetActivating(), null ) );
		}

		protected void OnActivationFlowClosed( object sender, EventArgs e )
		{
			ActivationRequest request = (ActivationRequest)sender;
			HandleActivationResult( sender, new SubscriptionResultEventArgs( request.GetSucceeded(), request.GetSubscriptionNumber(), false ) );
		}

		protected void OnPurchaseFlowClosed( object sender, EventArgs e )
		{
			OperationSuccessful = ((PurchaseRequest)sender).GetPaid();
			NotifyOperationCompleted();
		}

		/// <summary>
		/// Opens the screen where the subscription number is entered, filled with the given one.
		/// </summary>
		public override void StartChangeSubscriptionNumber( string subscriptionNumber )
		{
			OperationSuccessful = false;
			SubscriptionNumber = null;
			ActivationRequestUI = new ActivationRequest( ResourceProvider, ImageProvider, ThemeProvider, MetricsProvider, subscriptionNumber, false );
			ActivationRequestUI.AddOnClosed( new EventHandler( OnActivationFlowClosed ) );
			ActivationRequestUI.ShowMessage();
			UIContainer = ActivationRequestUI.GetFlowWindowHandle();
			BringUIToFront();
		}
	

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
