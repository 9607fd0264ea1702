using System.Collections.Generic;
using System.Linq;
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    public class UserTests : GameServerTest
    {
        /// <summary>
        /// The backend keys identifiers by their type as an int.
        /// </summary>
        private const int Device = (int)UserDataSyncServiceIdType.Device;
        private const int Facebook = (int)UserDataSyncServiceIdType.Facebook;

        private static bool Await(System.Action<SuccessFailDelegate> call)
        {
            bool? result = null;
            call(ok => result = ok);
            Wait(() => result != null);
            return result.Value;
        }

        [Fact]
        public void UnknownPlayerIsCreatedWithTheDeviceIdAndRecoveredAfterwards()
        {
            MKUser created = LogIn();

            Assert.Equal(created.userId, Backend.OwnerOf(Device, SystemInfo.deviceUniqueIdentifier));
            // Logging in again with the same device id returns the same user and creates no second
            // one.
            Assert.Equal(created.userId, LogIn().userId);
            Assert.Single(Backend.Users);
        }

        [Fact]
        public void ThirdPartyIdIsLinkedAndUnlinked()
        {
            MKUser user = LogIn();

            Assert.True(Await(done => MKUserID.AuthenticatedWithThirdParty(UserDataSyncServiceIdType.GooglePlay, "gp-tabby", done)));
            Assert.Equal(user.userId, Backend.OwnerOf((int)UserDataSyncServiceIdType.GooglePlay, "gp-tabby"));
            Assert.True(Await(done => MKUserID.DisconnectThirdParty(UserDataSyncServiceIdType.GooglePlay, "gp-tabby", done)));
            Assert.Null(Backend.OwnerOf((int)UserDataSyncServiceIdType.GooglePlay, "gp-tabby"));
        }

        [Fact]
        public void FacebookAccountIsLinkedAndUnlinked()
        {
            MKUser user = LogIn();

            Assert.True(Await(done => MKUserID.ConnectFacebook("fb-tabby", "token", done)));
            Assert.Equal(user.userId, Backend.OwnerOf(Facebook, "fb-tabby"));
            Assert.True(Await(done => MKUserID.DisconnectFacebook("fb-tabby", "token", done)));
            Assert.Null(Backend.OwnerOf(Facebook, "fb-tabby"));
        }

        [Fact]
        public void FacebookAccountOfAnotherPlayerTakesTheDeviceOver()
        {
            LogIn();
            OtherPlayer other = OtherPlayer.Join(server);
            // The other player links fb-mochi first, so connecting it here finds an existing
            // owner.
            other.Send("users", new MKRequestFacebookLink { facebookUserId = "fb-mochi", facebookAccessToken = "token" });

            Assert.True(Await(done => MKUserID.ConnectFacebook("fb-mochi", "token", done)));
            // Connecting an account owned by another player switches the current user to that
            // player and moves the device id to them.
            Assert.Equal(other.User.userId, MKUserID.CurrentUser.userId);
            Assert.Equal(other.User.userId, Backend.OwnerOf(Device, SystemInfo.deviceUniqueIdentifier));
        }

        [Fact]
        public void ProfileNameAndLocaleAreSaved()
        {
            MKUser user = LogIn();

            user.name = "Whiskers";
            // SaveUserChanges takes no callback, so the name is polled on the backend. The locale
            // is asserted directly because TrySetLocale's callback has already run.
            MKUserID.SaveUserChanges();
            Assert.True(Await(done => MKUserID.TrySetLocale("fr_FR", done)));

            Wait(() => Backend.FindUser(user.userId).name == "Whiskers");
            Assert.Equal("fr_FR", Backend.FindUser(user.userId).locale);
        }

        [Fact]
        public void FriendsAreFoundByTheirFacebookIds()
        {
            LogIn();
            OtherPlayer tom = OtherPlayer.Join(server), luna = OtherPlayer.Join(server);
            tom.Send("users", new MKRequestFacebookLink { facebookUserId = "fb-tom", facebookAccessToken = "token" });
            luna.Send("users", new MKRequestFacebookLink { facebookUserId = "fb-luna", facebookAccessToken = "token" });
            List<MKUser> found = null;

            MKUserID.FindFacebookFriends(new[] { "fb-tom", "fb-luna", "fb-nobody" }.Select(id => new MKIdentifier { type = UserDataSyncServiceIdType.Facebook, id = id }).ToList(), (ok, users) => found = users);
            Wait(() => found != null);

            // fb-nobody is linked to no one and is left out. The comparison also expects the users
            // in the order their ids were given.
            Assert.Equal(new[] { tom.User.userId, luna.User.userId }, found.Select(u => u.userId));
        }

        [Fact]
        public void RestrictedTrackingKeepsTheDeviceIdOffTheServerUntilLifted()
        {
            // Set before LogIn so that the first login never sends the device id.
            MKNet.RestrictedTracking = true;
            MKUser user = LogIn();

            Assert.Null(Backend.OwnerOf(Device, SystemInfo.deviceUniqueIdentifier));
            Assert.True(Backend.FindUser(user.userId).restrictedTracking);

            MKNet.RestrictedTracking = false;
            // Lifting the restriction links the device id without a new login, so the test polls
            // the backend until it appears.
            Wait(() => Backend.OwnerOf(Device, SystemInfo.deviceUniqueIdentifier) == user.userId);
        }
    }
}
