/*
 * Checks the gift round trip against the test's own backend. Another player sends this user a
 * gift, this user sends one back, then the received gift is listed and removed. Each callback
 * result is awaited before the next call.
 */
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;
using Xunit;

namespace TorvaRa.Tests
{
    public class GiftTests : GameServerTest
    {
        [Fact]
        public void GiftsAreSentReceivedAndRemoved()
        {
            MKUser me = LogIn();
            OtherPlayer friend = OtherPlayer.Join(server);
            // The friend's gift goes straight to the backend, so it is already waiting when this
            // user lists gifts.
            friend.Send("gift", new MKRequestSendGifts { gifts = new[] { new MKRequestSendGifts.Gift { json = "{\"fish\":2}", targetUser = me.userId } } });
            bool? sent = null, removed = null;
            MKGiftCollection gifts = null;

            MKGifts.SendGift(new MKRequestSendGifts.Gift { json = "{\"yarn\":1}", targetUser = friend.User.userId }, ok => sent = ok);
            Wait(() => sent != null);
            MKGifts.GetGifts(false, collection => gifts = collection);
            Wait(() => gifts != null);
            MKGift received = Assert.Single(gifts.received);
            MKGifts.RemoveGift(received.id, ok => removed = ok);
            Wait(() => removed != null);

            Assert.True(sent.Value && removed.Value);
            Assert.Equal("{\"fish\":2}", received.json);
            Assert.Equal("{\"yarn\":1}", Assert.Single(gifts.sent).json);
            // Removal is checked on the backend's own gift list, not only through the callback's
            // result.
            Assert.DoesNotContain(Backend.Gifts, g => g.id == received.id);
        }
    }
}
