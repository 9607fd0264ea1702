/*
 * Keeps the player's GDPR consent both in memory and in persisted player prefs. The stored value
 * is read when the singleton initializes, and SaveGDPR writes both copies.
 */
using UnityEngine;

public class GDPR : PersistentSingleton<GDPR>
{
    private const string gdprPrefsKey = "PlayerManager_GDPR";

    public bool AcceptedGdpr { get; set; }

    protected override bool DestroyGameObject
    {
        get
        {
            return true;
        }
    }

    protected override void Initialize()
    {
        // Base setup runs before the stored consent is read.
        base.Initialize();

        LoadGDPR();
    }

    public bool LoadGDPR()
    {
        AcceptedGdpr = TorvaRa.MKPlayerPrefs.GetBool(gdprPrefsKey);

        return AcceptedGdpr;
    }

    public void SaveGDPR(bool accept)
    {
        AcceptedGdpr = accept;
        TorvaRa.MKPlayerPrefs.SetBool(gdprPrefsKey, accept);
    }
}
