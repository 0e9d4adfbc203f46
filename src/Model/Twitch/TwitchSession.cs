/*
 * Starts or stops the gaze and latency loops together, re-checking a single condition whenever the
 * client signs in, logs out or reports an API key error, or the Enabled setting changes. Update
 * compares the wanted state with _isRunning under a lock, so repeated events never start or stop
 * the loops twice. Logging and the statistics event happen only on a real transition. The
 * constructor calls Update once, so a client that is already authorized and enabled starts at
 * once.
 */
using System;
using System.ComponentModel;
using Tobii.Gaming.Common.Net;
using Tobii.Gaming.Common.Net.Abstractions;
using Tobii.Statistics;

namespace SoldaFen.Model.Twitch
{
    /// <summary>
    /// Runs the gaze and latency loops while the client is signed in and the overlay is enabled,
    /// and stops them otherwise.
    /// </summary>
    public sealed class TwitchSession : IDisposable
    {
        private readonly TwitchExtensionClient _client;
        private readonly GeneralSettings _generalSettings;
        private readonly ILogger _logger;
        private readonly IUsageStatistics _statistics;
        private readonly LoopThread _gazeLoop;
        private readonly LoopThread _latencyLoop;
        private readonly object _lock = new object();
        /// <summary>
        /// Holds the state last applied to both loops. It starts false because neither loop has
        /// been started here.
        /// </summary>
        private bool _isRunning;

        public TwitchSession(TwitchExtensionClient client, GeneralSettings generalSettings, ILogger logger, IUsageStatistics statistics, LoopThread gazeLoop, LoopThread latencyLoop)
        {
            _client = client;
            _generalSettings = generalSettings;
            _logger = logger;
            _statistics = statistics;
            _gazeLoop = gazeLoop;
            _latencyLoop = latencyLoop;

            _client.AuthSuccess += OnClientStateChanged;
            _client.LoggedOut += OnClientStateChanged;
            _client.ApiKeyError += OnClientStateChanged;
            _generalSettings.PropertyChanged += OnGeneralSettingsPropertyChanged;
            Update(false);
        }

        public void Dispose()
        {
            _client.AuthSuccess -= OnClientStateChanged;
            _client.LoggedOut -= OnClientStateChanged;
            _client.ApiKeyError -= OnClientStateChanged;
            _generalSettings.PropertyChanged -= OnGeneralSettingsPropertyChanged;
            // Unsubscribing first means later events no longer reach Update, and passing true
            // forces a stop.
            Update(true);
        }

        private void OnClientStateChanged(object sender, EventArgs e) => Update(false);

        private void OnGeneralSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other settings property are ignored.
            if (e.PropertyName == nameof(GeneralSettings.Enabled))
                Update(false);
        }

        private void Update(bool isDisposing)
        {
            lock (_lock)
            {
                // isDisposing overrides both conditions and forces shouldRun to false.
                var shouldRun = !isDisposing && _client.IsAuthorized && _generalSettings.Enabled;
                if (shouldRun == _isRunning)
                    return;
                _isRunning = shouldRun;

                // For example, with the client authorized and Enabled false, _isRunning stays
                // false. Turning Enabled on makes shouldRun true, which starts both loops, logs
                // "Twitch session started." and records "start".
                if (shouldRun)
                {
                    _gazeLoop.Start();
                    _latencyLoop.Start();
                }
                else
                {
                    _gazeLoop.Stop();
                    _latencyLoop.Stop();
                }

                _logger.Write(LogEntrySeverity.Information, $"Twitch session {(shouldRun ? "started" : "stopped")}.");
                _statistics.RecordEvent("twitch.session", shouldRun ? "start" : "stop");
            }
        }
    }
}
