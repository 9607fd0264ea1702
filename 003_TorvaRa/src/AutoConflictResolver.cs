/*
 * Picks between local and server save data when they conflict, and runs a one-time data recovery
 * check around the next server save or load. HandleConflict compares player level first and XP
 * second. It keeps local data or hands the callback to RemoteDataReplace. RunDataRecoveryCheck
 * puts HandleDataRecoveryConflict in as MKUserData's conflict resolver and subscribes to the
 * server save and load events. HandleDataRecoveryConflict first looks for remote data that has not
 * finished the intro FTU at the required version, then falls back to HandleConflict. The first
 * save or load completion reports its result, sets the offline-only flag and unsubscribes all
 * three handlers.
 */
using System;
using TorvaRa;
using TorvaRa.Networking;
using TorvaRa.Networking.UserData;
using UnityEngine;

public class AutoConflictResolver : PersistentSingleton<AutoConflictResolver>
{
    /// <summary>
    /// Receives a resolver that has the same signature as HandleConflict, so a cached conflict can
    /// be replayed through any resolver passed in later.
    /// </summary>
    public delegate void CachedConflictResolverDelegate(MKUserData.ConflictResolverDelegate conflictResolver);

    /// <summary>
    /// Set only by the caching branch of HandleDataRecoveryConflict. When invoked, it runs the
    /// stored local data, remote data and callback through the given resolver once, then clears
    /// itself.
    /// </summary>
    public static CachedConflictResolverDelegate cachedConflictResolverDelegate = null;
    
    /// <summary>
    /// Remote saves whose stored intro FTU version is below this value, and which have not
    /// completed the intro, are treated as needing recovery.
    /// </summary>
    [Header("FTU Version Settings")]
    [SerializeField] private int introFTUVersionNumber;

    /// <summary>
    /// A remote level above this counts as too far into the game to replay the intro, so recovery
    /// fails instead of resolving.
    /// </summary>
    [Header("Maximum Level To Complete FTU")]
    [SerializeField] private int maxLevelToCompleteFTU;

    /// <summary>
    /// Holds the callback of the conflict currently being handled. It is overwritten on each call
    /// and cleared after a local resolution in the recovery path.
    /// </summary>
    private MKUserData.ConflictResolutionCallback resolveCallback;

    /// <summary>
    /// One-shot: it is invoked at most once and then nulled, so RunDataRecoveryCheck must set it
    /// again before another failure can be reported.
    /// </summary>
    public Action onFailedToHandleConflictCallback;
    private Action<bool> onDataRecoverySaveComplete;
    private Action<bool> onDataRecoveryLoadComplete;

    /// <summary>
    /// Set to true when recovery fails, and afterwards set to the negation of whichever server save
    /// or load result arrives first.
    /// </summary>
    private bool currentSessionIsOfflineOnly = false;
    private readonly bool userAutoResolverOnDataRecovery = true;
    public bool CurrentSessionIsOfflineOnly => currentSessionIsOfflineOnly;

    #region Normal Conflict Resolution by Level then XP alpha

    /// <summary>
    /// Checks Level first then XP (similar to how kitties get merged) to determine which data to use
    /// </summary>
    /// <param name="localData"></param>
    /// <param name="remoteData"></param>
    public void HandleConflict(MKUserDataCollection localData, MKUserDataCollection remoteData, MKUserData.ConflictResolutionCallback callback)
    {
        // With no callback the conflict is left unresolved, and resolveCallback keeps its previous
        // value.
        if(callback == null)
            return;
        
        resolveCallback = callback;
        
        // Only the Local result is answered directly. The Remote case is passed to
        // RemoteDataReplace together with the callback, which resolves it.
        if (ConflictResolver(localData, remoteData) == ConflictResolutionType.Local)
        {
            resolveCallback.Invoke(ConflictResolutionType.Local);
        }
        else
        {
            RemoteDataReplace.ResolveWithRemoteData(resolveCallback);
        }
    }

    private ConflictResolutionType ConflictResolver(MKUserDataCollection localData, MKUserDataCollection remoteData)
    {
        // Always check level first
        var localLevel = GetLevel(localData);
        var remoteLevel = GetLevel(remoteData);

        // A higher level always wins no matter the XP. For example, local level 7 with 0 XP beats
        // remote level 6 with 900 XP.
        if (localLevel > remoteLevel)
        {
            Debug.LogError("AutoConflictResolver (LEVEL): Local");
            return ConflictResolutionType.Local;
        }

        if (localLevel < remoteLevel)
        {
            Debug.LogError("AutoConflictResolver (LEVEL): Remote");
            return ConflictResolutionType.Remote;
        }

        // Levels are identical, check XP
        var localXP = GetXP(localData);
        var remoteXP = GetXP(remoteData);

        // Use remote data if XP is lower
        if (localXP >= remoteXP)
        {
            Debug.LogError("AutoConflictResolver (XP): Local");
            return ConflictResolutionType.Local;
        }

        Debug.LogError("AutoConflictResolver (XP): Remote");
        return ConflictResolutionType.Remote;
    }

    private int GetLevel(MKUserDataCollection data)
    {
        // A save without a level key counts as level 1.
        var defaultXP = 1;

        return data.GetInt("PlayerManager_Level", defaultXP);
    }

    private int GetXP(MKUserDataCollection data)
    {
        var defaultXP = 0;

        return data.GetInt("PlayerManager_XP", defaultXP);
    }

    private DateTime GetLastSaveAsDateTime(string dateString, DateTime defaultValue)
    {
        if (string.IsNullOrEmpty(dateString) || DateTime.TryParse(dateString, out var result) == false)
            return defaultValue;

        return result.ToLocalTime();
    }

