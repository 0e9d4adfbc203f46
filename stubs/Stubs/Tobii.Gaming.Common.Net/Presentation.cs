// Stand-in for the maker's library Tobii.Gaming.Common.Net: its presentation helpers.
using System.Collections.Generic;
using Caliburn.Micro;

namespace Tobii.Gaming.Common.Net.Presentation
{
    /// <summary>
    /// Passes each call on to the window manager, with windowSettings for windows and
    /// dialogSettings for dialogs where the caller passes no settings of its own.
    /// </summary>
    public class ViewModelShower : IWindowManager
    {
        private readonly IWindowManager _windowManager;
        private readonly IDictionary<string, object> _windowSettings;
        private readonly IDictionary<string, object> _dialogSettings;

        public ViewModelShower(IWindowManager windowManager, IDictionary<string, object> windowSettings, IDictionary<string, object> dialogSettings)
        {
            _windowManager = windowManager;
            _windowSettings = windowSettings;
            _dialogSettings = dialogSettings;
        }

        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
            => _windowManager.ShowWindow(rootModel, context, settings ?? _windowSettings);

        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
            => _windowManager.ShowDialog(rootModel, context, settings ?? _dialogSettings);
    }
}

namespace Tobii.Gaming.Common.Net.Presentation.Framework
{
    public class CaliburnMicroUserInterface
    {
        private readonly IWindowManager _windowManager;
        private readonly IScreen _initialScreen;

        public CaliburnMicroUserInterface(IWindowManager windowManager, IScreen initialScreen)
        {
            _windowManager = windowManager;
            _initialScreen = initialScreen;
        }

        /// <summary>
        /// The first window that the application creates becomes its main window.
        /// </summary>
        public void Start()
        {
            PlatformProvider.Current = new XamlPlatformProvider();
            _windowManager.ShowWindow(_initialScreen);
        }
    }
}
