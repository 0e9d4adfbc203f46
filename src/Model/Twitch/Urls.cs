using System;

namespace SoldaFen.Model.Twitch
{
    /// <summary>
    /// The backend's host and the Twitch client id are placeholders of this build.
    /// </summary>
    public static class Urls
    {
        public static readonly Uri BackendBaseUrl = new Uri("https://backend.example/");

        /// <summary>
        /// Twitch's sign-in redirects here; the sign-in browser captures this reply.
        /// </summary>
        public static readonly Uri BackendAuthUrl = new Uri(BackendBaseUrl, "/auth");

        public static readonly string TwitchAuthUrl =
            "https://id.twitch.tv/oauth2/authorize?response_type=code&client_id=YOUR_CLIENT_ID&scope=user_read&redirect_uri="
            + Uri.EscapeDataString(BackendAuthUrl.ToString());

        /// <summary>
        /// A channel's page is this address followed by the channel name.
        /// </summary>
        public const string TwitchBaseUrl = "https://www.twitch.tv/";
    }
}
