/*
 * Runs the purchase step for continuous subscriptions. With a network, it asks the service for
 * subscription information, chooses an activation code, and opens a terms form whose completion
 * event reports the outcome through NotifyOperationCompleted. Without a network, non-SOSDEM builds
 * show a coverage warning form, while SOSDEM builds open a waiting form. Whenever a form is
 * opened, ActiveWindow is set to it and the UI is brought to front. Cancellation and Initialize
 * forward to the base class unchanged.
 */
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using Microsoft.WindowsCE.Forms;
using System;
using System.Windows.Forms;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// Continuous subscription plugin.
    /// </summary>
    public class ContinuousSubscriptionPlugin : BaseContinuousSubscriptionPlugin
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContinuousSubscriptionPlugin"/> class.
        /// <param name="isSosdemClient">Indicates if the client is SOSDEM type</param>
        /// </summary>
        public ContinuousSubscriptionPlugin( Boolean isSosdemClient ) : base( "ContinuousSubscription", isSosdemClient )
        {
        }

        /// <summary>
        /// Filter events for plug-in purposes
        /// </summary>
        /// <param name="msg">The Message being filtered</param>
        /// <returns>true if the event shouldn't be processed any more in the standard way</returns>
        public override bool FilterMessage( ref Microsoft.WindowsCE.Forms.Message msg )
        {
            // Every message goes to the base filter unchanged, so this plugin adds no message
            // handling of its own.
            return base.FilterMessage( ref msg );
        }

        /// <summary>
        /// Starts the purchase.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <param name="status">The subscription status</param>
        /// <param name="subscriptionExpirationDate">The subscription expiration date</param>
        /// <param name="licenseNumber">The license number.</param>
        public override void StartPurchase( string applicationId,
                                            int status,
                                            DateTime subscriptionExpirationDate,
                                            string licenseNumber )
        {
            // The subscription number is cleared and this call's expiration date and status are
            // stored before any branch, so every path starts from the same plugin state.
            SubscriptionNumber = null;
            SubscriptionExpirationDate = subscriptionExpirationDate;
            Status = status;

            if( DependencyRetrieverFactory.IsNetworkAvailable() )
            {
                // The current cursor is saved here so that the finally block can restore it after
                // the wait cursor, even when the service call throws.
                Cursor currentCursor = Cursor.Current;
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    ServiceProvider errorReportSP =
                        new ServiceProvider( applicationId,
                                             GetStringProperty( propertyApplicationID ),
                                             licenseNumber,
                                             new Uri( GetStringProperty( propertyProxyAddress ) ),
                                             IsSosdemClient,
                                             new WebRequestManager() );

                    SubscriptionInformation subscriptionInformation;
                    // Only ErrorCodes.Success continues to the terms form; any other code reports
                    // failure without showing a form.
                    ErrorCodes result = errorReportSP.GetSubscriptionInformation( out subscriptionInformation );

                    if( result == ErrorCodes.Success )
                    {
                        // A returned number such as "abc-none" becomes "ABC-NONE" after
                        // upper-casing and ends with NONE, so it counts as missing; the invariant
                        // culture and ordinal comparison keep that test independent of the device
                        // locale.
                        string activationCode = null;

                        // Check if the activation code is missing
                        if( ( subscriptionInformation.SubscriptionNumber == null ) ||
                            ( subscriptionInformation.SubscriptionNumber.ToUpper ( System.Globalization.CultureInfo.InvariantCulture ).EndsWith ( "NONE",
                                                                                                                                              StringComparison.Ordinal ) ) )
                        {
                            // Check if client is authenticated
                            if( GetStringProperty( propertyActivationCode ).Length == 0 )
                            {
                                // Store failure reason
                                errorReportSP.storeFailureReason ( ServiceProvider.FailureReasons.REQUEST_ERROR_CUSTOMER_NOT_AUTHENTICATED );
                                // Without a saved activation code the purchase fails at once,
                                // after the failure reason is stored. The return still runs the
                                // finally block, so the cursor is restored.
                                this.OperationSuccessful = false;
                                NotifyOperationCompleted();

                                return;
                            }
                            else
                            {
                                // Client is authenticated, use saved activation code
                                activationCode = GetStringProperty( propertyActivationCode );
                            }
                        }
                        else
                        {
                            // Use new subscription number
                            activationCode = subscriptionInformation.SubscriptionNumber;

                            // Save subscription number to client profile
                            SetStringProperty( propertyActivationCode, subscriptionInformation.SubscriptionNumber );
                        }

                        // The form receives both the expiration date passed by the caller and the
                        // one returned by the service, along with the chosen activation code.
                        this.PluginForm = new TermsAcceptanceForm( applicationId,
                                                            GetStringProperty( propertyApplicationID ),
                                                            licenseNumber,
                                                            status,
                                                            subscriptionExpirationDate,
                                                            new Uri( GetStringProperty( propertyProxyAddress ) ),
                                                            IsSosdemClient,
                                                            activationCode,
                                                            subscriptionInformation.ExpirationDate );

                        this.PluginForm.Closed += new EventHandler( OnPluginFormClosed );
                        // The cast requires the terms form to implement IPostPurchase. The outcome
                        // arrives through post_PostPurchaseActivationCompleted, which clears the
                        // first-time activation flag when the start failed. OnPluginFormClosed
                        // only drops the PluginForm reference.
                        IPostPurchase postPurchase = (IPostPurchase)this.PluginForm;
                        postPurchase.RegisterCompletedEventHandler( new EventHandler<OperationCompletedEventArgs>( post_PostPurchaseActivationCompleted ) );
                        this.PluginForm.Show();
                        // ActiveWindow is taken from the IPostPurchase handle, which is the same
                        // object as PluginForm.
                        this.ActiveWindow = postPurchase.Handle;

                        base.BringUIToFront();
                    }
                    else
                    {
                        // A service error code other than Success ends the purchase here as a
                        // failure.
                        this.OperationSuccessful = false;
                        NotifyOperationCompleted();
                    }
                }
                finally
                {
                    Cursor.Current = currentCursor;
                }
            }
            else
            {
                // Offline handling splits on the build type: non-SOSDEM builds only warn about
                // coverage, and SOSDEM builds go on to wait for a channel.
                if ( DependencyRetrieverFactory.IsSOSDemVersion ()
                     == false )
                {
                    // The result is preset to failure and the number cleared before the warning
                    // form opens. The return keeps this path from also creating the waiting form.
                    this.OperationSuccessful = false;
                    this.SubscriptionNumber = null;

                    this.PluginForm = new NetworkCoverageForm( GetStringProperty( propertyNoCoverageWarningFilename ),
                                                               SuccessHandler,
                                                               FailureHandler,
                                                               RepeatExecutionHandler,
                                                               null,
                                                               false );

                    PluginForm.Closed += new EventHandler( CoverageFormCloseHandler );
                    PluginForm.Show();
                    this.ActiveWindow = PluginForm.Handle;

                    base.BringUIToFront();
                    return;
                }

                // Unlike the online path, a null proxy property leaves proxyAddress null instead
                // of reaching the Uri constructor, which throws ArgumentNullException on null.
                Uri proxyAddress = null;
                string proxyAddressProperty = GetStringProperty( propertyProxyAddress );
                if ( proxyAddressProperty != null )
                {
                    proxyAddress = new Uri ( proxyAddressProperty );
                }

                PluginForm = new WaitForFreeGoodTechnologyChannelForm( Port443Blocked,
                                                                       SuccessHandler,
                                                                       FailureHandler,
                                                                       RepeatExecutionHandler,
                                                                       applicationId,
                                                                       GetStringProperty( propertyApplicationID ),
                                                                       licenseNumber,
                                                                       status,
                                                                       subscriptionExpirationDate,
                                                                       proxyAddress,
                                                                       IsSosdemClient );

                // Closure is routed to PrepareCancelFormCloseHandler, which sets
                // OperationSuccessful from the sender's SubscriptionCanceled result and then
                // notifies completion.
                PluginForm.Closed += new EventHandler( PrepareCancelFormCloseHandler );
                PluginForm.Show();
                this.ActiveWindow = PluginForm.Handle;

                base.BringUIToFront();
            }
        }

        /// <summary>
        /// Starts the cancel subscription.
        /// </summary>
        /// <param name="postURL">The post URL.</param>
        /// <param name="xmlRequest">The XML request.</param>
        public override void StartCancelSubscription( string postURL,
                                                      string xmlRequest )
        {
            // Adds nothing to the base behaviour: the base builds a ServiceProvider, cancels, and
            // reports success, or reports failure if any exception is thrown.
            base.StartCancelSubscription( postURL, xmlRequest );
        }

        /// <summary>
        /// Initializes the plugin.
        /// </summary>
        public static new void Initialize( bool newValue )
        {
            // The new modifier hides the base static method; the call forwards to it, and its
            // shown body does nothing.
            BaseContinuousSubscriptionPlugin.Initialize( newValue );
        }
    }
}
