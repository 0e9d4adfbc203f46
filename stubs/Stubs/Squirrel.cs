// Stand-in for Squirrel, the installer and updater: it finds the newest release in a RELEASES
// list and handles the installer's --squirrel-* arguments, but downloads and installs nothing and
// makes no shortcuts. It logs through Splat, as Squirrel does.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Splat;

namespace Squirrel
{
    public class ReleaseEntry
    {
        private static readonly Regex VersionInFileName = new Regex(@"-(\d+(\.\d+){1,3})-(full|delta)\.nupkg$", RegexOptions.IgnoreCase);

        public ReleaseEntry(Version version)
        {
            Version = version;
        }

        public Version Version { get; }

        /// <summary>
        /// Reads a RELEASES line "SHA1 name-version-full.nupkg size"; null for any other line.
        /// </summary>
        public static ReleaseEntry ParseReleaseEntry(string line)
        {
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var match = parts.Length == 3 ? VersionInFileName.Match(parts[1]) : Match.Empty;
            if (!match.Success || !long.TryParse(parts[2], out _))
                return null;
            return new ReleaseEntry(Version.Parse(match.Groups[1].Value));
        }
    }

    public sealed class UpdateManager : IDisposable
    {
        private readonly string _updateUri;

        public UpdateManager(string updateUri)
        {
            _updateUri = updateUri;
        }

        /// <summary>
        /// The newest release above the running version, or null when there is none.
        /// </summary>
        public async Task<ReleaseEntry> UpdateApp()
        {
            var runningVersion = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0);
            runningVersion = new Version(runningVersion.Major, runningVersion.Minor, Math.Max(runningVersion.Build, 0));
            var newest = (await ReadReleases()).Split('\n')
                .Select(ReleaseEntry.ParseReleaseEntry)
                .Where(entry => entry != null && entry.Version > runningVersion)
                .OrderByDescending(entry => entry.Version)
                .FirstOrDefault();
            Log($"Running {runningVersion}, newest release above it: {newest?.Version.ToString() ?? "none"}");
            return newest;
        }

        public void CreateShortcutForThisExe() => Log("No shortcut is created by the stand-in.");

        public void RemoveShortcutForThisExe() => Log("No shortcut is removed by the stand-in.");

        public void Dispose()
        {
        }

        internal static void Log(string message) => Locator.Current.GetService<ILogger>()?.Write(message, LogLevel.Info);

        private async Task<string> ReadReleases()
        {
            if (!Uri.TryCreate(_updateUri, UriKind.Absolute, out var uri) || uri.IsFile)
                return File.ReadAllText(Path.Combine(_updateUri, "RELEASES"));

            using (var webClient = new WebClient())
                return await webClient.DownloadStringTaskAsync(_updateUri.TrimEnd('/') + "/RELEASES");
        }
    }

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Runs the action for an installer argument (--squirrel-install, --squirrel-updated or
        /// --squirrel-uninstall, followed by the version), then ends the process as the installer
        /// expects. Any other start returns at once.
        /// </summary>
        public static void HandleEvents(Action<Version> onInitialInstall, Action<Version> onAppUpdate, Action<Version> onAppUninstall)
        {
            var arguments = Environment.GetCommandLineArgs();
            if (arguments.Length < 3 || !Version.TryParse(arguments[2], out var version))
                return;

            var action = arguments[1] == "--squirrel-install" ? onInitialInstall
                : arguments[1] == "--squirrel-updated" ? onAppUpdate
                : arguments[1] == "--squirrel-uninstall" ? onAppUninstall
                : null;
            if (action == null)
                return;

            UpdateManager.Log($"Handling {arguments[1]} {version}");
            action(version);
            Environment.Exit(0);
        }
    }
}
