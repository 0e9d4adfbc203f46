/*
 * Exposes GeneralSettings.Enabled as a bindable property, along with the key combination of the
 * toggle hotkey for display. The screen listens to the settings and re-raises Enabled, so a change
 * made elsewhere also reaches the view. Only changes made through this screen's setter record a
 * "toggle" statistics event.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Model;
using SoldaFen.Model.Hotkeys;
using Tobii.Statistics;

namespace SoldaFen.ViewModels
{
    /// <summary>
    /// Turns the overlay on and off, and follows the hotkey doing the same.
    /// </summary>
    public sealed class ToggleViewModel : Screen
    {
        private readonly GeneralSettings _generalSettings;
        private readonly IUsageStatistics _statistics;
        private readonly GlobalHotkey _toggleHotkey;

        public ToggleViewModel(GeneralSettings generalSettings, IUsageStatistics statistics, GlobalHotkey toggleHotkey)
        {
            _generalSettings = generalSettings;
            _statistics = statistics;
            _toggleHotkey = toggleHotkey;
            _generalSettings.PropertyChanged += OnGeneralSettingsPropertyChanged;
        }

        public bool Enabled
        {
            get { return _generalSettings.Enabled; }
            set
            {
                _generalSettings.Enabled = value;
                // The event is recorded on every set, even when the value is unchanged.
                _statistics.RecordEvent("toggle", value ? "on" : "off");
            }
        }

        public string ToggleHotkey => _toggleHotkey.KeyCombination;

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // The subscription is dropped only on close. A screen that is merely deactivated keeps
            // following changes, so it is current when shown again.
            if (close)
                _generalSettings.PropertyChanged -= OnGeneralSettingsPropertyChanged;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void OnGeneralSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GeneralSettings.Enabled))
                NotifyOfPropertyChange(nameof(Enabled));
        }
    }
}
