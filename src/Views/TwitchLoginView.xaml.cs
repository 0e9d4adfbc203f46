using System.Windows;
using System.Windows.Controls;
using SoldaFen.Model.Twitch;
using SoldaFen.ViewModels;

namespace SoldaFen.Views
{
    /// <summary>
    /// Joins the sign-in browser to the Twitch client: the backend's auth reply that the browser
    /// captures is handed to the client, and the window closes.
    /// </summary>
    public partial class TwitchLoginView : UserControl
    {
        public TwitchLoginView()
        {
            InitializeComponent();
            var requestHandler = new TwitchRequestHandler();
            requestHandler.AuthUrlResponse += OnAuthUrlResponse;
            Browser.RequestHandler = requestHandler;
        }

        /// <summary>
        /// The browser raises this on one of its own threads.
        /// </summary>
        private void OnAuthUrlResponse(object sender, ResponseEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                ((TwitchLoginViewModel)DataContext).Model.ProcessAuthUrlResponse(e.Response);
                Window.GetWindow(this)?.Close();
            });
        }
    }
}
