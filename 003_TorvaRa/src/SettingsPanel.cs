/*
 * Drives the settings screen. Each toggle flips sound, music, GDPR consent or notification state
 * in its owning system, and the matching Update method then redraws the on/off images from that
 * stored state. OnShow refreshes everything each time the panel opens: platform- and
 * build-dependent buttons, the app version, the current user ID, and the link between the Facebook
 * connect button and the first-login giftbox. An optional one-shot action registered through
 * SetOnHideAction runs the next time the panel hides.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorvaRa;
using TorvaRa.Networking.UserData;
using TorvaRa.Networking.UserIdentification;
using Ralleno.Framework20;

public class SettingsPanel : Panel
{

    [Header("Actions")]

    [SerializeField]
    private Image soundOff;

    [SerializeField]
    private Image musicOff;

    [SerializeField]
    private Image notificationsOff;

    [SerializeField]
    private Image notificationsOn;


    [SerializeField]
    private Image gdprOff;

    [SerializeField]
    private Image gdprOn;

    [SerializeField]
    private Image soundIcon;

    [SerializeField]
    private Image musicIcon;

    [SerializeField]
    private GameObject debugButton;

    [SerializeField]
    private GameObject restorePurchasesButton;

    [SerializeField]
    private KittyButton notificationsButton;

    [SerializeField]
    [Header("Facebook")]
    private FacebookConnectButton facebookConnectButtonWithFacebookConnectionStatus;

    [SerializeField]
    private FacebookFirstLoginGiftbox facebookFirstLoginGiftbox;

    [Header("Privacy Policy")]

    [SerializeField]
    private string privacyPolicyUrl;

    [SerializeField]
    [Header("Version")]
    private TextMeshProUGUI version;

    [SerializeField]
    private TextMeshProUGUI mknetId;

    /// <summary>
    /// Counts taps on the user-ID control and is reset to zero each time the panel is shown.
    /// </summary>
    private int forceGenerateIDTapCount = 0;

    /// <summary>
    /// One-shot: cleared right after it runs in OnHide.
    /// </summary>
    private System.Action onHideAction;

    private bool CanShowFacebookDetails
    {
        get
        {
            return BetterSingleton<FacebookManager>.Instance != null && BetterSingleton<FacebookManager>.Instance.IsLoggedIn;
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnShow()
    {
        base.OnShow();

        forceGenerateIDTapCount = 0;

        // Android hides the restore purchases button, while other platforms leave its active state
        // as configured.
        if (Application.platform == RuntimePlatform.Android)
        {
            restorePurchasesButton.gameObject.SetActive(false);
        }

        if ( BetterSingleton<FacebookManager>.Instance != null )
        {
            ShowFirstLoginGiftbox();
        }

        if ( facebookConnectButtonWithFacebookConnectionStatus != null )
        {
            if ( BetterSingleton<FacebookManager>.Instance != null )
            {
                // Removing the handler before adding it keeps a single subscription however many
                // times the panel is shown.
                facebookConnectButtonWithFacebookConnectionStatus.onStateChanged -= UpdateFacebookFirstLoginGiftBox;
                facebookConnectButtonWithFacebookConnectionStatus.onStateChanged += UpdateFacebookFirstLoginGiftBox;
            }

            // Turning the button off before setting its final state makes Unity run its OnDisable
            // and OnEnable even when it was already active.
            facebookConnectButtonWithFacebookConnectionStatus.gameObject.SetActive(false);
            facebookConnectButtonWithFacebookConnectionStatus.gameObject.SetActive(CanShowFacebookConnectButton);
        }

        // The debug button appears in debug builds, in the editor, or when the stored
        // "MKNet_Debug" flag is true.
        debugButton.SetActive(Debug.isDebugBuild || Application.isEditor || MKUserData.GetBool("MKNet_Debug", false));

        UpdateSound();
        UpdateMusic();
        UpdateGDPR();
        UpdateNotifications();

        version.text = string.Format("v{0}", Application.version);

        if (notificationsButton != null)
        {
            // Stays non-interactable until the notifications introduction has been shown.
            notificationsButton.Interactable = NotificationsPanel.HaveNotificationsBeenIntroduced;
        }

        if (MKUserID.CurrentUser == null)
        {
            mknetId.gameObject.SetActive(false);
        }
        else
        {
            mknetId.gameObject.SetActive(true);
            mknetId.text = "ID: " + MKUserID.CurrentUser.userId;
        }
    }

    private void UpdateFacebookFirstLoginGiftBox( bool connected )
    {
        // On connect, the giftbox is hidden through its coroutine only if it is currently active;
        // on disconnect, the show logic runs again.
        if ( connected )
        {
            if ( facebookFirstLoginGiftbox.isActiveAndEnabled )
            {
                StartCoroutine(facebookFirstLoginGiftbox.HideIE( connected, !HasCollectedFacebookFirstLoginReward ) );
            }
        }
        else
        {
            ShowFirstLoginGiftbox();
        }

    }

    private void ShowFirstLoginGiftbox()
    {
        if ( facebookFirstLoginGiftbox != null )
        {
             // The condition is passed as a lambda, so it is evaluated whenever the giftbox calls
             // it rather than once here; the third callback calls this method again.
             facebookFirstLoginGiftbox.Show( () => CanShowFacebookFirstLoginGiftbox, () => { }, () => ShowFirstLoginGiftbox() );
        }
    }

    protected override void OnHide()
    {
        if( onHideAction != null )
        {
            onHideAction();
            onHideAction = null;
        }
        base.OnHide();
    }

    public void OnSoundToggle()
    {
        MKAudioManager.SoundEffectsEnabled = !MKAudioManager.SoundEffectsEnabled;

        UpdateSound();
    }

    public void OnGDPRToggle()
    {
        // Reads the stored consent and saves its negation, so each press flips it.
        BetterSingleton<GDPR>.Instance.SaveGDPR(!BetterSingleton<GDPR>.Instance.LoadGDPR());

        UpdateGDPR();
    }

    private void UpdateSound()
    {
        soundOff.gameObject.SetActive(!MKAudioManager.SoundEffectsEnabled);
        var color = soundIcon.color;

        // The disabled state dims the icon to half opacity and keeps its RGB colour.
        color.a = MKAudioManager.SoundEffectsEnabled ? 1.0f : 0.5f;

        soundIcon.color = color;
    }

    private void UpdateGDPR()
    {
        gdprOff.gameObject.SetActive(!BetterSingleton<GDPR>.Instance.LoadGDPR());
        gdprOn.gameObject.SetActive(BetterSingleton<GDPR>.Instance.LoadGDPR());
    }

    public void OnMusicToggle()
    {
        MKAudioManager.MusicEnabled = !MKAudioManager.MusicEnabled;

        UpdateMusic();
    }

    private void UpdateMusic()
    {
        musicOff.gameObject.SetActive(!MKAudioManager.MusicEnabled);
        var color = musicIcon.color;

        color.a = MKAudioManager.MusicEnabled ? 1.0f : 0.5f;

        musicIcon.color = color;
    }

    public void OnPrivacyPolicy()
    {
        Application.OpenURL(privacyPolicyUrl);
    }

    public void OnResetData()
    {
        MKPlayerPrefs.ClearPrefs();
    }

    public void OnRestorePurchases()
    {
        MKIAPManager.RestorePurchases();
    }

    public void OnDebugPressed()
    {
        DebugMenu.Instance.Show();

        this.Hide();
    }

    public void OnSupportPressed()
    {
        var supportPanel = Singleton<PanelManager>.Instance.GetPanel<SupportPanel>();
        supportPanel.Show();
    }

    public void NotificationButtonPressed()
    {
        // Flips notifications based on their current state, then redraws both icons.
        if (Notifications.Instance.IsActive)
        {
            Notifications.Instance.DeactivateNotifications();
        }
        else
        {
            Notifications.Instance.ActivateNotifications();
        }

        UpdateNotifications();
    }

    private void UpdateNotifications()
    {
        notificationsOff.gameObject.SetActive(!Notifications.Instance.IsActive);
        notificationsOn.gameObject.SetActive(Notifications.Instance.IsActive);
    }

    public void ForceGenerateUserIdPressed()
    {
        forceGenerateIDTapCount++;
        // Because the test is equality, only the tenth tap triggers initialisation; taps from 11
        // on do nothing until OnShow resets the counter.
        if (forceGenerateIDTapCount == 10)
        {
            MKNetInitializeState.InitOnDemand();
        }
    }

    public bool CanShowFacebookConnectButton
    {
        get
        {
            // Depends only on Facebook initialisation, not on login state.
            return FacebookManager.IsInitialised;
        }
    }

    bool CanShowFacebookFirstLoginGiftbox
    {
        get
        {
            if ( !FacebookManager.IsInitialised )
            {
                return false;
            }

            // True only when Facebook is initialised, the reward is uncollected, and the player is
            // either logged out or has not opted in on this device. For example, logged in without
            // opt-in and with no reward collected gives true, while a collected reward always
            // gives false.
            return ( !BetterSingleton<FacebookManager>.Instance.IsLoggedIn || !BetterSingleton<FacebookManager>.Instance.DeviceFacebookLoginOptIn ) && !BetterSingleton<FacebookManager>.Instance.HasCollectedFirstLoginReward;
        }
    }

    bool HasCollectedFacebookFirstLoginReward
    {
        get
        {
            // A missing manager counts as not collected.
            if ( BetterSingleton<FacebookManager>.Instance == null )
            {
                return false;
            }
            return BetterSingleton<FacebookManager>.Instance.HasCollectedFirstLoginReward;
        }
    }

    public void SetOnHideAction( System.Action onHideAction = null )
    {
        this.onHideAction = onHideAction;
    }
}
