/*
 * Saves GeneralSettings and VisualizationSettings through FilePersister with FileSerializer into a
 * fresh temp folder, loads them back and compares every field. It then checks that the loaded
 * objects still raise PropertyChanged. The second test calls EntryPoint's private generic
 * LoadSettingsOrDefaults through reflection and checks how it falls back when the file is missing
 * or cannot be read.
 */
using System.Collections.Generic;
using System.IO;
using SoldaFen.Model;
using SoldaFen.Model.Settings;
using Tobii.Gaming.Common.Net;
using Tobii.Gaming.Common.Net.Abstractions;
using Xunit;

namespace SoldaFen.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsLoadBackEqualAndStillNotify()
        {
            var persister = new FilePersister(TempFolder.Create(), new FileSerializer());
            // Every property is given a value so that a field dropped by the round trip fails the
            // comparison.
            var general = new GeneralSettings { Enabled = false, TwitchApiKey = "key", TwitchLatency = 2.5f, IsHiddenInStreamByDefault = true, TwitchSetupWizardShown = true, TermsOfUseAccepted = true };
            var visualization = new VisualizationSettings { Color = new Color(1, 2, 3, 4), BackgroundColor = new Color(5, 6, 7, 8), Shape = Shape.Heatmap, Size = 0.1f, Trail = 0.2f, Responsiveness = 0.3f, Decay = 0.4f, Offscreen = true };

            persister.Save(general, "generalSettings");
            persister.Save(visualization, "visualizationSettings");
            var loadedGeneral = persister.Load<GeneralSettings>("generalSettings");
            var loadedVisualization = persister.Load<VisualizationSettings>("visualizationSettings");

            // Comparing tuples checks all fields in one assertion, and a failure prints the whole
            // tuple.
            Assert.Equal((false, "key", 2.5f, true, true, true),
                (loadedGeneral.Enabled, loadedGeneral.TwitchApiKey, loadedGeneral.TwitchLatency, loadedGeneral.IsHiddenInStreamByDefault, loadedGeneral.TwitchSetupWizardShown, loadedGeneral.TermsOfUseAccepted));
            Assert.Equal((new Color(1, 2, 3, 4), new Color(5, 6, 7, 8), Shape.Heatmap, 0.1f, 0.2f, 0.3f, 0.4f, true),
                (loadedVisualization.Color, loadedVisualization.BackgroundColor, loadedVisualization.Shape, loadedVisualization.Size, loadedVisualization.Trail, loadedVisualization.Responsiveness, loadedVisualization.Decay, loadedVisualization.Offscreen));

            var changed = new List<string>();
            // Handlers are attached to the loaded objects, so this checks that deserialized
            // instances still notify.
            loadedGeneral.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            loadedVisualization.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            loadedGeneral.Enabled = true;
            loadedVisualization.Size = 0.9f;
            Assert.Equal(new[] { "Enabled", "Size" }, changed);
        }

        /// <summary>
        /// EntryPoint's own fallback: a missing file gives the defaults silently, an unreadable one
        /// the defaults and a warning.
        /// </summary>
        [Fact]
        public void StartFallsBackToDefaultsForMissingAndUnreadableFiles()
        {
            var folder = TempFolder.Create();
            var persister = new FilePersister(folder, new FileSerializer());
            var logger = new ListLogger();
            var defaults = GeneralSettings.Default;
            // The method is generic, so it is closed over GeneralSettings before invoking; the
            // null target works because it is static.
            var load = EntryPointMethods.Get("LoadSettingsOrDefaults").MakeGenericMethod(typeof(GeneralSettings));

            // Assert.Same requires the very defaults instance back, not an equal copy, and a
            // missing file must log nothing.
            Assert.Same(defaults, load.Invoke(null, new object[] { persister, "generalSettings", defaults, logger }));
            Assert.Empty(logger.Entries);

            // Writing generalSettings.xml in the persister's folder gives the loader a file it
            // cannot parse for that key.
            File.WriteAllText(Path.Combine(folder, "generalSettings.xml"), "not a settings file");
            Assert.Same(defaults, load.Invoke(null, new object[] { persister, "generalSettings", defaults, logger }));
            // ListLogger entries begin with the severity name, so this checks that exactly one
            // warning was logged.
            Assert.StartsWith(nameof(LogEntrySeverity.Warning), Assert.Single(logger.Entries));
        }
    }
}
