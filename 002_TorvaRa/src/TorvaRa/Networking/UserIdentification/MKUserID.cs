/*
 * Works out which server-side user this device belongs to and keeps that user in static state,
 * with every server call made as an asynchronous POST to the "users" endpoint. Initialize starts a
 * chain of callbacks: it looks up the cached user id, then falls back to the device identifier,
 * then creates a new user if the mode allows it. Every branch of the chain ends in
 * FinalizeInitialization. SetUser is the single place where CurrentUser changes; it saves the id
 * so a later run can recover it and raises onUserSet. The third-party and Facebook methods need a
 * current user, ask the server who already owns the external id, and then either move the device
 * to that owner or attach the id to the current user.
 */
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa.Networking.UserIdentification
{
    public static class MKUserID
    {
        /// <summary>
        /// RecoverOnly stops after the device lookup and finishes with whatever that lookup
        /// returned, which may be null. RecoverOrCreateNew goes on to create a user when the device
        /// lookup succeeds but finds nobody.
        /// </summary>
        public enum InitMode { RecoverOnly, RecoverOrCreateNew }

        /// <summary>
        /// A false success means the request failed. A true success with a null user means the
        /// server answered but named no user, either with an empty body or with a blank userId.
        /// </summary>
        public delegate void SingleUserDelegate(bool success, MKUser user);

        /// <summary>
        /// Used by FindFacebookFriends, where users is null when the request fails.
        /// </summary>
        public delegate void MultiUserDelegate(bool success, List<MKUser> users);

        public delegate void UserDelegate(MKUser user);
        /// <summary>
        /// Raised by SetUser every time the current user is replaced, including when it is set to
        /// null.
        /// </summary>
        public static event UserDelegate onUserSet;

        /// <summary>
        /// One key shared by the keychain copy and the PlayerPrefs copy of the last known user id.
        /// </summary>
        private const string GENERIC_ID_PREFS_KEY = "MKNet_UserID";

        /// <summary>
        /// Built once when the class is first used, pairing the Device id type with Unity's device
        /// unique identifier. It is sent when creating an identified user and by
        /// ReconnectDeviceIdentifier.
        /// </summary>
        private static readonly MKIdentifier deviceIdentifier = new MKIdentifier
        {
            type = UserDataSyncServiceIdType.Device,
            id = SystemInfo.deviceUniqueIdentifier
        };

        /// <summary>
        /// Set false when Initialize starts and true when the chain finishes. Initialize also reads
        /// it to decide whether to subscribe the reconnect handler.
        /// </summary>
        private static bool initialized;
        /// <summary>
        /// True from Initialize until FinalizeInitialization runs. It blocks overlapping Initialize
        /// calls and stops the reconnect handler from starting a second chain.
        /// </summary>
        private static bool initializing = false;
        /// <summary>
        /// One-shot completion callback, cleared as soon as it has been invoked.
        /// </summary>
        private static SuccessFailDelegate onInitComplete;
        /// <summary>
        /// Read by DeviceUserCallback to decide whether a missing user should be created.
        /// </summary>
        private static InitMode initMode;

        public static MKIdentifier DeviceIdentifier
        {
            get
            {
                return deviceIdentifier;
            }
        }

        public static MKUser CurrentUser { get; private set; }
        public static MKIdentifier CurrentUserIdentifier { get; private set; }

        /// <summary>
        /// Returns at once; the result arrives later through onInitComplete, which gets true only
        /// if a user ends up set.
        /// </summary>
        public static void Initialize(InitMode initMode, SuccessFailDelegate onInitComplete)
        {
            // A call made while a chain is running is only logged, and its callback is never
            // invoked.
            if (initializing)
            {
                MKNetLog.Error("Initialization in progress, wait for complete callback before calling Initialize again.",
                    MKNetLogSettings.Instance.UserID);
                return;
            }
               
            // On the first call initialized is false, so the handler is added. After that, every
            // chain ends by setting it true, so later calls skip this block and the handler is
            // added only once.
            if (!initialized)
            {
                // When the connection comes back with no user and no chain running, the lookup
                // chain is retried with the last initMode. Because onInitComplete was already
                // cleared, this retry invokes no completion callback.
                MKConnect.onConnectedStateChanged += (bool connected) =>
                {
                    if (connected && CurrentUser == null && !initializing)
                    {
                        TryGetUser();
                    }
                };
            }

            // These are set before the first request goes out because the request callbacks read
            // initMode and onInitComplete.
            MKUserID.initMode = initMode;
            initializing = true;
            initialized = false;

            MKUserID.onInitComplete = onInitComplete;

            TryGetUser();
        }

        /// <summary>
        /// First step of the chain. If there is a current or cached id, it asks for that user by a
        /// User-type identifier. With no id, it calls ExistingUserCallback(true, null) directly,
        /// which jumps straight to the device lookup.
        /// </summary>
        private static void TryGetUser()
        {
            var existingUser = GetCurrentOrCachedUserId();
            
            if (!string.IsNullOrEmpty(existingUser))
            {
                MKNetLog.Info("Attempting to get user from existing ID.", MKNetLogSettings.Instance.UserID);

                var requestBody = new MKRequestUser()
                {
                    action = UserDataSyncServiceAction.GetUserById,
                    identifier = new MKIdentifier()
                    {
                        type = UserDataSyncServiceIdType.User,
                        id = existingUser
                    }
                };

                SendRequest(requestBody, ExistingUserCallback);
            }
            else
            {
                ExistingUserCallback(true, null);
            }
        } 

        /// <summary>
        /// A failed request ends the chain with no user and does not try the device lookup. Success
        /// with a user finishes the chain. Success with no user, such as an unknown or blank id,
        /// falls back to looking up by device.
        /// </summary>
        private static void ExistingUserCallback(bool success, MKUser user)
        {
            if(!success)
            {
                FinalizeInitialization(null);
            }
            else if(user != null)
            {
                FinalizeInitialization(user);
            }
            else
            {
                MKNetLog.Info("Attempting to recover by device ID: " + SystemInfo.deviceUniqueIdentifier, MKNetLogSettings.Instance.UserID);

                var requestBody = new MKRequestUser()
                {
                    action = UserDataSyncServiceAction.GetUserById,
                    identifier = new MKIdentifier()
                    {
                        type = UserDataSyncServiceIdType.Device,
                        id = SystemInfo.deviceUniqueIdentifier
                    }
                };

                SendRequest(requestBody, DeviceUserCallback);
            }
        }

        /// <summary>
        /// Last lookup step. Under RecoverOnly it finishes even when the user is null, so
        /// onInitComplete receives false.
        /// </summary>
        private static void DeviceUserCallback(bool success, MKUser user)
        {
            if(!success)
            {
                FinalizeInitialization(null);
            }
            else if(user != null || initMode == InitMode.RecoverOnly)
            {
                FinalizeInitialization(user);
            }
            else
            {
                MKNetLog.Info("No user for device ID, creating new user.", MKNetLogSettings.Instance.UserID);

                // Under restricted tracking the new user is created with no identifier at all.
                // Otherwise the device identifier is attached, so the device lookup in a later run
                // finds this user.
                if (MKNet.RestrictedTracking)
                {
                    // No ID tracks, only create new
                    var requestBody = new MKRequestUser {action = UserDataSyncServiceAction.NewUnidentifiedUser};
                    SendRequest(requestBody, NewUserCallback);
                }
                else
                {
                    var requestBody = new MKRequestUser()
                    {
                        action = UserDataSyncServiceAction.NewIdentifiedUser,
                        identifier = DeviceIdentifier
                    };

                    SendRequest(requestBody, NewUserCallback);
                }
            }
        }
    
        /// <summary>
        /// Final step of user creation. A successful response that names no user is logged and
        /// treated the same as a failure.
        /// </summary>
        private static void NewUserCallback(bool success, MKUser user)
        {
            if(!success)
            {
                FinalizeInitialization(null);
            }
            else if(user != null)
            {
                FinalizeInitialization(user);
            }
            else
            {
                MKNetLog.Error("Something's gone very wrong, unable to obtain user data or create new user.", MKNetLogSettings.Instance.UserID);
                FinalizeInitialization(null);
            }
        }

        /// <summary>
        /// Every branch of the chain ends here. SetUser runs first, so onUserSet fires before the
        /// completion callback. The flags are reset so that Initialize can be called again.
        /// </summary>
        private static void FinalizeInitialization(MKUser user)
        {
            SetUser(user);

            initializing = false;
            initialized = true;

            if(onInitComplete != null)
            {
                onInitComplete(CurrentUser != null); // Success if we got the actual user
                onInitComplete = null;
            }
        }

        /// <summary>
        /// Links an external platform id to the current user. It rejects the call under restricted
        /// tracking, for User or Device types, for an empty id, and when there is no current user,
        /// and each rejection reports false.
        /// </summary>
        public static void AuthenticatedWithThirdParty(
            UserDataSyncServiceIdType platform, string id, SuccessFailDelegate onComplete)
        {
            if (MKNet.RestrictedTracking)
            {
                MKNetLog.Error("AuthenticatedWithThirdParty cannot process as the RestrictIdentifiers flag has been set.", MKNetLogSettings.Instance.UserID);
                onComplete(false);
                return;
            }

            // Only 3rd party Id
            if(platform == UserDataSyncServiceIdType.User ||
                platform == UserDataSyncServiceIdType.Device)
            {
                MKNetLog.Error("AuthenticatedWithThirdParty will not process User or Device platform values.", MKNetLogSettings.Instance.UserID);

                if(onComplete != null)
                {
                    onComplete(false);
                }

                return;
            }

            if(string.IsNullOrEmpty(id))
            {
                MKNetLog.Error("Cannot authenticate with null or blank ID value.", MKNetLogSettings.Instance.UserID);

                if (onComplete != null)
                {
                    onComplete(false);
                }

                return;
            }

            if (CurrentUser == null)
            {
                MKNetLog.Error("Cannot authenticate without a current user.", MKNetLogSettings.Instance.UserID);

                if (onComplete != null)
                {
                    onComplete(false);
                }

                return;
            }

            MKNetLog.Info(string.Format("AuthenticationCallback: Requesting existing user for platform - {0}   with ID: {1}", platform.ToString(), id), MKNetLogSettings.Instance.UserID);
            
            var requestBody = new MKRequestUser()
            {
                action = UserDataSyncServiceAction.GetUserById,
                identifier = new MKIdentifier()
                {
                    type = platform,
                    id = id
                }
            };

            // The lookup has four outcomes. On failure it reports false. If the id belongs to
            // another user, the device moves to that user. If it belongs to the current user,
            // nothing changes. If nobody owns it, the id is assigned to the current user.
            SendRequest(requestBody, (requestSuccess, conflictingUser) =>
            {
                if(!requestSuccess)
                {
                    // Request failure - retry later bro
                    MKNetLog.Error("Failed to associated id on server, try again later.", MKNetLogSettings.Instance.UserID);

                    if(onComplete != null)
                    {
                        onComplete(false);
                    }
                }
                else if(conflictingUser != null && conflictingUser.userId != CurrentUser.userId)
                {
                    // user exists for this identifier. Give them a new device identifier
                    // to make the existing user active
                    MKNetLog.Info("AuthenticationCallback: Conflicting user found for this ID platform pair, reassigning device ID to existing user.", MKNetLogSettings.Instance.UserID);

                    // Moving the device identifier to the conflicting user means a later device
                    // lookup during Initialize resolves to that user.
                    var assignRequest = new MKRequestUser()
                    {
                        action = UserDataSyncServiceAction.ReassignIdentifier,
                        identifier = 
                            conflictingUser.CreateIdentifier(UserDataSyncServiceIdType.Device, SystemInfo.deviceUniqueIdentifier)
                    };

                    // The switch to the conflicting user and the true result happen whether or not
                    // the reassignment succeeded; a failure is only logged.
                    SendRequest(assignRequest, assignSuccess =>
                    {
                        if (assignSuccess)
                        {
                            MKNetLog.Info("Assignment complete.", MKNetLogSettings.Instance.UserID);
                        }
                        else
                        {
                            MKNetLog.Error("Failed to assign to new user.", MKNetLogSettings.Instance.UserID);
                        }

                        // Do not run local sync on conflicting profiles - we won't post the local user back up to the server
                        // if other users have active sessions on this device.
                        SetUser(conflictingUser);

                        if(onComplete != null)
                        {
                            onComplete(true);
                        }
                    });
                }
                else if(conflictingUser != null && conflictingUser.userId == CurrentUser.userId)
                {
                    MKNetLog.Info("AuthenticationCallback: Platform ID already associated with local user.", MKNetLogSettings.Instance.UserID);

                    // Already associated with current user, we're all good.
                    if(onComplete != null)
                    {
                        onComplete(true);
                    }
                }
                else
                {
                    // We have good access to this user id. Force the ID into this user in the server data.
                    MKNetLog.Info("AuthenticationCallback: all good, assigning new id value to current user and triggering sync", MKNetLogSettings.Instance.UserID);

                    // Force active ID into server data...
                    AssignID(CurrentUser, platform, id, (assignSuccess) =>
                    {
                        // Reports the result of the assignment request from AssignID.
                        if(onComplete != null)
                        {
                            onComplete(assignSuccess);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Asks the server to remove this platform and id pair from the current user, and passes
        /// the server's boolean answer to onComplete. The platform and id are not checked here.
        /// </summary>
        public static void DisconnectThirdParty(UserDataSyncServiceIdType platform, string id, SuccessFailDelegate onComplete)
        {
            if (CurrentUser != null)
            {
                var requestBody = new MKRequestUser()
                {
                    action = UserDataSyncServiceAction.UnassignIdentifier,
                    identifier = CurrentUser.CreateIdentifier(platform, id)
                };

                SendRequest(requestBody, onComplete);
            }
            else
            {
                onComplete(false);
            }
        }

        /// <summary>
        /// Only connecting is blocked under restricted tracking; DisconnectFacebook goes straight
        /// through.
        /// </summary>
        public static void ConnectFacebook(string facebookUserId, string facebookAccessToken, SuccessFailDelegate onComplete)
        {
            if (MKNet.RestrictedTracking)
            {
                MKNetLog.Error("ConnectFacebook cannot process as the RestrictIdentifiers flag has been set.", MKNetLogSettings.Instance.UserID);
                onComplete(false);
                return;
            }
            
            ProcessFacebookRequest(false, facebookUserId, facebookAccessToken, onComplete);
        }

        public static void DisconnectFacebook(string facebookUserId, string facebookAccessToken, SuccessFailDelegate onComplete)
        {
            ProcessFacebookRequest(true, facebookUserId, facebookAccessToken, onComplete);
        }

        /// <summary>
        /// Shared by connect and disconnect. It needs a current user and a non-empty id and token.
        /// The response is parsed as a single user, which is the user that owns the Facebook
        /// account.
        /// </summary>
        private static void ProcessFacebookRequest(bool disconnect, string facebookUserId, string facebookAccessToken, SuccessFailDelegate onComplete)
        {
            if(CurrentUser != null)
            {
                // Cannot send null or blank values
                if (string.IsNullOrEmpty(facebookUserId) || string.IsNullOrEmpty(facebookAccessToken))
                {
                    MKNetLog.Error("Must provide non-null id and access token values.", MKNetLogSettings.Instance.UserID);
                    onComplete(false);
                }
                else
                {
                    var requestBody = new MKRequestFacebookLink
                    {
                        disconnect = disconnect,
                        facebookUserId = facebookUserId,
                        facebookAccessToken = facebookAccessToken
                    };

                    SendRequest(requestBody, (requestSuccess, conflictingUser) =>
                    {
                        if (!requestSuccess)
                        {
                            // Request failure - retry later bro
                            MKNetLog.Error("Failed facebook id request on server.", MKNetLogSettings.Instance.UserID);
                            onComplete(false);
                        }
                        else if (conflictingUser == null)
                        {
                            // The connect-only log marks a null user as unexpected for a connect.
                            if (!disconnect)
                            {
                                MKNetLog.Error("Connect request returned with no user, this shouldn't happen.", MKNetLogSettings.Instance.UserID);
                            }
                            onComplete(disconnect);        // Returns false unless action was unlinking (ie success)
                        }
                        else if(conflictingUser.userId != CurrentUser.userId)
                        {
                            // user exists for this identifier. Give them a new device identifier
                            // to make the existing user active
                            MKNetLog.Info("Existing user ID connected to that facebook account, re-assigning device to pre-existing user.", MKNetLogSettings.Instance.UserID);

                            // Same device move as in AuthenticatedWithThirdParty, so that later
                            // device lookups find the existing account's user.
                            var assignRequest = new MKRequestUser()
                            {
                                action = UserDataSyncServiceAction.ReassignIdentifier,
                                identifier =
                                    conflictingUser.CreateIdentifier(UserDataSyncServiceIdType.Device, SystemInfo.deviceUniqueIdentifier)
                            };

                            // As in the third-party path, the current user switches and true is
                            // reported even when the reassignment fails.
                            SendRequest(assignRequest, assignSuccess =>
                            {
                                if (assignSuccess)
                                {
                                    MKNetLog.Info("Assignment complete.", MKNetLogSettings.Instance.UserID);
                                }
                                else
                                {
                                    MKNetLog.Error("Failed to re-assign device to new user.", MKNetLogSettings.Instance.UserID);
                                }

                                // Do not run local sync on conflicting profiles - we won't post the local user back up to the server
                                // if other users have active sessions on this device.
                                SetUser(conflictingUser);
                                onComplete(true);       // Success
                            });
                        }
                        else
                        {
                            MKNetLog.Info("Facebook ID already associated with local user.", MKNetLogSettings.Instance.UserID);

                            // Already associated with current user, we're all good.
                            onComplete(true);
                        }
                    });
                }
            }
            else
            {
                onComplete(false);
            }
        }

        /// <summary>
        /// Attaches this device's identifier to the current user again. It does nothing without a
        /// current user, and failures are only logged.
        /// </summary>
        internal static void ReconnectDeviceIdentifier()
        {
            if(CurrentUser != null && deviceIdentifier != null)
            {
                AssignID(CurrentUser, UserDataSyncServiceIdType.Device, deviceIdentifier.id, (success) =>
                {
                    if (!success)
                    {
                        MKNetLog.Error("Failed to reassign device identifier to current user.", MKNetLogSettings.Instance.UserID);
                    }
                });
            }
        }

        /// <summary>
        /// Builds the identifier through user.CreateIdentifier and passes the server's boolean
        /// answer on. The user is dereferenced for logging, so callers pass a non-null user.
        /// </summary>
        private static void AssignID(MKUser user, UserDataSyncServiceIdType platform, string id, SuccessFailDelegate onComplete)
        {
            MKNetLog.Info(string.Format("Assigning {0} ID to user {1}.", platform.ToString(), user.name), MKNetLogSettings.Instance.UserID);

            var requestBody = new MKRequestUser()
            {
                action = UserDataSyncServiceAction.AssignIdentifier,
                identifier = user.CreateIdentifier(platform, id)
            };

            SendRequest(requestBody, (success) =>
            {
                if(success)
                {
                    MKNetLog.Info("Assignment successful.", MKNetLogSettings.Instance.UserID);
                }
                else
                {
                    MKNetLog.Error(string.Format("Assignment of identifier ({0} - {1}) failed.", platform, id), MKNetLogSettings.Instance.UserID);
                }

                if(onComplete != null)
                {
                    onComplete(success);
                }
            });
        }

        /// <summary>
        /// Writes the id to both the keychain and PlayerPrefs so GetCurrentOrCachedUserId can
        /// recover it after a restart. A null user leaves the stored id in place, so the next
        /// Initialize still tries that last id.
        /// </summary>
        private static void SetUser(MKUser newData)
        {
            CurrentUser = newData;

            // Update saved user id
            if (CurrentUser != null)
            {
                KeyChain.SetKeyChainValue(GENERIC_ID_PREFS_KEY, CurrentUser.userId);
                PlayerPrefs.SetString(GENERIC_ID_PREFS_KEY, CurrentUser.userId);

                // The identifier for the current user has the User type, with both id and userId
                // set to the user's id.
                CurrentUserIdentifier = new MKIdentifier()
                {
                    type = UserDataSyncServiceIdType.User,
                    id = CurrentUser.userId,
                    userId = CurrentUser.userId
                };
            }
            else
            {
                CurrentUserIdentifier = null;
            }

            // Raised on every call, whether the user changed or not.
            if (onUserSet != null)
            {
                onUserSet(CurrentUser);
            }
        }

        /// <summary>
        /// Sends the whole CurrentUser object as a Sync request. The result is only logged and
        /// never reported to a caller.
        /// </summary>
        public static void SaveUserChanges()
        {
            var requestBody = new MKRequestUser
            {
                action = UserDataSyncServiceAction.Sync,
                user = CurrentUser
            };

            SendRequest(requestBody, (success) =>
            {
                if(success)
                {
                    MKNetLog.Info(string.Format("User sync sucessfull."), MKNetLogSettings.Instance.UserID);
                }
                else 
                {
                    MKNetLog.Error(string.Format("User sync failed."), MKNetLogSettings.Instance.UserID);
                }
            });
        }

        /// <summary>
        /// A null or empty locale sends nothing, and the callback is not invoked.
        /// </summary>
        public static void TrySetLocale(string locale, SuccessFailDelegate callback = null)
        {
            if(!string.IsNullOrEmpty(locale))
            {
                SendRequest(new MKRequestSetUserLocale(locale), callback);
            }
        }

        /// <summary>
        /// Requests user data based on a list of identifiers
        /// </summary>
        public static void FindFacebookFriends(List<MKIdentifier> identifiers, MultiUserDelegate callback)
        {
            // With no callback the request is not sent at all, because its result could not be
            // delivered.
            if(callback == null)
            {
                return;
            }

            // Posts to the same "users" endpoint as SendRequest, but parses the body as a list of
            // users.
            MKNet.SendPostRequest("users", null, new MKRequestUserIdLink(identifiers), (MKNet.Response response) =>
            {
                if (response.IsError)
                {
                    callback(false, null);
                }
                else
                {
                    var users = JsonConvert.DeserializeObject<List<MKUser>>(response.json);
                    callback(true, users);
                }
            });
        }

        /// <summary>
        /// An error response reports false, and any other response body is parsed as a JSON
        /// boolean. A null callback still sends the request but ignores the response.
        /// </summary>
        private static void SendRequest(MKRequestBody postData, SuccessFailDelegate callback)
        {
            MKNet.SendPostRequest("users", null, postData, (MKNet.Response response) =>
            {
                if (callback != null)
                {
                    if (response.IsError)
                    {
                        callback(false);
                    }
                    else
                    {
                        var success = JsonConvert.DeserializeObject<bool>(response.json);
                        callback(success);
                    }
                }
            });
        }

        /// <summary>
        /// An error response gives (false, null), and an empty body gives (true, null). A parsed
        /// user with a blank userId is also turned into (true, null). For example, a body whose
        /// userId is "" makes ExistingUserCallback fall back to the device lookup.
        /// </summary>
        private static void SendRequest(MKRequestBody postData, SingleUserDelegate callback)
        {
            MKNet.SendPostRequest("users", null, postData, (MKNet.Response response) =>
            {
                if (callback != null)
                {
                    if (response.IsError)
                    {
                        callback(false, null);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(response.json))
                        {
                            callback(true, null);
                        }
                        else
                        {
                            var data = JsonConvert.DeserializeObject<MKUser>(response.json);

                            if (data != null && string.IsNullOrEmpty(data.userId))
                            {
                                // User with blank uid is an empty/error response
                                data = null;
                            }

                            callback(true, data);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Checks CurrentUser first, then the keychain, then PlayerPrefs. It returns an empty
        /// string when none of them holds an id, and TryGetUser treats that as having no cached
        /// user.
        /// </summary>
        public static string GetCurrentOrCachedUserId()
        {
            if(CurrentUser != null)
            {
                return CurrentUser.userId;
            }

            var id = KeyChain.GetKeyChainValue(GENERIC_ID_PREFS_KEY, string.Empty);
            if (string.IsNullOrEmpty(id))
            {
                id = PlayerPrefs.GetString(GENERIC_ID_PREFS_KEY, string.Empty);
            }

            return id;
        }
    } 
}
