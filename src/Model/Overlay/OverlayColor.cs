using SoldaFen.Model.Settings;

namespace SoldaFen.Model.Overlay
{
    /// <summary>
    /// A color as the overlay renderer reads it; each channel 0–255.
    /// </summary>
    public struct OverlayColor
    {
        public OverlayColor(Color color)
        {
            A = color.A;
            R = color.R;
            G = color.G;
            B = color.B;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }
}
