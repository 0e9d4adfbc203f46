/*
 * Supplies a new Squirrel UpdateManager on each call; the caller disposes it.
 */
using Squirrel;

namespace SoldaFen.Updates
{
    public interface IUpdateManagerFactory
    {
        UpdateManager CreateUpdateManager();
    }
}
