/*
 * Tests the leaderboard calls against the test game server: finding boards by name, joining,
 * submitting, and reading back individual, friends, global and team rankings. Each test starts
 * async calls whose callbacks fill nullable locals, then blocks on a single Wait until all of them
 * are set, and only then asserts. A second player posts raw requests through OtherPlayer before
 * this player's calls, so the rankings hold more than one entry.
 */
using System.Collections.Generic;
using System.Linq;
using TorvaRa.Networking;
using TorvaRa.Networking.Leaderboard;
using TorvaRa.Networking.Teams;
using TorvaRa.Networking.UserIdentification;
using Xunit;

namespace TorvaRa.Tests
{
    public class LeaderboardTests : GameServerTest
    {
        [Fact]
        public void PlayersJoinSubmitAndAreRankedHighestFirst()
        {
            MKUser me = LogIn();
            OtherPlayer rival = OtherPlayer.Join(server);
            // The rival submits 900 straight to the server before this player does anything, so
            // this row is already there when the rows are fetched.
            rival.Send("leaderboard", new MKRequestLeaderboard { action = LeaderboardRequestType.SubmitScore, leaderboardId = 1, score = 900, associatedEventId = -1 });
            MKLeaderboard weekly = null;
            bool? joined = null, submitted = null;
            List<MKLeaderboardRow> rows = null, friends = null;

            MKLeaderboards.FindLeaderboard("weekly stars", found => weekly = found);
            Wait(() => weekly != null);
            // CheckIfJoined is started only from inside the join callback, so joined is set once
            // both calls have answered, and it is true only if the join succeeded and the player
            // is then reported as a member.
            MKLeaderboards.JoinLeaderboard(weekly.id, ok => MKLeaderboards.CheckIfJoined(weekly.id, isIn => joined = ok && isIn));
            // The submit is started right away, not after the join, and both are awaited by the
            // one Wait below.
            MKLeaderboards.SubmitLeaderboardScore(weekly.id, 500, 10, ok => submitted = ok);
            Wait(() => joined != null && submitted != null);
            MKLeaderboards.GetLeaderboard(weekly.id, found => rows = found);
            MKLeaderboards.GetFriendsLeaderboard(2, new List<string> { rival.User.userId }, (List<MKLeaderboardRow> found) => friends = found);
            Wait(() => rows != null && friends != null);

            Assert.True(joined.Value && submitted.Value);
            // The rival's 900 and this player's 500 are expected on the board found by name,
            // highest score first. This puts this player in the second row, which the next
            // assertion checks.
            Assert.Equal(new long[] { 900, 500 }, rows.Select(r => r.score));
            Assert.Equal(me.userId, rows[1].user.userId);
            // Only the rival's id is passed as a friend, yet two rows are expected.
            Assert.Equal(2, friends.Count);
        }

        [Fact]
        public void GlobalLeaderboardIsFoundByNameAndAnUnknownNameCallsBackWithNull()
        {
            LogIn();
            GlobalLeaderboardResponse board = null;
            bool missingAnswered = false;

            // Both lookups are started before the wait. The test has no asserts: it passes only if
            // the known name returns a board and the unknown name's callback runs with null. If
            // that callback never runs, the Wait does not succeed.
            MKLeaderboards.GetGlobalLeaderboard("Fish Catchers", "fr_FR", found => board = found);
            MKLeaderboards.GetGlobalLeaderboard("No Such Board", "fr_FR", found => missingAnswered = found == null);

            Wait(() => board != null && missingAnswered);
        }

        [Fact]
        public void TeamScoresAreSummedAndRankedHighestFirst()
        {
            LogIn();
            MKTeam team = CreateTeam("Purr Squad");
            OtherPlayer mate = OtherPlayer.Join(server), rival = OtherPlayer.Join(server);
            // The mate joins this player's team and scores 10; the rival scores 50 for a team of
            // its own, so board 3 ranks two teams.
            mate.Send("team", new MKRequestJoinTeam { teamId = team.id });
            mate.Send("teamleaderboard", new MKRequestSubmitTeamLeaderboardScore { leaderboardId = 3, score = 10, associatedEventId = -1 });
            rival.Send("team", new MKRequestCreateTeam { teamName = "Dog Pack", open = true });
            rival.Send("teamleaderboard", new MKRequestSubmitTeamLeaderboardScore { leaderboardId = 3, score = 50, associatedEventId = -1 });
            bool? submitted = null;
            List<MKTeamLeaderboardRow> teams = null;
            List<MKLeaderboardRow> members = null;

            // The second submit of 30 starts only from the first one's callback, so they run one
            // after the other. submitted is true only if both succeed.
            MKLeaderboards.SubmitTeamLeaderboardScore(3, 30, -1, first => MKLeaderboards.SubmitTeamLeaderboardScore(3, 30, -1, ok => submitted = first && ok));
            Wait(() => submitted != null);
            MKLeaderboards.GetTeamsLeaderboard(3, team.id, found => teams = found);
            MKLeaderboards.GetTeamMembersLeaderboard(3, team.id, found => members = found);
            Wait(() => teams != null && members != null);

            Assert.True(submitted.Value);
            // The two 30s add up to 60 for this player, plus the mate's 10, which gives 70 for
            // this team against the rival team's 50.
            Assert.Equal(new long[] { 70, 50 }, teams.Select(r => r.score));
            // Per member, repeated submits add up (60, not 30) rather than replacing each other.
            Assert.Equal(new long[] { 60, 10 }, members.Select(r => r.score));
        }
    }
}
