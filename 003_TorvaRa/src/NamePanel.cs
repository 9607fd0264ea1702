using TMPro;
using UnityEngine;

/// <summary>
/// Naming dialog for a cat. A name is kept only when it is not empty, fits the character limit and
/// passes the profanity filter; the cat's saved record then takes it.
/// </summary>
public class NamePanel : Panel
{
    public delegate void ConfirmDelegate(string name);

    [SerializeField] private TMP_InputField nameInput;
    [SerializeField] private TextMeshProUGUI errorText;
    [SerializeField] private KittyButton closeButton;

    private CustomKittyAttributes kitty;
    private ConfirmDelegate confirmDelegate;

    public CustomKittyAttributes Kitty { get { return kitty; } }

    public void Configure(CustomKittyAttributes kitty)
    {
        this.kitty = kitty;
        confirmDelegate = null;

        if (nameInput != null)
        {
            nameInput.text = kitty != null ? kitty.GeneratedOrUserDefinedName : string.Empty;
        }
        ShowError(string.Empty);

        Show();
    }

    public void SetConfirmDelegate(ConfirmDelegate confirmDelegate)
    {
        this.confirmDelegate = confirmDelegate;
    }

    public void LockClose(bool locked)
    {
        if (closeButton != null)
        {
            closeButton.gameObject.SetActive(!locked);
        }
    }

    public static bool IsValidName(string name)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(name.Trim()))
        {
            return false;
        }

        int characterLimit = PlayerDataManager.Instance != null ? PlayerDataManager.Instance.NameManager.CharacterLimit : 0;
        if (characterLimit > 0 && name.Trim().Length > characterLimit)
        {
            return false;
        }

        return ProfanityFilter.Check(name);
    }

    public void OnRandomPressed()
    {
        if (kitty == null || nameInput == null || DataController.Instance == null || DataController.Instance.NamesManager == null)
        {
            return;
        }

        nameInput.text = DataController.Instance.NamesManager.GenerateName(kitty.gender);
        ShowError(string.Empty);
    }

    /// <summary>
    /// Picks a random name and keeps it, as the tutorial does.
    /// </summary>
    public void ForceRandom()
    {
        OnRandomPressed();
        OnConfirmPressed();
    }

    /// <summary>
    /// Returns whether the name was kept; a refused name leaves the panel open with an error.
    /// </summary>
    public bool OnConfirmPressed()
    {
        string name = nameInput != null ? nameInput.text : string.Empty;
        if (kitty == null)
        {
            return false;
        }

        if (!IsValidName(name))
        {
            ShowError(Translation.Get("Panels/NamePanel/InvalidName"));
            return false;
        }

        name = name.Trim();
        kitty.GeneratedOrUserDefinedName = name;

        CustomKittyAttributes savedKitty = PlayerKitties.Instance.GetKitty(kitty.catId);
        if (savedKitty != null)
        {
            savedKitty.GeneratedOrUserDefinedName = name;
            PlayerKitties.Instance.SaveCats();
        }

        ConfirmDelegate action = confirmDelegate;
        confirmDelegate = null;
        Hide();
        if (action != null)
        {
            action(name);
        }
        return true;
    }

    private void ShowError(string message)
    {
        if (errorText != null)
        {
            errorText.text = message;
            errorText.gameObject.SetActive(!string.IsNullOrEmpty(message));
        }
    }
}
