/*
 * Backs the Twitch login window: it exposes the injected extension client as Model, takes its
 * title from resources and starts BrowserAddress at the authorization URL, notifying the view
 * whenever the address changes.
 */
using Caliburn.Micro;
using SoldaFen.Model.Twitch;
using SoldaFen.Properties;

namespace SoldaFen.ViewModels
{
    public sealed class TwitchLoginViewModel : Screen
    {
        public TwitchLoginViewModel(TwitchExtensionClient twitchExtensionClient)
        {
            Model = twitchExtensionClient;
            DisplayName = Resources.TwitchLoginWindowTitle;
            BrowserAddress = Urls.TwitchAuthUrl;
        }

        public TwitchExtensionClient Model { get; }

        private string _browserAddress;
        public string BrowserAddress
        {
            get { return _browserAddress; }
            set
            {
                _browserAddress = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
