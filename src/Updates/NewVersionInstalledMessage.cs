using System;

namespace SoldaFen.Updates
{
    /// <summary>
    /// Published once a newer release is installed; it runs from the next start.
    /// </summary>
    public class NewVersionInstalledMessage
    {
        public NewVersionInstalledMessage(Version version)
        {
            Version = version;
        }

        public Version Version { get; }
    }
}
