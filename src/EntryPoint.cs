/*
 * Program start-up and shutdown for a desktop app. It sets up file logging, handles installer
 * events and allows only one running instance. It then checks for updates in the background and
 * builds settings, a browser engine, an interaction host, worker threads and view-model factories,
 * then runs the UI until exit. The two settings objects are shared by reference among the overlay
 * process, the streaming client and the view models, so a change made in one place is seen by all.
 * Nested using blocks tear the pieces down in reverse order. On a clean exit settings are saved
 * and statistics uploaded; on an exception, crash copies of the settings are written instead.
 */
using Caliburn.Micro;
using CefSharp;
using CefSharp.Wpf;
using Serilog;
using Splat;
using Squirrel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Resources;
using SoldaFen.Model;
using SoldaFen.Model.Hotkeys;
using SoldaFen.Model.Overlay;
using SoldaFen.Model.Twitch;
using SoldaFen.Updates;
using SoldaFen.ViewModels;
using Tobii.Gaming.Common.Net;
using Tobii.Gaming.Common.Net.Abstractions;
using Tobii.Gaming.Common.Net.Extensions;
using Tobii.Gaming.Common.Net.IpcEvents;
using Tobii.Gaming.Common.Net.Presentation;
using Tobii.Gaming.Common.Net.Presentation.Framework;
using Tobii.Interaction;
using Tobii.Statistics;
using ILogger = Tobii.Gaming.Common.Net.Abstractions.ILogger;

namespace SoldaFen
{
    /// <summary>
    /// Holds the Main method and the static helpers it calls once each during start-up.
    /// </summary>
    public static class EntryPoint
    {
        /// <summary>
        /// WPF needs its UI thread to be single-threaded apartment, and Main's thread becomes that
        /// UI thread.
        /// </summary>
        [STAThread]
        [LoaderOptimization(LoaderOptimization.MultiDomainHost)]
        public static void Main(string[] commandLineArguments)
        {
            // This last-resort catch also covers failures before the logger exists, such as
            // building the log path or creating the log directory.
            try
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                // The log root is LocalApplicationData, then the company name, then the product
                // name from the entry assembly's version resource. The Settings folder is also
                // created under this root.
                var logsRootDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileVersionInfo.CompanyName, fileVersionInfo.ProductName);
                var logsDirectoryPath = Path.Combine(logsRootDirectory, "Logs");