    #endregion

    #region Intro FTU Version Bug Fix - Data Recovery

    private int GetHasCompletedIntroFTU(MKUserDataCollection data)
    {
        var defaultFalse = 0;
        
        return data.GetInt("Completed_Moment_Groups_IntroFTU", defaultFalse);
    }

    private int GetIntroFTUVersionNumber(MKUserDataCollection data)
    {
        // Default to some setting lower than introFTUVersionNumber
        var defaultVersion = -99;
        
        return data.GetInt("Story_Moment_Group_Version_IntroFTU", defaultVersion);
    }
    
    public void HandleDataRecoveryConflict(MKUserDataCollection localData, MKUserDataCollection remoteData, MKUserData.ConflictResolutionCallback callback)
    {
        if (callback == null)
        {
            MKLog.Log("[HandleDataRecoveryConflict] Cancelling as call back missing");
            return;
        }

        resolveCallback = callback;

        // All three conditions must hold: the intro is not marked complete (key missing or 0), the
        // version is older than introFTUVersionNumber, and a level key exists. A remote save with
        // no level key therefore skips the FTU path.
        if (GetHasCompletedIntroFTU(remoteData) == 0 && GetIntroFTUVersionNumber(remoteData) < introFTUVersionNumber && remoteData.HasKey("PlayerManager_Level"))
        {
            MKLog.Log("[HandleDataRecoveryConflict] FTU Reset conditions met");
            
            // Here neither side is chosen and resolveCallback is not invoked. The conflict stays
            // open and only the failure callback and the offline flag report it.
            if (GetLevel(remoteData) > maxLevelToCompleteFTU)
            {
                MKLog.Log("[HandleDataRecoveryConflict] Remote Data Unrecoverable. Contact Support");
                onFailedToHandleConflictCallback?.Invoke(); //Max Level reached so Intro FTU not possible to resetGame, alert through callback.
                onFailedToHandleConflictCallback = null;
                currentSessionIsOfflineOnly = true; 
            }
            else
            {
                MKLog.Log("[HandleDataRecoveryConflict] Resolving Conflict with local Progress");
                // Local progress is kept because the remote save is the one with the outdated
                // intro state.
                resolveCallback.Invoke(ConflictResolutionType.Local);
                resolveCallback = null;
            }
            return;
        }

        if (!userAutoResolverOnDataRecovery)
        {
            MKLog.Log("[HandleDataRecoveryConflict] Caching Conflict For later Resolution");
            
            // The closure captures this conflict's arguments so it can be replayed later, and
            // onDataRecoveryLoadComplete(true) reports success right away.
            cachedConflictResolverDelegate = (conflictResolver) =>
            {
                conflictResolver(localData, remoteData, callback);
                cachedConflictResolverDelegate = null;
            };
            
            onDataRecoveryLoadComplete?.Invoke(true);
        }
        else
        {
            MKLog.Log("[HandleDataRecoveryConflict] Using Auto Conflict Resolution");
            // userAutoResolverOnDataRecovery is readonly and initialised to true, so the level and
            // XP comparison decides non-FTU conflicts here.
            HandleConflict(localData, remoteData, callback);
        }
    }

    /// <summary>
    ///  Intercepts Conflict Resolution from MKUserData to detect and handle Version No bug
    /// </summary>
    /// <param name="onComplete"></param>
    public void RunDataRecoveryCheck(Action<bool> onComplete = null, Action onFailure = null)
    {
        // Removing before adding keeps a handler from being registered twice when
        // RunDataRecoveryCheck is called more than once.
        MKUserData.conflictResolver -= HandleDataRecoveryConflict;
        MKUserData.conflictResolver += HandleDataRecoveryConflict;

        // Save and load share one completion callback. Whichever event fires first calls it, and
        // CleanUpDataRecoveryCheck then unsubscribes both events, so it normally runs only once.
        onDataRecoverySaveComplete = onComplete;
        onDataRecoveryLoadComplete = onComplete;
        onFailedToHandleConflictCallback = onFailure;
        
        MKUserData.onServerSaveComplete -= OnDataRecoverySaveComplete;
        MKUserData.onServerSaveComplete += OnDataRecoverySaveComplete;

        MKUserData.onServerLoadComplete -= OnDataRecoveryLoadComplete;
        MKUserData.onServerLoadComplete += OnDataRecoveryLoadComplete;
    }

    private void OnDataRecoverySaveComplete(bool success)
    {
        if (onDataRecoverySaveComplete == null)
            return;

        onDataRecoverySaveComplete.Invoke(success);
        onDataRecoverySaveComplete = null;

        // A failed save or load puts the session into offline-only mode, and a successful one
        // clears that mode.
        currentSessionIsOfflineOnly = !success;
        
        CleanUpDataRecoveryCheck();
    }

    private void OnDataRecoveryLoadComplete(bool success)
    {
        if (onDataRecoveryLoadComplete == null)
            return;

        onDataRecoveryLoadComplete.Invoke(success);
        onDataRecoveryLoadComplete = null;

        currentSessionIsOfflineOnly = !success; 

        CleanUpDataRecoveryCheck();
    }

    /// <summary>
    /// Can be called from outside to drop the recovery hooks early. The stored callbacks remain set
    /// but are no longer reached through these events.
    /// </summary>
    public void CleanUpDataRecoveryCheck()
    {
        MKUserData.conflictResolver -= HandleDataRecoveryConflict;
        MKUserData.onServerSaveComplete -= OnDataRecoverySaveComplete;
        MKUserData.onServerLoadComplete -= OnDataRecoveryLoadComplete;
    }

    #endregion
}
