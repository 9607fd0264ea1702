using System.Collections.Generic;
using GameServer;
using TorvaRa.Networking;
using TorvaRa.Networking.UserData;
using TorvaRa.Networking.UserIdentification;
using Xunit;

namespace TorvaRa.Tests
{
    public class UserDataServerTests : GameServerTest
    {
        /// <summary>
        /// Holds the remote collection the resolver was given. It stays null when no conflict
        /// reaches the resolver, which the save test checks.
        /// </summary>
        private MKUserDataCollection remoteSeen;

        private void ResolveWith(ConflictResolutionType choice)
        {
            // The resolver answers at once with the fixed choice, so loads and saves never wait on
            // a player's decision.
            MKUserData.conflictResolver = (local, remote, choose) =>
            {
                remoteSeen = remote;
                choose(choice);
            };
        }

        /// <summary>
        /// The same player saving from a second phone, which stamps its own device id.
        /// </summary>
        private void SaveFromOtherPhone(MKUser user, int clientVersion, string key, int value)
        {
            MKRequestUserDataChanges changes = new MKRequestUserDataChanges { clientVersion = clientVersion };
            changes.ClearAll();
            changes.changes.SetInt(key, value);
            // A different LAST_SAVE_DEVICE_ID is what makes the server copy count as another
            // device's save.
            changes.changes.SetString(MKUserData.LAST_SAVE_DEVICE_ID, "other-phone");
            new OtherPlayer(server, user).Send("userdata", changes);
        }

        private static bool SaveAndWait()
        {
            bool? saved = null;
            SuccessFailDelegate onSave = ok => saved = ok;
            MKUserData.onServerSaveComplete += onSave;
            MKUserData.SaveToServer();
            Wait(() => saved != null);
            // Unsubscribing stops this handler from overwriting the result of a later save.
            MKUserData.onServerSaveComplete -= onSave;
            return saved.Value;
        }

        [Fact]
        public void LoadTakesTheServerCopyWhenTheResolverPicksRemote()
        {
            ResolveWith(ConflictResolutionType.Remote);
            MKUser user = LogIn();
            // Version 0 matches a fresh account, so this save is accepted and becomes the server
            // copy the load conflicts with.
            SaveFromOtherPhone(user, 0, "Load_Level", 12);
            bool? loaded = null;
            SuccessFailDelegate onLoad = ok => loaded = ok;

            MKUserData.onServerLoadComplete += onLoad;
            MKUserData.LoadFromServer();
            Wait(() => loaded != null);
            MKUserData.onServerLoadComplete -= onLoad;

            Assert.True(loaded.Value);
            Assert.Equal(12, remoteSeen.GetInt("Load_Level", 0));
            Assert.Equal(12, MKUserData.GetInt("Load_Level"));
        }

        [Fact]
        public void SaveSendsTheChangesAndTheServerCountsTheVersion()
        {
            ResolveWith(ConflictResolutionType.Local);
            UserRecord record = Backend.FindUser(LogIn().userId);

            MKUserData.SetInt("Save_Fish", 30);
            MKUserData.SetString("Save_Name", "Mochi");

            Assert.True(SaveAndWait());
            Assert.Equal(30L, record.data.integers["Save_Fish"]);
            Assert.Equal("Mochi", record.data.strings["Save_Name"]);
            // One save moves the version from 0 to 1.
            Assert.Equal(1, record.dataVersion);
            Assert.Null(remoteSeen);
        }

        [Fact]
        public void SaveOverAnotherPhonesSaveGoesToTheResolver()
        {
            ResolveWith(ConflictResolutionType.Local);
            MKUser user = LogIn();
            UserRecord record = Backend.FindUser(user.userId);
            MKUserData.SetInt("Conflict_Fish", 5);
            Assert.True(SaveAndWait());
            // clientVersion 1 is the version after the first save. The other phone takes the
            // server to 2, and the resolved save here takes it to 3.
            SaveFromOtherPhone(user, 1, "Conflict_Fish", 99);

            MKUserData.SetInt("Conflict_Fish", 6);
            MKUserData.SaveToServer();
            // Waiting for Idle as well as version 3 means the resolver has run and the resolved
            // save has finished.
            Wait(() => record.dataVersion == 3 && MKUserData.CurrentState == MKUserData.State.Idle);

            Assert.Equal(99, remoteSeen.GetInt("Conflict_Fish", 0));
            // Choosing Local keeps this client's 6 over the other phone's 99.
            Assert.Equal(6L, record.data.integers["Conflict_Fish"]);
        }

        [Fact]
        public void ASaveOfDeletesAloneIsSent()
        {
            ResolveWith(ConflictResolutionType.Local);
            UserRecord record = Backend.FindUser(LogIn().userId);
            MKUserData.SetInt("Ball", 1);
            Assert.True(SaveAndWait());

            // Only a delete is queued; the save must still be sent with no key set.
            MKUserData.DeleteKey("Ball");

            Assert.True(SaveAndWait());
            Assert.False(record.data.integers.ContainsKey("Ball"));
            // Deletes that have been sent no longer count as pending.
            Assert.Equal(0, MKUserData.PendingChangesCount);
        }

        [Fact]
        public void DeleteAllKeepsTheDeletesQueuedBefore()
        {
            ResolveWith(ConflictResolutionType.Local);
            UserRecord record = Backend.FindUser(LogIn().userId);
            MKUserData.SetInt("KeepA", 1);
            Assert.True(SaveAndWait());

            MKUserData.DeleteKey("KeepA");
            // DeleteAll after DeleteKey must not drop the delete of KeepA that was already queued.
            MKUserData.DeleteAll();

            Assert.True(SaveAndWait());
            Assert.False(record.data.integers.ContainsKey("KeepA"));
        }
    }
}
