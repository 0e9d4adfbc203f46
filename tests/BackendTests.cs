/*
 * Runs each case against an in-process TestBackend whose handler receives each request and answers
 * with a status and a body. Each case then drives the client that the backend creates, or a
 * LatencyProvider built on that client. Together the cases fix these rules: latency is the server
 * clock minus the local clock; a failed time request logs an error and leaves latency near zero;
 * GET query values arrive decoded; GET gives null on a failed status or a body that is not a
 * matching object; POST sends its body unchanged and still reads a 400 reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SoldaFen.Model.Twitch;
using Xunit;

namespace SoldaFen.Tests
{
    public class BackendTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with an empty
        /// logger.
        /// </summary>
        private readonly ListLogger _logger = new ListLogger();

        [Fact]
        public async Task LatencyIsTheServerClockOffset()
        {
            // The doubled braces are literal braces in the interpolated string. The reply's date
            // is 10 seconds ahead of the local clock in round-trip "o" format, so the expected
            // latency is about 10 s, with half a second allowed for the request itself.
            using (var backend = new TestBackend(request => (200, $"{{\"timestamp\":0,\"date\":\"{DateTime.UtcNow.AddSeconds(10):o}\"}}")))
            {
                var latencyProvider = new LatencyProvider(backend.CreateClient(_logger));

                await latencyProvider.CalculateLatency();

                Assert.InRange(latencyProvider.CurrentLatency.TotalSeconds, 9.5, 10.5);
            }
        }

        [Fact]
        public async Task AFailedTimeRequestFallsBackToLocalTime()
        {
            using (var backend = new TestBackend(request => (500, "")))
            {
                var latencyProvider = new LatencyProvider(backend.CreateClient(_logger));

                await latencyProvider.CalculateLatency();

                // A latency near zero means the local time stood in for the server time.
                Assert.InRange(latencyProvider.CurrentLatency.TotalSeconds, 0, 0.5);
                Assert.Contains(_logger.Entries, entry => entry.StartsWith("Error: SendGetRequest"));
            }
        }

        [Fact]
        public async Task GetSendsItsQueryParametersAndReadsTheReply()
        {
            string receivedKey = null;
            using (var backend = new TestBackend(request =>
            {
                receivedKey = request.QueryString["key"];
                // Every path other than /auth gets an empty body.
                return (200, request.Url.AbsolutePath == "/auth" ? "{\"status\":200,\"channelName\":\"channel\"}" : "");
            }))
            {
                // The space and the ampersand in "a b&c" must be encoded in the query, so matching
                // the decoded value on the server side shows the round trip keeps it intact.
                var response = await backend.CreateClient(_logger).SendGetRequest<ValidateApiKeyResponse>("/auth", new Dictionary<string, string> { ["key"] = "a b&c" });

                Assert.Equal("a b&c", receivedKey);
                Assert.Equal((200, "channel"), (response.Status, response.ChannelName));
            }
        }

        /// <summary>
        /// 404 gives null from the status alone, even with a valid body; HTML is not JSON at all;
        /// the array is JSON but not an object.
        /// </summary>
        [Theory]
        [InlineData(404, "{\"status\":200}")]
        [InlineData(200, "<html>not json</html>")]
        [InlineData(200, "[1, 2]")]
        public async Task GetReturnsNullForAFailedStatusOrAnUnreadableBody(int status, string body)
        {
            using (var backend = new TestBackend(request => (status, body)))
            {
                Assert.Null(await backend.CreateClient(_logger).SendGetRequest<LogoutResponse>("/auth"));
            }
        }

        [Fact]
        public async Task PostStillReadsAnErrorBody()
        {
            string receivedBody = null;
            using (var backend = new TestBackend(request =>
            {
                receivedBody = new StreamReader(request.InputStream).ReadToEnd();
                return (400, "{\"status\":400,\"message\":\"invalid key\"}");
            }))
            {
                var response = await backend.CreateClient(_logger).SendJsonPostRequest<PackageResponse>("/package", "{\"key\":\"k\"}");

                // The POST body arrives exactly as it was passed in.
                Assert.Equal("{\"key\":\"k\"}", receivedBody);
                Assert.Equal((400, "invalid key"), (response.Status, response.Message));
            }
        }
    }
}
