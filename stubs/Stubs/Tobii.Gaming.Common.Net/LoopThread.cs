// Stand-in for the maker's library Tobii.Gaming.Common.Net: an action repeated on its own thread.
using System;
using System.Threading;
using Tobii.Gaming.Common.Net.Abstractions;

namespace Tobii.Gaming.Common.Net
{
    /// <summary>
    /// Start runs onStart, then the loop action with the interval between runs until Stop, then
    /// onStop, on a new named thread. A throw in an action is logged and the loop goes on. Stop
    /// waits for the thread to end, and a later Start starts it again.
    /// </summary>
    public sealed class LoopThread : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _interval;
        private readonly Action _onStart;
        private readonly Action _loop;
        private readonly Action _onStop;
        private readonly ILogger _logger;
        private readonly bool _isBackground;
        private readonly ManualResetEvent _stopRequested = new ManualResetEvent(false);
        private readonly object _lock = new object();
        private Thread _thread;

        public LoopThread(string name, TimeSpan interval, Action loop, ILogger logger, bool isBackground)
            : this(name, interval, null, loop, null, logger, isBackground)
        {
        }

        public LoopThread(string name, TimeSpan interval, Action onStart, Action loop, Action onStop, ILogger logger, bool isBackground)
        {
            _name = name;
            _interval = interval;
            _onStart = onStart;
            _loop = loop;
            _onStop = onStop;
            _logger = logger;
            _isBackground = isBackground;
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_thread != null)
                    return;
                _stopRequested.Reset();
                _thread = new Thread(Run) { Name = _name, IsBackground = _isBackground };
                _thread.Start();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_thread == null)
                    return;
                _stopRequested.Set();
                if (_thread != Thread.CurrentThread)
                    _thread.Join();
                _thread = null;
            }
        }

        public void Dispose()
        {
            Stop();
            _stopRequested.Dispose();
        }

        private void Run()
        {
            RunLogged(_onStart);
            do
            {
                RunLogged(_loop);
            }
            while (!_stopRequested.WaitOne(_interval));
            RunLogged(_onStop);
        }

        private void RunLogged(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                _logger.Write(LogEntrySeverity.Error, e, $"{_name} failed.");
            }
        }
    }
}
