using System;
using System.IO;
using TorvaRa.Networking;
using TorvaRa.Networking.UserData;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorvaRa.Tests
{
    /// <summary>
    /// Each test starts the stand-in player loop afresh, with empty prefs.
    /// </summary>
    public abstract class PlayerTest : IDisposable
    {
        static PlayerTest()
        {
            Environment.SetEnvironmentVariable("TORVARA_DATA_PATH", Path.Combine(Path.GetTempPath(), "TorvaRa.Tests", Guid.NewGuid().ToString("N")));
        }

        protected PlayerTest()
        {
            StandInPlayer.Reset();
            StandInPlayer.Start(typeof(MKNet).Assembly);
            // MKUserData keeps its keys in memory across a reset of the player, as a running game would.
            MKUserData.DeleteAll(true);
            // A save or conflict that an earlier test left open is closed, as a restart of the game would.
            MKUserData.CancelCurrentConflict();
            // A config answer that lacked the window (an earlier test's server stopped) leaves it at -1; a fresh game trusts a day.
            MKNetTime.SetTrustWorthyWindow(TimeSpan.FromDays(1));
        }

        public void Dispose()
        {
            // Killed requests report back once their abort reaches the player, so the library leaves its waiting states.
            StandInPlayer.RunUntil(() =>
            {
                MKNet.KillAllRequests();
                return !StandInPlayer.RequestsInFlight;
            }, 5f);
            StandInPlayer.Frame();
            StandInPlayer.Reset();
        }

        /// <summary>
        /// A finger put down on the screen and lifted there, a frame for each.
        /// </summary>
        protected static void Tap(Vector2 at)
        {
            InputTestHook.Touch(at);
            StandInPlayer.Frame();
            InputTestHook.Lift();
            StandInPlayer.Frame();
        }

        /// <summary>
        /// A finger put down, moved and lifted, a frame for each and one for what follows the lift.
        /// </summary>
        protected static void Drag(Vector2 from, Vector2 to)
        {
            InputTestHook.Touch(from);
            StandInPlayer.Frame();
            InputTestHook.Touch(to);
            StandInPlayer.Frame();
            InputTestHook.Lift();
            StandInPlayer.Frame();
            StandInPlayer.Frame();
        }

        /// <summary>
        /// Points MKNet at another server, as the settings asset would.
        /// </summary>
        protected static void UseServer(string url)
        {
            JsonUtility.FromJsonOverwrite("{\"server\":{\"production\":\"" + url + "\",\"staging\":\"" + url + "\",\"localhost\":\"" + url + "\"}}", MKNetSettings.Instance);
        }
    }
}
