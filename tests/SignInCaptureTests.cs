/*
 * Tests the CefSharp response filter that copies a response body to the output while capturing it
 * in Data, across one or several passes. It also tests TwitchRequestHandler, which hands out such
 * a filter for a request and raises AuthUrlResponse on load completion. The event is raised only
 * when the URL is the backend auth address and the body is not empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CefSharp;
using SoldaFen.Model.Twitch;
using Xunit;

namespace SoldaFen.Tests
{
    public class SignInCaptureTests
    {
        /// <summary>
        /// Gives the handler a request with just an identifier and a URL to match on.
        /// </summary>
        private sealed class Request : IRequest
        {
            public ulong Identifier { get; set; }
            public string Url { get; set; }
        }

        /// <summary>
        /// 100 bytes valued 0 to 99, so any lost, repeated or reordered byte fails the comparisons.
        /// </summary>
        private static readonly byte[] Body = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();

        [Fact]
        public void FilterPassesAndCapturesTheBodyInOnePass()
        {
            var filter = new MemoryStreamResponseFilter();
            IResponseFilter responseFilter = filter;
            // A 256-byte output has room for the whole 100-byte body, so one pass is enough.
            var dataOut = new MemoryStream(new byte[256]);

            Assert.True(responseFilter.InitFilter());
            Assert.Equal(FilterStatus.Done, responseFilter.Filter(new MemoryStream(Body), out var read, dataOut, out var written));

            Assert.Equal((100L, 100L), (read, written));
            // The output stream keeps its full 256-byte length, so only the first 100 bytes are
            // compared.
            Assert.Equal(Body, dataOut.ToArray().Take(100));
            Assert.Equal(Body, filter.Data);
        }

        [Fact]
        public void FilterAsksForMoreWhenTheOutputIsSmallerAndCapturesEveryPass()
        {
            var filter = new MemoryStreamResponseFilter();
            IResponseFilter responseFilter = filter;
            responseFilter.InitFilter();

            // A 64-byte output takes only 64 of the 100 bytes, so the filter reports that it needs
            // more data.
            Assert.Equal(FilterStatus.NeedMoreData, responseFilter.Filter(new MemoryStream(Body), out var read, new MemoryStream(new byte[64]), out var written));
            Assert.Equal((64L, 64L), (read, written));
            // The second pass is given the remaining 36 bytes, starting at offset 64, and they
            // fit.
            Assert.Equal(FilterStatus.Done, responseFilter.Filter(new MemoryStream(Body, 64, 36), out read, new MemoryStream(new byte[64]), out written));
            Assert.Equal((36L, 36L), (read, written));
            // A last call with null input still returns Done. Data equals Body afterwards, so both
            // passes were captured once each.
            Assert.Equal(FilterStatus.Done, responseFilter.Filter(null, out read, new MemoryStream(new byte[64]), out written));

            Assert.Equal(Body, filter.Data);
        }

        /// <summary>
        /// Cases: the exact auth address and the same address with a query raise the reply; another
        /// host, a sub-path or an empty body do not.
        /// </summary>
        [Theory]
        [InlineData("{auth}", "{\"status\":200}", true)]
        [InlineData("{auth}?code=abc", "{\"status\":200}", true)]
        [InlineData("https://other.example/auth", "{\"status\":200}", false)]
        [InlineData("{auth}/other", "{\"status\":200}", false)]
        [InlineData("{auth}", "", false)]
        public void HandlerRaisesTheAuthReplyOnlyForTheBackendAuthAddress(string url, string body, bool isRaised)
        {
            var handler = new TwitchRequestHandler();
            string raised = null;
            handler.AuthUrlResponse += (sender, e) => raised = e.Response;
            // {auth} is replaced with the real backend address so each case is written relative to
            // it.
            var request = new Request { Identifier = 7, Url = url.Replace("{auth}", Urls.BackendAuthUrl.ToString()) };
            var bytes = Encoding.UTF8.GetBytes(body);

            // The same request goes to the filter lookup and to the completion call, which is how
            // the handler links the captured body to the finished load.
            var filter = handler.GetResourceResponseFilter(null, null, null, request, null);
            filter.InitFilter();
            filter.Filter(new MemoryStream(bytes), out _, new MemoryStream(new byte[256]), out _);
            handler.OnResourceLoadComplete(null, null, null, request, null, UrlRequestStatus.Success, bytes.Length);

            // For the empty-body case, null is expected even at the auth address.
            Assert.Equal(isRaised ? body : null, raised);
        }
    }
}
