using System.Runtime.Serialization;
using Caliburn.Micro;

namespace SoldaFen.Model
{
    /// <summary>
    /// Loaded at start and saved at exit through FileSerializer. Every setter raises
    /// PropertyChanged when the value changes.
    /// </summary>
    [DataContract]
    public class GeneralSettings : PropertyChangedBase
    {
        private bool _enabled;
        private string _twitchApiKey;
        private float _twitchLatency;
        private bool _isHiddenInStreamByDefault;
        private bool _twitchSetupWizardShown;
        private bool _termsOfUseAccepted;

        public static GeneralSettings Default => new GeneralSettings { Enabled = true };

        /// <summary>
        /// Whether the overlay is shown and gaze is streamed.
        /// </summary>
        [DataMember]
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                Set(ref _enabled, value);
            }
        }

        [DataMember]
        public string TwitchApiKey
        {
            get { return _twitchApiKey; }
            set
            {
                Set(ref _twitchApiKey, value);
            }
        }

        [DataMember]
        public float TwitchLatency
        {
            get { return _twitchLatency; }
            set
            {
                Set(ref _twitchLatency, value);
            }
        }

        [DataMember]
        public bool IsHiddenInStreamByDefault
        {
            get { return _isHiddenInStreamByDefault; }
            set
            {
                Set(ref _isHiddenInStreamByDefault, value);
            }
        }

        [DataMember]
        public bool TwitchSetupWizardShown
        {
            get { return _twitchSetupWizardShown; }
            set
            {
                Set(ref _twitchSetupWizardShown, value);
            }
        }

        [DataMember]
        public bool TermsOfUseAccepted
        {
            get { return _termsOfUseAccepted; }
            set
            {
                Set(ref _termsOfUseAccepted, value);
            }
        }

        /// <summary>
        /// The serializer runs no constructor, which is where notifying is turned on.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) => IsNotifying = true;
    }
}
