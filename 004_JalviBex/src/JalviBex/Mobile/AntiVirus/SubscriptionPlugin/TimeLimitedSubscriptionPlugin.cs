using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using System;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// Time limited subscription plugin.
    /// </summary>
    public class TimeLimitedSubscriptionPlugin : BaseSubscriptionPlugin
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeLimitedSubscriptionPlugin"/> class.
        /// <param name="isSosdemClient">Indicates if the client is SOSDEM type</param>
        /// </summary>
        internal TimeLimitedSubscriptionPlugin( bool isSosdemClient ) : base( "TimeLimitedSubscription" )
        {
            //remember sosdem client flag
            this.isSosdemClient = isSosdemClient;
        }

        /// <summary>
        /// Starts the prepare activation.
        /// </summary>
        public override void StartPrepareActivation()
        {
            // Only a used trial leads to the upgrade form; otherwise activation is reported as
            // successful at once and no form is shown.
            bool trialUsed = DependencyRetrieverFactory.IsTrialUsed();
            if( trialUsed )
            {
                this.OperationSuccessful = false;
                // The number is cleared before the form is built, so the upgrade form always
                // receives null.
                this.SubscriptionNumber = null;

                this.TrueUpgradeForm = new PrepareTrueUpgradeForm ( Port443Blocked,
                                                                    SuccessHandler,
                                                                    FailureHandler,
                                                                    RepeatExecutionHandler,
                                                                    SubscriptionNumber,
                                                                    true );

                this.TrueUpgradeForm.Closed += new EventHandler( OnFormClosed );
                this.TrueUpgradeForm.StartupView();
                this.ActiveWindow = this.TrueUpgradeForm.Handle;

                base.BringUIToFront();
            }
            else
            {
                this.OperationSuccessful = true;
                NotifyOperationCompleted();
            }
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
            try
            {
                // A null or malformed proxy property throws here and is reported as a failed
                // purchase by the catch below.
                WebPurchaseSender purchaseSender = new WebPurchaseSender( applicationId,
                                                                          GetStringProperty( propertyApplicationID ),
                                                                          licenseNumber,
                                                                          new Uri( GetStringProperty( propertyProxyAddress ) ),
                                                                          new WebRequestManager(),
                                                                          (SubscriptionStatus)status,
                                                                          subscriptionExpirationDate,
                                                                          isSosdemClient );

                // Set cursor to default during purchase
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                // The purchase runs synchronously, and success is reported only if this call
                // returns without throwing.
                purchaseSender.Purchase();

                this.OperationSuccessful = true;
                NotifyOperationCompleted();
            }
            catch
            {
                // Every exception, including non-CLS ones, ends as a failed operation with the
                // host notified; nothing is rethrown.
                this.OperationSuccessful = false;
                NotifyOperationCompleted();
            }
        }

        /// <summary>
        /// Initializes the plugin.
        /// </summary>
        public static new void Initialize( bool newValue )
        {
        }

        /// <summary>
        /// Indicates if the client is SOSDEM type
        /// </summary>
        private bool isSosdemClient;
    }
}
