/*
 * Drives the Caliburn screens with fakes for statistics, the application and the window manager.
 * It covers terms-of-use gating, the settings screen opening the Twitch wizard, the burn-in setup
 * and the toggle. The screens share one GeneralSettings and one FakeStatistics, so tests assert on
 * the settings a screen changed and on the exact order of recorded events. Each test starts with
 * new fakes because xUnit builds a new instance for every test.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Model;
using SoldaFen.ViewModels;
using Xunit;

namespace SoldaFen.Tests
{
    public class ScreensTests
    {
        private readonly GeneralSettings _settings = new GeneralSettings();
        private readonly FakeStatistics _statistics = new FakeStatistics();
        private readonly FakeApplication _application = new FakeApplication();
        private readonly FakeWindowManager _windowManager = new FakeWindowManager();
        private readonly EventAggregator _eventAggregator = new EventAggregator();
        /// <summary>
        /// Gathers every plain screen that CreateChild hands out to the settings and wizard
        /// factories.
        /// </summary>
        private readonly List<Screen> _children = new List<Screen>();

        /// <summary>
        /// Joined as EntryPoint joins it, but for the screens that need a WPF type or a Twitch
        /// client, which are plain screens here.
        /// </summary>
        private RootViewModel CreateRoot() => new RootViewModel(
            _settings, _application,
            () => new TermsOfUseViewModel(_application, agreement => new AgreementViewModel(agreement)),
            () => new HomeViewModel(_statistics),
            CreateSettings,
            _eventAggregator, _windowManager, _statistics, null);

        /// <summary>
        /// Serves as the root's settings factory and is also called directly by the burn-in test.
        /// </summary>
        private SettingsViewModel CreateSettings() => new SettingsViewModel(
            _settings,
            isSyncOnly => new TwitchSetupViewModel(_settings, isSyncOnly, CreateChild, autoPreview => CreateChild(), _statistics),
            () => new BurnInSetupViewModel(_settings, autoPreview => CreateChild(), _statistics),
            CreateChild,
            () => new ToggleViewModel(_settings, _statistics, null),
            autoPreview => CreateChild(),
            _statistics);

        /// <summary>
        /// Each child is recorded before it is returned, so every screen the factories produce is
        /// kept in _children.
        /// </summary>
        private Screen CreateChild()
        {
            var screen = new Screen();
            _children.Add(screen);
            return screen;
        }

        [Fact]
        public async Task TermsOfUseLeadToHomeOnceEveryAgreementIsAccepted()
        {
            var root = CreateRoot();
            await ((IActivate)root).ActivateAsync();
            var terms = Assert.IsType<TermsOfUseViewModel>(root.ActiveItem);

            // Navigation and acceptance are tried before any agreement is accepted. The assertions
            // below show that neither one left the terms screen.
            await root.ShowSettings();
            await terms.Accept();
            terms.Agreements[0].IsAccepted = true;
            // With only the first agreement accepted, CanAccept stays false, so the second Accept
            // also does nothing.
            Assert.False(terms.CanAccept);
            await terms.Accept();
            Assert.Same(terms, root.ActiveItem);

            terms.Agreements[1].IsAccepted = true;
            await terms.Accept();

            Assert.True(_settings.TermsOfUseAccepted);
            Assert.True(root.CanNavigate);
            Assert.IsType<HomeViewModel>(root.ActiveItem);
            // Only home.show is recorded, so the blocked settings call and the terms screen itself
            // recorded nothing.
            Assert.Equal(new[] { "home.show=" }, _statistics.Events);
        }

        [Fact]
        public async Task DecliningTheTermsQuits()
        {
            var root = CreateRoot();
            await ((IActivate)root).ActivateAsync();

            ((TermsOfUseViewModel)root.ActiveItem).Decline();

            Assert.Equal(1, _application.QuitCount);
            Assert.False(_settings.TermsOfUseAccepted);
        }

        [Fact]
        public async Task SettingsOpenTheTwitchSetupUntilShownAndCloseTheirChildren()
        {
            // The terms are accepted in advance so that ShowSettings is not held back by the terms
            // screen.
            _settings.TermsOfUseAccepted = true;
            var root = CreateRoot();
            await ((IActivate)root).ActivateAsync();
            await root.ShowSettings();
            var settings = Assert.IsType<SettingsViewModel>(root.ActiveItem);
            // TwitchSetupWizardShown is still false, so activating settings opens the full wizard
            // (not sync-only) by itself.
            var wizard = Assert.IsType<TwitchSetupViewModel>(settings.ActiveItem);
            Assert.False(wizard.IsSyncOnly);
            Assert.True(settings.TwitchConnection.IsActive);

            // Back on the wizard's first page skips it, and the settings conductor is left with no
            // active item.
            wizard.MoveBack();
            Assert.Null(settings.ActiveItem);

            await root.ShowHome();
            // Leaving settings deactivates both the settings screen and its TwitchConnection
            // child.
            Assert.False(settings.TwitchConnection.IsActive);
            Assert.False(settings.IsActive);

            await root.ShowSettings();
            // The wizard counts as shown now, so settings opens none on return, and
            // StartTwitchSyncSetup opens it in sync-only mode.
            Assert.Null(((SettingsViewModel)root.ActiveItem).ActiveItem);
            await ((SettingsViewModel)root.ActiveItem).StartTwitchSyncSetup();
            Assert.True(((TwitchSetupViewModel)((SettingsViewModel)root.ActiveItem).ActiveItem).IsSyncOnly);
        }

        [Fact]
        public async Task BurnInSetupTurnsTheOverlayOnOnlyWhenCompleted()
        {
            // Marking the Twitch wizard as shown stops settings from opening it on activation, so
            // only the burn-in calls change ActiveItem.
            _settings.TwitchSetupWizardShown = true;
            var settings = CreateSettings();
            await ((IActivate)settings).ActivateAsync();

            await settings.StartBurnInSetup();
            // Skip closes the burn-in setup without enabling the overlay.
            await ((BurnInSetupViewModel)settings.ActiveItem).Skip();
            Assert.False(_settings.Enabled);
            Assert.Null(settings.ActiveItem);

            await settings.StartBurnInSetup();
            var burnIn = (BurnInSetupViewModel)settings.ActiveItem;
            // The burn-in's own child screen, made by the autoPreview factory, is active while the
            // setup runs.
            Assert.True(burnIn.ActiveItem.IsActive);
            await burnIn.Complete();

            Assert.True(_settings.Enabled);
            Assert.Null(settings.ActiveItem);
            // After Complete the child is inactive or gone, and ?. with ?? false covers a cleared
            // ActiveItem.
            Assert.False(burnIn.ActiveItem?.IsActive ?? false);
            // Starting and ending each burn-in run are both recorded in order, after the
            // settings.show from activation.
            Assert.Equal(new[] { "settings.show=", "wizard.burnin.start=", "wizard.burnin.skip=", "wizard.burnin.start=", "wizard.burnin.complete=" }, _statistics.Events);
        }

        [Fact]
        public void ToggleFlipsEnabledAndFollowsTheHotkey()
        {
            var toggle = new ToggleViewModel(_settings, _statistics, null);
            var changed = new List<string>();
            toggle.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            toggle.Enabled = true;
            Assert.True(_settings.Enabled);
            // Changing the setting from outside the toggle, as the hotkey does, must show up in
            // the toggle too.
            _settings.Enabled = !_settings.Enabled;

            Assert.False(toggle.Enabled);
            // One notification comes from the toggle's own set and one from the outside change.
            Assert.Equal(new[] { "Enabled", "Enabled" }, changed);
            // Only the toggle's own change is recorded, with the new state as its value.
            Assert.Equal(new[] { "toggle=on" }, _statistics.Events);
        }
    }
}
