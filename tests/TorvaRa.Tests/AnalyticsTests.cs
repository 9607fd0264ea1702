using System.Collections.Generic;
using GameServer;
using TorvaRa.Networking.Analytics;
using TorvaRa.Networking.UserIdentification;
using Xunit;

namespace TorvaRa.Tests
{
    public class AnalyticsTests : GameServerTest
    {
        [Fact]
        public void EventReachesTheServerWithAMatchingHash()
        {
            MKUser me = LogIn();
            MKAnalyticsResponseCode? result = null;

            MKNetAnalytics.ReportEvent("Level_Up", new Dictionary<string, object> { { "level", 3 } }, code => result = code);
            Wait(() => result != null);

            AnalyticsRecord record = Assert.Single(Backend.AnalyticsEvents);
            Assert.Equal(MKAnalyticsResponseCode.Success, result);
            Assert.True(record.hashMatched);
            Assert.Equal("level_up", record.name);
            Assert.Equal(3, (int)record.data["custom_params"]["level"]);
            Assert.Equal(me.userId, (string)record.data["mknet_userid"]);
        }
    }
}
