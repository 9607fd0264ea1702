/*
 * Sets up the persistent player object and requires the currency, level, kitty, treat and lure
 * components on the same GameObject. Initialize sets up the preferences store and DOTween. It also
 * saves a first-play time, passing the current time as the default, and registers a debug reset.
 * The profile picture is stored as a one-element JSON array. ProfilePicture maps its kitty id to a
 * cat in the player's collection, or marks it as a Facebook picture.
 */
using System;
using System.Linq;
using DG.Tweening;
using TorvaRa;
using UnityEngine;


[RequireComponent(typeof(PlayerCurrency))]
[RequireComponent(typeof(PlayerLevel))]
[RequireComponent(typeof(PlayerKitties))]
[RequireComponent(typeof(PlayerTreats))]
[RequireComponent(typeof(PlayerLures))]
public class PlayerManager : PersistentSingleton<PlayerManager>
{
    const string playerFirstPlayTimePrefs = "PlayerManager_FirstPlayTime";
    private ObservablePref<DateTime> firstPlayTime;

    #region Player Specific PREFS

    const string profilePicturePrefsKey = "PlayerManager_ProfilePicture";

    #endregion

    public ProfilePicture ProfilePicture
    {
        get; set;
    }

    protected override bool DestroyGameObject
    {
        get
        {
            return true;
        }
    }

    protected override void Initialize()
    {
        base.Initialize();

        // The preferences store is set up before the first-play time preference below is created
        // and saved.
        MKPlayerPrefs.Init();

        DG.Tweening.DOTween.Init();

        // Save the first play time as part of PlayerManager
        firstPlayTime = new ObservablePrefDateTime(playerFirstPlayTimePrefs, DateTime.Now);
        firstPlayTime.Save();

        DebugMenu.Instance.SetFunction("Reset", "Reset Data",
            RemoteDataReplace.ResetAndClearData);
    }

    #region Profile Kitty

    public void LoadProfileKitty()
    {
        // When nothing is saved, the current ProfilePicture is left unchanged rather than cleared.
        if (!MKPlayerPrefs.HasKey(profilePicturePrefsKey)) { return; }
        string profileCat = MKPlayerPrefs.GetString(profilePicturePrefsKey, string.Empty);
        // The saved text is a one-element array, matching the wrapper that SaveProfileKitty
        // writes, so element 0 is the picture.
        ProfilePicture = JsonHelper.FromJson<ProfilePicture>(profileCat)[0];
    }

    public void SaveProfileKitty()
    {
        string profilePictureJSON = JsonHelper.ToJson(new ProfilePicture[] { ProfilePicture });
        MKPlayerPrefs.SetString(profilePicturePrefsKey, profilePictureJSON);
    }
    #endregion

}


[Serializable]
public class ProfilePicture
{
    public string colour;
    public string kitty;

    /// <summary>
    /// A kitty value equal to this key marks the picture as a Facebook picture instead of a cat id.
    /// </summary>
    const string FacebookKey = "FB";

    public ProfilePicture(string colour, string kitty)
    {
        this.colour = colour;
        this.kitty = kitty;
    }

    public bool IsFacebookPicture()
    {
        return kitty == FacebookKey;
    }

    public Material LoadPanelMaterial()
    {
        // The material is loaded by name, with the colour appended to a fixed Resources path.
        return Resources.Load<Material>("Materials/ProfilePicture/ProfilePicture" + colour);
    }

    public CustomKittyAttributes GetKitty()
    {
        // A Facebook picture has no cat behind it. Any other id returns the first cat with that
        // catId, or null if none matches.
        if (kitty == FacebookKey)
        {
            return null;
        }

        return BetterSingleton<PlayerKitties>.Instance.CatCollection
            .FirstOrDefault(cat => cat.catId == kitty);
    }
}
