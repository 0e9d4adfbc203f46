// Stand-in for CefSharp and CefSharp.Wpf, the embedded Chromium browser: a plain stand-in with the
// types that the project names. No browser engine runs, so no page loads and no request handler is
// called.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp
{
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IRequest
    {
        ulong Identifier { get; }
        string Url { get; }
    }

    public interface IResponse
    {
    }

    public interface ISslInfo
    {
    }

    public interface IRequestCallback : IDisposable
    {
    }

    public interface IAuthCallback : IDisposable
    {
    }

    public interface ISelectClientCertificateCallback : IDisposable
    {
    }

    public class Cookie
    {
    }

    public enum WindowOpenDisposition { Unknown, CurrentTab, NewForegroundTab, NewBackgroundTab, NewPopup, NewWindow }

    public enum CefErrorCode { None, Failed, Aborted, CertAuthorityInvalid }

    public enum CefTerminationStatus { AbnormalTermination, ProcessWasKilled, ProcessCrashed }

    public enum CefReturnValue { Cancel, Continue, ContinueAsync }

    public enum UrlRequestStatus { Unknown, Success, IoPending, Canceled, Failed }

    public enum FilterStatus { NeedMoreData, Done, Error }

    public enum LogSeverity { Default, Verbose, Info, Warning, Error, Disable }

    public interface IResponseFilter : IDisposable
    {
        bool InitFilter();
        FilterStatus Filter(Stream dataIn, out long dataInRead, Stream dataOut, out long dataOutWritten);
    }

    public interface IRequestHandler
    {
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
        bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);
        bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback);
        void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath);
        CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);
        bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
        bool OnSelectClientCertificate(IWebBrowser browserControl, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback);
        void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status);
        bool CanGetCookies(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request);
        bool CanSetCookie(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, Cookie cookie);
        bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback);
        void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl);
        bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url);
        void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser);
        bool OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response);
        IResponseFilter GetResourceResponseFilter(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response);
        void OnResourceLoadComplete(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength);
    }

    public abstract class AbstractCefSettings
    {
        public LogSeverity LogSeverity { get; set; }
        public string LogFile { get; set; }
    }

    public static class CefSharpSettings
    {
        public static bool ShutdownOnExit { get; set; } = true;
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Ignores the settings and starts nothing; only the flag changes. CefSharp starts the
        /// Chromium runtime here.
        /// </summary>
        public static bool Initialize(AbstractCefSettings settings) => IsInitialized = true;

        /// <summary>
        /// Only clears the flag, so this stub can be initialized again afterwards. CEF can be
        /// initialized only once per process.
        /// </summary>
        public static void Shutdown() => IsInitialized = false;
    }
}

namespace CefSharp.Wpf
{
    public class CefSettings : AbstractCefSettings
    {
        /// <summary>No renderer runs here, so there is nothing to tune.</summary>
        public void SetOffScreenRenderingBestPerformanceArgs()
        {
        }
    }

    /// <summary>
    /// Shows the address it would load in place of the page.
    /// </summary>
    public class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).Content = e.NewValue));

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public IRequestHandler RequestHandler { get; set; }
    }
}
