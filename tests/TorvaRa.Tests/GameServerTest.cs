using System;
using GameServer;
using TorvaRa.Networking;
using TorvaRa.Networking.Teams;
using TorvaRa.Networking.UserData;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using Xunit;

namespace TorvaRa.Tests
{
    /// <summary>
    /// Each test gets its own backend stand-in on a free loopback port, so no user, team or score
    /// carries over from another test.
    /// </summary>
    public abstract class GameServerTest : PlayerTest, IDisposable
    {
        protected readonly Server server = new Server();

        protected GameServerTest()
        {
            server.Start();
            UseServer(server.Url);
        }

        public new void Dispose()
        {
            MKUserData.conflictResolver = null;
            base.Dispose();
            server.Dispose();
        }

        protected Backend Backend { get { return server.Backend; } }

        protected static void Wait(Func<bool> condition, float seconds = 10)
        {
            Assert.True(StandInPlayer.RunUntil(condition, seconds));
        }

        /// <summary>
        /// Logs in as the game's loader does (recovering or creating the user) and waits for the
        /// data load that follows it.
        /// </summary>
        protected MKUser LogIn()
        {
            bool? success = null;
            MKUserID.Initialize(MKUserID.InitMode.RecoverOrCreateNew, ok => success = ok);
            Wait(() => success != null && MKUserData.CurrentState == MKUserData.State.Idle);
            Assert.True(success.Value);
            return MKUserID.CurrentUser;
        }

        protected static MKTeam CreateTeam(string name)
        {
            MKTeam team = null;
            MKTeams.CreateTeam(name, "paw", 1, true, "en", created => team = created);
            Wait(() => team != null);
            return team;
        }
    }
}
