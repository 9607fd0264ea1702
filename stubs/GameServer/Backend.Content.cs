// Stand-in for the game's backend: events, content codes, email, support, receipts, bundles, user files, analytics and config.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Backend
    {
        private static readonly Regex emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private static readonly Regex fileNamePattern = new Regex(@"^[\w\-]+$");

        /// <summary>
        /// Event times in data.json are hours from the server's start.
        /// </summary>
        public DateTime EventStart(EventDefinition e) { return startTime.AddHours(e.startOffsetHours); }
        public DateTime EventEnd(EventDefinition e) { return startTime.AddHours(e.endOffsetHours); }

        private bool IsRunning(EventDefinition e, int lookAheadHours)
        {
            return EventStart(e) <= Now.AddHours(lookAheadHours) && EventEnd(e) > Now;
        }

        private string EventsEndpoint(Request r)
        {
            int lookAhead = r.Int("lookAheadHours");
            return Json(new JArray(Events.Where(e => IsRunning(e, lookAhead)).Select(e => new JObject
            {
                { "id", e.id },
                { "name", e.name },
                { "start", EventStart(e) },
                { "end", EventEnd(e) },
                { "leaderboardId", e.leaderboardId },
                { "data", e.data ?? new JObject() },
                { "isLocalTime", e.isLocalTime }
            })));
        }

        private string ContentCodeEndpoint(Request r)
        {
            string code = r.Str("code") ?? string.Empty;
            ContentCodeDefinition def = ContentCodes.FirstOrDefault(c => string.Equals(c.code, code, StringComparison.OrdinalIgnoreCase));
            if (def == null)
            {
                throw new ServerError(Errors.ContentCode.NOT_FOUND);
            }
            UserRecord caller = Caller(r);
            Version appVersion;
            if (def.minAppVersion != null && (!Version.TryParse(r.Headers["appVersion"], out appVersion) || appVersion < Version.Parse(def.minAppVersion)))
            {
                throw new ServerError(Errors.ContentCode.INELIGIBLE);
            }
            if (def.redeemedBy.Contains(caller.userId))
            {
                throw new ServerError(Errors.ContentCode.ALREADY_REDEEMED);
            }
            if (def.maxUses > 0 && def.redeemedBy.Count >= def.maxUses)
            {
                throw new ServerError(Errors.ContentCode.LIMIT_REACHED);
            }
            def.redeemedBy.Add(caller.userId);
            return Json(new JObject { { "json", def.json } });
        }

        private string EmailEndpoint(Request r)
        {
            string email = r.Str("email") ?? string.Empty;
            EmailRecord record;
            Emails.TryGetValue(email, out record);
            switch (r.Type)
            {
                case "MKRequestRegisterEmail":
                    if (!emailPattern.IsMatch(email))
                    {
                        throw new ServerError(Errors.Email.INVALID_EMAIL);
                    }
                    if (record == null)
                    {
                        Emails[email] = record = new EmailRecord { email = email, status = 1 };
                    }
                    record.firstName = r.Str("firstName");
                    record.lastName = r.Str("lastName");
                    record.userId = r.UserId;
                    if (r.Bool("verify") && record.status != 2)
                    {
                        record.verificationCode = random.Next(100000, 1000000).ToString();
                    }
                    return "true";

                case "MKRequestEmailVerify":
                    if (record == null)
                    {
                        throw new ServerError(Errors.Email.EMAIL_NOT_REGISTERED);
                    }
                    if (record.verificationCode == null || record.verificationCode != r.Str("verificationCode"))
                    {
                        throw new ServerError(Errors.Email.INVALID_VERIFICATION);
                    }
                    record.status = 2;
                    return "true";

                case "MKRequestEmailStatus":
                    return (record == null ? 0 : record.status).ToString();

                case "MKRequestUnregisterEmail":
                    if (record == null)
                    {
                        throw new ServerError(Errors.Email.EMAIL_NOT_REGISTERED);
                    }
                    Emails.Remove(email);
                    return "true";

                default: throw Unexpected(r);
            }
        }

        private string SupportEndpoint(Request r)
        {
            UserRecord caller = Caller(r);
            if (SupportTickets.Count(t => t.userId == caller.userId && t.open) >= SupportTicketLimit)
            {
                throw new ServerError(Errors.Support.TOO_MANY_TICKETS);
            }
            SupportTickets.Add(new SupportTicketRecord
            {
                id = NextId(),
                userId = caller.userId,
                email = r.Str("email"),
                message = r.Str("message"),
                metaData = r.Obj("metaData")
            });
            return "true";
        }

        /// <summary>
        /// The stand-in cannot ask a store, so no receipt is ever verified: every one is a
        /// Failure (VerificationResult order: SuccessProduction, SuccessSandbox, Failure, ...).
        /// </summary>
        private string ValidationEndpoint(Request r)
        {
            Receipts.Add(r.Body);
            return Json(new JObject { { "result", 2 }, { "sendToAppsFlyer", false } });
        }

        private string AssetBundleEndpoint(Request r)
        {
            if (Bundles.Count == 0)
            {
                throw new ServerError(Errors.Bundle.NO_MANIFEST);
            }
            return Json(new JObject
            {
                { "bundles", new JArray(Bundles.Select(b => new JObject
                    {
                        { "buildTime", b.buildTime },
                        { "bundle", b.bundle },
                        { "hash", b.Hash },
                        { "crc", b.Crc }
                    })) },
                { "buildVersion", BundleBuildVersion }
            });
        }

        /// <summary>
        /// GET .../v-{buildVersion}/{platform}/{bundle}; the platform segment may be empty.
        /// </summary>
        public byte[] BundleBytes(string path)
        {
            lock (gate)
            {
                string[] segments = path.Split('/');
                string version = segments.FirstOrDefault(s => s.StartsWith("v-"));
                BundleRecord bundle = Bundles.FirstOrDefault(b => b.bundle == segments[segments.Length - 1]);
                return version == "v-" + BundleBuildVersion && bundle != null ? bundle.bytes : null;
            }
        }

        private string UserFilesEndpoint(Request r)
        {
            switch (r.Type)
            {
                case "MKRequestUserFilesUpload":
                    UserRecord uploader = Caller(r);
                    string name = r.Str("name") ?? string.Empty;
                    byte[] data;
                    try
                    {
                        data = Convert.FromBase64String(r.Str("base64Data") ?? string.Empty);
                    }
                    catch (FormatException)
                    {
                        throw new ServerError(Errors.UserFiles.FAILED_TO_UPLOAD);
                    }
                    if (!fileNamePattern.IsMatch(name) || data.Length == 0)
                    {
                        throw new ServerError(Errors.UserFiles.FAILED_TO_UPLOAD);
                    }
                    UserFileRecord existing = Files.FirstOrDefault(f => f.ownerUserId == uploader.userId && f.name == name);
                    // UploadMode order: ReplaceExisting, ErrorIfExists.
                    if (existing != null && r.Int("mode") == 1)
                    {
                        throw new ServerError(Errors.UserFiles.FILE_ALREADY_EXISTS);
                    }
                    if (existing == null && Files.Count(f => f.ownerUserId == uploader.userId) >= UserFileLimit)
                    {
                        throw new ServerError(Errors.UserFiles.LIMIT_REACHED);
                    }
                    Files.Remove(existing);
                    DateTime now = Now;
                    Files.Add(new UserFileRecord
                    {
                        ownerUserId = uploader.userId,
                        name = name,
                        data = data,
                        access = r.Int("access"),
                        uploadDate = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc)
                    });
                    return "true";

                case "MKRequestUserFilesList":
                    JArray items = new JArray();
                    foreach (JObject identifier in r.Arr("identifiers").OfType<JObject>())
                    {
                        UserRecord owner = Resolve(identifier);
                        foreach (UserFileRecord file in Files.Where(f => owner != null && f.ownerUserId == owner.userId && (f.access == 1 || f.ownerUserId == r.UserId)))
                        {
                            JObject ownerJson = (JObject)identifier.DeepClone();
                            ownerJson["userId"] = owner.userId;
                            items.Add(new JObject { { "name", file.name }, { "owner", ownerJson }, { "uploadDate", file.uploadDate } });
                        }
                    }
                    return Json(new JObject { { "files", items } });

                case "MKRequestUserFileDownload":
                    UserRecord fileOwner = Resolve(r.Obj("owner"));
                    UserFileRecord wanted = Files.FirstOrDefault(f => fileOwner != null && f.ownerUserId == fileOwner.userId && f.name == r.Str("name")
                        && (f.access == 1 || f.ownerUserId == r.UserId));
                    if (wanted == null)
                    {
                        throw new ServerError(Errors.UserFiles.FILE_NOT_FOUND);
                    }
                    return Json(new JObject { { "base64Data", Convert.ToBase64String(wanted.data) } });

                case "MKRequestUserFilesDelete":
                    UserRecord deleter = Caller(r);
                    string[] names = r.Arr("filenames").Select(Wire.Str).ToArray();
                    Files.RemoveAll(f => f.ownerUserId == deleter.userId && names.Contains(f.name));
                    return "true";

                default: throw Unexpected(r);
            }
        }

        /// <summary>
        /// Data is accepted when Hash is the upper-case MD5 of its ASCII bytes, as the client
        /// computes it; otherwise the answer is Forbidden (MKAnalyticsResponseCode order).
        /// </summary>
        private string AnalyticsEndpoint(Request r)
        {
            string data = r.Str("Data") ?? string.Empty;
            string hash;
            using (MD5 md5 = MD5.Create())
            {
                hash = string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(data)).Select(b => b.ToString("X2")));
            }
            bool matched = hash == r.Str("Hash");
            JToken parsed;
            try
            {
                parsed = JToken.Parse(data);
            }
            catch (JsonException)
            {
                parsed = data;
            }
            AnalyticsEvents.Add(new AnalyticsRecord { userId = r.UserId, name = r.Str("Name"), data = parsed, hashMatched = matched });
            return Json(new JObject { { "ResponseCode", matched ? 0 : 1 } });
        }

        /// <summary>
        /// A client holding the current version gets the bare version number back.
        /// </summary>
        private string ConfigEndpoint(Request r)
        {
            if (ConfigValues.Count == 0)
            {
                throw new ServerError(Errors.Config.NOT_FOUND);
            }
            if (r.Int("cacheVersion", -1) == ConfigVersion)
            {
                return ConfigVersion.ToString();
            }
            return Json(new JObject { { "version", ConfigVersion }, { "config", JsonConvert.SerializeObject(ConfigValues) } });
        }
    }
}
