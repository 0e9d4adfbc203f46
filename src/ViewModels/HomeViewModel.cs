/*
 * Sets the screen title from resources and records "home.show" each time the screen is activated,
 * before the base activation runs.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Properties;
using Tobii.Statistics;

namespace SoldaFen.ViewModels
{
    /// <summary>
    /// The start screen.
    /// </summary>
    public sealed class HomeViewModel : Screen
    {
        private readonly IUsageStatistics _statistics;

        public HomeViewModel(IUsageStatistics statistics)
        {
            _statistics = statistics;
            DisplayName = Resources.HomeTitle;
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // This runs on every activation, so one instance can record the event several times.
            _statistics.RecordEvent("home.show", "");

            return base.OnActivatedAsync(cancellationToken);
        }
    }
}
