// Stand-in for the maker's library Tobii.Gaming.Common.Net: a named mutex held by the first instance.
using System;
using System.Threading;

namespace Tobii.Gaming.Common.Net
{
    public sealed class SingleInstanceApplicationMutex : IDisposable
    {
        private readonly Mutex _mutex;

        public SingleInstanceApplicationMutex(string guid)
        {
            _mutex = new Mutex(true, "SingleInstanceApplicationMutex_" + guid, out var createdNew);
            IsFirstInstance = createdNew;
        }

        public bool IsFirstInstance { get; }

        public void Dispose()
        {
            if (IsFirstInstance)
                _mutex.ReleaseMutex();
            _mutex.Dispose();
        }
    }
}
