/*
 * Lets tests act as a second device by posting request bodies straight to the test server over
 * HTTP, outside MKNet's own queue. Join registers a fresh user, and every later Send carries that
 * user's id. Each call blocks until the server answers and fails the test on a non-success status.
 */
using System.Net.Http;
using System.Text;
using GameServer;
using Newtonsoft.Json;
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;
using Xunit;

namespace TorvaRa.Tests
{
    /// <summary>
    /// Another device on the same server, posting the library's request types in MKNet's wire
    /// format: a second player, or the current player on a second phone.
    /// </summary>
    public sealed class OtherPlayer
    {
        /// <summary>
        /// Static and shared by every OtherPlayer instance.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();
        private readonly Server server;

        public MKUser User { get; private set; }

        public OtherPlayer(Server server, MKUser user)
        {
            this.server = server;
            User = user;
        }

        public static OtherPlayer Join(Server server)
        {
            // The user is still null here, so the registering request goes out without a UserId
            // header.
            OtherPlayer player = new OtherPlayer(server, null);
            // The user comes back as a JSON string in responseData, which is parsed a second time
            // into MKUser.
            player.User = JsonConvert.DeserializeObject<MKUser>(player.Send("users", new MKRequestUser { action = UserDataSyncServiceAction.NewUnidentifiedUser }));
            return player;
        }

        public string Send(string endpoint, MKRequestBody body)
        {
            // MKNet's own serializer settings are used so the body has the same type-tagged shape
            // the client sends.
            string json = JsonConvert.SerializeObject(new MKNetMessage { body = body }, MKNet.jsonSettings);
            // The endpoint is appended to the server URL as given; no slash is inserted.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, server.Url + endpoint) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            if (User != null)
            {
                request.Headers.Add("UserId", User.userId);
            }
            // Blocks on the async calls with .Result, so Send is synchronous for the test.
            HttpResponseMessage response = http.SendAsync(request).Result;
            string reply = response.Content.ReadAsStringAsync().Result;
            // The reply text is the assert message, so a failure shows what the server said.
            Assert.True(response.IsSuccessStatusCode, reply);
            // Yields null when responseData is not a string.
            return JsonConvert.DeserializeObject<MKResponseData>(reply).responseData as string;
        }
    }
}
