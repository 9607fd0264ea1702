// Stand-in for the game's backend: what it keeps in memory, one small record per kind of thing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class UserRecord
    {
        public string userId;
        public string name;
        public string locale;
        public bool restrictedTracking;
        public DataCollection data = new DataCollection();
        public int dataVersion;

        public JObject ToJson()
        {
            return new JObject { { "userId", userId }, { "name", name } };
        }
    }

    /// <summary>
    /// Values by type, one dictionary each, as MKUserDataCollection carries them. A key lives in
    /// one dictionary only.
    /// </summary>
    public class DataCollection
    {
        public Dictionary<string, long> integers = new Dictionary<string, long>();
        public Dictionary<string, double> floats = new Dictionary<string, double>();
        public Dictionary<string, string> strings = new Dictionary<string, string>();

        public static DataCollection From(JObject json)
        {
            DataCollection c = new DataCollection();
            if (json == null)
            {
                return c;
            }
            foreach (JProperty p in Props(json["integers"])) c.SetInt(p.Name, p.Value.Value<long>());
            foreach (JProperty p in Props(json["floats"])) c.SetFloat(p.Name, p.Value.Value<double>());
            foreach (JProperty p in Props(json["strings"])) c.SetString(p.Name, Wire.Str(p.Value));
            return c;
        }

        private static IEnumerable<JProperty> Props(JToken token)
        {
            JObject obj = token as JObject;
            return obj == null ? Enumerable.Empty<JProperty>() : obj.Properties();
        }

        public void SetInt(string key, long value) { Remove(key); integers[key] = value; }
        public void SetFloat(string key, double value) { Remove(key); floats[key] = value; }
        public void SetString(string key, string value) { Remove(key); strings[key] = value; }

        public void Remove(string key)
        {
            integers.Remove(key);
            floats.Remove(key);
            strings.Remove(key);
        }

        public void RemoveWhere(Func<string, bool> match)
        {
            foreach (string key in integers.Keys.Concat(floats.Keys).Concat(strings.Keys).Where(match).ToList())
            {
                Remove(key);
            }
        }

        public void Merge(DataCollection newer)
        {
            foreach (var p in newer.integers) SetInt(p.Key, p.Value);
            foreach (var p in newer.floats) SetFloat(p.Key, p.Value);
            foreach (var p in newer.strings) SetString(p.Key, p.Value);
        }

        public bool HasKey(string key)
        {
            return integers.ContainsKey(key) || floats.ContainsKey(key) || strings.ContainsKey(key);
        }

        public JObject ToJson(Func<string, bool> include = null)
        {
            Func<string, bool> keep = include ?? (k => true);
            return new JObject
            {
                { "integers", new JObject(integers.Where(p => keep(p.Key)).Select(p => new JProperty(p.Key, p.Value))) },
                { "floats", new JObject(floats.Where(p => keep(p.Key)).Select(p => new JProperty(p.Key, p.Value))) },
                { "strings", new JObject(strings.Where(p => keep(p.Key)).Select(p => new JProperty(p.Key, p.Value))) }
            };
        }
    }

    public class LeaderboardRecord
    {
        public int id;
        public string name;
        public bool team;
        /// <summary>
        /// Members by user id, with their best score (0 until they submit one).
        /// </summary>
        public Dictionary<string, long> scores = new Dictionary<string, long>();
        /// <summary>
        /// Team id, then user id, then the sum of that member's submitted team scores.
        /// </summary>
        public Dictionary<int, Dictionary<string, long>> teamScores = new Dictionary<int, Dictionary<string, long>>();
    }

    public class TeamMemberRecord
    {
        public string userId;
        public int status;
    }

    public class TeamRecord
    {
        public const int Pending = 0, Leader = 2, CoLeader = 3, Member = 4, Kicked = 5, Banned = 6, Rejected = 7;

        public int id;
        public string name;
        public string badge;
        public int minLevel;
        public bool open;
        public string locale;
        public List<TeamMemberRecord> members = new List<TeamMemberRecord>();
        public HashSet<string> banned = new HashSet<string>();
        public DataCollection teamData = new DataCollection();

        public static bool IsActive(int status)
        {
            return status == Leader || status == CoLeader || status == Member;
        }

        public IEnumerable<TeamMemberRecord> ActiveMembers { get { return members.Where(m => IsActive(m.status)); } }

        public TeamMemberRecord Find(string userId)
        {
            return members.FirstOrDefault(m => m.userId == userId);
        }
    }

    public class DonationRequestRecord
    {
        public int id;
        public string userId;
        public int teamId;
        public string requestData;
        public int requestCount;
        public int donatedCount;
        public DateTime? expires;
    }

    public class DonatedItemRecord
    {
        public int id;
        public int donationRequestId;
        public string fromUserId;
        public string toUserId;
        public int count;
        public string requestData;
        public bool collected;
    }

    public class GiftRecord
    {
        public int id;
        public string fromUserId;
        public string toUserId;
        public string json;
    }

    public class EventDefinition
    {
        public int id;
        public string name;
        public double startOffsetHours;
        public double endOffsetHours;
        public int leaderboardId = -1;
        public JObject data = new JObject();
        public bool isLocalTime;
    }

    public class ContentCodeDefinition
    {
        public string code;
        public string json;
        /// <summary>
        /// Uses across all users; 0 means no limit.
        /// </summary>
        public int maxUses;
        public string minAppVersion;
        public List<string> redeemedBy = new List<string>();
    }

    public class EmailRecord
    {
        public string email;
        public string firstName;
        public string lastName;
        public string userId;
        /// <summary>
        /// 0 Unregistered, 1 Registered, 2 Verified, as EmailStatus orders them.
        /// </summary>
        public int status;
        /// <summary>
        /// The code the verification mail would carry.
        /// </summary>
        public string verificationCode;
    }

    public class SupportTicketRecord
    {
        public int id;
        public string userId;
        public string email;
        public string message;
        public JObject metaData;
        public bool open = true;
    }

    public class BundleRecord
    {
        public string bundle;
        public byte[] bytes;
        public DateTime buildTime;

        public string Hash
        {
            get
            {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
                }
            }
        }

        public uint Crc
        {
            get
            {
                uint crc = 0xFFFFFFFF;
                foreach (byte b in bytes)
                {
                    crc ^= b;
                    for (int i = 0; i < 8; i++)
                    {
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                    }
                }
                return ~crc;
            }
        }
    }

    public class UserFileRecord
    {
        public string ownerUserId;
        public string name;
        public byte[] data;
        /// <summary>
        /// 0 Private, 1 Public, as FileAccessMode orders them.
        /// </summary>
        public int access;
        public DateTime uploadDate;
    }

    public class AnalyticsRecord
    {
        public string userId;
        public string name;
        public JToken data;
        public bool hashMatched;
    }
}
