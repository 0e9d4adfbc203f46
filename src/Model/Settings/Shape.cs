/*
 * Lists the overlay shapes; the settings screen offers them in this order.
 */
namespace SoldaFen.Model.Settings
{
    public enum Shape
    {
        Bubble,
        Solid,
        Heatmap
    }
}
