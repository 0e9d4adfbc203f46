/*
 * Event payloads: AuthSuccessEventArgs carries key and channel after a 200 auth reply,
 * ResponseEventArgs carries a response body raised by TwitchRequestHandler, and
 * StreamLiveStatusUpdateEventArgs carries the Live flag from a package reply.
 */
using System;

namespace SoldaFen.Model.Twitch
{
    public class AuthSuccessEventArgs : EventArgs
    {
        #region Public Properties

        public string Key { get; }
        public string ChannelName { get; }

        #endregion

        #region Public Constructors

        public AuthSuccessEventArgs(string key, string channelName)
        {
            Key = key;
            ChannelName = channelName;
        }

        #endregion
    }

    public class ResponseEventArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Body text decoded from UTF-8, not yet parsed as JSON.
        /// </summary>
        public string Response { get; }

        #endregion

        #region Public Constructors

        public ResponseEventArgs(string response)
        {
            Response = response;
        }

        #endregion
    }

    public class StreamLiveStatusUpdateEventArgs : EventArgs
    {
        #region Public Properties

        public bool IsLive { get; }

        #endregion

        #region Public Constructors

        public StreamLiveStatusUpdateEventArgs(bool isLive)
        {
            IsLive = isLive;
        }

        #endregion
    }
}
