// Stand-in for the maker's library Tobii.Statistics, a usage-statistics service: a plain
// stand-in that keeps the recorded events and sends nothing.
using System;
using System.Collections.Generic;

namespace Tobii.Statistics
{
    public interface IUsageStatistics
    {
        void RecordEvent(string name, object value);
    }

    public sealed class UsageStatistics : IUsageStatistics, IDisposable
    {
        private readonly List<KeyValuePair<string, object>> _events = new List<KeyValuePair<string, object>>();

        public UsageStatistics(string product, string version, bool isEnabled)
        {
        }

        public void RecordEvent(string name, object value)
        {
            lock (_events)
                _events.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>There is no service to send to; the recorded events are dropped.</summary>
        public void Upload()
        {
            lock (_events)
                _events.Clear();
        }

        public void Dispose()
        {
        }
    }
}
