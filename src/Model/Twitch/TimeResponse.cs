/*
 * Reply to /time; LatencyProvider reads only Date as the server's clock.
 */
using System;
using Newtonsoft.Json.Serialization;

namespace SoldaFen.Model.Twitch
{
    internal class TimeResponse
    {
        public long Timestamp { get; set; }

        public DateTime Date { get; set; }
    }
}
