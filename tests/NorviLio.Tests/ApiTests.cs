/*
 * Runs APIHelper's request methods against replies queued through StubApi.Reply and checks how
 * each reply becomes a typed response, an ApiAgentError and an exception. Replies are keyed by
 * method and by path including its query string, so tests vary the region parameter to keep their
 * replies apart. Error handlers added with AppendOnApiAgentError see every failing call that
 * reports its errors, and a handler can ask for the request to be sent again. A request method
 * that reports no errors leaves its error on the response instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorviLio.Exceptions;
using NorviLio.Helpers;
using NorviLio.Model;
using Xunit;

namespace NorviLio.Tests
{
    /// <summary>
    /// APIHelper over the libwin stand-in beside the tests, whose replies are set here through its
    /// test-only export; a request with no reply set goes unanswered.
    /// </summary>
    public class ApiTests
    {
        /// <summary>
        /// xUnit builds a new ApiTests for each test, so handlers appended in one test never reach
        /// another.
        /// </summary>
        private readonly APIHelper api = new APIHelper();

        [Fact]
        public async Task AccountReplyIsTheTypedModelWithItsDialogMarked()
        {
            // The account sits under data.data in the body, which is why the test reads it as
            // response.data.Data.
            StubApi.Reply("GET", "/user", 200, "{\"status\":0,\"data\":{\"username\":\"api@example.com\","
                + "\"dialog\":{\"name\":\"welcome\",\"toast\":{\"text\":\"hi\"}}}}");

            var response = await api.GetRequesOfGetAccountInfo();

            Assert.Equal(ApiAgentError.OK, response.ApiAgentError);
            Assert.Equal(200, response.code);
            Assert.Null(response.GetApiAgentException());
            Assert.Equal("api@example.com", response.data.Data.Username);
            // The body has no URL or method for the dialog, so these checks show APIHelper marks
            // the dialog with the request that returned it.
            Assert.Equal(StubApi.Url("/user"), response.data.Data.dialog.APIUrl);
            Assert.Equal(APIMethod.GET, response.data.Data.dialog.ApiMethod);
        }

        [Fact]
        public async Task AnUnansweredCallIsNetworkAndGoesToTheHandlersWhichMayRetryIt()
        {
            var seen = new List<ApiAgentErrorException>();
            // The handler gets every error of a call that reports its errors; setting IsRetryAPI
            // to true makes APIHelper send the same request again.
            api.AppendOnApiAgentError(async exception =>
            {
                var apiException = (ApiAgentErrorException)exception;
                seen.Add(apiException);
                // The first error is retried, and this time the service answers.
                apiException.IsRetryAPI = seen.Count == 1;
                // Setting the reply inside the handler lets the retried "zy" request get an
                // answer, while "zz" stays unanswered because no reply is ever set for its path.
                StubApi.Reply("GET", "/user/invite?region=zy", 200, "{\"status\":0,\"invitee_num\":3}");
                await Task.Yield();
            });

            var retried = await api.GetRequesOfInviterInfo("zy");
            Assert.Equal(ApiAgentError.OK, retried.ApiAgentError);
            Assert.Equal(3, retried.data.Invitee_num);

            // This error reaches the handler as its second, so IsRetryAPI is false and the Network
            // error is returned to the caller as consumed.
            var failed = await api.GetRequesOfInviterInfo("zz");
            Assert.Equal(ApiAgentError.Network, failed.ApiAgentError);
            Assert.Null(failed.data);
            Assert.True(failed.isErrorConsumed);
            Assert.NotEmpty(failed.errorMsg);
            // There are only two handler calls: the first "zy" failure and the "zz" failure. The
            // successful retry adds none.
            Assert.Equal(new[] { ApiAgentError.Network, ApiAgentError.Network }, seen.Select(e => e.ApiAgentError).ToArray());
            Assert.Equal("general", seen[1].ApiClassify);

            // A silent call leaves its error to the caller.
            var silent = await api.GetRequesGetExtraResourceOfApp("api-tests-none");
            // The extra-resource request does not call the handlers: the count stays at 2 and the
            // error is not marked consumed.
            Assert.Equal(ApiAgentError.Network, silent.ApiAgentError);
            Assert.False(silent.isErrorConsumed);
            Assert.Equal(2, seen.Count);
        }

        /// <summary>
        /// Each case maps a reply to an error. A 500 gives Server, status 12 on a 200 gives
        /// Upgrade, a 401 gives Changed, a 400 with a non-JSON body gives Params, and a 200 whose
        /// body can't be parsed gives Unknown.
        /// </summary>
        [Theory]
        [InlineData(500, "{\"status\":500,\"error\":\"down\"}", ApiAgentError.Server)]
        [InlineData(200, "{\"status\":12,\"upgrade\":{\"desc\":\"update\",\"url\":\"https://example.com/get\",\"button\":\"Get\"}}", ApiAgentError.Upgrade)]
        [InlineData(401, "{\"status\":401}", ApiAgentError.Changed)]
        [InlineData(400, "bad request", ApiAgentError.Params)]
        [InlineData(200, "<html>", ApiAgentError.Unknown)]
        public async Task AReplyMapsToItsErrorAndException(int code, string body, ApiAgentError expected)
        {
            // For example, 500 and Server give the region "e500Server", so every case has its own
            // path and reply.
            string region = "e" + code + expected;
            StubApi.Reply("GET", "/user/invite?region=" + region, code, body);

            var response = await api.GetRequesOfInviterInfo(region);

            Assert.Equal(expected, response.ApiAgentError);
            var exception = response.GetApiAgentException();
            Assert.Equal(expected, exception.ApiAgentError);
            // Only the Upgrade exception carries an APIUpgradeError; for the other cases the
            // as-cast yields null and so does the Url.
            Assert.Equal(expected == ApiAgentError.Upgrade ? "https://example.com/get" : null, (exception.ErrorData as APIUpgradeError)?.Url);
        }

        [Fact]
        public async Task TheNodeListFromTheServiceIsSavedAndReadBack()
        {
            StubApi.Reply("GET", "/nodes", 200, "{\"status\":0,\"version\":\"4242\",\"list\":[{\"country\":\"JP\"},{\"country\":\"us\"}]}");

            var response = await api.GetRequesOfNodesCommand(true);

            Assert.Equal(ApiAgentError.OK, response.ApiAgentError);
            var kept = api.GetNodeCountryList();
            Assert.Equal("4242", kept.Version);
            // The country "JP" comes back as "jp", so the kept list is lower-cased.
            Assert.Equal(new[] { "jp", "us" }, kept.Country);
        }
    }
}
