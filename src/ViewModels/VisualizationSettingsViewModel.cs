/*
 * Wraps VisualizationSettings for data binding. Each property reads and writes the setting of the
 * same name, converting colors between the settings type and WPF's Media.Color, and records a
 * "visualization.change" event. Setters never raise their own notification; the view updates only
 * when the settings raise PropertyChanged, which this screen forwards under the same name.
 * IsPreviewVisible starts from autoPreview and can only be turned on afterwards, through
 * ShowPreview. The settings subscription ends when the screen closes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Model;
using SoldaFen.Model.Settings;
using Tobii.Statistics;

namespace SoldaFen.ViewModels
{
    /// <summary>
    /// Edits the visualization settings, with a preview of the bubble. Each property has the name
    /// of the setting it edits, so a change made elsewhere is passed on under the same name.
    /// </summary>
    public sealed class VisualizationSettingsViewModel : Screen
    {
        private readonly VisualizationSettings _visualizationSettings;
        private readonly IUsageStatistics _statistics;
        private bool _isPreviewVisible;

        public VisualizationSettingsViewModel(VisualizationSettings visualizationSettings, bool autoPreview, IUsageStatistics statistics)
        {
            _visualizationSettings = visualizationSettings;
            _statistics = statistics;
            // When autoPreview is true, the preview is shown without a "visualization.preview"
            // event, which only ShowPreview records.
            _isPreviewVisible = autoPreview;
            _visualizationSettings.PropertyChanged += OnVisualizationSettingsPropertyChanged;
        }

        public System.Windows.Media.Color Color
        {
            // Converted on every read, so the view always sees the setting's current value.
            get { return _visualizationSettings.Color.ToMediaColor(); }
            set
            {
                _visualizationSettings.Color = value.ToSettingsColor();
                Record(value);
            }
        }

        public System.Windows.Media.Color BackgroundColor
        {
            get { return _visualizationSettings.BackgroundColor.ToMediaColor(); }
            set
            {
                _visualizationSettings.BackgroundColor = value.ToSettingsColor();
                Record(value);
            }
        }

        /// <summary>
        /// Enum.GetValues orders the values by number, which gives Bubble, Solid, Heatmap here.
        /// </summary>
        public Array Shapes => Enum.GetValues(typeof(Shape));

        public Shape Shape
        {
            get { return _visualizationSettings.Shape; }
            set
            {
                _visualizationSettings.Shape = value;
                // Record receives the value boxed, and the compiler fills in the property name.
                Record(value);
            }
        }

        public float Size
        {
            get { return _visualizationSettings.Size; }
            set
            {
                _visualizationSettings.Size = value;
                Record(value);
            }
        }

        public float Trail
        {
            get { return _visualizationSettings.Trail; }
            set
            {
                _visualizationSettings.Trail = value;
                Record(value);
            }
        }

        public float Responsiveness
        {
            get { return _visualizationSettings.Responsiveness; }
            set
            {
                _visualizationSettings.Responsiveness = value;
                Record(value);
            }
        }

        public float Decay
        {
            get { return _visualizationSettings.Decay; }
            set
            {
                _visualizationSettings.Decay = value;
                Record(value);
            }
        }

        public bool Offscreen
        {
            get { return _visualizationSettings.Offscreen; }
            set
            {
                _visualizationSettings.Offscreen = value;
                Record(value);
            }
        }

        public bool IsPreviewVisible
        {
            get { return _isPreviewVisible; }
            // The setter is private, so only ShowPreview can show the preview, and nothing hides
            // it again.
            private set
            {
                _isPreviewVisible = value;
                NotifyOfPropertyChange();
            }
        }

        public void ShowPreview()
        {
            _statistics.RecordEvent("visualization.preview", "");
            IsPreviewVisible = true;
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            if (close)
                _visualizationSettings.PropertyChanged -= OnVisualizationSettingsPropertyChanged;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// Inside a property setter, CallerMemberName supplies the property's name. For example,
        /// setting Size to 2.5 records the data ["Size", 2.5f].
        /// </summary>
        private void Record(object value, [CallerMemberName] string propertyName = null)
            => _statistics.RecordEvent("visualization.change", new[] { propertyName, value });

        /// <summary>
        /// Every settings property name is forwarded as is, including ones with no counterpart on
        /// this screen.
        /// </summary>
        private void OnVisualizationSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
            => NotifyOfPropertyChange(e.PropertyName);
    }
}
