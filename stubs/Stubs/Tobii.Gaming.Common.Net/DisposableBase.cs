// Stand-in for the maker's library Tobii.Gaming.Common.Net: a base class that disposes once.
using System;

namespace Tobii.Gaming.Common.Net
{
    public abstract class DisposableBase : IDisposable
    {
        private bool _isDisposed;

        ~DisposableBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Runs on Dispose only, not on finalization.</summary>
        protected virtual void DisposeManagedResources()
        {
        }

        protected virtual void DisposeNativeResources()
        {
        }

        private void Dispose(bool isDisposing)
        {
            if (_isDisposed)
                return;
            _isDisposed = true;

            if (isDisposing)
                DisposeManagedResources();
            DisposeNativeResources();
        }
    }
}
