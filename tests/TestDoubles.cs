/*
 * Holds the fakes shared by the tests. They record usage events, quit calls, dialogs and log lines
 * as plain values, so tests compare them directly. There is also a local HTTP backend, a
 * reflection helper for EntryPoint's private static methods, and a factory for fresh temp folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using SoldaFen.Abstractions;
using SoldaFen.Model.Twitch;
using Tobii.Gaming.Common.Net.Abstractions;
using Tobii.Statistics;

namespace SoldaFen.Tests
{
    internal sealed class FakeStatistics : IUsageStatistics
    {
        public List<string> Events { get; } = new List<string>();

        /// <summary>
        /// Each event is stored as name=value. A null value interpolates as empty, which gives
        /// entries like home.show=.
        /// </summary>
        public void RecordEvent(string name, object value) => Events.Add($"{name}={value}");
    }

    internal sealed class FakeApplication : IApplication
    {
        public string Name => "SoldaFen";
        public string Version => "1.0.0";
        public int QuitCount { get; private set; }

        public void Hide() { }
        /// <summary>
        /// Counts the calls instead of exiting, so tests can assert Quit happened.
        /// </summary>
        public void Quit() => QuitCount++;
    }

    internal sealed class FakeWindowManager : IWindowManager
    {
        public List<object> Dialogs { get; } = new List<object>();

        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) { }

        /// <summary>
        /// Records each dialog's model and reports it as accepted.
        /// </summary>
        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Dialogs.Add(rootModel);
            return true;
        }
    }

    internal sealed class ListLogger : ILogger
    {
        public List<string> Entries { get; } = new List<string>();

        public void Write(LogEntrySeverity logEntrySeverity, string message) => Entries.Add($"{logEntrySeverity}: {message}");

        /// <summary>
        /// The exception is dropped; both overloads store the severity then the message, which
        /// tests match with StartsWith.
        /// </summary>
        public void Write(LogEntrySeverity logEntrySeverity, Exception exception, string message) => Entries.Add($"{logEntrySeverity}: {message}");
    }

    /// <summary>
    /// A backend on 127.0.0.1 that answers each request with the given status and body.
    /// </summary>
    internal sealed class TestBackend : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public TestBackend(Func<HttpListenerRequest, (int Status, string Body)> respond)
        {
            // Binding port 0 makes the OS choose a free loopback port, which is read and then
            // released for HttpListener to bind.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            var port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();

            BaseAddress = new Uri($"http://127.0.0.1:{port}/");
            // BaseAddress ends with a slash, which HttpListener requires of prefixes.
            _listener.Prefixes.Add(BaseAddress.ToString());
            _listener.Start();
            // A background loop serves requests one at a time while the listener is listening,
            // answering each with what respond returns.
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    var (status, body) = respond(context.Request);
                    // The status is set before the body is written, because headers are sent with
                    // the first write.
                    context.Response.StatusCode = status;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public Uri BaseAddress { get; }

        /// <summary>
        /// The client's BaseAddress points at this listener, so BackendClient's relative requests
        /// reach respond.
        /// </summary>
        public BackendClient CreateClient(ILogger logger) => new BackendClient(new HttpClient { BaseAddress = BaseAddress }, logger);

        public void Dispose() => _listener.Close();
    }

    internal static class EntryPointMethods
    {
        /// <summary>
        /// One of EntryPoint's private static methods, which the tests call as Main does.
        /// </summary>
        public static MethodInfo Get(string name) => typeof(EntryPoint).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
    }

    internal static class TempFolder
    {
        public static string Create()
        {
            // GUID format N gives 32 hex digits without hyphens; each call makes a new folder, so
            // tests never share files.
            var path = Path.Combine(Path.GetTempPath(), "SoldaFen.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
