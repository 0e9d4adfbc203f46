/*
 * Keeps the view's picture of the Twitch link: connection flag, channel name, live label and error
 * text, each raising a property-change notice when set. The constructor subscribes to six client
 * events and seeds state from the client's current authorization or from a saved key. Closing the
 * screen removes the same six handlers. Login opens a dialog built by the injected factory and
 * logout is handed to the client; the outcome comes back through the event handlers, which write
 * it into these properties, the saved key and usage statistics.
 */
using System;
using System.Threading.Tasks;
using Tobii.Gaming.Common.Net.Abstractions;
using Tobii.Gaming.Common.Net.Extensions;
using SoldaFen.Model;
using SoldaFen.Model.Twitch;
using SoldaFen.Properties;
using Tobii.Statistics;

namespace SoldaFen.ViewModels
{
    /// <summary>
    /// Only a real close removes the client subscriptions, so the client keeps calling into this
    /// instance until then.
    /// </summary>
    public sealed class TwitchConnectionViewModel : Caliburn.Micro.Screen
    {
        private readonly TwitchExtensionClient _client;
        private readonly GeneralSettings _generalSettings;
        private readonly Func<Caliburn.Micro.IScreen> _createTwitchLoginViewModel;
        private readonly Caliburn.Micro.IWindowManager _windowManager;
        private readonly ILogger _logger;
        private readonly IUsageStatistics _statistics;

        public TwitchConnectionViewModel(
            TwitchExtensionClient client,
            GeneralSettings generalSettings,
            Func<Caliburn.Micro.IScreen> createTwitchLoginViewModel,
            Caliburn.Micro.IWindowManager windowManager,
            ILogger logger,
            IUsageStatistics statistics)
        {
            _client = client;
            _generalSettings = generalSettings;

            // Each handler attached here has a matching removal in OnDeactivateAsync; a new
            // subscription needs one there too.
            _client.AuthSuccess += OnTwitchAuthSuccess;
            _client.AuthFailure += OnTwitchAuthFailure;
            _client.ApiKeyError += OnTwitchApiKeyError;
            _client.LoggedOut += OnTwitchLoggedOut;
            _client.LogoutFailed += OnTwitchLogoutFailed;
            _client.StreamLiveStatusUpdate += OnStreamLiveStatusUpdate;

            _createTwitchLoginViewModel = createTwitchLoginViewModel;
            _windowManager = windowManager;
            _logger = logger;
            _statistics = statistics;

            // An authorized client takes precedence and shows its channel as connected. Otherwise
            // a non-empty saved key shows the validation-failed text. With no saved key all four
            // properties keep their defaults: false and null.
            if (_client.IsAuthorized)
            {
                TwitchChannelName = _client.ChannelName;
                IsTwitchConnected = true;
            }
            else if (_generalSettings.TwitchApiKey.IsNotNullAndNotEmpty())
            {
                TwitchErrorText = Resources.TwitchKeyValidationFailed;
            }
        }

        private bool _isTwitchConnected;
        private string _twitchErrorText;
        private string _twitchChannelName;
        private string _twitchChannelLiveTag;

        /// <summary>
        /// Called when deactivating.
        /// </summary>
        /// <param name="close">Indicates whether or not this instance is being closed.</param>
        protected override Task OnDeactivateAsync(bool close, System.Threading.CancellationToken cancellationToken)
        {
            // A plain deactivation keeps the handlers, so the properties stay current if the
            // screen is activated again.
            if (close)
            {
                _client.AuthSuccess -= OnTwitchAuthSuccess;
                _client.AuthFailure -= OnTwitchAuthFailure;
                _client.ApiKeyError -= OnTwitchApiKeyError;
                _client.LoggedOut -= OnTwitchLoggedOut;
                _client.LogoutFailed -= OnTwitchLogoutFailed;
                _client.StreamLiveStatusUpdate -= OnStreamLiveStatusUpdate;
            }
            return Task.CompletedTask;
        }

        public bool IsTwitchConnected
        {
            get { return _isTwitchConnected; }
            set
            {
                _isTwitchConnected = value;
                NotifyOfPropertyChange();
            }
        }

