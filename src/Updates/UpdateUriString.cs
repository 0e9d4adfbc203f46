namespace SoldaFen.Updates
{
    /// <summary>
    /// Where the updater looks for releases: a folder or an http address.
    /// </summary>
    public sealed class UpdateUriString
    {
        private UpdateUriString(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static explicit operator UpdateUriString(string value) => new UpdateUriString(value);
    }
}
