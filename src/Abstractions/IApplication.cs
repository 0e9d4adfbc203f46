namespace SoldaFen.Abstractions
{
    /// <summary>
    /// The running application as the screens see it.
    /// </summary>
    public interface IApplication
    {
        string Name { get; }
        string Version { get; }

        void Hide();
        void Quit();
    }
}
