/*
 * Groups the overlay's colors, shape, size, trail, decay, responsiveness and on/off flags in one
 * mutable struct, so assigning it copies every value instead of sharing it.
 */
using SoldaFen.Model.Settings;

namespace SoldaFen.Model.Overlay
{
    public struct OverlaySettings
    {
        #region Public Properties

        public OverlayColor BubbleColor { get; set; }
        public OverlayColor BackgroundColor { get; set; }
        public Shape Shape { get; set; }
        public float Size { get; set; }
        public float Trail { get; set; }
        public float Decay { get; set; }
        public float Responsiveness { get; set; }
        public bool Offscreen { get; set; }
        public bool Enabled { get; set; }

        #endregion
    }
}
