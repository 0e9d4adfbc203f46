using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Model;
using SoldaFen.Properties;
using Tobii.Statistics;

namespace SoldaFen.ViewModels
{
    /// <summary>
    /// Shows the toggle, the Twitch connection and the visualization settings, and closes them when
    /// it closes. The open wizard is its active item, so a wizard that closes itself closes here.
    /// </summary>
    public sealed class SettingsViewModel : Conductor<IScreen>
    {
        private readonly GeneralSettings _generalSettings;
        private readonly Func<bool, IScreen> _createTwitchSetupViewModel;
        private readonly Func<IScreen> _createBurnInSetupViewModel;
        private readonly IUsageStatistics _statistics;

        public SettingsViewModel(
            GeneralSettings generalSettings,
            Func<bool, IScreen> createTwitchSetupViewModel,
            Func<IScreen> createBurnInSetupViewModel,
            Func<IScreen> createTwitchConnectionViewModel,
            Func<IScreen> createToggleViewModel,
            Func<bool, IScreen> createVisualizationSettingsViewModel,
            IUsageStatistics statistics)
        {
            _generalSettings = generalSettings;
            _createTwitchSetupViewModel = createTwitchSetupViewModel;
            _createBurnInSetupViewModel = createBurnInSetupViewModel;
            _statistics = statistics;
            DisplayName = Resources.SettingsTitle;

            Toggle = createToggleViewModel();
            TwitchConnection = createTwitchConnectionViewModel();
            VisualizationSettings = createVisualizationSettingsViewModel(false);
            // Each child is activated and deactivated with this screen, and closed when it closes.
            Toggle.ConductWith(this);
            TwitchConnection.ConductWith(this);
            VisualizationSettings.ConductWith(this);
        }

        public IScreen Toggle { get; }

        public IScreen TwitchConnection { get; }

        public IScreen VisualizationSettings { get; }

        public Task StartTwitchSetup() => ActivateItemAsync(_createTwitchSetupViewModel(false));

        public Task StartTwitchSyncSetup() => ActivateItemAsync(_createTwitchSetupViewModel(true));

        public Task StartBurnInSetup() => ActivateItemAsync(_createBurnInSetupViewModel());

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            _statistics.RecordEvent("settings.show", "");
            await base.OnActivatedAsync(cancellationToken);

            // The full setup opens by itself until it has been closed once.
            if (!_generalSettings.TwitchSetupWizardShown && ActiveItem == null)
                await StartTwitchSetup();
        }
    }
}
