/*
 * Estimates the offset between the backend's clock and local UTC from repeated /time requests.
 * Each CalculateLatency call takes one sample, keeps the last 20 in a queue, drops samples whose
 * round trip is unusually long, and publishes the average offset of the rest as CurrentLatency.
 * TwitchExtensionClient adds its latency provider's CurrentLatency to local time when stamping
 * gaze points.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace SoldaFen.Model.Twitch
{
    public class LatencyProvider : ILatencyProvider, ILatencyCalculator
    {
        private const int TimeSyncBufferMaxSize = 20;

        private readonly IBackendClient _backendClient;

        /// <summary>
        /// Server time minus local time; zero until the first CalculateLatency call completes.
        /// </summary>
        public TimeSpan CurrentLatency { get; private set; }

        private readonly Queue<TimeSyncData> _timeDiffQueue = new Queue<TimeSyncData>();

        public LatencyProvider(IBackendClient backendClient)
        {
            _backendClient = backendClient;
        }

        public async Task CalculateLatency()
        {
            var beforeTime = DateTime.UtcNow;
            var serverTime = await GetServerTime();
            var afterTime = DateTime.UtcNow;
            // Assumes the server read its clock halfway through the round trip.
            var halfRoundTrip = (afterTime - beforeTime).TotalMilliseconds * 0.5;
            // Example: sent at local 0 ms and answered at 100 ms, with a server clock 200 ms ahead
            // that reads 250 at the midpoint, gives diff = 250 - 100 + 50 = 200 ms.
            var diff = serverTime - afterTime + TimeSpan.FromMilliseconds(halfRoundTrip);
            
            var timeSyncData = new TimeSyncData(halfRoundTrip * 2, diff.TotalMilliseconds);
            _timeDiffQueue.Enqueue(timeSyncData);

            // One sample is added per call, so a single removal keeps the history at
            // TimeSyncBufferMaxSize.
            if (_timeDiffQueue.Count > TimeSyncBufferMaxSize)
            {
                // Remove oldest sample
                _timeDiffQueue.Dequeue();
            }

            // Remove and get samples with low latency
            var samples = _timeDiffQueue.ToList();
            samples.Sort((data1, data2) => data1.RoundTrip.CompareTo(data2.RoundTrip));
            // With an even count this picks the upper of the two middle values.
            var median = samples[samples.Count / 2].RoundTrip;
            var stdDev = CalculateStdDev(samples.Select(data => data.RoundTrip).ToList());
            // Example: round trips 40, 50, 60 and 300 give a median of 60 and a deviation of about
            // 125.3, so the cut is about 185.4 and the 300 ms sample is dropped. The median sample
            // always passes, so Average never sees an empty list.
            samples = samples.Where(d => d.RoundTrip < median + stdDev + 0.1).ToList();

            // Average sample with low latency
            var offset = samples.Average(data => data.Offset);

            // Update latency
            CurrentLatency = TimeSpan.FromMilliseconds(offset);
        }

        private async Task<DateTime> GetServerTime()
        {
            var timeResponse = await _backendClient.SendGetRequest<TimeResponse>("/time");
            // If the request failed, local time stands in, which makes that sample's offset equal
            // to half its round trip.
            return timeResponse?.Date ?? DateTime.UtcNow;
        }

        /// <summary>
        /// Sample standard deviation (divides by n-1); returns 0 for fewer than two values, as on
        /// the first call.
        /// </summary>
        private static double CalculateStdDev(IReadOnlyCollection<double> values)
        {
            if (values.Count > 1)
            {
                var avg = values.Average();
                return Math.Sqrt(values.Sum(d => Math.Pow(d - avg, 2)) / (values.Count - 1));
            }

            return 0;
        }
    }

    internal class TimeSyncData
    {
        public double RoundTrip { get; }
        public double Offset { get; }

        public TimeSyncData(double roundTrip, double offset)
        {
            RoundTrip = roundTrip;
            Offset = offset;
        }
    }
}
