/*
 * Conducts one screen at a time in the main window. The constructor picks the terms of use or home
 * from the saved acceptance flag. ShowHome and ShowSettings build a fresh screen from their
 * factories, but only once the terms are accepted. When the terms screen closes,
 * DeactivateItemAsync records the acceptance and moves on to home. Update messages from the event
 * aggregator are logged to statistics and shown in a modal dialog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Abstractions;
using SoldaFen.Model;
using SoldaFen.Model.Hotkeys;
using SoldaFen.Properties;
using SoldaFen.Updates;
using Tobii.Statistics;

namespace SoldaFen.ViewModels
{
    /// <summary>
    /// The main window's screen. It shows the terms of use until they are accepted, then home or
    /// settings, one screen at a time.
    /// </summary>
    public sealed class RootViewModel : Conductor<IScreen>, IHandle<NewVersionInstalledMessage>
    {
        private readonly GeneralSettings _generalSettings;
        private readonly IApplication _application;
        private readonly Func<IScreen> _createHomeViewModel;
        private readonly Func<IScreen> _createSettingsViewModel;
        private readonly IWindowManager _windowManager;
        private readonly IUsageStatistics _statistics;
        private readonly GlobalHotkey _toggleHotkey;
        /// <summary>
        /// Holds the terms screen only while it is shown; it stays null when the terms were already
        /// accepted, so the close check below never matches then.
        /// </summary>
        private IScreen _termsOfUse;

        public RootViewModel(
            GeneralSettings generalSettings,
            IApplication application,
            Func<IScreen> createTermsOfUseViewModel,
            Func<IScreen> createHomeViewModel,
            Func<IScreen> createSettingsViewModel,
            IEventAggregator eventAggregator,
            IWindowManager windowManager,
            IUsageStatistics statistics,
            GlobalHotkey toggleHotkey)
        {
            _generalSettings = generalSettings;
            _application = application;
            _createHomeViewModel = createHomeViewModel;
            _createSettingsViewModel = createSettingsViewModel;
            _windowManager = windowManager;
            _statistics = statistics;
            _toggleHotkey = toggleHotkey;
            // The window title joins name and version with a space, for example "App 1.2".
            DisplayName = $"{application.Name} {application.Version}";

            // From here on a handler exists, so the update task can publish its message. It
            // publishes on the UI thread, where the handler then runs.
            eventAggregator.SubscribeOnPublishedThread(this);

            if (_generalSettings.TermsOfUseAccepted)
            {
                ActivateItemAsync(_createHomeViewModel());
            }
            else
            {
                _termsOfUse = createTermsOfUseViewModel();
                ActivateItemAsync(_termsOfUse);
            }
        }

        /// <summary>
        /// The settings' own change events are not relayed here, so acceptance raises this property
        /// by hand further down.
        /// </summary>
        public bool CanNavigate => _generalSettings.TermsOfUseAccepted;

        public string ToggleHotkeyHint => string.Format(Resources.ToggleHotkeyHint, _toggleHotkey.KeyCombination);

        /// <summary>
        /// Each call builds a new home screen; while navigation waits for the terms, it returns a
        /// finished task and does nothing.
        /// </summary>
        public Task ShowHome() => CanNavigate ? ActivateItemAsync(_createHomeViewModel()) : Task.CompletedTask;

        public Task ShowSettings() => CanNavigate ? ActivateItemAsync(_createSettingsViewModel()) : Task.CompletedTask;

        public void Hide() => _application.Hide();

        public void Quit() => _application.Quit();

        public Task HandleAsync(NewVersionInstalledMessage message, CancellationToken cancellationToken)
        {
            _statistics.RecordEvent("app.update", message.Version.ToString());
            // Modal, so this handler returns only once the user closes the dialog.
            _windowManager.ShowDialog(new UserMessageDialogViewModel(
                Resources.NewVersionInstalledTitle,
                string.Format(Resources.NewVersionInstalledMessage, message.Version),
                null));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Accepting is the only way the terms close, as navigation waits for them. Home is shown
        /// once they have closed.
        /// </summary>
        public override async Task DeactivateItemAsync(IScreen item, bool close, CancellationToken cancellationToken = default)
        {
            await base.DeactivateItemAsync(item, close, cancellationToken);

            // Needs a real close with nothing left active, so merely deactivating the terms does
            // not count as accepting them.
            if (close && item == _termsOfUse && ActiveItem == null)
            {
                // Cleared before any await, so a second close of the same screen cannot accept
                // twice.
                _termsOfUse = null;
                // Must come before ShowHome, which checks CanNavigate and would otherwise do
                // nothing.
                _generalSettings.TermsOfUseAccepted = true;
                NotifyOfPropertyChange(nameof(CanNavigate));
                await ShowHome();
            }
        }
    }
}
