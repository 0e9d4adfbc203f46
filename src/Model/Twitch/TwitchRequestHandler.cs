/*
 * CefSharp request handler for the embedded browser. It keeps mostly default browsing but captures
 * every response body through a MemoryStreamResponseFilter keyed by request identifier. When a
 * load completes at the backend auth URL's host and path, the captured body is decoded as UTF-8
 * and raised as AuthUrlResponse, and every completed request's filter entry is then dropped.
 * New-tab navigations, certificate errors, credential prompts, quota requests and external
 * protocols are declined.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CefSharp;

namespace SoldaFen.Model.Twitch
{
    public class TwitchRequestHandler : IRequestHandler
    {
        /// <summary>
        /// Filled by GetResourceResponseFilter and emptied per request by OnResourceLoadComplete;
        /// both must see the same request.Identifier.
        /// </summary>
        private readonly Dictionary<ulong, MemoryStreamResponseFilter> _responseDictionary =
            new Dictionary<ulong, MemoryStreamResponseFilter>();

        #region Events

        public event EventHandler<ResponseEventArgs> AuthUrlResponse;

        #endregion

        #region Public Methods

        public bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            IRequest request, bool userGesture, bool isRedirect)
        {
            // false lets the navigation proceed.
            return false;
        }

        public bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame,
            string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            // true cancels the navigation requested for a new tab or window.
            return true;
        }

        public bool OnCertificateError(IWebBrowser browserControl, IBrowser browser,
            CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            // The callback is disposed unused, and false cancels the request that hit the
            // certificate error.
            callback.Dispose();
            return false;
        }

        public void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath)
        {
        }

        public CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame,
            IRequest request, IRequestCallback callback)
        {
            return CefReturnValue.Continue;
        }

        public bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame,
            bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            // No credentials are supplied; false cancels the request.
            callback.Dispose();
            return false;
        }

        public bool OnSelectClientCertificate(IWebBrowser browserControl, IBrowser browser, bool isProxy,
            string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
        {
            // No certificate is chosen here; false leaves the choice to CEF's default handling.
            callback.Dispose();
            return false;
        }

        public void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser,
            CefTerminationStatus status)
        {
        }

        public bool CanGetCookies(IWebBrowser browserControl, IBrowser browser, IFrame frame,
            IRequest request)
        {
            // Cookies are read and written normally.
            return true;
        }

        public bool CanSetCookie(IWebBrowser browserControl, IBrowser browser, IFrame frame,
            IRequest request, Cookie cookie)
        {
            return true;
        }

        public bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser,
            string originUrl, long newSize, IRequestCallback callback)
        {
            // false cancels the storage quota request.
            return false;
        }

        public void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame,
            IRequest request, IResponse response, ref string newUrl)
        {
        }

        public bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser,
            string url)
        {
            // false keeps the operating system from handling a URL with an unknown protocol.
            return false;
        }

        public void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame,
            IRequest request, IResponse response)
        {
            // false lets the response continue unchanged.
            return false;
        }

        public IResponseFilter GetResourceResponseFilter(IWebBrowser browserControl,
            IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            var contentFilter = new MemoryStreamResponseFilter();
            // Every response is captured, whatever its URL; the auth URL check happens only in
            // OnResourceLoadComplete.
            _responseDictionary.Add(request.Identifier, contentFilter);
            return contentFilter;
        }

        public void OnResourceLoadComplete(IWebBrowser browserControl, IBrowser browser,
            IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
            var uri = new Uri(request.Url);
            // Host and path are compared case-insensitively and the query is not compared, so any
            // query string on the auth path matches.
            if (uri.Host.Equals(Urls.BackendAuthUrl.Host, StringComparison.InvariantCultureIgnoreCase) &&
                uri.AbsolutePath.Equals(Urls.BackendAuthUrl.AbsolutePath, StringComparison.InvariantCultureIgnoreCase) &&
                _responseDictionary.TryGetValue(request.Identifier, out var memoryStreamResponseFilter))
            {
                var contentBytes = memoryStreamResponseFilter.Data;
                // An empty body raises no event.
                if (contentBytes != null && contentBytes.Length > 0)
                {
                    string content = Encoding.UTF8.GetString(contentBytes);
                    OnAuthUrlResponse(content);
                }
            }
            // The body is not needed once its load is complete.
            _responseDictionary.Remove(request.Identifier);
        }

        #endregion

        #region Event Methods

        private void OnAuthUrlResponse(string response)
            => AuthUrlResponse?.Invoke(this, new ResponseEventArgs(response));

        #endregion
    }
}
