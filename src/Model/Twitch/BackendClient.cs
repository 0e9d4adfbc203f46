/*
 * Sends GET and JSON POST requests to the backend set as the HttpClient's BaseAddress and turns
 * each reply body into a typed object with Newtonsoft.Json. Both send methods catch any exception
 * from the request, log it and return null. A body that is null or is not valid JSON also yields
 * null through TryDeserializeResponse, so callers check a single null result for every kind of
 * failure. Each reply body is written to the debug log.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Tobii.Gaming.Common.Net.Abstractions;

namespace SoldaFen.Model.Twitch
{
    public class BackendClient : IBackendClient
    {
        #region Private Fields

        private readonly HttpClient _backendHttpClient;
        private readonly ILogger _logger;

        #endregion

        #region Constructors

        public BackendClient(HttpClient backendHttpClient, ILogger logger)
        {
            _backendHttpClient = backendHttpClient;
            _logger = logger;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shorthand for a GET with no query string.
        /// </summary>
        public async Task<T> SendGetRequest<T>(string path) where T : class
            => await SendGetRequest<T>(path, null);

        public async Task<T> SendGetRequest<T>(string path, Dictionary<string, string> queryParameters) where T : class
        {
            // Setting Path replaces any path in BaseAddress, while scheme, host and port come from
            // it.
            var uriBuilder = new UriBuilder(_backendHttpClient.BaseAddress) {Path = path};

            if (queryParameters != null)
            {
                // Parsing an empty string yields a query collection whose ToString joins the pairs
                // with & and URL-encodes them.
                var query = HttpUtility.ParseQueryString(string.Empty);
                foreach (var kvp in queryParameters)
                {
                    query[kvp.Key] = kvp.Value;
                }

                uriBuilder.Query = query.ToString();
            }

            string responseBody;

            try
            {
                // GetStringAsync throws for a non-success status code, so an HTTP error reply
                // reaches the catch and returns null, just like a network failure.
                responseBody = await _backendHttpClient.GetStringAsync(uriBuilder.ToString());
            }
            catch (Exception e)
            {
                // GetLeftPart(UriPartial.Path) drops the query, so query values such as the logout
                // key stay out of this log line.
                _logger.Write(LogEntrySeverity.Error, e, $"{nameof(SendGetRequest)} to {uriBuilder.Uri.GetLeftPart(UriPartial.Path)} failed");
                return null;
            }

            _logger.Write(LogEntrySeverity.Debug, $"Received response from {uriBuilder.Uri.GetLeftPart(UriPartial.Path)}: {responseBody}");
            return TryDeserializeResponse<T>(responseBody);
        }

        public async Task<T> SendJsonPostRequest<T>(string path, string content) where T : class
        {
            var uriBuilder = new UriBuilder(_backendHttpClient.BaseAddress) { Path = path };
            var jsonContent = new StringContent(content, Encoding.UTF8, "application/json");

            string responseBody;
            try
            {
                // Unlike the GET, the status code is not checked here: an error reply's body is
                // still read and deserialized, so the caller can inspect its Status and Message.
                var response = await _backendHttpClient.PostAsync(uriBuilder.ToString(), jsonContent);
                responseBody = await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                _logger.Write(LogEntrySeverity.Error, e, $"{nameof(SendJsonPostRequest)} to {uriBuilder} failed");
                return null;
            }

            _logger.Write(LogEntrySeverity.Debug, $"Received response from {uriBuilder}: {responseBody}");
            return TryDeserializeResponse<T>(responseBody);
        }

        /// <summary>
        /// Also called directly on bodies that did not come through this class, as
        /// TwitchExtensionClient does with the auth page reply.
        /// </summary>
        public T TryDeserializeResponse<T>(string responseBody) where T : class
        {
            if (responseBody == null)
            {
                _logger.Write(LogEntrySeverity.Warning, "Cannot deserialize response, responseBody is null");
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(responseBody);
            }
            catch (JsonException e)
            {
                _logger.Write(LogEntrySeverity.Error, e, $"Cannot deserialize response: {responseBody}");
            }

            return null;
        }

        #endregion
    }
}
