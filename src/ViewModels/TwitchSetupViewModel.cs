/*
 * Runs a paged setup wizard over an integer page index that maps onto the private Page enum. In
 * full mode it spans ConnectToTwitch through Ready; in sync-only mode it spans
 * OpenBroadcastSoftware through RemoveGhostOverlay. Every page change goes through OnTransition,
 * which tears down what the old page used and starts what the new page needs: the connection
 * screen, the visualization screen, or sync mode, which forces the Enabled setting on and later
 * restores it. Back on the first page and Next on the last close the wizard, and each step records
 * a usage event under a mode-specific prefix.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Model;
using Tobii.Statistics;

namespace SoldaFen.ViewModels
{
    /// <summary>
    /// As an all-active conductor it keeps both child conductors active alongside itself;
    /// OnTransition decides which child holds a screen.
    /// </summary>
    public sealed class TwitchSetupViewModel : Conductor<IScreen>.Collection.AllActive
    {
        private readonly GeneralSettings _generalSettings;
        private readonly Func<IScreen> _createTwitchConnectionViewModel;
        private readonly Func<bool, IScreen> _createVisualizationSettingsViewModel;
        private readonly IUsageStatistics _statistics;
        private readonly Page _firstPage;
        private readonly Page _lastPage;
        private readonly string _statisticsPrefix;
        /// <summary>
        /// The Enabled value saved when sync mode starts; it only has meaning between
        /// ActivateSyncMode and DeactivateSyncMode.
        /// </summary>
        private bool _enabledBeforeSyncMode;

        public TwitchSetupViewModel(
            GeneralSettings generalSettings,
            bool isSyncOnly,
            Func<IScreen> createTwitchConnectionViewModel,
            Func<bool, IScreen> createVisualizationSettingsViewModel,
            IUsageStatistics statistics)
        {
            _generalSettings = generalSettings;
            _statistics = statistics;
            _createTwitchConnectionViewModel = createTwitchConnectionViewModel;
            _createVisualizationSettingsViewModel = createVisualizationSettingsViewModel;

            // Each child conductor holds one active screen. OnTransition activates a newly created
            // screen when its page is entered and closes that screen when the page is left.
            TwitchConnection = new Conductor<IScreen>();
            VisualizationSettings = new Conductor<IScreen>();

            Items.Add(TwitchConnection);
            Items.Add(VisualizationSettings);

            IsSyncOnly = isSyncOnly;
            _firstPage = isSyncOnly ? Page.OpenBroadcastSoftware : Page.ConnectToTwitch;
            _lastPage = isSyncOnly ? Page.RemoveGhostOverlay : Page.Ready;
            _statisticsPrefix = isSyncOnly ? "wizard.sync." : "wizard.twitch.";
            // The field is set directly instead of through SelectedPage, and OnTransition runs
            // from no page. Entering the first page therefore starts its screen or sync mode
            // without raising change notices. Example: in sync-only mode, null to
            // OpenBroadcastSoftware turns sync mode on.
            _selectedPage = _firstPage;
            OnTransition(null, _selectedPage);
        }

        public Conductor<IScreen> TwitchConnection { get; }

        public Conductor<IScreen> VisualizationSettings { get; }

        public bool IsSyncOnly { get; }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // The start event is recorded on every activation, not once per wizard instance.
            _statistics.RecordEvent(_statisticsPrefix + "start", "");

            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Closed by its parent on a sync page (the user left Settings), sync mode still ends.
            // After the wizard's own Close() this gives the same value back again.
            if (close && IsSyncModeActive(_selectedPage)) DeactivateSyncMode();

            return base.OnDeactivateAsync(close, cancellationToken);
        }

        public void OpenTwitchExtensionPage()
        {
            _statistics.RecordEvent("twitch.extension_page.open", "");
            Process.Start("https://dashboard.twitch.tv/extensions/YOUR_EXTENSION_ID");
        }

        public float TwitchLatency
        {
            // Reads and writes go straight to the shared settings; no value is kept here.
            get { return _generalSettings.TwitchLatency; }
            set
            {
                _generalSettings.TwitchLatency = value;
                NotifyOfPropertyChange();
            }
        }

        public bool HideFromViewersByDefault
        {
            get { return _generalSettings.IsHiddenInStreamByDefault; }
            set
            {
                _generalSettings.IsHiddenInStreamByDefault = value;
                NotifyOfPropertyChange();
            }
        }

        private Page _selectedPage;
        /// <summary>
        /// The int is cast straight to Page. MoveToNextPage and MoveBack stop at the mode's first
        /// and last page, so stepping with them stays inside the mode's range.
        /// </summary>
        public int SelectedPage
        {
            set
            {
                var previousPage = _selectedPage;
                _selectedPage = (Page)value;
                // OnTransition runs before the notices, so the child screens and sync mode already
                // match the new page when the view refreshes. Both button titles depend on the
                // page, so they are announced as well.
                OnTransition(previousPage, _selectedPage);
                NotifyOfPropertyChange();
                NotifyOfPropertyChange(nameof(BackButtonTitle));
                NotifyOfPropertyChange(nameof(NextButtonTitle));
            }
            get { return (int)_selectedPage; }
        }

        public string BackButtonTitle
        {
            get
            {
                // Full mode on ConnectToTwitch shows Skip Setup. Sync-only mode on
                // OpenBroadcastSoftware shows Back, although MoveBack still closes the wizard from
                // there.
                if (_selectedPage == _firstPage && !IsSyncOnly) return "Skip Setup";
                return "Back";
            }
        }

        public string NextButtonTitle
        {
            get
            {
                if (_selectedPage == _lastPage) return "Close";
                return "Next";
            }
        }

        public void MoveToNextPage()
        {
            // On the last page the wizard closes instead of advancing. Otherwise the index goes up
            // by one; for example, full mode moves from InstallTwitchExtension (1) to
            // OpenBroadcastSoftware (2), which turns sync mode on. The event is tagged with the
            // page just entered.
            if (_selectedPage == _lastPage)
            {
                Close();
                _statistics.RecordEvent(_statisticsPrefix + "complete", "");
            }
            else
            {
                ++SelectedPage;
                _statistics.RecordEvent(_statisticsPrefix + "next", _selectedPage.ToString());
            }
        }

        public void MoveBack()
        {
            // Back from the first page closes the wizard and is recorded as a skip. In full mode
            // Close still marks the wizard as shown.
            if (_selectedPage == _firstPage)
            {
                Close();
                _statistics.RecordEvent(_statisticsPrefix + "skip", "");
            }
            else
            {
                --SelectedPage;
                _statistics.RecordEvent(_statisticsPrefix + "back", _selectedPage.ToString());
            }
        }

        private void Close()
        {
            // A transition to no page tears down the current page's screen or sync mode before the
            // parent is refreshed and the close is requested. Only full mode stores the shown
            // flag; sync-only runs leave it unchanged.
            OnTransition(_selectedPage, null);

            if (!IsSyncOnly) _generalSettings.TwitchSetupWizardShown = true;
            (Parent as IScreen)?.Refresh();
            TryCloseAsync();
        }

        /// <summary>
        /// The values are contiguous and ordered. The ++ and -- navigation and the range test in
        /// IsSyncModeActive depend on this order, with values 2 to 5 forming the sync block.
        /// </summary>
        private enum Page
        {
            ConnectToTwitch = 0,
            InstallTwitchExtension = 1,
            OpenBroadcastSoftware = 2,
            AddGhostOverlay = 3,
            Synchronize = 4,
            RemoveGhostOverlay = 5,
            CustomizeVisualization = 6,
            Ready = 7,
        }

        private void OnTransition(Page? fromPage, Page? toPage)
        {
            // Leaving a page closes its child screen (the true argument). Sync mode ends only when
            // the next page lies outside the sync block.
            if (fromPage.HasValue)
            {
                switch (fromPage.Value)
                {
                case Page.ConnectToTwitch:
                    TwitchConnection.DeactivateItemAsync(TwitchConnection.ActiveItem, true);
                    break;

                case Page.OpenBroadcastSoftware:
                case Page.AddGhostOverlay:
                case Page.Synchronize:
                case Page.RemoveGhostOverlay:
                    // Moving between two sync pages, such as AddGhostOverlay to Synchronize, keeps
                    // sync mode on. This keeps the saved Enabled value from being overwritten by
                    // the forced true.
                    if (!IsSyncModeActive(toPage)) DeactivateSyncMode();
                    break;

                case Page.CustomizeVisualization:
                    VisualizationSettings.DeactivateItemAsync(VisualizationSettings.ActiveItem, true);
                    break;
                }
            }

            if (toPage.HasValue)
            {
                switch (toPage.Value)
                {
                case Page.ConnectToTwitch:
                    TwitchConnection.ActivateItemAsync(_createTwitchConnectionViewModel());
                    break;

                case Page.InstallTwitchExtension:
                    break;

                case Page.OpenBroadcastSoftware:
                case Page.AddGhostOverlay:
                case Page.Synchronize:
                case Page.RemoveGhostOverlay:
                    // This mirrors the check above: sync mode starts only when coming from outside
                    // the block, so the prior Enabled value is captured once. Example: with
                    // Enabled false, entering page 2 saves false and sets true; leaving for page 6
                    // restores false.
                    if (!IsSyncModeActive(fromPage)) ActivateSyncMode();
                    break;
                    
                case Page.CustomizeVisualization:
                    // A new visualization screen is built each time this page is entered.
                    VisualizationSettings.ActivateItemAsync(_createVisualizationSettingsViewModel(true));
                    break;
                }
            }
        }

        /// <summary>
        /// The overlay and the stream stay on through sync mode, so that the overlay in the
        /// broadcast can be lined up with the extension. Leaving it gives Enabled back.
        /// </summary>
        private void ActivateSyncMode()
        {
            _enabledBeforeSyncMode = _generalSettings.Enabled;
            _generalSettings.Enabled = true;
        }

        private void DeactivateSyncMode()
        {
            _generalSettings.Enabled = _enabledBeforeSyncMode;
        }

        private static bool IsSyncModeActive(Page? page)
        {
            // Null, meaning no page at wizard start or close, counts as outside sync mode;
            // otherwise pages 2 through 5 inclusive count as inside.
            return page != null && (
                Page.OpenBroadcastSoftware <= page && page <= Page.RemoveGhostOverlay);
        }
    }
}
