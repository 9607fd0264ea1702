using TMPro;
using TorvaRa;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;

/// <summary>
/// Lets the player choose the name other players see, offered after a Facebook sign-in and in the
/// Kitty Adventures introduction. The name must pass the profanity filter.
/// </summary>
public class NameSelectionPanel : Panel
{
    private const string playerNamePrefsKey = "NameSelectionPanel_PlayerName";

    [SerializeField] private TMP_InputField nameInput;
    [SerializeField] private KittyButton closeButton;

    /// <summary>
    /// In the tutorial the panel can only be left by confirming a name.
    /// </summary>
    public bool FtuEnabled
    {
        get { return ftuEnabled; }
        set
        {
            ftuEnabled = value;
            if (closeButton != null)
            {
                closeButton.gameObject.SetActive(!value);
            }
        }
    }
    private bool ftuEnabled;

    public static string PlayerName
    {
        get { return MKPlayerPrefs.GetString(playerNamePrefsKey, string.Empty); }
    }

    protected override void OnShow()
    {
        base.OnShow();
        if (nameInput != null)
        {
            nameInput.text = string.IsNullOrEmpty(PlayerName) && FacebookManager.Instance != null ? FacebookManager.Instance.FirstName : PlayerName;
        }
    }

    public bool OnConfirmPressed()
    {
        string name = nameInput != null ? nameInput.text.Trim() : string.Empty;
        if (string.IsNullOrEmpty(name) || !ProfanityFilter.Check(name))
        {
            return false;
        }

        MKPlayerPrefs.SetString(playerNamePrefsKey, name);
        if (MKUserID.CurrentUser != null)
        {
            MKUserID.CurrentUser.name = name;
            MKUserID.SaveUserChanges();
        }
        Hide();
        return true;
    }

    public override void OnBackPressed()
    {
        if (!FtuEnabled)
        {
            Hide();
        }
    }
}
