using System;
using System.Windows.Forms;
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using Microsoft.WindowsCE.Forms;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    /// <summary>
    /// Base class for continuous subscription plugins.
    /// </summary>
    public abstract class BaseContinuousSubscriptionPlugin : BaseSubscriptionPlugin
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseContinuousSubscriptionPlugin"/> class.
        /// </summary>
        /// <param name="pluginName">Name of the subscription plugin.</param>
        /// <param name="isSosdemClient">Indicates if the client is SOSDEM type</param>
        protected BaseContinuousSubscriptionPlugin( string pluginName,
                                                    Boolean isSosdemClient ) : base( pluginName )
        {
            this.isSosdemClient = isSosdemClient;
        }

        /// <summary>
        /// Starts the prepare activation.
        /// </summary>
        public override void StartPrepareActivation()
        {
            // The result is cleared before any form is shown, so a run that ends without a success
            // callback reports failure rather than the outcome of an earlier run.
            this.OperationSuccessful = false;
            // The subscription number is cleared first, so the upgrade form below is always built
            // with a null number.
            SubscriptionNumber = null;
            // The true-upgrade property alone picks which form is shown: the upgrade form, closed
            // through OnFormClosed, or the activation form, closed through OnActivationFormClosed.
            bool isTrueUpgrade = GetBooleanProperty( propertyIsTrueUpgrade );
            if ( isTrueUpgrade )
            {
                this.TrueUpgradeForm = new PrepareTrueUpgradeForm( Port443Blocked,
                                                                   SuccessHandler,
                                                                   FailureHandler,
                                                                   RepeatExecutionHandler,
                                                                   SubscriptionNumber,
                                                                   true );

                this.TrueUpgradeForm.Closed += new EventHandler( OnFormClosed );
                this.TrueUpgradeForm.StartupView();
                // The form's window handle is recorded as the active window so that BringUIToFront
                // and message filtering act on the form just shown.
                this.ActiveWindow = this.TrueUpgradeForm.Handle;
            }
            else
            {
                this.ActivationForm = new PrepareActivationForm( Port443Blocked,
                                                                 SuccessHandler,
                                                                 FailureHandler,
                                                                 RepeatExecutionHandler,
                                                                 DependencyRetrieverFactory.GetSupportNumber() );

                this.ActivationForm.Closed += new EventHandler( OnActivationFormClosed );
                this.ActivationForm.StartupView();
                this.ActiveWindow = this.ActivationForm.Handle;
            }

            // This runs on both branches, after ActiveWindow is set, so whichever form was created
            // is brought forward.
            base.BringUIToFront();
        }

        /// <summary>
        /// Starts the cancel subscription.
        /// </summary>
        /// <param name="postURL">The post URL.</param>
        /// <param name="xmlRequest">The XML request.</param>
        public override void StartCancelSubscription( string postURL,
                                                      string xmlRequest )
        {
            try
            {
                // The proxy property goes straight into the Uri constructor, so a null or
                // malformed proxy address throws here and is reported as a failed cancellation by
                // the handlers below.
                ServiceProvider errorReportSP =
                    new ServiceProvider( postURL,
                                         GetStringProperty( propertyApplicationID ),
                                         xmlRequest,
                                         new Uri( GetStringProperty( propertyProxyAddress ) ),
                                         isSosdemClient,
                                         new WebRequestManager() );

                // Set cursor to default during cancellation - defect 18273
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                // Cancellation runs synchronously on the calling thread, and success is reported
                // only if this call returns without throwing.
                errorReportSP.CancelSubscription();

                this.OperationSuccessful = true;
                NotifyOperationCompleted();
            }
            catch ( System.Exception )
            {
                // Any failure, whether building the request or cancelling, is reported to the host
                // as an unsuccessful operation, and the exception is not rethrown.
                this.OperationSuccessful = false;
                NotifyOperationCompleted();
            }
            catch
            {
                // This also catches exceptions that do not derive from System.Exception, so the
                // host is notified on every failure path.
                this.OperationSuccessful = false;
                NotifyOperationCompleted();
            }
        }

        /// <summary>
        /// Initializes the plugin.
        /// </summary>
        public static void Initialize( bool newValue )
        {
        }

        /// <summary>
        /// Perform a check when subscription plugin is registered.
        /// </summary>
        internal override void CheckSubscriptionPluginRegistered()
        {
            base.CheckSubscriptionPluginRegistered();

            // The SOS demo flag is OR-ed into the startup state, so flags already set by the base
            // check are kept.
            if ( DependencyRetrieverFactory.IsSOSDemVersion() )
            {
                this.StartupState = this.StartupState | (int)SubscriptionPluginStartupStates.SOSDemVersion;
            }
        }

        /// <summary>
        /// The form to be displayed by the plugin
        /// </summary>
        private System.Windows.Forms.Form pluginForm;

        /// <summary>
        /// Wrapper to access the plugin form when creating derived plugins
        /// </summary>
        protected internal System.Windows.Forms.Form PluginForm
        {
            get
            {
                return this.pluginForm;
            }

            set
            {
                this.pluginForm = value;
            }
        }

        private PrepareCancelForm prepareCancelForm;
        private PurchaseForm purchaseForm;
        private PostPurchaseForm postPurchaseForm;

        /// <summary>
        /// The prepare cancel form
        /// </summary>
        internal PrepareCancelForm CurrentPrepareCancelForm
        {
            get
            {
                return this.prepareCancelForm;
            }

            set
            {
                this.prepareCancelForm = value;
            }
        }

        /// <summary>
        /// The purchase form
        /// </summary>
        internal PurchaseForm CurrentPurchaseForm
        {
            get
            {
                return this.purchaseForm;
            }

            set
            {
                this.purchaseForm = value;
            }
        }

        /// <summary>
        /// The post purchase form
        /// </summary>
        internal PostPurchaseForm CurrentPostPurchaseForm
        {
            get
            {
                return this.postPurchaseForm;
            }

            set
            {
                this.postPurchaseForm = value;
            }
        }

        /// <summary>
        /// Indicates if the client is SOSDEM type
        /// </summary>
        private Boolean isSosdemClient;

        /// <summary>
        /// Indicates if the client is SOSDEM type
        /// </summary>
        public Boolean IsSosdemClient
        {
            get
            {
                return this.isSosdemClient;
            }
        }

        /// <summary>
        /// Handles completion of the post purchase activation
        /// </summary>
        /// <param name="sender">The object generating this event</param>
        /// <param name="e">Additional arguments passed to this event</param>
        protected void post_PostPurchaseActivationCompleted( object sender,
                                                             OperationCompletedEventArgs e )
        {
            // A form that did not start successfully clears the first-time activation flag, so the
            // next attempt is not treated as a first activation.
            if ( !e.SuccessfulStart )
            {
                SetBooleanProperty ( propertyIsFirstTimeSubscriptionActivation, false );
            }
            // The result always comes from the event arguments, even when the form failed to
            // start.
            this.OperationSuccessful = e.OperationSuccessful;
            NotifyOperationCompleted();
        }

        /// <summary>
        /// Handles form closure
        /// </summary>
        /// <param name="sender">The object generating this event</param>
        /// <param name="e">Additional arguments passed to this event</param>
        protected internal void OnPluginFormClosed( object sender,
                                                    EventArgs e )
        {
            // Only the reference is dropped here; the closed form is not disposed by this handler.
            pluginForm = null;
        }

        /// <summary>
        /// Handles entered cancellation result code
        /// </summary>
        /// <param name="sender">The object generating this event</param>
        /// <param name="e">Additional arguments passed to this event</param>
        protected internal void PrepareCancelFormCloseHandler( object sender,
                                                               EventArgs e )
        {
            // The sender must be a PrepareCancelForm: with the "as" cast, any other sender becomes
            // null and the next line throws a NullReferenceException.
            PrepareCancelForm cancelForm = sender as PrepareCancelForm;
            if ( !cancelForm.SuccessfulStart () )
            {
                SetBooleanProperty ( propertyIsFirstTimeSubscriptionActivation, false );
            }
            // Success here means the subscription was actually cancelled, not merely that the form
            // closed.
            this.OperationSuccessful = cancelForm.SubscriptionCanceled();
            NotifyOperationCompleted();
        }

        /// <summary>
        /// Handles closing of the purchase form
        /// </summary>
        /// <param name="sender">The object generating this event</param>
        /// <param name="e">Additional arguments passed to this event</param>
        protected internal void PurchaseFormCloseHandler( object sender,
                                                          EventArgs e )
        {
            // The sender must be a PurchaseForm, otherwise the cast yields null and the next line
            // throws.
            PurchaseForm activationForm = sender as PurchaseForm;
            if ( !activationForm.SuccessfulStart () )
            {
                SetBooleanProperty ( propertyIsFirstTimeSubscriptionActivation, false );
            }
            this.OperationSuccessful = activationForm.PurchaseSucceeded();
            NotifyOperationCompleted();
        }

        /// <summary>
        /// Handles closing of the post purchase form
        /// </summary>
        /// <param name="sender">The object generating this event</param>
        /// <param name="e">Additional arguments passed to this event</param>
        protected internal void PostPurchaseFormCloseHandler( object sender,
                                                              EventArgs e )
        {
            // The sender must be a PostPurchaseForm, otherwise the cast yields null and the next
            // line throws.
            PostPurchaseForm activationForm = sender as PostPurchaseForm;
            if ( !activationForm.SuccessfulStart () )
            {
                SetBooleanProperty ( propertyIsFirstTimeSubscriptionActivation, false );
            }
            this.OperationSuccessful = activationForm.SubscriptionActivated();
            NotifyOperationCompleted();
        }

        /// <summary>
        /// Releases the forms held by the plugin.
        /// </summary>
        /// <param name="disposing">True when called from Dispose</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // Each form is disposed and its reference cleared, so a second Dispose call finds
                // null and skips it. PluginForm is not released here.
                if ( this.CurrentPrepareCancelForm != null )
                {
                    this.CurrentPrepareCancelForm.Dispose();
                    this.CurrentPrepareCancelForm = null;
                }

                if ( this.CurrentPurchaseForm != null )
                {
                    this.CurrentPurchaseForm.Dispose();
                    this.CurrentPurchaseForm = null;
                }

                if ( this.CurrentPostPurchaseForm != null )
                {
                    this.CurrentPostPurchaseForm.Dispose();
                    this.CurrentPostPurchaseForm = null;
                }
            }

            // The base class is disposed last, after the forms this class holds.
            base.Dispose( disposing );
        }
    }
}
