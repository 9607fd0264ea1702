/*
 * Client-side access to team features: finding, creating, joining, leaving and editing teams,
 * changing member status, reading team info, storing per-member key/value team data, and team
 * donations. Each network method builds a request object, posts it with MKNet.SendPostRequest to
 * the "team" or "teamdonation" uri, logs failures through MKNetLog, and, where a delegate is
 * taken, reports the result from inside the response callback. The only shared state is UserTeam,
 * assigned by GetMyTeam and cleared by a successful LeaveTeam. The value getters, totals and
 * GetAllValues read UserTeam.teamData, so they reflect the team as last fetched by GetMyTeam, not
 * values just sent by SetTeamValues.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;
using TorvaRa.Networking.Teams;
using TorvaRa.Networking.UserIdentification;
using TorvaRa.Networking.UserData;

namespace TorvaRa.Networking
{
    public static class MKTeams
    {
        private delegate void InternalDonationRequestCallback(string error, MKDonationRequest request);

        /// <summary>
        /// Receives a single team, or null when the request could not be made or the server
        /// reported an error.
        /// </summary>
        public delegate void TeamDelegate(MKTeam team);

        public delegate void TeamListDelegate(List<MKTeam> teams);

        public delegate void TeamJoinResponseDelegate(TeamJoinResponse response);

        /// <summary>
        /// Receives a text result; which text depends on the method, so see each caller for what it
        /// passes.
        /// </summary>
        public delegate void TeamActionResponse(string error);

        public delegate void DonationDelegate(bool success, MKDonationRequest request);

        public delegate void DonationListDelegate(List<MKDonationRequest> requests);

        public delegate void DonatedItemsDelegate(List<MKDonatedItem> items);

        /// <summary>
        /// Written only by GetMyTeam, which stores whatever GetTeamInfo returned, including null
        /// after a failed request, and by LeaveTeam, which sets it to null when the server answers
        /// "true".
        /// </summary>
        public static MKTeam UserTeam { get; private set; }

        /// <summary>
        /// SetTeamValues checks every key against this limit and sends nothing if even one key is
        /// longer.
        /// </summary>
        public const int MAX_VALUE_KEY_LENGTH = 64;

        /// <summary>
        /// No current user is needed here, unlike the membership calls. The callback gets null on
        /// error, otherwise the deserialized list.
        /// </summary>
        public static void SearchForTeams( string searchString, TeamListDelegate callback)
        {
            string uri = "team";
            MKRequestFindTeams requestDataObj = new MKRequestFindTeams();
            requestDataObj.searchString = searchString;

            // Every team operation in this class posts to the same "team" uri; only the request
            // object type differs between them.
            MKNet.SendPostRequest(uri, null, requestDataObj, (response) =>
            {
                if(response.IsError)
                {
                    MKNetLog.Error("Error searching for teams: " + response.error, MKNetLogSettings.Instance.Teams);
                    callback(null);
                    return;
                }

                callback(JsonConvert.DeserializeObject<List<MKTeam>>(response.json));
            });
        }

        /// <summary>
        /// Needs MKUserID.CurrentUser; without it the callback gets null at once and nothing is
        /// sent. The new team is only returned, not stored in UserTeam, so call GetMyTeam
        /// afterwards to refresh it.
        /// </summary>
        public static void CreateTeam(string name, string badge, int minLevel, bool open, string locale, TeamDelegate callback)
        {
            if (MKUserID.CurrentUser == null)
            {
                MKNetLog.Error("Unable to perform this team request when CurrentUser is null.", MKNetLogSettings.Instance.Teams);
                callback(null);
                return;
            }

            MKRequestCreateTeam requestDataObj = new MKRequestCreateTeam
            {
                badge = badge,
                minLevel = minLevel,
                open = open,
                teamName = name,
                locale = locale
            };

            MKNet.SendPostRequest("team", null, requestDataObj, (response) => {
                if(response.IsError)
                {
                    MKNetLog.Error("Error creating team: " + response.error, MKNetLogSettings.Instance.Teams);
                    callback(null);
                    return;
                }

                callback(JsonConvert.DeserializeObject<MKTeam>(response.json));
            });
        }

        /// <summary>
        /// The callback always gets a TeamJoinResponse after a sent request: on error one is built
        /// with reason set to the error text, so callers can read reason in both cases. Only the
        /// missing-user path passes null. UserTeam is not refreshed here.
        /// </summary>
        public static void JoinTeam(int teamId, TeamJoinResponseDelegate callback)
        {
            if (MKUserID.CurrentUser == null)
            {
                MKNetLog.Error("Unable to perform this team request when CurrentUser is null.", MKNetLogSettings.Instance.Teams);
                callback(null);
                return;
            }

            string uri = "team";
            MKRequestJoinTeam requestDataObj = new MKRequestJoinTeam();
            requestDataObj.teamId = teamId;

            MKNet.SendPostRequest(uri, null, requestDataObj, (response) => {
                if(response.IsError)
                {
                    MKNetLog.Error("Error joining team: " + response.error, MKNetLogSettings.Instance.Teams);
                    callback(new TeamJoinResponse { reason = response.error });
                    return;
                }

                callback(JsonConvert.DeserializeObject<TeamJoinResponse>(response.json));
            });
        }

        /// <summary>
        /// The callback gets response.error on a transport or server error, "Left Team" when the
        /// body is exactly "true", and "Unknown error" for any other body. With no current user it
        /// gets null.
        /// </summary>
        public static void LeaveTeam(TeamActionResponse callback)
        {
            if (MKUserID.CurrentUser == null)
            {
                MKNetLog.Error("Unable to perform this team request when CurrentUser is null.", MKNetLogSettings.Instance.Teams);
                callback(null);
                return;
            }

            string uri = "team";
            MKRequestLeaveTeam requestDataObj = new MKRequestLeaveTeam();

            MKNet.SendPostRequest(uri, null, requestDataObj, (response) => {
                if(response.IsError)
                {
                    MKNetLog.Error("Error leaving team: " + response.error, MKNetLogSettings.Instance.Teams);
                    callback(response.error);
                    return;
                }
                // Ordinal, case-sensitive comparison, so only the literal body "true" clears
                // UserTeam; CollectedDonatedItems, by contrast, ignores case.
                if (response.json == "true")
                {
                    UserTeam = null;
                    callback("Left Team");
                }
                else
                {
                    callback("Unknown error");
                }
            });
        }

        /// <summary>
        /// Needs a current user. The response body is ignored; the callback always receives
        /// response.error, whether or not IsError was set, and UserTeam is not updated with the new
        /// settings.
        /// </summary>
        public static void EditTeam(string name, string badge, int minLevel, bool open, string locale, TeamActionResponse callback)
        {
            if (MKUserID.CurrentUser == null)
            {
                MKNetLog.Error("Unable to perform this team request when CurrentUser is null.", MKNetLogSettings.Instance.Teams);
                callback(null);
                return;
            }

            MKRequestEditTeam requestDataObj = new MKRequestEditTeam
            {
                teamName = name,
                badge = badge,
                minLevel = minLevel,
                open = open,
                locale = locale
            };

            MKNet.SendPostRequest("team", null, requestDataObj, (response) => {
                if(response.IsError)
                {
                    // Only logs; the callback below still runs for both outcomes.
                    MKNetLog.Error("Error editing team: " + response.error, MKNetLogSettings.Instance.Teams);
                }
                callback(response.error);
            });
        }

        /// <summary>
        /// Same reporting pattern as EditTeam: the callback gets response.error after the request,
        /// or null when there is no current user.
        /// </summary>
        public static void ChangeMemberStatus(string userId, MembershipStatus newStatus, TeamActionResponse callback)
        {
            if (MKUserID.CurrentUser == null)
            {
                MKNetLog.Error("Unable to perform this team request when CurrentUser is null.", MKNetLogSettings.Instance.Teams);
                callback(null);
                return;
            }

            string uri = "team";
            MKRequestChangeMemberStatus requestDataObj = new MKRequestChangeMemberStatus();
            requestDataObj.userId = userId;
            requestDataObj.status = newStatus;

            MKNet.SendPostRequest(uri, null, requestDataObj, (response) => {
                if (response.IsError)
                {
                    MKNetLog.Error("Error updating member status: " + response.error, MKNetLogSettings.Instance.Teams);
                }
                callback(response.error);
            });
        }

        /// <summary>
        /// The callback is optional here (null-checked), unlike the other team calls. Passing -1 to
        /// GetTeamInfo is the case that requires a current user, and its result, even null after a
        /// failure, replaces UserTeam.
        /// </summary>
        public static void GetMyTeam(TeamDelegate callback, List<string> prefCategories)
        {
            if (MKUserID.CurrentUser == null)
            {
                MKNetLog.Error("Unable to perform this team request when CurrentUser is null.", MKNetLogSettings.Instance.Teams);
                if (callback != null)
                    callback(null);
                return;
            }

            GetTeamInfo(-1, prefCategories, (team) =>
            {
                UserTeam = team;
                // Extra log line only when team logging is set to Verbose.
                if(MKNetLogSettings.Instance.Teams == LoggingMode.Verbose)
                    Debug.Log("Acquired users team: " + (UserTeam == null ? "null" : UserTeam.name));
                if (callback != null)
                    callback(team);
            });
        }

        /// <summary>
        /// A current user is required only when teamId is -1; any other id can be queried without
        /// one. prefCategories is forwarded in the request unchanged.
        /// </summary>
        public static void GetTeamInfo( int teamId, List<string> prefCategories, TeamDelegate callback)
        {
            if (teamId == -1 && MKUserID.CurrentUser == null)
            {
                MKNetLog.Error("Unable to perform this team request when CurrentUser is null.", MKNetLogSettings.Instance.Teams);
                callback(null);
                return;
            }

            string uri = "team";
            MKRequestTeamInfo requestDataObj = new MKRequestTeamInfo();
            requestDataObj.teamId = teamId;
            requestDataObj.prefCategories = prefCategories;

            MKNet.SendPostRequest(uri, null, requestDataObj, (response) => {
                if (response.IsError)
                {
                    MKNetLog.Error("Error getting team info: " + response.error, MKNetLogSettings.Instance.Teams);
                    callback(null);
                    return;
                }

                // The deserialized team is handed back without touching UserTeam; only GetMyTeam
                // stores it.
                callback(JsonConvert.DeserializeObject<MKTeam>(response.json));
            });
        }

        /// <summary>
        /// Fetches several teams in one request; no current user is required, and the callback gets
        /// null on error.
        /// </summary>
        public static void GetTeamInfoMulti(int[] teamIds, TeamListDelegate callback)
        {
            string uri = "team";
            var requestDataObj = new MKRequestTeamInfoMulti();
            requestDataObj.teamIds = teamIds;

            MKNet.SendPostRequest(uri, null, requestDataObj, (response) => {
                if (response.IsError)
                {
                    MKNetLog.Error("Error getting team info: " + response.error, MKNetLogSettings.Instance.Teams);
                    callback(null);
                    return;
                }
                callback(JsonConvert.DeserializeObject<List<MKTeam>>(response.json));
            });
        }

        /// <summary>
        /// count is passed to the server as is; the callback gets null on error, otherwise the
        /// deserialized list.
        /// </summary>
        public static void GetRandomTeams( int count, TeamListDelegate callback)
        {
            string uri = "team";
            MKRequestRandomTeams requestDataObj = new MKRequestRandomTeams();
            requestDataObj.count = count;

            MKNet.SendPostRequest(uri, null, requestDataObj, (response) => {
                if (response.IsError)
                {
                    MKNetLog.Error("Error getting random teams: " + response.error, MKNetLogSettings.Instance.Teams);
                    callback(null);
                    return;
                }

                callback(JsonConvert.DeserializeObject<List<MKTeam>>(response.json));
            });
        }

        #region KeyValues

        /// <summary>
        /// Converted with the current culture's ToString; the type tag Int is sent alongside so the
        /// value can be read back as an integer.
        /// </summary>
        public static void SetTeamValue( string category, string key, int value)
        {
            SetTeamValue(category, key, value.ToString(), ValueTypes.Int);
        }

        /// <summary>
        /// Formatted with the invariant culture so the decimal separator is always a dot, for
        /// example 2.5f becomes "2.5" even on a locale that writes "2,5".
        /// </summary>
        public static void SetTeamValue( string category, string key, float value)
        {
            SetTeamValue(category, key, value.ToString(CultureInfo.InvariantCulture), ValueTypes.Float);
        }

        /// <summary>
        /// A three-argument call with a string value binds to this overload rather than the one
        /// with an optional parameter, and it forwards with the String type tag.
        /// </summary>
        public static void SetTeamValue( string category, string key, string value)
        {
            SetTeamValue(category, key, value.ToString(), ValueTypes.String);
        }

        /// <summary>
        /// Wraps one value in a single-item list and sends it through SetTeamValues, so the
        /// key-length check applies to it too.
        /// </summary>
        public static void SetTeamValue( string category, string key, string value, ValueTypes type = ValueTypes.String)
        {
            List<MKRequestSetTeamValues.Value> valueList = new List<MKRequestSetTeamValues.Value>();
            valueList.Add(new MKRequestSetTeamValues.Value
            {
                category = category,
                key = key,
                value = value,
                type = type
            });
            SetTeamValues(valueList);
        }

        /// <summary>
        /// Fire-and-forget: there is no callback, and failures are only logged. A null list logs
        /// and sends nothing; an empty list is still posted. The local UserTeam.teamData is not
        /// changed, so reads reflect the update only after GetMyTeam runs again.
        /// </summary>
        public static void SetTeamValues( List<MKRequestSetTeamValues.Value> values)
        {
            if(values != null)
            {
                foreach (MKRequestSetTeamValues.Value value in values)
                {
                    // Returns from the whole method, so one over-long key drops every value in the
                    // batch, not just that one.
                    if (value.key.Length > MAX_VALUE_KEY_LENGTH)
                    {
                        MKNetLog.Error("Team values must have keys no longer than " + MAX_VALUE_KEY_LENGTH + " characters long.", MKNetLogSettings.Instance.Teams);
                        return;
                    }
                }

                string uri = "team";
                MKRequestSetTeamValues requestDataObj = new MKRequestSetTeamValues();
                requestDataObj.values = values;

                MKNet.SendPostRequest(uri, null, requestDataObj, (response) => {
                    if (response.IsError)
                    {
                        MKNetLog.Error("Error setting team values: " + response.error, MKNetLogSettings.Instance.Teams);
                    }
                });
            }
            else
            {
                MKNetLog.Error("No values specified.", MKNetLogSettings.Instance.Teams);
            }
        }

        /// <summary>
        /// Both filters are optional and sent as given, including null. There is no callback, and
        /// UserTeam.teamData is not changed locally.
        /// </summary>
        public static void RemoveMyTeamValues( string category = null,  List<string> keys = null)
        {
            string uri = "team";
            MKRequestClearTeamValues requestDataObj = new MKRequestClearTeamValues();
            requestDataObj.specificKeys = keys;
            requestDataObj.specificCategory = category;

            MKNet.SendPostRequest(uri, null, requestDataObj, (response) => {
                if (response.IsError)
                {
                    MKNetLog.Error("Error clearing team values: " + response.error, MKNetLogSettings.Instance.Teams);
                }
            });
        }

        /// <summary>
        /// Looks up the composite key in the cached UserTeam, so UserTeam must already have been
        /// loaded by GetMyTeam. For user "u1", category "stats" and key "xp" the lookup key is
        /// "u1_stats_xp"; defaultValue is passed to GetInt along with it.
        /// </summary>
        public static int GetTeamValue( string category, string key, string userId, int defaultValue)
        {
            return UserTeam.teamData.GetInt(GetCompositeKey(userId, category, key), defaultValue);
        }

        public static float GetTeamValue( string category, string key, string userId, float defaultValue)
        {
            return UserTeam.teamData.GetFloat(GetCompositeKey(userId, category, key), defaultValue);
        }

        public static string GetTeamValue( string category, string key, string userId, string defaultValue)
        {
            return UserTeam.teamData.GetString(GetCompositeKey(userId, category, key), defaultValue);
        }

        /// <summary>
        /// Sums one value across the team. With onlyIncludeActive, each current member contributes
        /// their value or defaultValue, so with members worth 5 and missing and a default of 1 the
        /// total is 6. Otherwise every stored integer key ending in "_category_key" is added,
        /// including keys of users no longer in teamMembers. Returns 0 when UserTeam is null.
        /// </summary>
        public static int GetTeamTotal( string category, string key, int defaultValue, bool onlyIncludeActive)
        {
            int ret = 0;

            if(UserTeam != null)
            {
                if(onlyIncludeActive)
                {
                    foreach(MKTeamMember m in UserTeam.teamMembers)
                    {
                        ret += UserTeam.teamData.GetInt(GetCompositeKey(m.user.userId, category, key), defaultValue);
                    }
                }
                else
                {
                    // The suffix is the composite key without its user part, e.g. "_stats_xp"
                    // matches "u1_stats_xp" and "u2_stats_xp".
                    string valueSuffix = string.Format("_{0}_{1}", category, key);
                    foreach(string k in UserTeam.teamData.integers.Keys)
                    {
                        if(k.EndsWith(valueSuffix))
                        {
                            ret += UserTeam.teamData.GetInt(k, defaultValue);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Float counterpart of the integer total, scanning teamData.floats in the all-keys mode;
        /// returns 0 when UserTeam is null.
        /// </summary>
        public static float GetTeamTotal( string category, string key, float defaultValue, bool onlyIncludeActive)
        {
            float ret = 0f;

            if (UserTeam != null)
            {
                if (onlyIncludeActive)
                {
                    foreach (MKTeamMember m in UserTeam.teamMembers)
                    {
                        ret += UserTeam.teamData.GetFloat(GetCompositeKey(m.user.userId, category, key), defaultValue);
                    }
                }
                else
                {
                    string valueSuffix = string.Format("_{0}_{1}", category, key);
                    foreach (string k in UserTeam.teamData.floats.Keys)
                    {
                        if (k.EndsWith(valueSuffix))
                        {
                            ret += UserTeam.teamData.GetFloat(k, defaultValue);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds the "user_category_key" layout that both the lookups and the suffix scans in this
        /// class depend on.
        /// </summary>
        private static string GetCompositeKey(string user, string category, string key)
        {
            return string.Format("{0}_{1}_{2}", user, category, key);
        }

        /// <summary>
        /// Returns a map from user id to value. In active mode the keys are the current members'
        /// ids, each with their value or defaultValue; otherwise only users who actually have a
        /// stored integer for this category and key appear. Returns an empty map when UserTeam is
        /// null.
        /// </summary>
        public static Dictionary<string, int> GetAllValues( string category, string key, int defaultValue, bool onlyIncludeActive)
        {
            Dictionary<string, int> ret = new Dictionary<string, int>();
            if(UserTeam != null)
            {
                if(onlyIncludeActive)
                {
                    foreach (MKTeamMember m in UserTeam.teamMembers)
                    {
                        ret.Add(m.user.userId, GetTeamValue(category, key, m.user.userId, defaultValue));
                    }
                }
                else
                {
                    string valueSuffix = string.Format("_{0}_{1}", category, key);
                    foreach (string k in UserTeam.teamData.integers.Keys)
                    {
                        if (k.EndsWith(valueSuffix))
                        {
                            // The user id is taken as the text before the first underscore of the
                            // composite key.
                            string humanReadableUserID = k.Split('_')[0];
                            ret.Add(humanReadableUserID, UserTeam.teamData.GetInt(k, defaultValue));
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Float counterpart, reading teamData.floats in the all-keys mode.
        /// </summary>
        public static Dictionary<string, float> GetAllValues( string category, string key, float defaultValue, bool onlyIncludeActive)
        {
            Dictionary<string, float> ret = new Dictionary<string, float>();
            if (UserTeam != null)
            {
                if (onlyIncludeActive)
                {
                    foreach (MKTeamMember m in UserTeam.teamMembers)
                    {
                        ret.Add(m.user.userId, GetTeamValue(category, key, m.user.userId, defaultValue));
                    }
                }
                else
                {
                    string valueSuffix = string.Format("_{0}_{1}", category, key);
                    foreach (string k in UserTeam.teamData.floats.Keys)
                    {
                        if (k.EndsWith(valueSuffix))
                        {
                            string humanReadableUserID = k.Split('_')[0];
                            ret.Add(humanReadableUserID, UserTeam.teamData.GetFloat(k, defaultValue));
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// String counterpart, reading teamData.strings in the all-keys mode.
        /// </summary>
        public static Dictionary<string, string> GetAllValues( string category, string key, string defaultValue, bool onlyIncludeActive)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            if (UserTeam != null)
            {
                if (onlyIncludeActive)
                {
                    foreach (MKTeamMember m in UserTeam.teamMembers)
                    {
                        ret.Add(m.user.userId, GetTeamValue(category, key, m.user.userId, defaultValue));
                    }
                }
                else
                {
                    string valueSuffix = string.Format("_{0}_{1}", category, key);
                    foreach (string k in UserTeam.teamData.strings.Keys)
                    {
                        if (k.EndsWith(valueSuffix))
                        {
                            string humanReadableUserID = k.Split('_')[0];
                            ret.Add(humanReadableUserID, UserTeam.teamData.GetString(k, defaultValue));
                        }
                    }
                }
            }
            return ret;
        }

        #endregion

        #region TeamDonations

        /// <summary>
        /// The callback gets an empty list when the request fails or the body is empty, so callers
        /// need not handle an error separately from the case of no requests.
        /// </summary>
        public static void GetDonationRequests(DonationListDelegate onComplete)
        {
            string uri = "teamdonation";
            MKRequestActiveDonationRequests requestDataObj = new MKRequestActiveDonationRequests();
            MKNet.SendPostRequest(uri, null, requestDataObj, (response) =>
            {
                List<MKDonationRequest> requests = new List<MKDonationRequest>();
                if (response.IsError)
                {
                    MKNetLog.Error("Error processing team donation request: " + response.error, MKNetLogSettings.Instance.Teams);
                }
                else if(!string.IsNullOrEmpty(response.json))
                {
                    requests = JsonConvert.DeserializeObject<List<MKDonationRequest>>(response.json);
                }
                onComplete(requests);
            });
        }

        /// <summary>
        /// Creates a new donation request for the current player; expires may be null and is sent
        /// unchanged. The outcome comes back through MakeRequest.
        /// </summary>
        public static void RequestTeamDonation(string data, int count, DateTime? expires, DonationDelegate onComplete)
        {
            MKRequestNewDonationRequest requestDataObj = new MKRequestNewDonationRequest();
            requestDataObj.requestCount = count;
            requestDataObj.requestData = data;
            requestDataObj.expires = expires;
            MakeRequest(requestDataObj, onComplete);
        }

        /// <summary>
        /// Gives donationCount items toward the request with id donationId; the updated request, if
        /// returned, comes back through MakeRequest.
        /// </summary>
        public static void DonateToTeammate(int donationId, int donationCount, DonationDelegate onComplete)
        {
            MKRequestMakeDonation requestDataObj = new MKRequestMakeDonation();
            requestDataObj.donationRequestId = donationId;
            requestDataObj.donationCount = donationCount;
            MakeRequest(requestDataObj, onComplete);
        }

        /// <summary>
        /// The callback gets null on error, otherwise the deserialized list of items donated to
        /// this player.
        /// </summary>
        public static void GetDonatedItems( DonatedItemsDelegate onComplete)
        {
            string uri = "teamdonation";
            MKRequestDonatedItems requestDataObj = new MKRequestDonatedItems();
            MKNet.SendPostRequest(uri, null, requestDataObj, (response) =>
            {
                if (response.IsError)
                {
                    MKNetLog.Error("Error processing team donation request: " + response.error, MKNetLogSettings.Instance.Teams);
                    onComplete(null);
                }
                else
                {
                    List<MKDonatedItem> items = JsonConvert.DeserializeObject<List<MKDonatedItem>>(response.json);
                    onComplete(items);
                }
            });
        }

        /// <summary>
        /// Reports true only when the body equals "true", compared ignoring case; any other body,
        /// or an error, gives false.
        /// </summary>
        public static void CollectedDonatedItems( List<int> ids, SuccessFailDelegate onComplete)
        {
            string uri = "teamdonation";
            MKRequestCollectDonations requestDataObj = new MKRequestCollectDonations();
            requestDataObj.ids = ids;
            MKNet.SendPostRequest(uri, null, requestDataObj, (response) =>
            {
                if (response.IsError)
                {
                    MKNetLog.Error("Error processing team donation request: " + response.error, MKNetLogSettings.Instance.Teams);
                    onComplete(false);
                }
                else
                {
                    onComplete(response.json.Equals("true", StringComparison.OrdinalIgnoreCase));
                }
            });
        }

        /// <summary>
        /// Shared sender for the donation calls that return one MKDonationRequest. onComplete is
        /// optional. The success flag reflects only the transport result, so a success with an
        /// empty body gives true together with a null request.
        /// </summary>
        static void MakeRequest( MKRequestBody body, DonationDelegate onComplete)
        {
            MKNet.SendPostRequest("teamdonation", null, body, (response) =>
            {
                MKDonationRequest request = null;
                if (response.IsError)
                {
                    MKNetLog.Error("Error processing team donation request: " + response.error, MKNetLogSettings.Instance.Teams);
                }
                else if (!string.IsNullOrEmpty(response.json))
                {
                    request = JsonConvert.DeserializeObject<MKDonationRequest>(response.json);
                }
                if (onComplete != null)
                {
                    onComplete(!response.IsError, request);
                }
            });
        }

        #endregion

    }
}
