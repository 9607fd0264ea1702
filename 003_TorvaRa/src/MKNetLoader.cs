using TorvaRa.Networking.Analytics;
using TorvaRa.LoginManagement;
using TorvaRa.Networking.DeviceData;
using TorvaRa.Networking.UserData;
using System;
using UnityEngine;

public class MKNetLoader : MonoBehaviour
{
    private Action onComplete;
    private const string MIGRATION_FLAG = "MKNet_PrefsMigrated_Fix1";

    [SerializeField] private PrefKeyCollection migrationKeys;

    [Header("EDITOR ONLY!")]
    [SerializeField] private bool ignoreRemoteOnLoad;

    /// <summary>
    /// Runs the one-time prefs migration, then always invokes onComplete synchronously.
    /// </summary>
    public void ProcessMKNetLoading(Action onComplete) {
        this.onComplete = onComplete;

        // The flag is written only after the migrated data is saved, so an interrupted run repeats
        // the migration next launch.
        bool hasMigratedPrefs = PlayerPrefs.HasKey(MIGRATION_FLAG);
        if (!hasMigratedPrefs) {
            // Attempt to find as many keys as we can so we're guaranteed to proper ints that match the Parse server schema
            foreach (PrefKeyCollection.PrefKey prefKey in migrationKeys.Keys) {
                if (string.IsNullOrEmpty(prefKey.key))
                    continue;

                // Existing keys are left alone so cloud data is not overwritten by old local
                // prefs.
                if (!MKUserData.HasKey(prefKey.key))
                    PrefsPorter.RecoverPreferenceKey(prefKey.key, prefKey.type);
            }

            MKUserData.Save();
            PlayerPrefs.SetInt(MIGRATION_FLAG, 1);
        }

        onComplete();
    }

    // Resolve with the server's data since we default to using local and only get a conflict report when we have pending changes
    // This instant-resolution exists so that when we finally get save/load support online we can instantly sync with the server
    private void InstaResolveWithRemote(MKUserDataCollection local, MKUserDataCollection remote, MKUserData.ConflictResolutionCallback resolve) {
        resolve(ConflictResolutionType.Remote);
        PlayerKitties.needsImageRegen = true;
    }

    /// <summary>
    /// Detaches itself and the resolver so later loads do not reuse this one-shot handler.
    /// </summary>
    private void OnServerLoadComplete(bool success) {
        Debug.Log("OnUserDataLoadComplete called, succes ? " + success);

        MKUserData.conflictResolver = null;
        MKUserData.onServerLoadComplete -= OnServerLoadComplete;

        onComplete();
    }
}
