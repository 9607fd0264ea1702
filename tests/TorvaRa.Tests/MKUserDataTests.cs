/*
 * Tests MKUserData's local store: typed setters and getters, writing through to PlayerPrefs, the
 * queue of changes still to be sent to the server, Save's persisted bookkeeping, deletes, and the
 * key length limit. Tests compare the pending count before and after, because other writes may
 * already be queued.
 */
using System;
using TorvaRa.Networking.UserData;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    public class MKUserDataTests : PlayerTest
    {
        /// <summary>
        /// Serializable so it can round-trip through SetJsonObject and GetJsonObject.
        /// </summary>
        [Serializable]
        public class Sample
        {
            public int level;
            public string name;
        }

        [Fact]
        public void EachValueTypeIsStoredLocallyAndQueuedForTheServer()
        {
            int pending = MKUserData.PendingChangesCount;
            // Local kind is used so the test can check that the stored date comes back equal, kind
            // included.
            var when = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Local);

            MKUserData.SetInt("Test_Int", 42);
            MKUserData.SetFloat("Test_Float", 1.5f);
            MKUserData.SetString("Test_String", "cat");
            MKUserData.SetLong("Test_Long", 9000000000L);
            MKUserData.SetBool("Test_Bool", true);
            MKUserData.SetStringArray("Test_Array", new[] { "a", "b" });
            MKUserData.SetDateTime("Test_Date", when);
            MKUserData.SetJsonObject("Test_Json", new Sample { level = 3, name = "Mochi" }, true);
            // Writing Test_Int again with the same value must not add to the queue. Nine writes
            // touch eight keys, and the count is expected to grow by eight.
            MKUserData.SetInt("Test_Int", 42);

            Assert.Equal(42, MKUserData.GetInt("Test_Int"));
            Assert.Equal(1.5f, MKUserData.GetFloat("Test_Float"));
            Assert.Equal("cat", MKUserData.GetString("Test_String"));
            Assert.Equal(9000000000L, MKUserData.GetLong("Test_Long", 0));
            Assert.True(MKUserData.GetBool("Test_Bool"));
            Assert.Equal(new[] { "a", "b" }, MKUserData.GetStringArray("Test_Array"));
            Assert.Equal(when, MKUserData.GetDateTime("Test_Date", DateTime.MinValue));
            Assert.Equal("Mochi", MKUserData.GetJsonObject<Sample>("Test_Json", null, true).name);
            Assert.True(MKUserData.HasKey("Test_Json"));
            // The value is also readable straight from PlayerPrefs, not only from MKUserData.
            Assert.Equal(42, PlayerPrefs.GetInt("Test_Int"));
            Assert.Equal(pending + 8, MKUserData.PendingChangesCount);
        }

        [Fact]
        public void SaveKeepsTrackedKeysAndPendingChangesInPrefs()
        {
            MKUserData.SetInt("Save_Level", 7);
            MKUserData.Save();

            // Save keeps both the list of tracked keys and the queued changes (as JSON) in
            // PlayerPrefs, and stamps the last-save date key.
            Assert.Contains("Save_Level", PlayerPrefs.GetString("MKUserData_TrackedKeys"));
            Assert.Contains("\"Save_Level\":7", PlayerPrefs.GetString("MKUserData_PendingChanges"));
            Assert.True(PlayerPrefs.HasKey(MKUserData.LAST_DATE_SAVED_KEY));
        }

        [Fact]
        public void DeleteKeyRemovesTheValueAndQueuesTheDelete()
        {
            MKUserData.SetString("Delete_Me", "x");
            // The count is taken after the set, so the delete is expected to take the place of the
            // queued set rather than add another entry.
            int pending = MKUserData.PendingChangesCount;

            MKUserData.DeleteKey("Delete_Me");

            Assert.False(MKUserData.HasKey("Delete_Me"));
            Assert.False(PlayerPrefs.HasKey("Delete_Me"));
            Assert.Equal("fallback", MKUserData.GetString("Delete_Me", "fallback"));
            Assert.Equal(pending, MKUserData.PendingChangesCount);
        }

        [Fact]
        public void KeysLongerThanTheLimitAreNotStored()
        {
            // The key is one character over MAX_KEY_SIZE; a key of exactly MAX_KEY_SIZE is not
            // tested here.
            string key = new string('k', MKUserData.MAX_KEY_SIZE + 1);

            MKUserData.SetInt(key, 5);

            Assert.False(MKUserData.HasKey(key));
            Assert.False(PlayerPrefs.HasKey(key));
        }
    }
}
