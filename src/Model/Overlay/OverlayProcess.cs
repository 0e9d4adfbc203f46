/*
 * Starts a renderer executable from the application's folder with its standard input redirected,
 * then sends it the current visualization and general settings as one JSON line. It sends them
 * again whenever either settings object raises PropertyChanged. Start, Stop and the change handler
 * all take the same lock, so a change never writes to a process that Stop is closing. Start and
 * Stop each do nothing when the process is already in the state they aim for. Dispose unsubscribes
 * from both settings objects first and then stops the process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Tobii.Gaming.Common.Net.Abstractions;

namespace SoldaFen.Model.Overlay
{
    /// <summary>
    /// Runs the overlay renderer beside the application's executable and writes it the overlay
    /// settings as one JSON line on start and again on each change.
    /// </summary>
    public sealed class OverlayProcess : IDisposable
    {
        private const string RendererFileName = "OverlayRenderer.exe";

        private readonly ILogger _logger;
        private readonly VisualizationSettings _visualizationSettings;
        private readonly GeneralSettings _generalSettings;
        /// <summary>
        /// Guards _process, which Start, Stop and the settings handler all read and replace.
        /// </summary>
        private readonly object _lock = new object();
        private Process _process;

        public OverlayProcess(ILogger logger, VisualizationSettings visualizationSettings, GeneralSettings generalSettings)
        {
            _logger = logger;
            _visualizationSettings = visualizationSettings;
            _generalSettings = generalSettings;
            // These subscriptions are made before any Start, but SendSettings returns while
            // _process is null, so changes made before Start are simply dropped.
            _visualizationSettings.PropertyChanged += OnSettingsPropertyChanged;
            _generalSettings.PropertyChanged += OnSettingsPropertyChanged;
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_process != null)
                    return;

                // The renderer is looked up in the directory of GhostApplication.AssemblyLocation,
                // not in the working directory.
                var rendererPath = Path.Combine(Path.GetDirectoryName(GhostApplication.AssemblyLocation), RendererFileName);
                // Redirecting standard input requires UseShellExecute to be false; .NET throws if
                // it is true.
                _process = Process.Start(new ProcessStartInfo(rendererPath) { UseShellExecute = false, RedirectStandardInput = true, CreateNoWindow = true });
                _logger.Write(LogEntrySeverity.Information, $"Overlay renderer started: {rendererPath}");
                // Sending inside the same lock makes the settings the first line the new renderer
                // reads, ahead of any change event.
                SendSettings();
            }
        }

        /// <summary>
        /// Ending its input ends the renderer; one that does not end within two seconds is killed.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_process == null)
                    return;

                // Closing standard input gives the renderer end of input, which is what asks it to
                // exit.
                _process.StandardInput.Close();
                if (!_process.WaitForExit(2000))
                    _process.Kill();
                _process.Dispose();
                // Clearing the field lets a later Start launch a fresh renderer.
                _process = null;
                _logger.Write(LogEntrySeverity.Information, "Overlay renderer stopped.");
            }
        }

        public void Dispose()
        {
            _visualizationSettings.PropertyChanged -= OnSettingsPropertyChanged;
            _generalSettings.PropertyChanged -= OnSettingsPropertyChanged;
            Stop();
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            lock (_lock)
            {
                SendSettings();
            }
        }

        private void SendSettings()
        {
            // Callers must already hold _lock, and both callers do.
            if (_process == null)
                return;

            var overlaySettings = new OverlaySettings
            {
                BubbleColor = new OverlayColor(_visualizationSettings.Color),
                BackgroundColor = new OverlayColor(_visualizationSettings.BackgroundColor),
                Shape = _visualizationSettings.Shape,
                Size = _visualizationSettings.Size,
                Trail = _visualizationSettings.Trail,
                Decay = _visualizationSettings.Decay,
                Responsiveness = _visualizationSettings.Responsiveness,
                Offscreen = _visualizationSettings.Offscreen,
                Enabled = _generalSettings.Enabled
            };
            // Newtonsoft serializes without indentation by default, which keeps each message on a
            // single line. Flush pushes the line out now instead of waiting for the buffer to
            // fill.
            _process.StandardInput.WriteLine(JsonConvert.SerializeObject(overlaySettings));
            _process.StandardInput.Flush();
        }
    }
}
