/*
 * Connects the browsing protection settings view to the stored settings. It copies AppSettings
 * values into the view, keeps the network selector's enabled state in step with the check box, and
 * applies the default-browser associations. On close, it writes back through RuleStore only the
 * settings that changed. The view calls it during construction, layout, user input and closing,
 * and it calls back through the view's properties and FormHasClosing.
 */
using App.Device;
using App.Platform;
using JalviBex.Mobile.AntiVirus;

namespace ActionHandlers
{
	/// <summary>
	/// Presenter in the BrowsingProtectionSettings MVP implementation.
	/// </summary>
	internal class BrowsingProtectionPresenter :
		EngineHolder, IQueueProcessor
	{
		/// <summary>
		/// Set only by CloseWithoutSaving; while it is true, SaveOnClose commits nothing.
		/// </summary>
		private bool formHasClosed;

		private IStateMonitor view;

		public BrowsingProtectionPresenter(
			IStateMonitor view)
		{
			this.view = view;
		}

		/// <summary>
		/// Gets the current settings and sets them to the view.
		/// </summary>
		public void Load()
		{
			// The view calls this only when the protected browser is the default. The selector is
			// enabled only when Compressed and Tracked are both true.
			AppSettings settings = AppSettings.GetInstance();
			this.view.BrowsingProtectionChecked = settings.Tracked;
			this.view.MyOperatorSelected = settings.Synced;
			this.view.NetworkSelectorEnabled =
				AppSettings.GetInstance().Compressed && AppSettings.GetInstance().Tracked;
		}

		/// <summary>
		/// Closes the form without committing the changes.
		/// </summary>
		public void CloseWithoutSaving()
		{
			this.formHasClosed = true;
			this.view.FormHasClosing();
		}

		/// <summary>
		/// Closes the form.
		/// </summary>
		public void AcceptAndClose()
		{
			this.view.FormHasClosing();
		}

		/// <summary>
		/// Commits the changed settings. Always returns false so that the form gets closed.
		/// </summary>
		public bool SaveOnClose()
		{
			if (false == this.formHasClosed)
			{
				// A check box change counts only when the protected browser is the default,
				// because otherwise the view forces the box off.
				bool enableChanged =
					AppSettings.GetInstance().Tracked != this.view.BrowsingProtectionChecked &&
					this.IsAntiVirusEnabled();
				bool operatorChanged =
					!(AppSettings.GetInstance().Synced == this.view.MyOperatorSelected);

				if (enableChanged || operatorChanged)
				{
					this.CommitChanges(enableChanged, operatorChanged);
				}
			}

			return false;
		}

		/// <summary>
		/// Sets the protected browser as the default browser and shows an error
		/// message if that fails.
		/// </summary>
		public bool ValidateAntiVirusState()
		{
			if (!DefaultBrowser.ApplyAssociations())
			{
				this.view.ShowErrorMessage();
				return false;
			}

			return true;
		}

		public bool IsAntiVirusEnabled()
		{
			return DefaultBrowser.IsIExploreDefault();
		}

		public bool IsBrowsingProtectionEnabled()
		{
			return AppSettings.GetInstance().Tracked;
		}

		/// <summary>
		/// This method gives the network selector an accurate state,
		/// based on the state of the check box.
		/// </summary>
		public void UpdateCheckBoxState()
		{
			if (this.view.BrowsingProtectionChecked &&
				AppSettings.GetInstance().Compressed)
			{
				this.view.NetworkSelectorEnabled = true;
				return;
			}

			this.view.NetworkSelectorEnabled = false;
		}

		private BrowsingProtectionPresenter()
		{
		}

		/// <summary>
		/// Stores the changed settings.
		/// </summary>
		private void CommitChanges(bool EnableBrowsingProtectionChanged, bool OperatorChanged)
		{
            bool status = true;

			if (EnableBrowsingProtectionChanged){
				status = Dispatcher.GetInstance().EnableDisableBrowsingProtection(
					this.view.BrowsingProtectionChecked);
			}

			if (OperatorChanged){
				// The operator change is attempted even if the first call failed, because status
				// is combined after this call returns. Any failure shows a single error popup.
				status = Dispatcher.GetInstance().ChangeNetworkSetting(
					this.view.MyOperatorSelected) && status;
			}

			if (false == status)
			{
				EngineHolder.GetEngine().GetSession().ReportError(
					ScanState.CouldntCompleteOperationError);
			}
		}
	}
}