                // Disposing the Serilog logger flushes its file sink, which happens after the
                // finally below has written "Application exit."
                using (var serilogger = CreateSerilogger(logsDirectoryPath, fileVersionInfo.ProductName))
                {
                    var logger = new Logger(serilogger);

                    try
                    {
                        // This GUID names both the show event and the mutex, so launches of the
                        // same assembly find each other.
                        var assemblyGuid = Assembly.GetEntryAssembly().GetAssemblyGuid();
                        logger.Write(LogEntrySeverity.Information, $"Application start. GUID: {assemblyGuid}; Commandline arguments: [{string.Join(", ", commandLineArguments)}]");

                        // Components that resolve Splat.ILogger from the locator write into the
                        // same log as the rest of the app.
                        Locator.CurrentMutable.RegisterConstant(new SplatLogAdapter(logger), typeof(Splat.ILogger));

                        var updateManagerFactory = new UpdateManagerFactory((UpdateUriString)GetSquirrelUpdateUri(commandLineArguments));
                        var squirrelEventHandler = new SquirrelEventHandler(updateManagerFactory);
                        // This runs before the single-instance check, so it happens on every
                        // launch, including a second instance that is about to quit.
                        squirrelEventHandler.HandleInstallerEvents();

                        using (var showApplicationEvent = new ShowApplicationEvent(assemblyGuid))
                        using (var singleInstanceApplicationMutex = new SingleInstanceApplicationMutex(assemblyGuid))
                        {
                            // A second launch signals the running instance through the shared
                            // event so that instance shows its window. It then returns, and the
                            // usings release its own event and mutex handles.
                            if (!singleInstanceApplicationMutex.IsFirstInstance)
                            {
                                logger.Write(LogEntrySeverity.Error, $"Single instance application mutex for {assemblyGuid} already owned.");
                                showApplicationEvent.Set();
                                return;
                            }

                            // The update task and RootViewModel share this aggregator; the task
                            // waits until a handler for its message is subscribed.
                            var eventAggregator = new EventAggregator();
                            // The update check is not awaited, so start-up continues at once. Its
                            // exceptions are caught and logged inside TryUpdateSquirrelApp.
                            Task.Run(async () =>
                            {
                                await TryUpdateSquirrelApp(updateManagerFactory, logger, eventAggregator);
                            });

                            using (var statistics = new UsageStatistics("SoldaFen", fileVersionInfo.FileVersion, true))
                            {
                                Func<IScreen> homeViewModelFactory = () => new HomeViewModel(statistics);

                                // The 10-second timeout bounds each backend request. The client is
                                // disposed only after the UI loop has ended.
                                using (var backendHttpClient = new HttpClient { BaseAddress = Urls.BackendBaseUrl, Timeout = TimeSpan.FromSeconds(10) })
                                {
                                    var backendClient = new BackendClient(backendHttpClient, logger);
                                    var latencyProvider = new LatencyProvider(backendClient);

                                    var filePersister = new FilePersister(Path.Combine(logsRootDirectory, "Settings"), new FileSerializer());
                                    // A missing file (a null load) or a failed load both fall back
                                    // to the Default instance.
                                    var generalSettings = LoadSettingsOrDefaults(filePersister, "generalSettings", GeneralSettings.Default, logger);
                                    var visualizationSettings = LoadSettingsOrDefaults(filePersister, "visualizationSettings", VisualizationSettings.Default, logger);

                                    // The postfix lets one action write either the normal files
                                    // (empty postfix) or crash copies, named with a UTC timestamp
                                    // in yyyy-MM-ddTHH-mm-ss form. That form uses no colons, which
                                    // Windows file names cannot contain.
                                    Action<string> saveSettings = fileNamePostFix =>
                                    {
                                        filePersister.Save(generalSettings, $"generalSettings{fileNamePostFix}");
                                        filePersister.Save(visualizationSettings, $"visualizationSettings{fileNamePostFix}");
                                    };

                                    // Wait() keeps the loop body from returning until the latency
                                    // calculation completes.
                                    Action calculateLatency = () => latencyProvider.CalculateLatency().Wait();

                                    // The hotkey flips Enabled on the shared settings object, so
                                    // every holder of generalSettings sees the new value.
                                    Action toggleGhostEnabled = () => generalSettings.Enabled = !generalSettings.Enabled;

                                    Func<bool, IScreen> visualizationSettingsViewModelFactory = autoPreview => new VisualizationSettingsViewModel(visualizationSettings, autoPreview, statistics);
                                    Func<IScreen> burnInSetupViewModelFactory = () => new BurnInSetupViewModel(generalSettings, visualizationSettingsViewModelFactory, statistics);

                                    try
                                    {
                                        // The browser engine's log goes into the same Logs folder
                                        // as the application log.
                                        var cefSettings = new CefSettings
                                        {
                                            LogSeverity = LogSeverity.Default,
                                            LogFile = Path.Combine(logsDirectoryPath, "cefdebug.log")
                                        };
                                        cefSettings.SetOffScreenRenderingBestPerformanceArgs();

                                        // The browser engine and interaction host stay alive for
                                        // the whole UI session and are disposed only after the
                                        // streaming client's finally has run.
                                        using (new Cef(cefSettings))
                                        using (var interactionHost = CreateInteractionHost())
                                        {
                                            var twitchExtensionClient = new TwitchExtensionClient(backendClient, logger, latencyProvider, interactionHost, visualizationSettings, generalSettings);

                                            try
                                            {
                                                var viewModelShower = new ViewModelShower(new WindowManager(), CreateWindowSettings(), CreateUserMessageDialogWindowSettings());

                                                var ghostApplication = new GhostApplication(fileVersionInfo.ProductName, fileVersionInfo.FileVersion, statistics);
                                                // When the show event is signalled, Show is
                                                // marshalled onto the UI thread, because window
                                                // operations must run there.
                                                var showEventReaction = new EventReaction(showApplicationEvent, () => Execute.OnUIThread(ghostApplication.Show), TimeSpan.FromMilliseconds(1000));

                                                // Only ShowWindowThread is started in this method.
                                                // The gaze-stream thread, with its subscribe, send
                                                // and unsubscribe delegates, and the 5-second
                                                // latency thread are handed to TwitchSession
                                                // instead. On exit, disposal runs in reverse:
                                                // hotkey, session, latency thread, stream thread,
                                                // overlay, show thread.
                                                using (var showWindowThread = new LoopThread("ShowWindowThread", TimeSpan.Zero, showEventReaction.React, logger, true))
                                                using (var overlayProcess = new OverlayProcess(logger, visualizationSettings, generalSettings))
                                                using (var twitchExtensionClientThread = new LoopThread("TwitchExtensionClientThread", TimeSpan.Zero, twitchExtensionClient.SubscribeToGazeStream, () => twitchExtensionClient.SendGazeData().Wait(), twitchExtensionClient.UnsubscribeFromGazeStream, logger, false))
                                                using (var latencyCalculatorThread = new LoopThread("LatencyCalculatorThread", TimeSpan.FromSeconds(5), calculateLatency, logger, false))
                                                using (var twitchSession = new TwitchSession(twitchExtensionClient, generalSettings, logger, statistics, twitchExtensionClientThread, latencyCalculatorThread))
                                                using (var toggleEnabledHotkey = new GlobalHotkey(toggleGhostEnabled))
                                                {
                                                    // These are local functions, so they can refer to
                                                    // each other regardless of order; for example, the
                                                    // settings factory uses the setup and connection
                                                    // factories declared after it. Each call builds a
                                                    // fresh view model.
                                                    IScreen toggleViewModel() => new ToggleViewModel(generalSettings, statistics, toggleEnabledHotkey);
                                                    IScreen settingsViewModelFactory() => new SettingsViewModel(generalSettings, twitchSetupViewModelFactory, burnInSetupViewModelFactory, twitchConnectionViewModelFactory, toggleViewModel, visualizationSettingsViewModelFactory, statistics);
                                                    IScreen termsOfUseViewModelFactory() => new TermsOfUseViewModel(ghostApplication, agreement => new AgreementViewModel(agreement));
                                                    IScreen twitchLoginViewModelFactory() => new TwitchLoginViewModel(twitchExtensionClient);
                                                    IScreen twitchConnectionViewModelFactory() => new TwitchConnectionViewModel(twitchExtensionClient, generalSettings, twitchLoginViewModelFactory, viewModelShower, logger, statistics);
                                                    IScreen twitchSetupViewModelFactory(bool isSyncOnly) => new TwitchSetupViewModel(generalSettings, isSyncOnly, twitchConnectionViewModelFactory, visualizationSettingsViewModelFactory, statistics);
                                                    IScreen rootViewModelFactory() => new RootViewModel(generalSettings, ghostApplication, termsOfUseViewModelFactory, homeViewModelFactory, settingsViewModelFactory, eventAggregator, viewModelShower, statistics, toggleEnabledHotkey);

                                                    // The overlay process is started before the UI is
                                                    // built and stopped after Run.
                                                    overlayProcess.Start();

                                                    var initialScreen = rootViewModelFactory();
                                                    var caliburnUserInterface = new CaliburnMicroUserInterface(viewModelShower, initialScreen);
                                                    caliburnUserInterface.Start();

                                                    // The show-request thread starts only once the UI
                                                    // exists, just before control enters Run.
                                                    showWindowThread.Start();

                                                    // Control stays here while the application runs;
                                                    // overlayProcess.Stop follows once Run returns.
                                                    ghostApplication.Run();

                                                    overlayProcess.Stop();
                                                }
                                            }
                                            finally
                                            {
                                                // This runs even when the UI throws, so the client
                                                // is disposed before the interaction host and
                                                // browser engine it depends on.
                                                twitchExtensionClient?.Dispose();
                                            }
                                        }

                                        // Settings are saved and statistics uploaded only when
                                        // nothing above threw.
                                        saveSettings("");
                                        statistics.Upload();
                                    }
                                    catch
                                    {
                                        // The crash copies keep the settings in use at the time of
                                        // the failure. The rethrow reaches the "Critical error"
                                        // log and then the message box.
                                        saveSettings($"_crash_dump@{DateTime.UtcNow:yyyy-MM-ddTHH-mm-ss}");
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // After logging, the rethrow carries the exception to the outer catch for
                        // the message box, while the finally still records the exit.
                        logger.Write(LogEntrySeverity.Error, e, "Critical error.");
                        throw;
                    }
                    finally
                    {
                        logger.Write(LogEntrySeverity.Information, "Application exit.");
                    }
                }
            }
            catch (Exception e)
            {
                // This is reached for any failure, including ones raised before the logger
                // existed.
                MessageBox.Show(e.ToString(), "Critical error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Settings are loaded by instance name; a null result or any exception yields
        /// defaultSettings, and only the exception case logs a warning.
        /// </summary>
        private static T LoadSettingsOrDefaults<T>(IPersister filePersister, string instanceName, T defaultSettings, ILogger logger)
            where T : class
        {
            try
            {
                return filePersister.Load<T>(instanceName) ?? defaultSettings;
            }
            catch (Exception e)
            {
                logger.Write(LogEntrySeverity.Warning, e, "Exception loading settings, reverting to defaults.");
                return defaultSettings;
            }
        }

        /// <summary>
        /// Returns the value of the first argument of the form updateUri=value, matching the key
        /// case-sensitively. Because the split is on every '=', an argument such as updateUri=a=b
        /// splits into three parts and is skipped. With no match, the built-in default is returned.
        /// </summary>
        private static string GetSquirrelUpdateUri(IEnumerable<string> commandLineArguments)
        {
            const string DefaultSquirrelUpdateUri = "https://updates.example/Ghost/updates/";

            foreach (string commandLineArgument in commandLineArguments)
            {
                var keyValuePair = commandLineArgument.Split('=');
                if (keyValuePair.Length == 2 && keyValuePair[0] == "updateUri")
                {
                    return keyValuePair[1];
                }
            }

            return DefaultSquirrelUpdateUri;
        }

        /// <summary>
        /// The update manager is disposed as soon as UpdateApp finishes. If a release was applied,
        /// the method polls once a second until something subscribes to NewVersionInstalledMessage,
        /// then publishes it on the UI thread with the new version. All errors are logged as
        /// warnings and not rethrown, because nothing awaits this task.
        /// </summary>
        private static async Task TryUpdateSquirrelApp(IUpdateManagerFactory updateManagerFactory, ILogger logger, IEventAggregator eventAggregator)
        {
            try
            {
                Squirrel.ReleaseEntry releaseEntry;

                using (var updateManager = updateManagerFactory.CreateUpdateManager())
                {
                    releaseEntry = await updateManager.UpdateApp();
                }

                if (releaseEntry.IsNotNull())
                {
                    while (!eventAggregator.HandlerExistsFor(typeof(NewVersionInstalledMessage)))
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));
                    }

                    await eventAggregator.PublishOnUIThreadAsync(new NewVersionInstalledMessage(releaseEntry.Version));
                }
            }
            catch (Exception e)
            {
                logger.Write(LogEntrySeverity.Warning, e, "Cannot update application");
            }
        }

        /// <summary>
        /// The log directory is created if it does not exist. Serilog's daily rolling inserts the
        /// date before the extension of "&lt;product&gt;-.log", giving one file per day at
        /// Information level and above.
        /// </summary>
        private static Serilog.Core.Logger CreateSerilogger(string logsDirectoryPath, string logfileNameBase)
        {
            if (!Directory.Exists(logsDirectoryPath))
            {
                Directory.CreateDirectory(logsDirectoryPath);
            }

            return new LoggerConfiguration()
                     .MinimumLevel.Information()
                     .WriteTo.File(Path.Combine(logsDirectoryPath, $"{logfileNameBase}-.log"), rollingInterval: RollingInterval.Day)
                     .CreateLogger();
        }

        private static Host CreateInteractionHost()
        {
            var host = new Host();

            var connected = new AutoResetEvent(false);
            // The handler is attached before EnableConnection, so a connection made right away is
            // not missed.
            host.Context.ConnectionStateChanged +=
                (sender, eventArgs) =>
                {
                    if (eventArgs.State == Tobii.Interaction.Client.ConnectionState.Connected)
                    {
                        connected.Set();
                    }
                };

            host.EnableConnection();
            // This waits at most two seconds for the Connected state. The result is ignored and
            // the host is returned either way, so start-up is delayed by no more than that.
            connected.WaitOne(2000);

            return host;
        }

        /// <summary>
        /// ExpandoObject implements IDictionary&lt;string, object&gt;, so each dynamic assignment
        /// becomes a key for the window manager. The main window is borderless, transparent and
        /// resizable by grip, starts at 1335×742 and has a 690×690 minimum.
        /// </summary>
        private static IDictionary<string, object> CreateWindowSettings()
        {
            dynamic windowSettings = new ExpandoObject();
            windowSettings.WindowStyle = WindowStyle.None;
            windowSettings.AllowsTransparency = true;
            windowSettings.ResizeMode = ResizeMode.CanResizeWithGrip;
            windowSettings.SizeToContent = SizeToContent.Manual;
            windowSettings.WindowStartupLocation = WindowStartupLocation.Manual;
            windowSettings.Width = 1335;
            windowSettings.Height = 742;
            windowSettings.MinWidth = 690;
            windowSettings.MinHeight = 690;

            return windowSettings;
        }

        /// <summary>
        /// The dialog uses the same borderless, transparent style at 800×700. It sets no minimum
        /// size and no startup location.
        /// </summary>
        private static IDictionary<string, object> CreateUserMessageDialogWindowSettings()
        {
            dynamic windowSettings = new ExpandoObject();
            windowSettings.WindowStyle = WindowStyle.None;
            windowSettings.AllowsTransparency = true;
            windowSettings.ResizeMode = ResizeMode.CanResizeWithGrip;
            windowSettings.SizeToContent = SizeToContent.Manual;
            windowSettings.Width = 800;
            windowSettings.Height = 700;

            return windowSettings;
        }
    }
}
