// Stand-in for the game's backend: leaderboards, teams and their values, team donations and gifts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Backend
    {
        // LeaderboardRequestType order.
        private const int LbJoin = 0, LbJoinCheck = 1, LbGetRows = 2, LbGetActive = 3, LbSubmitScore = 4;

        private LeaderboardRecord Board(Request r)
        {
            LeaderboardRecord board;
            if (!Leaderboards.TryGetValue(r.Int("leaderboardId"), out board))
            {
                throw new ServerError(Errors.Leaderboard.NOT_FOUND);
            }
            return board;
        }

        private void CheckEvent(Request r)
        {
            int eventId = r.Int("associatedEventId", -1);
            if (eventId >= 0 && !Events.Any(e => e.id == eventId && IsRunning(e, 0)))
            {
                throw new ServerError(Errors.Leaderboard.EVENT_NOT_ACTIVE);
            }
        }

        private JArray Rows(IEnumerable<KeyValuePair<string, long>> scores)
        {
            return new JArray(scores.Where(p => Users.ContainsKey(p.Key)).OrderByDescending(p => p.Value)
                .Select(p => new JObject { { "user", Users[p.Key].ToJson() }, { "score", p.Value } }));
        }

        private string LeaderboardEndpoint(Request r)
        {
            if (r.Type == "MKRequestFriendsLeaderboard")
            {
                LeaderboardRecord friendsBoard = Board(r);
                List<string> ids = r.Arr("friendsUserIds").Select(Wire.Str).Where(Users.ContainsKey).ToList();
                ids.Add(Caller(r).userId);
                foreach (string id in ids.Where(id => !friendsBoard.scores.ContainsKey(id)))
                {
                    friendsBoard.scores[id] = 0;
                }
                return Json(Rows(friendsBoard.scores.Where(p => ids.Contains(p.Key))));
            }
            if (r.Type != "MKRequestLeaderboard")
            {
                throw Unexpected(r);
            }

            int action = r.Int("action");
            if (action == LbGetActive)
            {
                return Json(new JArray(Leaderboards.Values.Select(b => new JObject { { "id", b.id }, { "name", b.name }, { "team", b.team } })));
            }

            LeaderboardRecord board = Board(r);
            switch (action)
            {
                case LbJoin:
                    if (!board.scores.ContainsKey(Caller(r).userId))
                    {
                        board.scores[r.UserId] = 0;
                    }
                    return "true";
                case LbJoinCheck:
                    return Bool(board.scores.ContainsKey(Caller(r).userId));
                case LbGetRows:
                    return Json(Rows(board.scores));
                case LbSubmitScore:
                    UserRecord caller = Caller(r);
                    if (board.team)
                    {
                        throw new ServerError(Errors.Leaderboard.TEAM_LEADERBOARD);
                    }
                    CheckEvent(r);
                    long best;
                    board.scores.TryGetValue(caller.userId, out best);
                    board.scores[caller.userId] = Math.Max(best, r.Long("score"));
                    return "true";
                default: throw Unexpected(r);
            }
        }

        private string GlobalLeaderboardEndpoint(Request r)
        {
            string name = r.Str("name");
            string locale = r.Str("locale");
            LeaderboardRecord board = Leaderboards.Values.FirstOrDefault(b => string.Equals(b.name, name, StringComparison.OrdinalIgnoreCase));
            if (board == null)
            {
                throw new ServerError(Errors.Leaderboard.NOT_FOUND);
            }
            JArray rows = Rows(board.scores.Where(p => string.IsNullOrEmpty(locale) || Users.ContainsKey(p.Key) && Users[p.Key].locale == locale));
            return Json(new JObject { { "id", board.id }, { "name", board.name }, { "locale", locale }, { "rows", rows } });
        }

        private JArray TeamRows(LeaderboardRecord board, IEnumerable<int> teamIds)
        {
            return new JArray(teamIds.Where(id => Teams.ContainsKey(id))
                .Select(id => new { team = Teams[id], score = board.teamScores.ContainsKey(id) ? board.teamScores[id].Values.Sum() : 0 })
                .OrderByDescending(t => t.score)
                .Select(t => new JObject { { "teamId", t.team.id }, { "name", t.team.name }, { "score", t.score } }));
        }

        private string TeamLeaderboardEndpoint(Request r)
        {
            UserRecord caller = Caller(r);
            TeamRecord team = TeamOf(caller.userId);
            LeaderboardRecord board = Board(r);
            switch (r.Type)
            {
                case "MKRequestSubmitTeamLeaderboardScore":
                    if (team == null)
                    {
                        throw new ServerError(Errors.Team.NOT_IN_TEAM);
                    }
                    CheckEvent(r);
                    Dictionary<string, long> contributions;
                    if (!board.teamScores.TryGetValue(team.id, out contributions))
                    {
                        board.teamScores[team.id] = contributions = new Dictionary<string, long>();
                    }
                    long sum;
                    contributions.TryGetValue(caller.userId, out sum);
                    contributions[caller.userId] = sum + r.Long("score");
                    return "true";

                case "MKRequestTeamLeaderboard":
                    if (!r.Bool("teamOnly"))
                    {
                        return Json(TeamRows(board, board.teamScores.Keys));
                    }
                    if (team == null)
                    {
                        throw new ServerError(Errors.Team.NOT_IN_TEAM);
                    }
                    Dictionary<string, long> own = board.teamScores.ContainsKey(team.id) ? board.teamScores[team.id] : new Dictionary<string, long>();
                    return Json(Rows(team.ActiveMembers.Select(m => new KeyValuePair<string, long>(m.userId, own.ContainsKey(m.userId) ? own[m.userId] : 0))));

                case "MKRequestFriendsLeaderboard":
                    IEnumerable<string> ids = r.Arr("friendsUserIds").Select(Wire.Str).Concat(new[] { caller.userId });
                    return Json(TeamRows(board, ids.Select(TeamOf).Where(t => t != null).Select(t => t.id).Distinct()));

                default: throw Unexpected(r);
            }
        }

        public TeamRecord TeamOf(string userId)
        {
            return Teams.Values.FirstOrDefault(t => t.ActiveMembers.Any(m => m.userId == userId));
        }

        private TeamRecord CallerTeam(Request r)
        {
            TeamRecord team = TeamOf(Caller(r).userId);
            if (team == null)
            {
                throw new ServerError(Errors.Team.NOT_IN_TEAM);
            }
            return team;
        }

        private JObject TeamJson(TeamRecord team, JArray categories = null)
        {
            Func<string, bool> wanted = null;
            if (categories != null)
            {
                List<string> names = categories.Select(Wire.Str).ToList();
                wanted = key => names.Any(c => key.Contains("_" + c + "_"));
            }
            return new JObject
            {
                { "id", team.id },
                { "name", team.name },
                { "badge", team.badge },
                { "minLevel", team.minLevel },
                { "open", team.open },
                { "locale", team.locale },
                { "teamMembers", new JArray(team.ActiveMembers.Where(m => Users.ContainsKey(m.userId))
                    .Select(m => new JObject { { "user", Users[m.userId].ToJson() }, { "status", m.status } })) },
                { "teamData", team.teamData.ToJson(wanted) }
            };
        }

        private string TeamEndpoint(Request r)
        {
            switch (r.Type)
            {
                case "MKRequestFindTeams":
                    string search = r.Str("searchString") ?? string.Empty;
                    return Json(new JArray(Teams.Values.Where(t => t.name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).Select(t => TeamJson(t))));
                case "MKRequestRandomTeams":
                    return Json(new JArray(Teams.Values.Where(t => t.ActiveMembers.Any()).OrderBy(t => random.Next()).Take(r.Int("count")).Select(t => TeamJson(t))));
                case "MKRequestTeamInfoMulti":
                    return Json(new JArray(r.Arr("teamIds").Select(t => t.Value<int>()).Where(Teams.ContainsKey).Select(id => TeamJson(Teams[id]))));
                case "MKRequestTeamInfo":
                    int teamId = r.Int("teamId");
                    TeamRecord info = teamId == -1 ? TeamOf(Caller(r).userId) : Teams.ContainsKey(teamId) ? Teams[teamId] : null;
                    if (info == null && teamId != -1)
                    {
                        throw new ServerError(Errors.Team.TEAM_NOT_FOUND);
                    }
                    return info == null ? string.Empty : Json(TeamJson(info, r.Body["prefCategories"] as JArray));
                case "MKRequestCreateTeam": return CreateTeam(r);
                case "MKRequestJoinTeam": return JoinTeam(r);
                case "MKRequestLeaveTeam": return LeaveTeam(r);
                case "MKRequestEditTeam": return EditTeam(r);
                case "MKRequestChangeMemberStatus": return ChangeMemberStatus(r);
                case "MKRequestSetTeamValues": return SetTeamValues(r);
                case "MKRequestClearTeamValues": return ClearTeamValues(r);
                default: throw Unexpected(r);
            }
        }

        private string CreateTeam(Request r)
        {
            UserRecord caller = Caller(r);
            if (TeamOf(caller.userId) != null)
            {
                throw new ServerError(Errors.Team.ALREADY_IN_TEAM);
            }
            string name = r.Str("teamName");
            if (string.IsNullOrWhiteSpace(name) || Teams.Values.Any(t => string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ServerError(Errors.Team.BAD_TEAM_NAME);
            }

            TeamRecord team = new TeamRecord
            {
                id = NextId(),
                name = name,
                badge = r.Str("badge"),
                minLevel = r.Int("minLevel"),
                open = r.Bool("open"),
                locale = r.Str("locale")
            };
            team.members.Add(new TeamMemberRecord { userId = caller.userId, status = TeamRecord.Leader });
            Teams[team.id] = team;
            return Json(TeamJson(team));
        }

        private string JoinTeam(Request r)
        {
            UserRecord caller = Caller(r);
            if (TeamOf(caller.userId) != null)
            {
                throw new ServerError(Errors.Team.ALREADY_IN_TEAM);
            }
            TeamRecord team;
            if (!Teams.TryGetValue(r.Int("teamId"), out team))
            {
                throw new ServerError(Errors.Team.TEAM_NOT_FOUND);
            }
            if (!team.ActiveMembers.Any())
            {
                throw new ServerError(Errors.Team.DEAD_TEAM);
            }
            if (team.banned.Contains(caller.userId))
            {
                throw new ServerError(Errors.Team.USER_BANNED);
            }
            if (team.ActiveMembers.Count() >= TeamSizeLimit)
            {
                throw new ServerError(Errors.Team.TEAM_FULL);
            }

            team.members.RemoveAll(m => m.userId == caller.userId);
            int status = team.open ? TeamRecord.Member : TeamRecord.Pending;
            team.members.Add(new TeamMemberRecord { userId = caller.userId, status = status });
            return Json(new JObject
            {
                { "reason", status == TeamRecord.Pending ? Errors.Team.USER_PENDING : null },
                { "teamId", team.id },
                { "status", status }
            });
        }

        private string LeaveTeam(Request r)
        {
            TeamRecord team = CallerTeam(r);
            TeamMemberRecord leaving = team.Find(r.UserId);
            team.members.Remove(leaving);
            // A leader who leaves hands the team to the next in line.
            if (leaving.status == TeamRecord.Leader)
            {
                TeamMemberRecord next = team.ActiveMembers.OrderBy(m => m.status).FirstOrDefault();
                if (next != null)
                {
                    next.status = TeamRecord.Leader;
                }
            }
            return "true";
        }

        private string EditTeam(Request r)
        {
            TeamRecord team = CallerTeam(r);
            int role = team.Find(r.UserId).status;
            if (role != TeamRecord.Leader && role != TeamRecord.CoLeader)
            {
                throw new ServerError(Errors.Team.INSUFFICIENT_ROLE);
            }
            string name = r.Str("teamName");
            if (string.IsNullOrWhiteSpace(name) || Teams.Values.Any(t => t != team && string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ServerError(Errors.Team.BAD_TEAM_NAME);
            }
            team.name = name;
            team.badge = r.Str("badge");
            team.minLevel = r.Int("minLevel");
            team.open = r.Bool("open");
            team.locale = r.Str("locale");
            return "true";
        }

        private string ChangeMemberStatus(Request r)
        {
            TeamRecord team = CallerTeam(r);
            TeamMemberRecord self = team.Find(r.UserId);
            TeamMemberRecord target = team.Find(r.Str("userId"));
            int status = r.Int("status");
            if (self.status != TeamRecord.Leader && self.status != TeamRecord.CoLeader)
            {
                throw new ServerError(Errors.Team.INSUFFICIENT_ROLE);
            }
            if (target == null)
            {
                throw new ServerError(Errors.Team.MEMBER_NOT_FOUND);
            }
            if (target.status == status)
            {
                throw new ServerError(Errors.Team.NOT_MODIFIED);
            }
            if ((status == TeamRecord.Leader || target.status == TeamRecord.Leader) && self.status != TeamRecord.Leader)
            {
                throw new ServerError(Errors.Team.INSUFFICIENT_ROLE);
            }
            if (target == self && status != TeamRecord.Leader)
            {
                throw new ServerError(Errors.Team.NEED_A_LEADER);
            }

            if (status == TeamRecord.Leader)
            {
                self.status = TeamRecord.CoLeader;
            }
            if (status == TeamRecord.Kicked || status == TeamRecord.Banned || status == TeamRecord.Rejected)
            {
                team.members.Remove(target);
                if (status == TeamRecord.Banned)
                {
                    team.banned.Add(target.userId);
                }
            }
            target.status = status;
            return "true";
        }

        private string SetTeamValues(Request r)
        {
            TeamRecord team = CallerTeam(r);
            foreach (JObject value in r.Arr("values").OfType<JObject>())
            {
                string key = r.UserId + "_" + value.Value<string>("category") + "_" + value.Value<string>("key");
                string text = value.Value<string>("value");
                // ValueTypes order: Int, Float, String.
                switch (value.Value<int>("type"))
                {
                    case 0: team.teamData.SetInt(key, long.Parse(text, CultureInfo.InvariantCulture)); break;
                    case 1: team.teamData.SetFloat(key, double.Parse(text, CultureInfo.InvariantCulture)); break;
                    default: team.teamData.SetString(key, text); break;
                }
            }
            return "true";
        }

        private string ClearTeamValues(Request r)
        {
            TeamRecord team = CallerTeam(r);
            string prefix = r.UserId + "_" + (r.Str("specificCategory") == null ? string.Empty : r.Str("specificCategory") + "_");
            List<string> keys = r.Body["specificKeys"] is JArray ? r.Arr("specificKeys").Select(Wire.Str).ToList() : null;
            team.teamData.RemoveWhere(k => k.StartsWith(prefix) && (keys == null || keys.Any(key => k.EndsWith("_" + key))));
            return "true";
        }

        private JObject DonationJson(DonationRequestRecord request)
        {
            return new JObject
            {
                { "id", request.id },
                { "user", Users.ContainsKey(request.userId) ? Users[request.userId].ToJson() : null },
                { "requestData", request.requestData },
                { "requestCount", request.requestCount },
                { "donatedCount", request.donatedCount },
                { "expires", request.expires }
            };
        }

        private bool IsOpen(DonationRequestRecord request)
        {
            return request.donatedCount < request.requestCount && (request.expires == null || request.expires > Now);
        }

        private string TeamDonationEndpoint(Request r)
        {
            UserRecord caller = Caller(r);
            switch (r.Type)
            {
                case "MKRequestActiveDonationRequests":
                    TeamRecord team = CallerTeam(r);
                    return Json(new JArray(DonationRequests.Where(d => d.teamId == team.id && IsOpen(d)).Select(DonationJson)));

                case "MKRequestNewDonationRequest":
                    TeamRecord own = CallerTeam(r);
                    if (r.Int("requestCount") <= 0)
                    {
                        throw new ServerError(Errors.BAD_REQUEST_DATA);
                    }
                    JToken expires = r.Body["expires"];
                    DonationRequestRecord created = new DonationRequestRecord
                    {
                        id = NextId(),
                        userId = caller.userId,
                        teamId = own.id,
                        requestData = r.Str("requestData"),
                        requestCount = r.Int("requestCount"),
                        expires = expires == null || expires.Type == JTokenType.Null ? (DateTime?)null : expires.Value<DateTime>().ToUniversalTime()
                    };
                    DonationRequests.Add(created);
                    return Json(DonationJson(created));

                case "MKRequestMakeDonation":
                    TeamRecord donorTeam = CallerTeam(r);
                    DonationRequestRecord request = DonationRequests.FirstOrDefault(d => d.id == r.Int("donationRequestId"));
                    int count = request == null ? 0 : Math.Min(r.Int("donationCount"), request.requestCount - request.donatedCount);
                    if (request == null || request.teamId != donorTeam.id || request.userId == caller.userId || !IsOpen(request) || count <= 0)
                    {
                        return string.Empty;
                    }
                    request.donatedCount += count;
                    DonatedItems.Add(new DonatedItemRecord
                    {
                        id = NextId(),
                        donationRequestId = request.id,
                        fromUserId = caller.userId,
                        toUserId = request.userId,
                        count = count,
                        requestData = request.requestData
                    });
                    return Json(DonationJson(request));

                case "MKRequestDonatedItems":
                    return Json(new JArray(DonatedItems.Where(d => d.toUserId == caller.userId && !d.collected).Select(d => new JObject
                    {
                        { "id", d.id },
                        { "donationRequestId", d.donationRequestId },
                        { "user", Users.ContainsKey(d.fromUserId) ? Users[d.fromUserId].ToJson() : null },
                        { "count", d.count },
                        { "requestData", d.requestData }
                    })));

                case "MKRequestCollectDonations":
                    List<int> ids = r.Arr("ids").Select(t => t.Value<int>()).ToList();
                    foreach (DonatedItemRecord item in DonatedItems.Where(d => d.toUserId == caller.userId && ids.Contains(d.id)))
                    {
                        item.collected = true;
                    }
                    return "true";

                default: throw Unexpected(r);
            }
        }

        private string GiftEndpoint(Request r)
        {
            if (string.IsNullOrEmpty(r.UserId))
            {
                throw new ServerError(Errors.Gift.NULL_USER_ID);
            }
            UserRecord caller = Caller(r);
            switch (r.Type)
            {
                case "MKRequestSendGifts":
                    JArray gifts = r.Arr("gifts");
                    if (gifts.Count == 0)
                    {
                        throw new ServerError(Errors.Gift.NO_GIFTS);
                    }
                    int failed = 0;
                    foreach (JObject gift in gifts.OfType<JObject>())
                    {
                        string target = gift.Value<string>("targetUser");
                        if (!Users.ContainsKey(target ?? string.Empty))
                        {
                            failed++;
                            continue;
                        }
                        Gifts.Add(new GiftRecord { id = NextId(), fromUserId = caller.userId, toUserId = target, json = gift.Value<string>("json") });
                    }
                    if (failed > 0)
                    {
                        throw new ServerError(Errors.Gift.ONE_OR_MORE_FAILED);
                    }
                    return "true";

                case "MKRequestGetGifts":
                    List<GiftRecord> received = Gifts.Where(g => g.toUserId == caller.userId).ToList();
                    JObject collection = new JObject
                    {
                        { "received", new JArray(received.Select(g => new JObject { { "id", g.id }, { "json", g.json }, { "from", g.fromUserId } })) },
                        { "sent", new JArray(Gifts.Where(g => g.fromUserId == caller.userId).Select(g => new JObject { { "id", g.id }, { "json", g.json }, { "to", g.toUserId } })) }
                    };
                    if (r.Bool("removeReceivedOnGet"))
                    {
                        Gifts.RemoveAll(received.Contains);
                    }
                    return Json(collection);

                case "MKRequestRemoveGifts":
                    List<int> giftIds = r.Arr("giftIds").Select(t => t.Value<int>()).ToList();
                    List<GiftRecord> removed = Gifts.Where(g => g.toUserId == caller.userId && giftIds.Contains(g.id)).ToList();
                    Gifts.RemoveAll(removed.Contains);
                    return Json(new JArray(removed.Select(g => g.id)));

                default: throw Unexpected(r);
            }
        }
    }
}
