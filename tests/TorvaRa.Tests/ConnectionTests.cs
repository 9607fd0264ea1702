/*
 * Checks the client's link to the test game server: whether MKConnect reports connected while the
 * server answers and disconnected after it stops, and whether the server clock sets MKNetTime.
 */
using System;
using System.Linq;
using TorvaRa.Networking;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    public class ConnectionTests : GameServerTest
    {
        [Fact]
        public void ConnectedFollowsWhetherTheServerAnswers()
        {
            // MKConnect polls at the frequency it started with, so the player starts again with a one-second poll.
            StandInPlayer.Reset();
            UseServer(server.Url);
            // Only connectionTestFrequency is overwritten on the settings, set to 1 before the
            // player restarts.
            JsonUtility.FromJsonOverwrite("{\"connectionTestFrequency\":1}", MKNetSettings.Instance);
            StandInPlayer.Start(typeof(MKNet).Assembly);

            // Waits until connected and until the backend has logged a connect request.
            Wait(() => MKConnect.Connected && Backend.ReceivedRequests.Contains("connect MKRequestBody"));
            server.Stop();
            // Stopping the server must flip Connected to false on a later poll.
            Wait(() => !MKConnect.Connected);
        }

        [Fact]
        public void ServerClockSetsTheSyncedTime()
        {
            // The test server's clock runs 2 hours ahead.
            Backend.ClockOffset = TimeSpan.FromHours(2);
            MKNet.Response response = null;

            MKNet.SendPostRequest("connect", null, new MKRequestBody(), r => response = r);
            Wait(() => response != null);

            // 2 hours is 120 minutes; one minute either side allows for request time.
            Assert.InRange(MKNetTime.GetServerUTCNow() - DateTime.UtcNow, TimeSpan.FromMinutes(119), TimeSpan.FromMinutes(121));
            Assert.True(MKNetTime.IsServerTimeTrustworthy());
            Assert.True(MKNetTime.RefreshedSinceStartOrResume);
        }
    }
}
