/*
 * Passes three callbacks to SquirrelAwareApp.HandleEvents. Each callback gets a fresh
 * UpdateManager from the factory, runs one shortcut action and disposes the manager, so no manager
 * outlives a single event. The version argument is ignored in every case.
 */
using System;
using Squirrel;

namespace SoldaFen.Updates
{
    /// <summary>
    /// Handles the installer's --squirrel-* arguments: install and update create the shortcut,
    /// uninstall removes it.
    /// </summary>
    public class SquirrelEventHandler
    {
        private readonly IUpdateManagerFactory _updateManagerFactory;

        public SquirrelEventHandler(IUpdateManagerFactory updateManagerFactory)
        {
            _updateManagerFactory = updateManagerFactory;
        }

        public void HandleInstallerEvents()
        {
            SquirrelAwareApp.HandleEvents(
                onInitialInstall: version => WithUpdateManager(updateManager => updateManager.CreateShortcutForThisExe()),
                onAppUpdate: version => WithUpdateManager(updateManager => updateManager.CreateShortcutForThisExe()),
                onAppUninstall: version => WithUpdateManager(updateManager => updateManager.RemoveShortcutForThisExe()));
        }

        /// <summary>
        /// The using block disposes the manager even when the action throws.
        /// </summary>
        private void WithUpdateManager(Action<UpdateManager> action)
        {
            using (var updateManager = _updateManagerFactory.CreateUpdateManager())
            {
                action(updateManager);
            }
        }
    }
}
