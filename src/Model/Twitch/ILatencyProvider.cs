using System;

namespace SoldaFen.Model.Twitch
{
    public interface ILatencyProvider
    {
        /// <summary>
        /// How far the server clock runs ahead of the local clock.
        /// </summary>
        TimeSpan CurrentLatency { get; }
    }
}