        public string TwitchErrorText
        {
            get { return _twitchErrorText; }
            set
            {
                _twitchErrorText = value;
                NotifyOfPropertyChange();
                // HasTwitchErrorText is derived from this value, so it is announced here as well;
                // otherwise the view would not refresh it.
                NotifyOfPropertyChange(nameof(HasTwitchErrorText));
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only text all count as no error, which is why the handlers
        /// clear it with string.Empty.
        /// </summary>
        public bool HasTwitchErrorText => !string.IsNullOrWhiteSpace(TwitchErrorText);

        public string TwitchChannelName
        {
            get { return _twitchChannelName; }
            set
            {
                _twitchChannelName = value;
                NotifyOfPropertyChange();
            }
        }

        public string TwitchChannelLiveTag
        {
            get { return _twitchChannelLiveTag; }
            set
            {
                _twitchChannelLiveTag = value;
                NotifyOfPropertyChange();
            }
        }

        public void TwitchLoginButton()
        {
            _logger.Write(LogEntrySeverity.Information, "Showing login window...");

            // Window options go in as a dynamic bag whose member names the window manager applies
            // to the new window: borderless, transparent, resizable by grip, sized manually to 550
            // by 820 and placed manually.
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStyle = System.Windows.WindowStyle.None;
            settings.AllowsTransparency = true;
            settings.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            settings.SizeToContent = System.Windows.SizeToContent.Manual;
            settings.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            settings.Width = 550;
            settings.Height = 820;

            // A fresh login screen is created on each click. Its result is not read here; success
            // or failure arrives through the client's auth events.
            var viewModel = _createTwitchLoginViewModel();
            _windowManager.ShowDialog(viewModel, settings: settings);
        }

        public Task TwitchLogoutButton()
        {
            _logger.Write(LogEntrySeverity.Information, "Logout...");

            // The caller gets the client's task, but the view state changes only in the LoggedOut
            // or LogoutFailed handlers.
            return _client.Logout();
        }

        public void OpenTwitchChannelPage()
        {
            _statistics.RecordEvent("twitch.channel_page.open", "");
            // The channel name is appended to the base URL; with a null or empty name the base URL
            // alone is opened.
            System.Diagnostics.Process.Start(Urls.TwitchBaseUrl + TwitchChannelName);
        }

        private void OnTwitchApiKeyError(object sender, EventArgs eventArgs)
        {
            _logger.Write(LogEntrySeverity.Error, "Twitch Extension API error: Key is invalid");
            // An invalid key clears the connected flag but leaves the channel name and the saved
            // key as they are.
            IsTwitchConnected = false;
            TwitchErrorText = Resources.TwitchAuthorizationFailed;
        }

        private void OnTwitchAuthSuccess(object sender, AuthSuccessEventArgs authSuccessEventArgs)
        {
            _logger.Write(LogEntrySeverity.Information, "Twitch key is loaded");
            _logger.Write(LogEntrySeverity.Information, "Twitch channel name: " + authSuccessEventArgs.ChannelName);
            // On success the earlier error is cleared and the returned key is stored in the
            // settings, where the constructor's key check reads it.
            TwitchErrorText = string.Empty;
            _generalSettings.TwitchApiKey = authSuccessEventArgs.Key;
            TwitchChannelName = authSuccessEventArgs.ChannelName;

            _statistics.RecordEvent("twitch.login", "success");

            IsTwitchConnected = true;
        }

        private void OnTwitchAuthFailure(object sender, AuthFailedEventArgs e)
        {
            _logger.Write(LogEntrySeverity.Error, "Twitch Extension auth failure");
            // Only this exact message selects the account-requirements text; any other message,
            // including null, gets the generic failure text. The connected flag is left unchanged.
            TwitchErrorText = (e.Message == "user not allowed to broadcast")
                ? Resources.TwitchAccountRequirementsNotMet
                : Resources.TwitchAuthorizationFailed;
            _statistics.RecordEvent("twitch.login", "failed");
        }

        private void OnTwitchLoggedOut(object sender, EventArgs e)
        {
            // Logout clears the flag, the error, the saved key and the channel name; the live
            // label changes only through the status event.
            IsTwitchConnected = false;
            TwitchErrorText = string.Empty;
            _generalSettings.TwitchApiKey = string.Empty;
            TwitchChannelName = string.Empty;
            _statistics.RecordEvent("twitch.logout", "success");
        }

        private void OnTwitchLogoutFailed(object sender, EventArgs e)
        {
            // A failed logout only shows the error; the connection flag and the saved key stay as
            // they were.
            TwitchErrorText = Resources.TwitchLogoutFailure;
            _statistics.RecordEvent("twitch.logout", "failed");
        }

        private void OnStreamLiveStatusUpdate(object sender, StreamLiveStatusUpdateEventArgs eventArgs)
        {
            // Off air maps to an empty string rather than null.
            TwitchChannelLiveTag = eventArgs.IsLive
                ? Resources.TwitchStreamLiveLabel
                : string.Empty;
        }
    }
}
