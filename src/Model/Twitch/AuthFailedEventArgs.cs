/*
 * Carries the server's message from a failed auth reply, raised by TwitchExtensionClient when the
 * reply status is anything but 200.
 */
using System;

namespace SoldaFen.Model.Twitch
{
    public class AuthFailedEventArgs : EventArgs
    {
        #region Public Properties

        public string Message { get; }

        #endregion

        #region Public Constructors

        public AuthFailedEventArgs(string message)
        {
            Message = message;
        }

        #endregion
    }
}
