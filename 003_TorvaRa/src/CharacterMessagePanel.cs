/*
 * Shows one shared message panel in three layouts: plain, move and donation. Each static Show
 * method fetches the panel from PanelManager and returns null when there is no manager or panel.
 * Otherwise it lets Configure reset the texts, the picture, the cancel button and both delegates,
 * and then shows the panel. Callers attach callbacks on the returned panel afterwards with
 * SetMessageDelegate, because Configure clears them. A confirm, cancel or back press clears both
 * callbacks and hides the panel, and only then runs the one that was pressed.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Message popup with a character's (or cat's) picture: plain messages, move prompts and donation
/// requests. The confirm button closes the panel and then runs the message delegate.
/// </summary>
public class CharacterMessagePanel : Panel
{
    public delegate void OnMessageDelegate();

    [SerializeField] private ManagedImage characterImage;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI messageText;
    [SerializeField] private TextMeshProUGUI buttonText;
    [SerializeField] private GameObject buttonIcons;
    [SerializeField] private GameObject cancelButton;
    [SerializeField] private ManagedImage donationImage;
    [SerializeField] private TextMeshProUGUI donationAmount;

    private OnMessageDelegate onConfirm;
    private OnMessageDelegate onCancel;

    public static CharacterMessagePanel ShowMessage(ManagedSprite.ParameterWrapper sprite, string title, string message, string button)
    {
        CharacterMessagePanel panel = GetPanel();
        if (panel == null)
        {
            return null;
        }

        // Plain messages have no cancel button and hide the button icons. The move and donation
        // layouts leave the icons as the last caller set them.
        panel.Configure(sprite, title, message, button, false);
        panel.ShowButtonIcons(false);
        PanelManager.Instance.ShowPanel(typeof(CharacterMessagePanel), false);
        return panel;
    }

    public static CharacterMessagePanel ShowMoveMessage(ManagedSprite.ParameterWrapper sprite, string message)
    {
        CharacterMessagePanel panel = GetPanel();
        if (panel == null)
        {
            return null;
        }

        panel.Configure(sprite, Translation.Get("Panels/CharacterMessagePanel/Move/Title"), message, Translation.Get("Panels/Common/Term/Okay"), true);
        PanelManager.Instance.ShowPanel(typeof(CharacterMessagePanel), false);
        return panel;
    }

    public static CharacterMessagePanel ShowDonationMessage(ManagedSprite.ParameterWrapper sprite, string message, ManagedSprite.ParameterWrapper donationSprite, int amount)
    {
        CharacterMessagePanel panel = GetPanel();
        if (panel == null)
        {
            return null;
        }

        // Configure hides the donation picture in every layout, so it is switched back on here,
        // after Configure has run.
        panel.Configure(sprite, Translation.Get("Panels/CharacterMessagePanel/Donation/Title"), message, Translation.Get("Panels/Common/Term/Donate"), true);
        if (panel.donationImage != null)
        {
            panel.donationImage.gameObject.SetActive(true);
            panel.donationImage.SetSprite(donationSprite);
        }
        if (panel.donationAmount != null)
        {
            panel.donationAmount.text = amount.ToString();
        }
        PanelManager.Instance.ShowPanel(typeof(CharacterMessagePanel), false);
        return panel;
    }

    private static CharacterMessagePanel GetPanel()
    {
        return PanelManager.Instance != null ? PanelManager.Instance.GetPanel<CharacterMessagePanel>() : null;
    }

    private void Configure(ManagedSprite.ParameterWrapper sprite, string title, string message, string button, bool cancelable)
    {
        // Callbacks from an earlier showing are dropped here, so a SetMessageDelegate call made
        // before a Show method is lost as well.
        onConfirm = null;
        onCancel = null;

        if (characterImage != null)
        {
            characterImage.SetSprite(sprite);
        }
        if (donationImage != null)
        {
            donationImage.gameObject.SetActive(false);
        }
        SetText(titleText, title);
        SetText(messageText, message);
        SetText(buttonText, button);

        if (cancelButton != null)
        {
            cancelButton.SetActive(cancelable);
        }
    }

    public void ShowButtonIcons(bool show)
    {
        if (buttonIcons != null)
        {
            buttonIcons.SetActive(show);
        }
    }

    /// <summary>
    /// With no cancel delegate, cancel and back only close the panel.
    /// </summary>
    public void SetMessageDelegate(OnMessageDelegate confirmDelegate, OnMessageDelegate cancelDelegate = null)
    {
        onConfirm = confirmDelegate;
        onCancel = cancelDelegate;
    }

    public void OnConfirmPressed()
    {
        // The callback is taken and both fields are cleared before Hide. A callback that reopens
        // the panel and sets new delegates therefore keeps them, and a second press runs nothing.
        OnMessageDelegate action = onConfirm;
        onConfirm = null;
        onCancel = null;
        Hide();
        if (action != null)
        {
            action();
        }
    }

    public void OnCancelPressed()
    {
        OnMessageDelegate action = onCancel;
        onConfirm = null;
        onCancel = null;
        Hide();
        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Back counts as cancel, so it runs the cancel callback even in the plain layout, whose cancel
    /// button is hidden.
    /// </summary>
    public override void OnBackPressed()
    {
        OnCancelPressed();
    }

    private static void SetText(TextMeshProUGUI text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }
}
