/*
 * Wraps the WPF application to show, hide and quit the main window while recording usage events.
 * _lastVisible is reset at startup and on each Show, and Hide uses it to report how long the
 * window was visible. The app exits only through an explicit Shutdown, because closing windows
 * does not end it and session ending is cancelled and replaced by its own shutdown.
 */
using System;
using System.Reflection;
using System.Windows;
using Tobii.Gaming.Common.Net.Extensions;
using SoldaFen.Abstractions;
using Tobii.Statistics;

namespace SoldaFen
{
    public class GhostApplication : Application, IApplication
    {
        private readonly IUsageStatistics _statistics;
        private DateTime _lastVisible;

        public static readonly string AssemblyLocation = Assembly.GetEntryAssembly().Location;

        public GhostApplication(string name, string version, IUsageStatistics statistics)
        {
            Name = name;
            Version = version;
            _statistics = statistics;
            _lastVisible = DateTime.UtcNow;
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        public string Name { get; set; }
        public string Version { get; }
        
        public void Show()
        {
            _statistics.RecordEvent("app.visible", "true");
            _lastVisible = DateTime.UtcNow;
            
            var mainWindow = MainWindow;
            if (mainWindow.IsNotNull())
            {
                mainWindow.Show();
                mainWindow.WindowState = WindowState.Normal;
                mainWindow.Activate();
                mainWindow.Focus();
            }
        }

        public void Hide()
        {
            // Skips the event when the window is already hidden, so repeated Hide calls report
            // once; with no main window the null result still differs from Hidden and the event is
            // recorded.
            if (MainWindow?.Visibility != Visibility.Hidden)
            {
                // Truncates to whole seconds, e.g. 90.7 seconds becomes 90.
                var durationSeconds = (int) (DateTime.UtcNow - _lastVisible).TotalSeconds;
                _statistics.RecordEvent("app.visible", new object[] { "false", durationSeconds });
            }
            MainWindow?.Hide();
        }

        public void Quit()
        {
            _statistics.RecordEvent("app.quit", "");
            Shutdown();
        }

        protected override void OnStartup(StartupEventArgs startupEventArgs)
        {
            _statistics.RecordEvent("app.start", "");
            _lastVisible = DateTime.UtcNow;
            base.OnStartup(startupEventArgs);
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            // Cancelling the session end and then calling Shutdown lets the application close
            // through its own exit path.
            e.Cancel = true;
            Shutdown();
            base.OnSessionEnding(e);
        }
    }
}
