using System.Runtime.Serialization;

namespace SoldaFen.Model.Settings
{
    /// <summary>
    /// A saved color; each channel 0–255.
    /// </summary>
    [DataContract]
    public struct Color
    {
        public Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        [DataMember]
        public byte A { get; set; }

        [DataMember]
        public byte R { get; set; }

        [DataMember]
        public byte G { get; set; }

        [DataMember]
        public byte B { get; set; }
    }

    /// <summary>
    /// The conversions to and from WPF colors stand apart from Color, so that serializing a Color
    /// needs no WPF assembly.
    /// </summary>
    public static class MediaColorExtensions
    {
        public static System.Windows.Media.Color ToMediaColor(this Color color) => System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

        public static Color ToSettingsColor(this System.Windows.Media.Color color) => new Color(color.A, color.R, color.G, color.B);
    }
}
