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
    /// Setup wizard for the overlay that is burnt into the broadcast: the visualization settings
    /// with a preview, then completing turns the overlay on.
    /// </summary>
    public sealed class BurnInSetupViewModel : Conductor<IScreen>
    {
        private const string StatisticsPrefix = "wizard.burnin.";

        private readonly GeneralSettings _generalSettings;
        private readonly IUsageStatistics _statistics;

        public BurnInSetupViewModel(GeneralSettings generalSettings, Func<bool, IScreen> createVisualizationSettingsViewModel, IUsageStatistics statistics)
        {
            _generalSettings = generalSettings;
            _statistics = statistics;
            DisplayName = Resources.BurnInSetupTitle;
            // Activated with this screen; closed with it.
            ActivateItemAsync(createVisualizationSettingsViewModel(true));
        }

        public Task Complete()
        {
            _generalSettings.Enabled = true;
            _statistics.RecordEvent(StatisticsPrefix + "complete", "");
            return TryCloseAsync();
        }

        public Task Skip()
        {
            _statistics.RecordEvent(StatisticsPrefix + "skip", "");
            return TryCloseAsync();
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            _statistics.RecordEvent(StatisticsPrefix + "start", "");

            return base.OnActivatedAsync(cancellationToken);
        }
    }
}
