/*
 * Runs TwitchSetupViewModel through its pages in full and sync-only mode. It checks the page
 * index, button titles, GeneralSettings.Enabled, TwitchSetupWizardShown and the recorded usage
 * events. Activation must come before any move, so StartWizard awaits it. The connection factory
 * records each screen it creates, so tests can see when the wizard asks for one and whether it is
 * active.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Model;
using SoldaFen.ViewModels;
using Xunit;

namespace SoldaFen.Tests
{
    public class TwitchSetupTests
    {
        private readonly GeneralSettings _settings = new GeneralSettings();
        private readonly FakeStatistics _statistics = new FakeStatistics();
        /// <summary>
        /// Only screens from the connection factory are tracked; the autoPreview factory's screens
        /// are not.
        /// </summary>
        private readonly List<Screen> _connectionScreens = new List<Screen>();

        private async Task<TwitchSetupViewModel> StartWizard(bool isSyncOnly)
        {
            var wizard = new TwitchSetupViewModel(_settings, isSyncOnly, () =>
            {
                var screen = new Screen();
                _connectionScreens.Add(screen);
                return screen;
            }, autoPreview => new Screen(), _statistics);
            await ((IActivate)wizard).ActivateAsync();
            return wizard;
        }

        /// <summary>
        /// Joins the page index and both button titles into one tuple for a single comparison.
        /// </summary>
        private static (int, string, string) State(TwitchSetupViewModel wizard)
            => (wizard.SelectedPage, wizard.BackButtonTitle, wizard.NextButtonTitle);

        [Fact]
        public async Task FullWizardRunsPagesZeroToSevenWithSyncModeOnPagesTwoToFive()
        {
            var wizard = await StartWizard(false);
            // Page 0 labels Back as Skip Setup and activates the first connection screen.
            Assert.Equal((0, "Skip Setup", "Next"), State(wizard));
            Assert.True(_connectionScreens[0].IsActive);

            var enabledOnPage = new List<bool>();
            // Enabled is read after each move to pages 1 to 7.
            for (var page = 1; page <= 7; page++)
            {
                wizard.MoveToNextPage();
                enabledOnPage.Add(_settings.Enabled);
            }
            // Entries 0 to 6 are pages 1 to 7, so sync mode turns Enabled on for pages 2 to 5
            // only.
            Assert.Equal(new[] { false, true, true, true, true, false, false }, enabledOnPage);
            // By page 7 the connection screen from page 0 is no longer active.
            Assert.False(_connectionScreens[0].IsActive);
            Assert.Equal((7, "Back", "Close"), State(wizard));

            wizard.MoveBack();
            // Going back from the last page changes its Close title back to Next.
            Assert.Equal((6, "Back", "Next"), State(wizard));
            wizard.MoveToNextPage();
            // The first Next returns to page 7, and the second, labelled Close, completes the
            // wizard.
            wizard.MoveToNextPage();

            Assert.True(_settings.TwitchSetupWizardShown);
            Assert.False(_settings.Enabled);
            // Next records the page it reaches and Back the page it returns to; completion comes
            // last.
            Assert.Equal(new[]
            {
                "wizard.twitch.start=", "wizard.twitch.next=InstallTwitchExtension", "wizard.twitch.next=OpenBroadcastSoftware",
                "wizard.twitch.next=AddGhostOverlay", "wizard.twitch.next=Synchronize", "wizard.twitch.next=RemoveGhostOverlay",
                "wizard.twitch.next=CustomizeVisualization", "wizard.twitch.next=Ready", "wizard.twitch.back=CustomizeVisualization",
                "wizard.twitch.next=Ready", "wizard.twitch.complete="
            }, _statistics.Events);
        }

        [Fact]
        public async Task LeavingTheSyncPagesBackwardsGivesEnabledBack()
        {
            // Enabled starts false, so restoring it can be told apart from leaving sync mode on.
            _settings.Enabled = false;
            var wizard = await StartWizard(false);
            wizard.MoveToNextPage();
            wizard.MoveToNextPage();
            Assert.True(_settings.Enabled);

            wizard.MoveBack();
            // Back to page 1 leaves sync mode and restores the value Enabled had before, false.
            Assert.False(_settings.Enabled);
            wizard.MoveBack();
            Assert.Equal(0, wizard.SelectedPage);
            // Returning to page 0 asks for a new connection screen, index 1, and activates it.
            Assert.True(_connectionScreens[1].IsActive);
        }

        [Fact]
        public async Task ClosingByTheParentOnASyncPageGivesEnabledBack()
        {
            _settings.Enabled = false;
            // A plain Caliburn conductor, so the wizard is closed from outside rather than by its
            // own buttons.
            var parent = new Conductor<IScreen>();
            await ((IActivate)parent).ActivateAsync();
            var wizard = await StartWizard(false);
            await parent.ActivateItemAsync(wizard);
            wizard.MoveToNextPage();
            wizard.MoveToNextPage();
            Assert.True(_settings.Enabled);

            // Passing true closes the wizard while it is on page 2, inside sync mode.
            await parent.DeactivateItemAsync(wizard, true);

            Assert.False(_settings.Enabled);
            // A close from the parent counts as neither skip nor completion: not marked shown, and
            // no such event recorded.
            Assert.False(_settings.TwitchSetupWizardShown);
            Assert.DoesNotContain(_statistics.Events, e => e.StartsWith("wizard.twitch.skip") || e.StartsWith("wizard.twitch.complete"));
        }

        [Fact]
        public async Task SkippingTheFullWizardMarksItShown()
        {
            var wizard = await StartWizard(false);

            // On page 0 Back is the Skip Setup button.
            wizard.MoveBack();

            Assert.True(_settings.TwitchSetupWizardShown);
            Assert.False(_connectionScreens[0].IsActive);
            Assert.Equal(new[] { "wizard.twitch.start=", "wizard.twitch.skip=" }, _statistics.Events);
        }

        [Fact]
        public async Task SyncOnlyWizardRunsPagesTwoToFiveInSyncModeAndIsNotMarkedShown()
        {
            _settings.Enabled = false;
            var wizard = await StartWizard(true);
            // Sync-only starts on page 2 with Back instead of Skip, and turns Enabled on right
            // away.
            Assert.Equal((2, "Back", "Next"), State(wizard));
            Assert.True(_settings.Enabled);

            wizard.MoveToNextPage();
            wizard.MoveToNextPage();
            wizard.MoveToNextPage();
            // Page 5 is the last sync-only page, so Next reads Close.
            Assert.Equal((5, "Back", "Close"), State(wizard));
            wizard.MoveToNextPage();

            // Closing restores Enabled, does not mark the full wizard as shown, and never asks for
            // a connection screen.
            Assert.False(_settings.Enabled);
            Assert.False(_settings.TwitchSetupWizardShown);
            Assert.Empty(_connectionScreens);
            Assert.Equal("wizard.sync.complete=", _statistics.Events[_statistics.Events.Count - 1]);
        }

        [Fact]
        public async Task BackOnTheFirstSyncOnlyPageClosesIt()
        {
            // Enabled starts true, so the check below shows the old value is restored rather than
            // forced off.
            _settings.Enabled = true;
            var wizard = await StartWizard(true);

            wizard.MoveBack();

            Assert.True(_settings.Enabled);
            Assert.False(_settings.TwitchSetupWizardShown);
            Assert.Equal(new[] { "wizard.sync.start=", "wizard.sync.skip=" }, _statistics.Events);
        }
    }
}
