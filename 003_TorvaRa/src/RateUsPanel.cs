/*
 * Offers a rate prompt once the player level reaches minLevel, until the player accepts. Accepting
 * opens the store page and stores RATE_PREF as true; "later" only hides the panel, so it can be
 * offered again.
 */
using UnityEngine;

public class RateUsPanel : Panel
{
    #region fields

    const string RATE_PREF = "RateApp_Complete";

    [SerializeField]
    private int minLevel = 7;

    #endregion

    #region public methods
    /// <summary>
    /// Returns true only when the panel was shown.
    /// </summary>
    public bool ShowIfPossible()
    {
        if (BetterSingleton<PlayerLevel>.Instance.Level.Value >= minLevel)
        {
            bool hasCompleted = TorvaRa.MKPlayerPrefs.GetBool(RATE_PREF, false);
            if (!hasCompleted)
            {
                Show();
                return true;
            }
        }
        return false;
    }

    public void OnLaterPressed()
    {
        Hide();
    }

    public void OnSurePressed()
    {
        string url = "market://details?id=com.example.app";
        Application.OpenURL(url);
        TorvaRa.MKPlayerPrefs.SetBool(RATE_PREF, true);

        Hide();
    }
    #endregion

    #region routines
    /// <summary>
    /// Overrides the base back handling with an empty body.
    /// </summary>
    public override void OnBackPressed()
    {
    }
    #endregion

}
