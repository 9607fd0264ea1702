using TorvaRa.Networking.Leaderboard;
using TorvaRa.Networking.Teams;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TorvaRa.Networking
{
    /// <summary>
    /// Functions to work with the leaderboard API.
    /// </summary>
    public static class MKLeaderboards
    {
        //=======================
        // Callbacks
        //=======================
        /// <summary>
        /// A leaderboard callback
        /// </summary>
        /// <param name="leaderboard"></param>
        public delegate void LeaderboardDelegate(MKLeaderboard leaderboard);
        /// <summary>
        /// A leaderboards list callback
        /// </summary>
        /// <param name="leaderboards"></param>
        public delegate void LeaderboardListDelegate(List<MKLeaderboard> leaderboards);
        /// <summary>
        /// A leaderboard rows callback
        /// </summary>
        /// <param name="leaderboardRows"></param>
        public delegate void LeaderboardRowsDelegate(List<MKLeaderboardRow> leaderboardRows);
        /// <summary>
        /// A team leaderboard rows callback
        /// </summary>
        /// <param name="leaderboardRows"></param>
        public delegate void TeamLeaderboardRowsDelegate(List<MKTeamLeaderboardRow> leaderboardRows);
        /// <summary>
        /// Gets all active leaderboards.
        /// </summary>
        /// <param name="onComplete">Completion callback.</param>
        public static void GetActiveLeaderboards(LeaderboardListDelegate onComplete)
        {
            // Every per-leaderboard call posts to the "leaderboard" controller, and the action
            // field picks the operation.
            string controller = "leaderboard";
            MKRequestLeaderboard request = new MKRequestLeaderboard();
            request.action = LeaderboardRequestType.GetActive;
            MKNet.SendPostRequest(
                controller,
                null,
                request,
                delegate (MKNet.Response response)
                {
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error obtaining active leaderboards: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                        onComplete(null);
                    }
                    else
                    {
                        // A successful response whose body does not parse yields null. It is
                        // logged but still passed on, so the callback gets null both on a request
                        // error and on a parse failure.
                        List<MKLeaderboard> result = JsonConvert.DeserializeObject<List<MKLeaderboard>>(response.json, MKNet.jsonSettings);
                        if (result == null)
                        {
                            MKNetLog.Error("Error parsing leaderboards data: " + response.json, MKNetLogSettings.Instance.Leaderboards);
                        }

                        // onComplete is invoked without a null check here, so callers must always
                        // pass one.
                        onComplete(result);
                    }
                });
        }

        /// <summary>
        /// Finds a leaderboard by its name.
        /// </summary>
        /// <param name="name">Name of the leaderboard to find</param>
        /// <param name="onComplete">Returns the leaderboard or null if not found</param>
        public static void FindLeaderboard(string name, LeaderboardDelegate onComplete)
        {
            // Fetches the full active list on every call; nothing is cached between lookups.
            GetActiveLeaderboards(delegate (List<MKLeaderboard> leaderboards)
            {
                MKLeaderboard returnValue = null;
                if (leaderboards != null)
                {
                    foreach (MKLeaderboard leaderboard in leaderboards)
                    {
                        // Ordinal, case-insensitive match, so "Weekly" finds "WEEKLY". The first
                        // match in server order wins.
                        if (leaderboard.name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                            returnValue = leaderboard;
                            break;
                        }
                    }
                }

                // Null means either that the list request failed or that no name matched; the
                // callback cannot tell which.
                onComplete(returnValue);
            });
        }

        /// <summary>
        /// Joins the user to a leaderboard and adds the user to any default teams.
        /// </summary>
        /// <param name="leaderboardId">Leaderboard identifier.</param>
        /// <param name="onComplete">Completion callback.</param>
        public static void JoinLeaderboard(int leaderboardId, SuccessFailDelegate onComplete)
        {
            string controller = "leaderboard";
            MKRequestLeaderboard request = new MKRequestLeaderboard();
            request.action = LeaderboardRequestType.Join;
            request.leaderboardId = leaderboardId;

            MKNet.SendPostRequest(
                controller,
                null,
                request,
                delegate (MKNet.Response response)
                {
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error joining leaderboard: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                        onComplete(false);
                    }
                    else
                    {
                        // The body is compared with "true" after lowercasing. Any other body, such
                        // as "1" or an empty string, is reported as failure.
                        onComplete(response.json.ToLower() == "true");
                    }
                });
        }

        /// <summary>
        /// Gets the users leaderboard rows.
        /// </summary>
        /// <param name="leaderboardId">Leaderboard identifier.</param>
        /// <param name="onComplete">Completion callback passing back a list of rows or null on failure.</param>
        public static void GetLeaderboard(int leaderboardId, LeaderboardRowsDelegate onComplete)
        {
            string controller = "leaderboard";
            MKRequestLeaderboard request = new MKRequestLeaderboard();
            request.action = LeaderboardRequestType.GetRows;
            request.leaderboardId = leaderboardId;

            MKNet.SendPostRequest(
                controller,
                null, 
                request,
                delegate (MKNet.Response response)
                {
                    List<MKLeaderboardRow> rows = null;
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error obtaining leaderboard data: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                    }
                    else
                    {
                        // Rows are parsed with the shared MKNet settings.
                        rows = JsonConvert.DeserializeObject<List<MKLeaderboardRow>>(response.json, MKNet.jsonSettings);
                        if (rows == null)
                        {
                            MKNetLog.Error("Error parsing leaderboard data: " + response.json, MKNetLogSettings.Instance.Leaderboards);
                        }
                        else
                        {
                            // Highest score first. For example, scores 50, 200, 120 become 200,
                            // 120, 50. List.Sort is not stable, so rows with equal scores can come
                            // back in any order.
                            rows.Sort(delegate (MKLeaderboardRow a, MKLeaderboardRow b)
                            {
                                return b.score.CompareTo(a.score);
                            });
                        }
                    }

                    // onComplete is optional here; on error or a parse failure it receives null.
                    if (onComplete != null)
                    {
                        onComplete(rows);
                    }
                });
        }

        /// <summary>
        /// Checks if the user has joined a leaderboard
        /// </summary>
        /// <param name="leaderboardId">Leaderboard identifier.</param>
        /// <param name="onComplete">Completion callback passing <c>true</c> if the user has joined, <c>false</c> otherwise</param>
        public static void CheckIfJoined(int leaderboardId, SuccessFailDelegate onComplete)
        {
            string controller = "leaderboard";
            MKRequestLeaderboard request = new MKRequestLeaderboard();
            request.action = LeaderboardRequestType.JoinCheck;
            request.leaderboardId = leaderboardId;

            MKNet.SendPostRequest(
                controller, 
                null,
                request,
                delegate (MKNet.Response response)
                {
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error checking leaderboard: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                        onComplete(false);
                    }
                    else
                    {
                        // Only a body of "true" (any case) counts as joined. Anything else, and
                        // any request error, reports false.
                        onComplete(response.json.ToLower() == "true");
                    }
                });
        }
        /// <summary>
        /// Submits a score to the leaderboard.  Note that the leaderboard is automatically joined before this call process.
        /// </summary>
        /// <param name="leaderboardId">Leaderboard identifier.</param>
        /// <param name="score">The score.</param>
        /// <param name="associatedEventId">Associated event identifier.</param>
        /// <param name="onComplete">Completion callback passing true on success.</param>
        public static void SubmitLeaderboardScore(int leaderboardId, long score, int associatedEventId = -1, SuccessFailDelegate onComplete = null)
        {
            // associatedEventId defaults to -1 and is sent as given.
            MKRequestLeaderboard request = new MKRequestLeaderboard
            {
                action = LeaderboardRequestType.SubmitScore,
                leaderboardId = leaderboardId,
                score = score,
                associatedEventId = associatedEventId
            };

            MKNet.SendPostRequest(
                "leaderboard",
                null, 
                request, 
                delegate (MKNet.Response response)
                {
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error submitting leaderboard score: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                        // onComplete is optional, so a score can be submitted without waiting for
                        // the result.
                        if (onComplete != null)
                        {
                            onComplete(false);
                        }
                    }
                    else if (onComplete != null)
                    {
                        // Success needs a body of "true" in any case; any other body reports
                        // false.
                        onComplete(response.json.ToLower() == "true");
                    }
                });
        }
        /// <summary>
        /// Gets the users friends leaderboard.  All friendUserIds will be automatically joined to the leaderboard.
        /// </summary>
        /// <param name="leaderboardId">Leaderboard identifier.</param>
        /// <param name="friendUserIds">Friend user identifiers.</param>
        /// <param name="onComplete">Completion callback passing back a list of rows or null on failure.</param>
        public static void GetFriendsLeaderboard(int leaderboardId, List<string> friendUserIds, LeaderboardRowsDelegate onComplete)
        {
            string controller = "leaderboard";
            MKRequestFriendsLeaderboard request = new MKRequestFriendsLeaderboard();
            request.leaderboardId = leaderboardId;
            request.friendsUserIds = friendUserIds;

            MKNet.SendPostRequest(
                controller,
                null, 
                request,
                delegate (MKNet.Response response)
                {
                    List<MKLeaderboardRow> rows = null;
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error obtaining friends leaderboard data: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                    }
                    else
                    {
                        rows = JsonConvert.DeserializeObject<List<MKLeaderboardRow>>(response.json, MKNet.jsonSettings);
                        if (rows == null)
                        {
                            MKNetLog.Error("Error parsing friends leaderboard data: " + response.json, MKNetLogSettings.Instance.Leaderboards);
                        }
                        else
                        {
                            // Highest score first, as in GetLeaderboard. Ties have no guaranteed
                            // order.
                            rows.Sort(delegate (MKLeaderboardRow a, MKLeaderboardRow b)
                            {
                                return b.score.CompareTo(a.score);
                            });
                        }
                    }

                    if (onComplete != null)
                    {
                        onComplete(rows);
                    }
                });
        }
        /// <summary>
        /// Receives the parsed global leaderboard, or null when the request failed or the body could not
        /// be deserialized.
        /// </summary>
        public delegate void GlobalLeaderboardDelegate(GlobalLeaderboardResponse leaderboardData);
        /// <summary>
        /// Get a global leaderboard results.
        /// </summary>
        /// <param name="leaderboardName">Name of the global leaderboard to get.</param>
        /// <param name="locale">Locale for which to get the leaderboard.</param>
        /// <param name="callback">Callback on completion.</param>
        public static void GetGlobalLeaderboard(string leaderboardName, string locale, GlobalLeaderboardDelegate callback)
        {
            // The request carries both the leaderboard name and the locale.
            MKRequestGlobalLeaderboard request = new MKRequestGlobalLeaderboard(leaderboardName, locale);

            MKNet.SendPostRequest(
                "globalleaderboard",
                null,
                request,
                delegate (MKNet.Response response)
                {
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error obtaining global leaderboard data: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                        callback(null);
                    }
                    else
                    {
                        GlobalLeaderboardResponse result = JsonConvert.DeserializeObject<GlobalLeaderboardResponse>(response.json);
                        if (result == null)
                        {
                            MKNetLog.Error("Error deserializing global leaderboard data: " + response.json, MKNetLogSettings.Instance.Leaderboards);
                        }

                        // Invoked even when result is null, so callers must handle a null payload.
                        callback(result);
                    }
                });
        }

        /// <summary>
        /// Submits a score to the leaderboard if the user is part of a team.  Note that the leaderboard is automatically joined before this call process.
        /// </summary>
        /// <param name="leaderboardId">Leaderboard identifier.</param>
        /// <param name="score">The score.</param>
        /// <param name="associatedEventId">Associated event identifier.</param>
        /// <param name="onComplete">Completion callback passing true on success.</param>
        public static void SubmitTeamLeaderboardScore(int leaderboardId, long score, int associatedEventId = -1, SuccessFailDelegate onComplete = null)
        {
            // Team scores go to the "teamleaderboard" controller instead of "leaderboard".
            MKRequestSubmitTeamLeaderboardScore request = new MKRequestSubmitTeamLeaderboardScore
            {
                leaderboardId = leaderboardId,
                score = score,
                associatedEventId = associatedEventId
            };

            MKNet.SendPostRequest(
                "teamleaderboard",
                null,
                request,
                delegate (MKNet.Response response)
                {
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error submitting team leaderboard score: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                        if (onComplete != null)
                        {
                            onComplete(false);
                        }
                    }
                    else if (onComplete != null)
                    {
                        // As with solo scores, only a body of "true" (any case) reports success.
                        onComplete(response.json.ToLower() == "true");
                    }
                });
        }
        /// <summary>
        /// Gets the team members leaderboard.
        /// </summary>
        /// <param name="leaderboardId">Leaderboard identifier.</param>
        /// <param name="teamId">Team identifier.</param>
        /// <param name="onComplete">Completion callback passing back a list of rows or null on failure.</param>
        public static void GetTeamMembersLeaderboard(int leaderboardId, int teamId, LeaderboardRowsDelegate onComplete)
        {
            MKRequestTeamLeaderboard request = new MKRequestTeamLeaderboard();
            request.leaderboardId = leaderboardId;
            // teamOnly = true asks for member rows, which parse as MKLeaderboardRow.
            request.teamOnly = true;

            MKNet.SendPostRequest(
                "teamleaderboard",
                null,
                request,
                delegate (MKNet.Response response)
                {
                    List<MKLeaderboardRow> rows = null;
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error obtaining team leaderboard data: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                    }
                    else
                    {
                        rows = JsonConvert.DeserializeObject<List<MKLeaderboardRow>>(response.json, MKNet.jsonSettings);
                        if (rows == null)
                        {
                            MKNetLog.Error("Error parsing team leaderboard data: " + response.json, MKNetLogSettings.Instance.Leaderboards);
                        }
                        else
                        {
                            rows.Sort(delegate (MKLeaderboardRow a, MKLeaderboardRow b)
                            {
                                return b.score.CompareTo(a.score);
                            });
                        }
                    }

                    if (onComplete != null)
                    {
                        onComplete(rows);
                    }
                });
        }

        /// <summary>
        /// Gets the teams leaderboard.
        /// </summary>
        /// <param name="leaderboardId">Leaderboard identifier.</param>
        /// <param name="teamId">Team identifier.</param>
        /// <param name="onComplete">Completion callback passing back a list of rows or null on failure.</param>
        public static void GetTeamsLeaderboard(int leaderboardId, int teamId, TeamLeaderboardRowsDelegate onComplete)
        {
            MKRequestTeamLeaderboard request = new MKRequestTeamLeaderboard();
            request.leaderboardId = leaderboardId;
            // teamOnly = false asks for rows per team, which parse as MKTeamLeaderboardRow.
            request.teamOnly = false;

            MKNet.SendPostRequest(
                "teamleaderboard",
                null,
                request,
                delegate (MKNet.Response response)
                {
                    List<MKTeamLeaderboardRow> rows = null;
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error obtaining team leaderboard data: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                    }
                    else
                    {
                        rows = JsonConvert.DeserializeObject<List<MKTeamLeaderboardRow>>(response.json, MKNet.jsonSettings);
                        if (rows == null)
                        {
                            MKNetLog.Error("Error parsing team leaderboard data: " + response.json, MKNetLogSettings.Instance.Leaderboards);
                        }
                        else
                        {
                            rows.Sort(delegate (MKTeamLeaderboardRow a, MKTeamLeaderboardRow b)
                            {
                                return b.score.CompareTo(a.score);
                            });
                        }
                    }

                    if (onComplete != null)
                    {
                        onComplete(rows);
                    }
                });
        }

        /// <summary>
        /// Gets the friends leaderboard.
        /// </summary>
        /// <param name="leaderboardId">Leaderboard identifier.</param>
        /// <param name="friendUserIds">Friend user identifiers.</param>
        /// <param name="onComplete">Completion callback passing back a list of team leaderboard rows or null on failure.</param>
        public static void GetFriendsLeaderboard(int leaderboardId, List<string> friendUserIds, TeamLeaderboardRowsDelegate onComplete)
        {
            // This overload shares its name and first two parameters with the solo version; the
            // callback's delegate type picks which one runs. Passing a bare null for onComplete
            // will not compile, because it matches both overloads.
            MKRequestFriendsLeaderboard request = new MKRequestFriendsLeaderboard();
            request.leaderboardId = leaderboardId;
            request.friendsUserIds = friendUserIds;

            MKNet.SendPostRequest(
                "teamleaderboard",
                null,
                request,
                delegate (MKNet.Response response)
                {
                    List<MKTeamLeaderboardRow> rows = null;
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error obtaining friends leaderboard data: " + response.error, MKNetLogSettings.Instance.Leaderboards);
                    }
                    else
                    {
                        // Parsed as team rows from the "teamleaderboard" controller; the other
                        // overload parses solo rows from "leaderboard".
                        rows = JsonConvert.DeserializeObject<List<MKTeamLeaderboardRow>>(response.json, MKNet.jsonSettings);
                        if (rows == null)
                        {
                            MKNetLog.Error("Error parsing friends leaderboard data: " + response.json, MKNetLogSettings.Instance.Leaderboards);
                        }
                        else
                        {
                            rows.Sort(delegate (MKTeamLeaderboardRow a, MKTeamLeaderboardRow b)
                            {
                                // Highest score first; ties have no guaranteed order.
                                return b.score.CompareTo(a.score);
                            });
                        }
                    }

                    if (onComplete != null)
                    {
                        onComplete(rows);
                    }
                });
        }
    }
}
