using System.Runtime.Serialization;
using Caliburn.Micro;
using SoldaFen.Model.Settings;

namespace SoldaFen.Model
{
    /// <summary>
    /// How the gaze is drawn, in the overlay and in the Twitch extension. Loaded at start and saved
    /// at exit through FileSerializer. Every setter raises PropertyChanged when the value changes.
    /// </summary>
    [DataContract]
    public class VisualizationSettings : PropertyChangedBase
    {
        private Color _color;
        private Color _backgroundColor;
        private Shape _shape;
        private float _size;
        private float _trail;
        private float _responsiveness;
        private float _decay;
        private bool _offscreen;

        public static VisualizationSettings Default => new VisualizationSettings
        {
            Color = new Color(160, 255, 128, 0),
            BackgroundColor = new Color(0, 0, 0, 0),
            Shape = Shape.Bubble,
            Size = 0.5f,
            Trail = 0.5f,
            Responsiveness = 0.5f,
            Decay = 0.5f
        };

        [DataMember]
        public Color Color
        {
            get { return _color; }
            set
            {
                Set(ref _color, value);
            }
        }

        [DataMember]
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                Set(ref _backgroundColor, value);
            }
        }

        [DataMember]
        public Shape Shape
        {
            get { return _shape; }
            set
            {
                Set(ref _shape, value);
            }
        }

        /// <summary>Size, Trail, Responsiveness and Decay range from 0 to 1.</summary>
        [DataMember]
        public float Size
        {
            get { return _size; }
            set
            {
                Set(ref _size, value);
            }
        }

        [DataMember]
        public float Trail
        {
            get { return _trail; }
            set
            {
                Set(ref _trail, value);
            }
        }

        [DataMember]
        public float Responsiveness
        {
            get { return _responsiveness; }
            set
            {
                Set(ref _responsiveness, value);
            }
        }

        [DataMember]
        public float Decay
        {
            get { return _decay; }
            set
            {
                Set(ref _decay, value);
            }
        }

        /// <summary>
        /// Whether the overlay also marks gaze that falls off the screen.
        /// </summary>
        [DataMember]
        public bool Offscreen
        {
            get { return _offscreen; }
            set
            {
                Set(ref _offscreen, value);
            }
        }

        /// <summary>
        /// The serializer runs no constructor, which is where notifying is turned on.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) => IsNotifying = true;
    }
}
