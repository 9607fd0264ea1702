/*
 * A toggle that keeps its ticked state and sprite in line with the Facebook login and logs in or
 * out when clicked. Each frame, Update compares the toggle with the login state when online, or
 * with the device opt-in flag when offline. On a mismatch it sets the state and raises
 * onStateChanged, which Awake points at the sprite update. A click checks connectivity first.
 * Offline, ticking is undone with a network message and unticking clears the opt-in. Online,
 * ticking logs in and unticking logs out.
 */
using System;
using TorvaRa;
using UnityEngine;
using DG.Tweening;

public class FacebookConnectButton : KittyToggleButton
{
    [SerializeField]
    private UnityEngine.UI.Image buttonImage;

    [SerializeField]
    private Sprite tickedColour;

    [SerializeField]
    private Sprite untickedColour;


    public Action<bool> onStateChanged;

    private FacebookManager facebookManager;
    /// <summary>
    /// Refreshed only by CheckInternetConnectivity, which runs on click and on enable; Update reads
    /// the last stored value.
    /// </summary>
    private bool internetConnected;

    private FacebookManager FacebookManager
    {
        get
        {
            if (facebookManager == null)
            {
                facebookManager = BetterSingleton<FacebookManager>.Instance;
            }

            return facebookManager;
        }
    }

    public bool IsConnected
    {
        get
        {
            if (FacebookManager == null)
            {
                return false;
            }

            return FacebookManager.IsLoggedIn;
        }
    }

    private bool FacebookUserLoginOptIn
    {
        get
        {
            return BetterSingleton<FacebookManager>.Instance != null && BetterSingleton<FacebookManager>.Instance.DeviceFacebookLoginOptIn;
        }
    }

    protected override void OnClick()
    {
        base.OnClick();

        ToggleLogin();
        // base.OnClick runs first, so ToggleLogin and this sprite update both read IsChecked after
        // the base class has handled the click.
        UpdateButtonColour(IsChecked);
    }

    public void ToggleLogin()
    {
        CheckInternetConnectivity();

        if (!internetConnected)
        {
            if (FacebookManager != null)
            {
                if (IsChecked)
                {
                    IsChecked = false;
                    CharacterMessagePanel.ShowMessage(ManagedSprite.GetParameterWrapper("InGameUI/ConstructionJude512", SpriteManager.TransparentSprite), Translation.Get("Panels/SettingsPanel/FacebookConnection/NetworkUnavailable/Title"), Translation.Get("Panels/SettingsPanel/FacebookConnection/NetworkUnavailable/Message"), Translation.Get("Panels/Common/Term/Okay"));
                }
                else
                {
                    // Unticking while offline only clears the stored opt-in, and no logout is
                    // attempted.
                    FacebookManager.DeviceFacebookLoginOptIn = false;
                }
            }
        }
        else if (IsChecked)
        {
            // Online, each branch acts only when the toggle and the login state disagree, so a
            // click that already matches the login state does nothing.
            if (!IsConnected)
            {
                LogInToFacebook();
            }
        }
        else
        {
            if (IsConnected)
            {
                LogOutOfFacebook();
            }
        }
    }

    private void LogInToFacebook()
    {
        if (FacebookManager != null)
        {
            // On a first login, the reward normally given on connection is suppressed before
            // logging in.
            bool firstLogin = !BetterSingleton<FacebookManager>.Instance.HasCollectedFirstLoginReward;

            if (firstLogin)
            {
                FacebookManager.SuppressFirstLoginRewardOnMKNetConnection(true);
            }

            FacebookManager.LogInToFacebook(true);
        }
    }

    private void ShowGiftBoxReveal(bool neverLoggedIn = false)
    {
        // Does nothing unless neverLoggedIn is true; otherwise the gift and the end of the reward
        // suppression wait until the settings panel hides.
        if (!neverLoggedIn)
        {
            return;
        }

        SettingsPanel panel = Singleton<PanelManager>.Instance.GetPanel<SettingsPanel>();
        if (panel != null)
        {
            panel.SetOnHideAction(() =>
            {
                BetterSingleton<FacebookManager>.Instance.FirstLoginGift();
                FacebookManager.SuppressFirstLoginRewardOnMKNetConnection(false);
            });
        }
    }

    private void LogOutOfFacebook()
    {
        if (FacebookManager != null)
        {
            FacebookManager.LogOutOfFacebook();
        }
    }

    protected override void OnEnable()
    {
        // Runs before the connectivity check, so it uses the previously stored connectivity value.
        // On the first enable that value is false, so the opt-in flag decides the state.
        ValidateState(true);
        CheckInternetConnectivity();
        base.OnEnable();
    }

    private void ValidateState(bool forceCheck = false)
    {
        if (!internetConnected)
        {
            ValidateState(FacebookUserLoginOptIn, forceCheck);
        }
        else
        {
            ValidateState(IsConnected, forceCheck);
        }
    }

    private void ValidateState(bool validator, bool forceCheck)
    {
        if (validator != IsChecked || forceCheck) // forceCheck used in the OnEnable because IsChecked might not be initialised state (so when we collapse and open the panel)
        {
            SetState(validator);

            if (onStateChanged != null)
            {
                onStateChanged(validator);
            }
        }
    }

    void Update()
    {
        ValidateState();
    }

    protected override void Awake()
    {
        base.Awake();
        // Replaces whatever listener was assigned earlier instead of adding to it.
        onStateChanged = UpdateButtonColour;
    }

    private void UpdateButtonColour(bool ticked)
    {
        if (buttonImage != null)
        {
            if (ticked)
            {
                if (tickedColour != null)
                {
                    buttonImage.sprite = tickedColour;
                }
            }
            else
            {
                if (untickedColour != null)
                {
                    buttonImage.sprite = untickedColour;
                }
            }
        }
    }

    public bool CheckInternetConnectivity()
    {
        internetConnected = Utils.Connectivity.HasInternetAccess();
        return internetConnected;
    }
}
