/*
 * Tests run the client team calls against the game server from GameServerTest, with OtherPlayer
 * acting as a second client that sends raw requests. Each client call reports through a callback
 * that fills a local, and Wait polls until that local is set before asserting. Results are checked
 * both on client state such as MKTeams.UserTeam and on the server-side Backend.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using TorvaRa.Networking;
using TorvaRa.Networking.Teams;
using TorvaRa.Networking.UserIdentification;
using Xunit;

namespace TorvaRa.Tests
{
    public class TeamTests : GameServerTest
    {
        [Fact]
        public void PlayerFindsJoinsAndLeavesATeam()
        {
            // Before any log-in, asking for the team with no callback does nothing.
            typeof(MKUserID).GetProperty(nameof(MKUserID.CurrentUser)).SetValue(null, null);
            MKTeams.GetMyTeam(null, null);
            MKUser me = LogIn();
            // The leader creates an open team, so this user can join it without an invite.
            OtherPlayer leader = OtherPlayer.Join(server);
            leader.Send("team", new MKRequestCreateTeam { teamName = "Night Prowlers", open = true });
            List<MKTeam> found = null;
            TeamJoinResponse joined = null;
            MKTeam mine = null;
            string left = null;

            MKTeams.SearchForTeams("prowl", teams => found = teams);
            Wait(() => found != null);
            // Assert.Single expects the search text "prowl" to match exactly one team, "Night
            // Prowlers".
            MKTeams.JoinTeam(Assert.Single(found).id, response => joined = response);
            Wait(() => joined != null);
            MKTeams.GetMyTeam(team => mine = team, null);
            Wait(() => mine != null);

            Assert.Null(joined.reason);
            // Two members are expected: the leader and this user.
            Assert.Equal(2, MKTeams.UserTeam.teamMembers.Count);
            Assert.Equal(found[0].id, Backend.TeamOf(me.userId).id);

            MKTeams.LeaveTeam(result => left = result);
            Wait(() => left != null);

            Assert.Equal("Left Team", left);
            // Leaving clears the cached team on the client as well as the membership on the
            // server.
            Assert.Null(MKTeams.UserTeam);
            Assert.Null(Backend.TeamOf(me.userId));
        }

        [Fact]
        public void MemberValuesAreStoredOnTheTeamAndReadBack()
        {
            MKUser me = LogIn();
            CreateTeam("Yarn Club");
            MKTeam team = null;

            MKTeams.SetTeamValue("pets", "count", 3);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so 4.5f is only read back as 4.5 if
            // the value is stored independently of the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            MKTeams.SetTeamValue("pets", "weight", 4.5f);
            CultureInfo.CurrentCulture = culture;
            MKTeams.SetTeamValue("pets", "name", "Mochi");
            // The backend keys team values as userId + "_" + category + "_" + key. The wait ends
            // only when the string, the single integer and the single float have all arrived.
            Wait(() => Backend.TeamOf(me.userId).teamData.strings.ContainsKey(me.userId + "_pets_name")
                && Backend.TeamOf(me.userId).teamData.integers.Count == 1 && Backend.TeamOf(me.userId).teamData.floats.Count == 1);
            MKTeams.GetMyTeam(found => team = found, new List<string> { "pets" });
            Wait(() => team != null);

            Assert.Equal(3, MKTeams.GetTeamValue("pets", "count", me.userId, 0));
            Assert.Equal(4.5f, MKTeams.GetTeamValue("pets", "weight", me.userId, 0f));
            // Only this user has a "count" value, so the team total equals that value, 3.
            Assert.Equal(3, MKTeams.GetTeamTotal("pets", "count", 0, false));
            Assert.Equal("Mochi", MKTeams.GetAllValues("pets", "name", "", false)[me.userId]);
        }

        [Fact]
        public void TeammatesDonateToEachOthersRequests()
        {
            MKUser me = LogIn();
            MKTeam team = CreateTeam("Fish Bank");
            OtherPlayer mate = OtherPlayer.Join(server);
            mate.Send("team", new MKRequestJoinTeam { teamId = team.id });
            // The id of the mate's request comes from the JSON reply to the raw send.
            int matesRequest = JsonConvert.DeserializeObject<MKDonationRequest>(mate.Send("teamdonation", new MKRequestNewDonationRequest { requestData = "tuna", requestCount = 5 })).id;
            List<MKDonationRequest> open = null;
            MKDonationRequest mine = null;
            bool? donated = null, collected = null;

            MKTeams.GetDonationRequests(requests => open = requests);
            Wait(() => open != null);
            MKTeams.RequestTeamDonation("salmon", 3, null, (ok, request) => mine = request);
            Wait(() => mine != null);
            // The open list was fetched before this user's own request was made, so it holds only
            // the mate's request for 5 tuna, and 2 are given toward it.
            MKTeams.DonateToTeammate(Assert.Single(open).id, 2, (ok, request) => donated = ok);
            // The mate fills this user's salmon request, which creates the single donated item
            // collected below.
            mate.Send("teamdonation", new MKRequestMakeDonation { donationRequestId = mine.id, donationCount = 3 });
            List<MKDonatedItem> items = null;
            MKTeams.GetDonatedItems(received => items = received);
            Wait(() => donated != null && items != null);
            MKTeams.CollectedDonatedItems(new List<int> { Assert.Single(items).id }, ok => collected = ok);
            Wait(() => collected != null);

            Assert.True(donated.Value && collected.Value);
            // 2 of the mate's 5 requested items were donated.
            Assert.Equal(2, Backend.DonationRequests.Single(d => d.id == matesRequest).donatedCount);
            Assert.True(Backend.DonatedItems.Single(d => d.toUserId == me.userId).collected);
        }
    }
}
