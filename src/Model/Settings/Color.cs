using System.Runtime.Serialization;

namespace SoldaFen.Model.Settings
{
    /// <summary>
    /// A saved colour; each channel 0–255.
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

        public System.Windows.Media.Color ToMediaColor() => System.Windows.Media.Color.FromArgb(A, R, G, B);

        public static Color FromMediaColor(System.Windows.Media.Color color) => new Color(color.A, color.R, color.G, color.B);
    }
}
