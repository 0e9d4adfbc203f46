/*
 * Streams the user's gaze to the backend in numbered packages and manages the API key that
 * authorizes them. Gaze events are normalized to the screen bounds, stamped with local time plus
 * the latency offset, and queued. Each SendGazeData call drains the queue into at most one package
 * and posts it without waiting for the reply. The key is set by validating the saved setting at
 * construction or by a successful auth page reply, and is cleared by logout or by an "invalid key"
 * package reply. Settings changes rebuild the visualization snapshot embedded in later packages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Tobii.Gaming.Common.Net;
using Tobii.Gaming.Common.Net.Abstractions;
using Tobii.Gaming.Common.Net.Extensions;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using SoldaFen.Model.Settings;

namespace SoldaFen.Model.Twitch
{
    public sealed class TwitchExtensionClient : DisposableBase, INameable
    {
        #region Private Constants

        /// <summary>
        /// Only the newest 110 points of a drain are sent; older ones are discarded.
        /// </summary>
        private const int MaxPointsInPackage = 110;
        /// <summary>
        /// Each SendGazeData call that sends a package waits this long before returning.
        /// </summary>
        private static readonly TimeSpan GazePackageInterval = TimeSpan.FromSeconds(1f);

        #endregion

        #region Private Fields

        private readonly IBackendClient _backendClient;
        private readonly ILogger _logger;
        private readonly ILatencyProvider _latencyProvider;
        private readonly GazePointDataStream _gazePointDataStream;
        private readonly EngineStateObserver<Rectangle> _screenBoundsObserver;

        private readonly VisualizationSettings _visualizationSettings;
        private readonly GeneralSettings _generalSettings;
        /// <summary>
        /// Shared between the gaze callback, which enqueues, and SendGazePackage and
        /// UnsubscribeFromGazeStream, which dequeue.
        /// </summary>
        private readonly ConcurrentQueue<List<object>> _gazePoints = new ConcurrentQueue<List<object>>();

        /// <summary>
        /// Starts at 0 and is incremented after each package is built.
        /// </summary>
        private int _packageId;
        private string _apiKey;
        /// <summary>
        /// Replaced whole on each settings change instead of mutated, so a package always reads one
        /// consistent snapshot.
        /// </summary>
        private PackageVisualizationSettings _packageVisualizationSettings;

        #endregion

        #region Public Events

        public event EventHandler LoggingOut;
        public event EventHandler LoggedOut;
        public event EventHandler LogoutFailed;
        public event EventHandler<AuthSuccessEventArgs> AuthSuccess;
        public event EventHandler<AuthFailedEventArgs> AuthFailure;
        public event EventHandler ApiKeyError;
        public event EventHandler<StreamLiveStatusUpdateEventArgs> StreamLiveStatusUpdate;

        #endregion

        #region Constructors

        public TwitchExtensionClient(
            IBackendClient backendClient,
            ILogger logger,
            ILatencyProvider latencyProvider,
            IHost interactionHost,
            VisualizationSettings visualizationSettings,
            GeneralSettings generalSettings)
        {
            _backendClient = backendClient;
            _logger = logger;
            _latencyProvider = latencyProvider;
            _gazePointDataStream = interactionHost.Streams.CreateGazePointDataStream(GazePointDataMode.LightlyFiltered, true);
            _screenBoundsObserver = interactionHost.States.CreateScreenBoundsObserver();
            _visualizationSettings = visualizationSettings;
            // Visible in packages is the inverse of the hide-by-default setting.
            _packageVisualizationSettings = new PackageVisualizationSettings(_visualizationSettings, !generalSettings.IsHiddenInStreamByDefault);
            _generalSettings = generalSettings;
            // Runs before the PropertyChanged hooks and blocks on .Result until the backend
            // answers; an invalid or unreachable key leaves the client unauthorized.
            ApplyTwitchApiKey(_generalSettings.TwitchApiKey);
            _visualizationSettings.PropertyChanged += SettingsPropertyChangedEventHandler;
            generalSettings.PropertyChanged += SettingsPropertyChangedEventHandler;
        }

        #endregion

        #region Public Properties 

        public string Name { get; set; }
        public string ApiKey
        {
            get { return _apiKey; }
            // Setting the key to null or whitespace also clears ChannelName, so logout and key
            // errors leave no stale channel.
            private set
            {
                _apiKey = value;
                if (value.IsNullOrWhiteSpace())
                    ChannelName = null;
            }
        }

        public string ChannelName { get; private set; }
        public bool IsAuthorized => ApiKey.IsNotNullAndNotWhitespace();

        #endregion

        #region Public Methods

        public void SubscribeToGazeStream()
        {
            // Points are queued only while subscribed and authorized; see
            // GazePointDataStreamOnNext.
            _gazePointDataStream.Next += GazePointDataStreamOnNext;
        }

        public void UnsubscribeFromGazeStream()
        {
            _gazePointDataStream.Next -= GazePointDataStreamOnNext;
            // Drains leftover points so that a later subscribe does not send stale gaze.
            while (!_gazePoints.IsEmpty)
            {
                _gazePoints.TryDequeue(out List<object> _);
            }
        }

        public void ProcessAuthUrlResponse(string response)
        {
            var authResponse = _backendClient.TryDeserializeResponse<AuthResponse>(response);
            // A body that is not valid JSON is ignored without raising either event.
            if (authResponse == null)
                return;

            switch (authResponse.Status)
            {
                case 200:
                    _logger.Write(LogEntrySeverity.Information, "ProcessAuthUrlResponse: Success");
                    // The key is stored before AuthSuccess fires, so handlers see IsAuthorized
                    // true for a non-blank key.
                    ApiKey = authResponse.Key;
                    ChannelName = authResponse.ChannelName;
                    OnAuthSuccess(ApiKey, ChannelName);
                    break;
                default:
                    _logger.Write(LogEntrySeverity.Error, $"ProcessAuthUrlResponse: Failure, response: {response}");
                    OnAuthFailure(authResponse.Message);
                    break;
            }
        }

        public async Task Logout()
        {
            if (!IsAuthorized)
            {
                _logger.Write(LogEntrySeverity.Information, "Logout: Already logged out");
                return;
            }

            // Raised before the request is awaited, so listeners can react while it is in flight.
            LoggingOut?.Invoke(this, EventArgs.Empty);

            // Sent to /auth as the query logout=<key>.
            var parameters = new Dictionary<string, string>
            {
                ["logout"] = ApiKey
            };
            var response = await _backendClient.SendGetRequest<LogoutResponse>("/auth", parameters);
            // A null response (a failed request) has a null Status and falls to default.
            switch (response?.Status)
            {
                case 200:
                // 410 also counts as success, so a key the server no longer recognizes is still
                // cleared locally.
                case 410:
                    _logger.Write(LogEntrySeverity.Information, "Logout: Success");
                    ApiKey = null;
                    LoggedOut?.Invoke(this, EventArgs.Empty);
                    break;
                default:
                    _logger.Write(LogEntrySeverity.Error, $"Logout: Failure, response: {response}");
                    LogoutFailed?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        public async Task SendGazeData()
        {
            if (!IsAuthorized)
            {
                // Short waits when there is nothing to send make repeated calls poll instead of
                // spin: 50 ms while unauthorized, 10 ms while the queue is empty.
                await Task.Delay(TimeSpan.FromMilliseconds(50));
                return;
            }

            if (!_gazePoints.Any())
            {
                await Task.Delay(TimeSpan.FromMilliseconds(10));
                return;
            }

            // SendGazePackage returns before the POST completes, so the interval delay starts
            // right away.
            SendGazePackage();

            await Task.Delay(GazePackageInterval);
        }

        #endregion

        #region Protected Methods

        protected override void DisposeManagedResources()
        {
            _screenBoundsObserver.Dispose();
            _gazePointDataStream.IsEnabled = false;
            _visualizationSettings.PropertyChanged -= SettingsPropertyChangedEventHandler;
            _generalSettings.PropertyChanged -= SettingsPropertyChangedEventHandler;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A blank key returns at once, leaving the client unauthorized without making a request.
        /// </summary>
        private void ApplyTwitchApiKey(string apiKey)
        {
            if (apiKey.IsNullOrWhiteSpace())
                return;
            var request = new Dictionary<string, string>
            {
                ["key"] = apiKey
            };
            var response = _backendClient.SendGetRequest<ValidateApiKeyResponse>("/auth", request).Result;
            // A null response compares 200 with null and gives false, so request failures count as
            // an invalid key.
            var isApiKeyValid = Equals(200, response?.Status);
            if (isApiKeyValid)
            {
                ApiKey = apiKey;
                ChannelName = response.ChannelName;
            }
            else
                _logger.Write(LogEntrySeverity.Error, $"{nameof(ApplyTwitchApiKey)}: Failure, response: {response}");
        }

        private void SettingsPropertyChangedEventHandler(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            _packageVisualizationSettings = new PackageVisualizationSettings(_visualizationSettings, !_generalSettings.IsHiddenInStreamByDefault);
        }

        private void SendGazePackage()
        {
            // Collect all available gazePoints but no more than MaxPointsInPackage
            var gazePoints = new List<List<object>>();
            // Takes everything currently queued, even beyond the cap, so the queue ends empty and
            // any overflow is dropped instead of carried over.
            while (_gazePoints.TryDequeue(out List<object> gazePoint))
            {
                gazePoints.Add(gazePoint);
            }

            if (gazePoints.Count > MaxPointsInPackage)
            {
                // Example: 150 drained points skip the first 40, keeping the 110 newest in order.
                gazePoints = gazePoints.Skip(gazePoints.Count - MaxPointsInPackage).ToList(); // Take last MaxPointsInPackage
            }

            // Create package and request objects
            string packageContent = JsonConvert.SerializeObject(
                new Package(_packageId, _generalSettings.TwitchLatency, _packageVisualizationSettings, gazePoints));
            // The package JSON becomes a string field of the request, and the whole request is
            // then serialized again.
            var packageRequest = new PackageRequest(ApiKey, packageContent);
            // Incremented even if the POST later fails, so the ids the server receives can have
            // gaps.
            _packageId++;

            string jsonRequestBody = JsonConvert.SerializeObject(packageRequest);
            // Fire-and-forget: the reply is handled on a thread-pool thread, so events from
            // ProcessPackageResponse are raised off the caller's thread, and a null reply is
            // ignored.
            Task.Run(async () =>
            {
                var response = await _backendClient.SendJsonPostRequest<PackageResponse>("/package", jsonRequestBody);
                if (response != null)
                    ProcessPackageResponse(response);
            });
        }

        private void ProcessPackageResponse(PackageResponse response)
        {
            switch (response.Status)
            {
                case 200:
                    OnStreamLiveStatusUpdate(response.Live);
                    break;
                default:
                    _logger.Write(LogEntrySeverity.Error, $"{nameof(ProcessPackageResponse)}: Failure, response: {response}");
                    // Matches the text case-insensitively anywhere in Message. The key is cleared
                    // before ApiKeyError fires, so handlers see IsAuthorized false and later
                    // SendGazeData calls stop sending.
                    if (response.Message != null && response.Message.Contains("invalid key", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ApiKey = null;
                        OnApiKeyError();
                    }
                    break;
            }
        }

        private void GazePointDataStreamOnNext(object sender, StreamData<GazePointData> streamData)
        {
            // Points are dropped, not queued, while unauthorized or while the screen bounds are
            // unknown, invalid or empty.
            if (!IsAuthorized || _screenBoundsObserver.CurrentValue == null || !_screenBoundsObserver.CurrentValue.IsValid)
                return;

            var screenBounds = _screenBoundsObserver.CurrentValue.Value;

            if (screenBounds.Width <= 0 || screenBounds.Height <= 0)
                return;

            // Adding the latency shifts the stamp onto the server's clock.
            var timestamp = DateTimeOffset.UtcNow + _latencyProvider.CurrentLatency;
            // Example: bounds X 1920 and width 1920 with gaze X 2880 give (2880 - 1920) / 1920 =
            // 0.5; the third entry is Unix time in milliseconds.
            var normalizedPoint = new List<object>
            {
                (float) ((streamData.Data.X - screenBounds.X) / screenBounds.Width),
                (float) ((streamData.Data.Y - screenBounds.Y) / screenBounds.Height),
                timestamp.ToUnixTimeMilliseconds()
            };

            _gazePoints.Enqueue(normalizedPoint);
        }

        private void OnAuthSuccess(string key, string channelName)
            => AuthSuccess?.Invoke(this, new AuthSuccessEventArgs(key, channelName));

        private void OnAuthFailure(string message)
            => AuthFailure?.Invoke(this, new AuthFailedEventArgs(message));

        private void OnApiKeyError()
            => ApiKeyError?.Invoke(this, EventArgs.Empty);

        private void OnStreamLiveStatusUpdate(bool isLive)
            => StreamLiveStatusUpdate?.Invoke(this, new StreamLiveStatusUpdateEventArgs(isLive));

        #endregion
    }
}
