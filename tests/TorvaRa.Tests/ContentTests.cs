/*
 * Checks content fetched from the test server through the client's networking classes: active
 * events, content codes, config values and asset bundles. Each fact starts a request with a
 * callback, then Waits until the callback has filled a local before asserting. Redeem turns the
 * content-code request into a blocking call that returns the error and hands back the content.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TorvaRa.Networking;
using TorvaRa.Networking.ContentCodes;
using TorvaRa.Networking.Events;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    public class ContentTests : GameServerTest
    {
        private static string Redeem(string code, out MKContentCode content)
        {
            // The error starts as pending so Wait can tell when the callback has run; a null error
            // means success.
            string error = "pending";
            MKContentCode received = null;
            MKContentCodes.RequestContent(code, (e, c) => { error = e; received = c; });
            Wait(() => error != "pending");
            // Out parameters cannot be captured in a lambda, so the local received carries the
            // content out.
            content = received;
            return error;
        }

        [Fact]
        public void ActiveEventsIncludeThoseStartingWithinTheLookAhead()
        {
            List<MKEvent> events = null;

            // The backend is asked for the events active now or starting within the next 24.
            MKEvents.GetActiveEvents(24, found => events = found);
            Wait(() => events != null);

            // Assert.Equal compares the names in order.
            Assert.Equal(new[] { "Spring Festival", "Summer Picnic" }, events.Select(e => e.name));
            MKEvent festival = MKEvents.TryGetFirstEvent("Spring Festival");
            Assert.Equal(5, festival.TryGetValue("bonusFish", 0));
            // Between 71 and 72 hours are left on the festival.
            Assert.InRange(festival.GetTimeRemaining().TotalHours, 71, 72);
        }

        [Fact]
        public void ContentCodeGivesItsContent()
        {
            MKUser me = LogIn();

            // A null error means the code was redeemed.
            Assert.Null(Redeem("welcomeKitty", out MKContentCode content));
            PlayerReward reward = Assert.Single(JsonConvert.DeserializeObject<ContentCodePanel.KittyKeeperContent>(content.json).rewards);
            Assert.Equal(PlayerReward.Reward.Coins, reward.type);
            Assert.Equal(100, reward.amount);
            // The code was typed as welcomeKitty but is stored as WELCOMEKITTY, so matching
            // ignores case.
            Assert.Contains(me.userId, Backend.ContentCodes.Single(c => c.code == "WELCOMEKITTY").redeemedBy);
        }

        [Fact]
        public void RefusedContentCodesCarryTheServerTexts()
        {
            LogIn();
            // Another player redeems FIRSTCAT first, which uses up its limit.
            OtherPlayer.Join(server).Send("contentcode", new MKRequestContentCode("FIRSTCAT"));
            MKContentCode content;

            Assert.Equal(ContentCodeErrors.NOT_FOUND, Redeem("nosuchcode", out content));
            Assert.Equal(ContentCodeErrors.LIMIT_REACHED, Redeem("firstcat", out content));
            Assert.Equal(ContentCodeErrors.INELIGIBLE, Redeem("nextseason", out content));
            Assert.Null(Redeem("welcomekitty", out content));
            // The second redemption of the same code by the same user is refused.
            Assert.Equal(ContentCodeErrors.ALREADY_REDEEMED, Redeem("welcomekitty", out content));
        }

        [Fact]
        public void ConfigValuesComeFromTheServer()
        {
            MKConfig.ConfigData config = null;

            MKConfig.GetConfig(received => config = received);
            Wait(() => config != null);

            Assert.Equal(50, config.TryGetValue("dailyRewardCoins", 0));
            // Fetching the config also leaves the server time trusted.
            Assert.True(MKNetTime.IsServerTimeTrustworthy());
        }

        [Fact]
        public void BundleManifestIsFetchedAndABundleDownloaded()
        {
            string bundles = server.Url + "bundles/";
            // All three bundle server entries point to the test server's bundles path.
            JsonUtility.FromJsonOverwrite("{\"assetBundleServer\":{\"production\":\"" + bundles + "\",\"staging\":\"" + bundles + "\",\"localhost\":\"" + bundles + "\"}}", MKNetSettings.Instance);
            bool? ready = null, loaded = null;

            MKAssetBundles.Initialize(ok => ready = ok, true);
            Wait(() => ready != null);
            MKAssetBundles.BundleTicket ticket = MKAssetBundles.CreateBundleTicket("cats");
            ticket.onComplete = ok =>
            {
                loaded = ok;
                // KeepLoaded leaves the bundle loaded, so IsBundleLoaded can be checked
                // afterwards.
                return MKAssetBundles.PostLoadAction.KeepLoaded;
            };
            ticket.Load();
            Wait(() => loaded != null);

            // The manifest lists both bundles, in this order.
            Assert.Equal(new[] { "cats", "hats" }, MKAssetBundles.GetAllBundles());
            Assert.True(loaded.Value);
            Assert.True(MKAssetBundles.IsBundleLoaded("cats"));
            Assert.True(MKAssetBundles.HasLatestVersionCached("cats"));
        }
    }
}
