/*
 * Tests MKNet's POST plumbing against a local RecordingServer that keeps each request's path,
 * headers and body and answers with a status and reply the test sets. Each test points MKNet at
 * the recorder with UseServer, sends through the Send helper or MKNet.SendPostRequest, and checks
 * what the recorder saw and what came back. Together they cover how the URL is joined, the default
 * headers, refused header names, error mapping, and request ids and cancelling.
 */
using System.Collections.Generic;
using System.Linq;
using TorvaRa.Networking;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    public class MKNetRequestTests : PlayerTest
    {
        private static MKNet.Response Send(string endpoint, Dictionary<string, string> headers = null)
        {
            MKNet.Response response = null;
            int id = MKNet.SendPostRequest(endpoint, headers, new MKRequestBody(), r => response = r);
            Assert.True(id >= 0);
            Assert.True(StandInPlayer.RunUntil(() => response != null, 10));
            return response;
        }

        [Fact]
        public void EndpointIsJoinedToTheServerWithOneSlashAndTheBodyIsWrapped()
        {
            using (var server = new RecordingServer())
            {
                UseServer(server.Url);
                // The recorder's default reply comes back as the response json "true".
                Assert.Equal("true", Send("/connect").json);
                // The second call uses a base URL with no trailing slash and an endpoint with no
                // leading slash. Both calls must arrive at "/connect", so MKNet puts exactly one
                // slash between base and endpoint.
                UseServer(server.Url.TrimEnd('/'));
                Send("connect");

                var received = server.Requests.ToArray();
                Assert.Equal(new[] { "/connect", "/connect" }, received.Select(r => r.Path));
                // The body is not the bare MKRequestBody: it is wrapped in an MKNetMessage,
                // serialized with its type name.
                Assert.Contains("\"$type\":\"TorvaRa.Networking.MKNetMessage", received[0].Body);
                Assert.Equal(SystemInfo.deviceUniqueIdentifier, received[0].Headers["DeviceId"]);
                Assert.Equal("1.0.0", received[0].Headers["appVersion"]);
                Assert.Equal("1000000", received[0].Headers["packedVersion"]);
            }
        }

        [Fact]
        public void ReservedHeaderNamesAreRefusedAndOthersAreSent()
        {
            using (var server = new RecordingServer())
            {
                UseServer(server.Url);
                // Passing a DeviceId header is refused with -1 before anything is sent, so the
                // recorder must see just one request, the one from the next line.
                Assert.Equal(-1, MKNet.SendPostRequest("connect", new Dictionary<string, string> { { "DeviceId", "spoofed" } }, new MKRequestBody(), r => { }));
                Send("connect", new Dictionary<string, string> { { "X-Extra", "yes" } });

                Assert.Single(server.Requests);
                server.Requests.TryPeek(out var received);
                Assert.Equal("yes", received.Headers["X-Extra"]);
            }
        }

        [Fact]
        public void ServerErrorMessageBecomesTheResponseError()
        {
            using (var server = new RecordingServer { Status = 400, Reply = "{\"Message\":\"Request had some invalid data.\"}" })
            {
                UseServer(server.Url);
                var response = Send("users");

                Assert.True(response.IsError);
                // The server's Message text on a 400 is mapped to an Errors constant. The single
                // recorded request shows that the failure was not retried.
                Assert.Equal(Errors.BAD_REQUEST_DATA, response.error);
                Assert.Single(server.Requests);
            }
        }

        [Fact]
        public void SuccessReplyThatIsNotJsonBecomesAnError()
        {
            using (var server = new RecordingServer { Reply = "<html>portal</html>" })
            {
                UseServer(server.Url);
                var response = Send("connect");

                // A 200 status is not enough: a reply that does not parse as JSON is still
                // reported as an error.
                Assert.True(response.IsError);
            }
        }

        [Fact]
        public void RequestsGetRisingIdsAndCanBeKilledById()
        {
            using (var server = new RecordingServer())
            {
                UseServer(server.Url);
                MKNet.Response killed = null;
                int first = MKNet.SendPostRequest("connect", null, new MKRequestBody(), r => killed = r);
                int second = MKNet.SendPostRequest("connect", null, new MKRequestBody(), r => { });

                // Ids come from a counter, so back-to-back sends get consecutive ids.
                Assert.Equal(first + 1, second);
                Assert.True(MKNet.GetUploadProgress(first) >= 0);
                Assert.True(MKNet.KillRequest(first));
                // The first kill succeeds. A second kill of the same id finds nothing, and after
                // that the upload progress for the id reads -1.
                Assert.False(MKNet.KillRequest(first));
                Assert.Equal(-1f, MKNet.GetUploadProgress(first));
                // A killed request still calls its callback, with an error, so callers waiting on
                // it are not left hanging.
                Assert.True(StandInPlayer.RunUntil(() => killed != null, 10));
                Assert.True(killed.IsError);
            }
        }
    }
}
