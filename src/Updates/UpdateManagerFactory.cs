/*
 * Builds a new Squirrel UpdateManager from the configured update address on every call, and
 * ownership passes to the caller.
 */
using Squirrel;

namespace SoldaFen.Updates
{
    public class UpdateManagerFactory : IUpdateManagerFactory
    {
        private readonly UpdateUriString _updateUri;

        public UpdateManagerFactory(UpdateUriString updateUri)
        {
            _updateUri = updateUri;
        }

        public UpdateManager CreateUpdateManager() => new UpdateManager(_updateUri.Value);
    }
}
