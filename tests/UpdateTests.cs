/*
 * Calls EntryPoint's private update methods through reflection. One reads releases from a local
 * folder and must show a dialog through the event aggregator only when a newer release exists. The
 * other picks the update address from the command-line arguments.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Model;
using SoldaFen.Updates;
using SoldaFen.ViewModels;
using Tobii.Gaming.Common.Net.Abstractions;
using Xunit;

namespace SoldaFen.Tests
{
    public class UpdateTests
    {
        [Fact]
        public async Task ANewerReleaseIsShownByTheMainWindow()
        {
            var folder = TempFolder.Create();
            var logger = new ListLogger();
            var windowManager = new FakeWindowManager();
            var eventAggregator = new EventAggregator();
            // The root is created only to receive the update event; a dialog reaching
            // windowManager shows that it did.
            var root = new RootViewModel(new GeneralSettings(), new FakeApplication(), () => new Screen(), () => new Screen(), () => new Screen(), eventAggregator, windowManager, new FakeStatistics(), null);
            // A folder path cast to UpdateUriString makes updates read from the local folder; the
            // async method's result is cast to Task so it can be awaited.
            Func<Task> tryUpdate = () => (Task)EntryPointMethods.Get("TryUpdateSquirrelApp").Invoke(null, new object[] { new UpdateManagerFactory((UpdateUriString)folder), logger, eventAggregator });

            // An empty folder has no RELEASES file, so the check logs one warning and shows
            // nothing.
            await tryUpdate();
            Assert.Empty(windowManager.Dialogs);
            Assert.StartsWith(nameof(LogEntrySeverity.Warning), Assert.Single(logger.Entries));

            // A 0.0.0 release only is not newer than the running app, so no dialog appears.
            File.WriteAllText(Path.Combine(folder, "RELEASES"), "A1 SoldaFen-0.0.0-full.nupkg 10\n");
            await tryUpdate();
            Assert.Empty(windowManager.Dialogs);

            // With two newer releases, the dialog must name the higher one, 999.1.0, though
            // 999.0.0 comes after it.
            File.WriteAllText(Path.Combine(folder, "RELEASES"), "A1 SoldaFen-0.0.0-full.nupkg 10\nB2 SoldaFen-999.1.0-full.nupkg 20\nC3 SoldaFen-999.0.0-full.nupkg 30\n");
            await tryUpdate();

            var dialog = Assert.IsType<UserMessageDialogViewModel>(Assert.Single(windowManager.Dialogs));
            Assert.Contains("999.1.0", dialog.Message);
            // The later calls added no log entries, so this is still the warning from the first
            // call.
            Assert.Single(logger.Entries);
            // The aggregator holds its handlers weakly; the main window holds the root.
            GC.KeepAlive(root);
        }

        [Fact]
        public void TheFirstUpdateUriArgumentWithOneEqualsSignWins()
        {
            string UpdateUri(params string[] arguments) => (string)EntryPointMethods.Get("GetSquirrelUpdateUri").Invoke(null, new object[] { arguments });

            Assert.Equal("X", UpdateUri("other", "updateUri=X"));
            Assert.Equal("X", UpdateUri("updateUri=X", "updateUri=Y"));
            // The first argument has two equals signs, so it is skipped and the second one wins.
            Assert.Equal("Y", UpdateUri("updateUri=X=1", "updateUri=Y"));
            // The lowercase name and the bare name without = both fail to match, so the default
            // address is returned.
            Assert.Equal("https://updates.example/Ghost/updates/", UpdateUri("updateuri=X", "updateUri"));
        }
    }
}
