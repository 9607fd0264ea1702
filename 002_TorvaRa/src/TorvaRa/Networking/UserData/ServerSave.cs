/*
 * Sends a user-data change set to the server's /userdata endpoint. Unless the new set is a full
 * replace, it is first merged into any change set left over from an earlier attempt. The pending
 * set is written to PlayerPrefs as JSON before the request goes out, so a failed save can be
 * picked up and merged by the next ServerSave. ClearOutStandingPref removes it, but nothing in
 * this class calls it. The reply goes to onComplete, with success and the server version or false
 * and -1, or to onConflict when the server returns its own data.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace TorvaRa.Networking.UserData
{
    internal class ServerSave
    {
        public const string SAVE_IN_PROGRESS_PREF = "MKUserData_ServerSaveInProgress";
        public delegate void ServerSaveCompleteDelegate(bool success, int newVersion);

        public delegate void ServerSaveConflictDelegate(MKUserDataResponse serverData);

        ServerSaveCompleteDelegate onComplete;
        public MKRequestUserDataChanges ChangeSet { get; private set; }

        ServerSaveConflictDelegate onConflict;

        public ServerSave(MKRequestUserDataChanges newChangeSet, ServerSaveCompleteDelegate onComplete,
            ServerSaveConflictDelegate onConflict)
        {
            //fullReplace always overrides other saving, otherwise merge over uncompleted save.
            if (!newChangeSet.fullReplace)
            {
                // Returns null when nothing is stored or the stored set has no changes. ChangeSet
                // then stays null, and the new set is used below.
                ChangeSet = GetOutstandingChangeSet();
                if (ChangeSet != null)
                {
                    ChangeSet.Merge(newChangeSet);

                    // The merged set carries the newest set's client version, not the stored one.
                    ChangeSet.clientVersion = newChangeSet.clientVersion;
                }
            }

            //no outstanding changes or flagged as full update, use new set.
            if (ChangeSet == null)
                ChangeSet = newChangeSet;

            this.onComplete = onComplete;
            this.onConflict = onConflict;

            //save pref so we know a save is in progress.
            PlayerPrefs.SetString(SAVE_IN_PROGRESS_PREF, JsonConvert.SerializeObject(ChangeSet));

            // Constructing a ServerSave starts the request; the reply arrives in
            // OnSaveRequestComplete.
            MKNet.SendPostRequest("/userdata", null, ChangeSet, OnSaveRequestComplete);
        }

        void OnSaveRequestComplete(MKNet.Response result)
        {
            // The PlayerPrefs entry is left as it is, so the next ServerSave merges these changes
            // again.
            if (result.IsError)
            {
                MKNetLog.Error("Failed to successfully save changes, keeping pending changes until next attempt.",
                    MKNetLogSettings.Instance.UserData);
                if (onComplete != null)
                    onComplete(false, -1);
            }
            else
            {
                var response = JsonConvert.DeserializeObject<MKUserDataResponse>(result.json);

                // A non-null serverData marks a conflict. In that case only onConflict is called,
                // and onComplete is not.
                if (response.serverData == null)
                {
                    MKNetLog.Info("Server save of user data successful.", 
                        MKNetLogSettings.Instance.UserData);
                    if (onComplete != null)
                        onComplete(true, response.serverVersion);
                }
                else
                {
                    MKNetLog.Error(
                        "Conflict detected during server save, resolving with conflicftResolver.",
                        MKNetLogSettings.Instance.UserData);
                    //conflict detected, resolve now.
                    if (onConflict != null)
                        onConflict(response);
                }
            }
        }

        public static void ClearOutStandingPref()
        {
            PlayerPrefs.DeleteKey(SAVE_IN_PROGRESS_PREF);
        }

        public static MKRequestUserDataChanges GetOutstandingChangeSet()
        {
            MKRequestUserDataChanges retval = null;
            string jsonString = PlayerPrefs.GetString(SAVE_IN_PROGRESS_PREF, String.Empty);
            // An empty pref gives a new object, which is then judged by its changes field just
            // like a stored set.
            if (String.IsNullOrEmpty(jsonString))
                retval = new MKRequestUserDataChanges();
            else
                retval = JsonConvert.DeserializeObject<MKRequestUserDataChanges>(jsonString);

            if (retval.changes == null)
                return null;
            else
                return retval;
        }
    }
}
