// Stand-in for the game's backend: users, their identifiers and their saved data with versions.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Backend
    {
        // UserDataSyncServiceAction order.
        private const int NewUnidentifiedUser = 0, NewIdentifiedUser = 1, UnassignIdentifier = 2, AssignIdentifier = 3,
            Sync = 4, GetUserById = 5, DeleteUser = 6, ReassignIdentifier = 7;

        public UserRecord CreateUser(bool restrictedTracking = false)
        {
            UserRecord user = new UserRecord
            {
                userId = Guid.NewGuid().ToString("N"),
                name = "Player " + (Users.Count + 1),
                restrictedTracking = restrictedTracking
            };
            Users[user.userId] = user;
            return user;
        }

        private string UsersEndpoint(Request r)
        {
            switch (r.Type)
            {
                case "MKRequestUser": return UserAction(r);
                case "MKRequestFacebookLink": return FacebookLink(r);
                case "MKRequestSetUserLocale":
                    Caller(r).locale = r.Str("locale");
                    return "true";
                case "MKRequestUserIdLink":
                    return Json(new JArray(r.Arr("identifiers").OfType<JObject>().Select(Resolve).Where(u => u != null).Distinct().Select(u => u.ToJson())));
                default: throw Unexpected(r);
            }
        }

        private string UserAction(Request r)
        {
            JObject identifier = r.Obj("identifier");
            int type = identifier == null ? -1 : identifier.Value<int>("type");
            string id = identifier == null ? null : Wire.Str(identifier["id"]);
            // Identifier actions apply to the identifier's user, or else to the caller.
            UserRecord target = FindUser(identifier == null ? null : Wire.Str(identifier["userId"])) ?? FindUser(r.UserId);

            switch (r.Int("action"))
            {
                case NewUnidentifiedUser:
                    return Json(CreateUser(r.Headers["restrictedTracking"] == "true").ToJson());

                case NewIdentifiedUser:
                    UserRecord created = CreateUser(r.Headers["restrictedTracking"] == "true");
                    if (!string.IsNullOrEmpty(id))
                    {
                        Identifiers[IdentifierKey(type, id)] = created.userId;
                    }
                    return Json(created.ToJson());

                case GetUserById:
                    UserRecord found = Resolve(type, id);
                    return found == null ? string.Empty : Json(found.ToJson());

                case AssignIdentifier:
                    string owner = OwnerOf(type, id);
                    if (target == null || string.IsNullOrEmpty(id) || (owner != null && owner != target.userId))
                    {
                        return "false";
                    }
                    Identifiers[IdentifierKey(type, id)] = target.userId;
                    return "true";

                case ReassignIdentifier:
                    if (target == null || string.IsNullOrEmpty(id))
                    {
                        return "false";
                    }
                    Identifiers[IdentifierKey(type, id)] = target.userId;
                    return "true";

                case UnassignIdentifier:
                    if (target == null || OwnerOf(type, id) != target.userId || type == IdUser)
                    {
                        return "false";
                    }
                    Identifiers.Remove(IdentifierKey(type, id));
                    return "true";

                case Sync:
                    JObject user = r.Obj("user");
                    UserRecord synced = FindUser(user == null ? null : Wire.Str(user["userId"]));
                    if (synced == null || synced.userId != r.UserId)
                    {
                        return "false";
                    }
                    synced.name = Wire.Str(user["name"]) ?? synced.name;
                    return "true";

                case DeleteUser:
                    UserRecord deleted = FindUser(r.UserId);
                    if (deleted == null)
                    {
                        return "false";
                    }
                    Users.Remove(deleted.userId);
                    foreach (string key in Identifiers.Where(p => p.Value == deleted.userId).Select(p => p.Key).ToList())
                    {
                        Identifiers.Remove(key);
                    }
                    return "true";

                default: throw Unexpected(r);
            }
        }

        /// <summary>
        /// Connect answers the user owning the Facebook id, linking it to the caller when nobody
        /// owns it yet; disconnect unlinks it from the caller and answers nobody.
        /// </summary>
        private string FacebookLink(Request r)
        {
            UserRecord caller = Caller(r);
            string facebookId = r.Str("facebookUserId");
            if (string.IsNullOrEmpty(facebookId) || string.IsNullOrEmpty(r.Str("facebookAccessToken")))
            {
                throw new ServerError(Errors.BAD_REQUEST_DATA);
            }

            string key = IdentifierKey(IdFacebook, facebookId);
            if (r.Bool("disconnect"))
            {
                if (OwnerOf(IdFacebook, facebookId) == caller.userId)
                {
                    Identifiers.Remove(key);
                }
                return string.Empty;
            }

            UserRecord owner = Resolve(IdFacebook, facebookId);
            if (owner == null)
            {
                Identifiers[key] = caller.userId;
                owner = caller;
            }
            return Json(owner.ToJson());
        }

        private string UserDataEndpoint(Request r)
        {
            UserRecord user = Caller(r);
            switch (r.Type)
            {
                case "MKRequestUserDataLoad":
                    JArray keys = r.Body["keys"] as JArray;
                    Func<string, bool> wanted = keys == null ? null : k => keys.Any(t => Wire.Str(t) == k);
                    return Json(new JObject
                    {
                        { "serverData", user.dataVersion > 0 ? (JToken)user.data.ToJson(wanted) : JValue.CreateNull() },
                        { "serverVersion", user.dataVersion }
                    });

                case "MKRequestUserDataChanges":
                    bool fullReplace = r.Bool("fullReplace");
                    if (!fullReplace && r.Int("clientVersion") != user.dataVersion && user.dataVersion > 0)
                    {
                        return Json(new JObject { { "serverData", user.data.ToJson() }, { "serverVersion", user.dataVersion } });
                    }

                    DataCollection changes = DataCollection.From(r.Obj("changes"));
                    if (fullReplace)
                    {
                        user.data = changes;
                    }
                    else
                    {
                        user.data.Merge(changes);
                        foreach (JToken key in r.Arr("deleteKeys"))
                        {
                            user.data.Remove(Wire.Str(key));
                        }
                    }
                    user.dataVersion++;
                    return Json(new JObject { { "serverData", JValue.CreateNull() }, { "serverVersion", user.dataVersion } });

                default: throw Unexpected(r);
            }
        }
    }
}
