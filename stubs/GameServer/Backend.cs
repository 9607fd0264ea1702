// Stand-in for the game's backend: the state it keeps and the dispatch of each request by endpoint and body type.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>
    /// All state is in memory and every answer is computed from the requests received and the
    /// served data (data.json). Handlers run one at a time under one lock.
    /// </summary>
    public partial class Backend
    {
        // UserDataSyncServiceIdType order.
        public const int IdFacebook = 0, IdDevice = 3, IdUser = 4;

        private readonly object gate = new object();
        private readonly DateTime startTime = DateTime.UtcNow;
        private readonly Random random = new Random();
        private int nextId = 1;
        private readonly List<string> received = new List<string>();

        public readonly Dictionary<string, UserRecord> Users = new Dictionary<string, UserRecord>();
        /// <summary>
        /// "type:id" of an identifier, to the user id owning it.
        /// </summary>
        public readonly Dictionary<string, string> Identifiers = new Dictionary<string, string>();
        public readonly Dictionary<int, LeaderboardRecord> Leaderboards = new Dictionary<int, LeaderboardRecord>();
        public readonly Dictionary<int, TeamRecord> Teams = new Dictionary<int, TeamRecord>();
        public readonly List<DonationRequestRecord> DonationRequests = new List<DonationRequestRecord>();
        public readonly List<DonatedItemRecord> DonatedItems = new List<DonatedItemRecord>();
        public readonly List<GiftRecord> Gifts = new List<GiftRecord>();
        public readonly List<EventDefinition> Events = new List<EventDefinition>();
        public readonly List<ContentCodeDefinition> ContentCodes = new List<ContentCodeDefinition>();
        public readonly Dictionary<string, EmailRecord> Emails = new Dictionary<string, EmailRecord>(StringComparer.OrdinalIgnoreCase);
        public readonly List<SupportTicketRecord> SupportTickets = new List<SupportTicketRecord>();
        public readonly List<JObject> Receipts = new List<JObject>();
        public readonly List<BundleRecord> Bundles = new List<BundleRecord>();
        public readonly List<UserFileRecord> Files = new List<UserFileRecord>();
        public readonly List<AnalyticsRecord> AnalyticsEvents = new List<AnalyticsRecord>();
        public readonly Dictionary<string, string> ConfigValues = new Dictionary<string, string>();

        public int ConfigVersion;
        public int BundleBuildVersion;
        public int SupportTicketLimit = 3;
        public int UserFileLimit = 10;
        public int TeamSizeLimit = 50;

        /// <summary>
        /// How far the server clock runs ahead of this machine's clock.
        /// </summary>
        public TimeSpan ClockOffset;

        /// <summary>
        /// "endpoint BodyType" of every request answered so far, oldest first.
        /// </summary>
        public string[] ReceivedRequests
        {
            get { lock (gate) { return received.ToArray(); } }
        }

        public DateTime Now { get { return DateTime.UtcNow + ClockOffset; } }
        public long NowMs { get { return (long)(Now - DateTime.UnixEpoch).TotalMilliseconds; } }

        public Backend(JObject data)
        {
            foreach (JObject lb in Items(data["leaderboards"]))
            {
                LeaderboardRecord record = lb.ToObject<LeaderboardRecord>();
                Leaderboards[record.id] = record;
            }
            foreach (JObject ev in Items(data["events"]))
            {
                Events.Add(ev.ToObject<EventDefinition>());
            }
            foreach (JObject code in Items(data["contentCodes"]))
            {
                ContentCodes.Add(new ContentCodeDefinition
                {
                    code = code.Value<string>("code"),
                    json = code["json"] == null ? "{}" : code["json"].ToString(Formatting.None),
                    maxUses = code.Value<int?>("maxUses") ?? 0,
                    minAppVersion = code.Value<string>("minAppVersion")
                });
            }

            JObject config = data["config"] as JObject;
            if (config != null)
            {
                ConfigVersion = config.Value<int>("version");
                foreach (JProperty p in ((JObject)config["values"]).Properties())
                {
                    ConfigValues[p.Name] = p.Value.ToString();
                }
            }

            JObject bundles = data["assetBundles"] as JObject;
            if (bundles != null)
            {
                BundleBuildVersion = bundles.Value<int>("buildVersion");
                foreach (JObject b in Items(bundles["bundles"]))
                {
                    Bundles.Add(new BundleRecord
                    {
                        bundle = b.Value<string>("bundle"),
                        bytes = Convert.FromBase64String(b.Value<string>("base64")),
                        buildTime = bundles.Value<DateTime>("buildTime")
                    });
                }
            }

            SupportTicketLimit = data.Value<int?>("supportTicketLimit") ?? SupportTicketLimit;
            UserFileLimit = data.Value<int?>("userFileLimit") ?? UserFileLimit;
            TeamSizeLimit = data.Value<int?>("teamSizeLimit") ?? TeamSizeLimit;
        }

        private static IEnumerable<JObject> Items(JToken token)
        {
            JArray array = token as JArray;
            return array == null ? Enumerable.Empty<JObject>() : array.OfType<JObject>();
        }

        /// <summary>
        /// Answers one POST with the payload text that goes into responseData, or throws a
        /// ServerError that becomes {"Message": ...}.
        /// </summary>
        public string Handle(string endpoint, Request r)
        {
            lock (gate)
            {
                received.Add(endpoint + " " + r.Type);
                UserRecord caller = FindUser(r.UserId);
                if (caller != null)
                {
                    caller.restrictedTracking = r.Headers["restrictedTracking"] == "true";
                }

                switch (endpoint)
                {
                    case "connect": return "true";
                    case "users": return UsersEndpoint(r);
                    case "userdata": return UserDataEndpoint(r);
                    case "leaderboard": return LeaderboardEndpoint(r);
                    case "globalleaderboard": return GlobalLeaderboardEndpoint(r);
                    case "teamleaderboard": return TeamLeaderboardEndpoint(r);
                    case "team": return TeamEndpoint(r);
                    case "teamdonation": return TeamDonationEndpoint(r);
                    case "gift": return GiftEndpoint(r);
                    case "events": return EventsEndpoint(r);
                    case "contentcode": return ContentCodeEndpoint(r);
                    case "emailregistration": return EmailEndpoint(r);
                    case "support": return SupportEndpoint(r);
                    case "validation": return ValidationEndpoint(r);
                    case "assetbundle": return AssetBundleEndpoint(r);
                    case "userfiles": return UserFilesEndpoint(r);
                    case "analytics": return AnalyticsEndpoint(r);
                    case "config": return ConfigEndpoint(r);
                    default: throw new ServerError(Errors.BAD_REQUEST_DATA, 404);
                }
            }
        }

        private static string Json(JToken token)
        {
            return token.ToString(Formatting.None);
        }

        private static string Bool(bool value)
        {
            return value ? "true" : "false";
        }

        private static ServerError Unexpected(Request r)
        {
            return new ServerError(Errors.BAD_REQUEST_DATA);
        }

        private int NextId()
        {
            return nextId++;
        }

        public UserRecord FindUser(string userId)
        {
            UserRecord user;
            return userId != null && Users.TryGetValue(userId, out user) ? user : null;
        }

        /// <summary>
        /// The user named by the UserId header; the request fails without one.
        /// </summary>
        private UserRecord Caller(Request r)
        {
            UserRecord user = FindUser(r.UserId);
            if (user == null)
            {
                throw new ServerError(Errors.USER_NOT_FOUND);
            }
            return user;
        }

        private static string IdentifierKey(int type, string id)
        {
            return type + ":" + id;
        }

        /// <summary>
        /// The user owning an identifier; a User identifier is the user id itself.
        /// </summary>
        public UserRecord Resolve(int type, string id)
        {
            if (type == IdUser)
            {
                return FindUser(id);
            }
            string owner;
            return id != null && Identifiers.TryGetValue(IdentifierKey(type, id), out owner) ? FindUser(owner) : null;
        }

        public string OwnerOf(int type, string id)
        {
            UserRecord user = Resolve(type, id);
            return user == null ? null : user.userId;
        }

        private UserRecord Resolve(JObject identifier)
        {
            return identifier == null ? null : Resolve(identifier.Value<int>("type"), Wire.Str(identifier["id"]));
        }
    }
}
