// Stand-in for the maker's library Tobii.Gaming.Common.Net: events shared between processes.
using System;
using System.Threading;

namespace Tobii.Gaming.Common.Net.IpcEvents
{
    /// <summary>
    /// A named event that every instance with the same guid opens; Set wakes one waiter.
    /// </summary>
    public sealed class ShowApplicationEvent : EventWaitHandle
    {
        public ShowApplicationEvent(string guid)
            : base(false, EventResetMode.AutoReset, "ShowApplicationEvent_" + guid)
        {
        }
    }

    public class EventReaction
    {
        private readonly WaitHandle _event;
        private readonly Action _reaction;
        private readonly TimeSpan _timeout;

        public EventReaction(WaitHandle waitHandle, Action reaction, TimeSpan timeout)
        {
            _event = waitHandle;
            _reaction = reaction;
            _timeout = timeout;
        }

        /// <summary>
        /// Waits up to the timeout and runs the reaction when the event was set.
        /// </summary>
        public void React()
        {
            if (_event.WaitOne(_timeout))
                _reaction();
        }
    }
}
