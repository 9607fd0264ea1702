/*
 * Drives a slide-out HUD drawer holding the lucky spin, kitty-visit hurry and watch, free-currency
 * ad, and social buttons. Open and close requests go through SetSlideState, which fires animator
 * triggers and keeps the slideState field that Update and OnDisable rely on. Each time the drawer
 * is enabled it rolls whether the ad reward is gems or coins and shows that in the speech bubble.
 * OnFreeCurrency later pays out the same roll when the ad finishes. Update re-checks lucky-spin
 * and ad availability about every 0.3 seconds, and ToggleLights blinks the frame lights on
 * unscaled time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using TorvaRa;

public class SlidingDrawer : MonoBehaviour
{
    [SerializeField]
    private SlideState slideState;

    [Header("Components")]

    [SerializeField]
    private KittyButton slideButton;

    [SerializeField]
    private KittyButton hurryButton;

    [SerializeField]
    private KittyButton watchButton;

    [SerializeField]
    private Image watchIcon;

    [SerializeField]
    private TextMeshProUGUI watchText;

    [SerializeField]
    private KittyButton luckySpinButton;

    [SerializeField]
    private Image kittyVisitImage;

    [SerializeField]
    private TextMeshProUGUI kittyTime;

    [SerializeField]
    private TextMeshProUGUI hurryCost;

    [SerializeField]
    private RectTransform frameTransform;

    [SerializeField]
    private Transform lights;

    [SerializeField]
    [Header("Ads")]
    private WatchVideoCamera watchAdButton;
    
    [SerializeField]
    private Image speechBubble;
    
    [SerializeField]
    private TextMeshProUGUI speechText;

    [SerializeField]
    private Image speechIcon;

    [SerializeField]
    private TextMeshProUGUI speechAmount;

    [SerializeField]
    [Header("Social media")]
    private KittyButton facebookButton;
    
    [SerializeField]
    private KittyButton instagramButton;

    private Animator animator;
    /// <summary>
    /// The lights blink with uneven timing: they stay in one state for 1 second, then in the other
    /// for 0.5 seconds, alternating.
    /// </summary>
    private const float lightOnTime = 1.0f;
    private const float lightOffTime = 0.5f;
    private float lightTime;
    private float lightDisplayTime = lightOffTime;
    /// <summary>
    /// Starts at the throttle threshold, so the first Update refreshes the UI at once instead of
    /// waiting 0.3 seconds.
    /// </summary>
    private float uiUpdateDelay = 0.3f;
    private float uiLateUpdateDelay = 0.3f;
    private float random;
    /// <summary>
    /// Set only by SetWatchAdRewards. It decides both the reward shown in the speech bubble and the
    /// reward OnFreeCurrency grants, so the two always agree.
    /// </summary>
    private bool isGems;

	private const string FacebookAppLink = "fb://profile/000000000000000";
	private const string FacebookLink = "https://www.facebook.com/examplegamepage/";
    private const string InstagramAppLink = "instagram://user?username=examplegamepage";
	private const string InstagramLink = "https://www.instagram.com/examplegamepage/";

	private bool allowAdWatch;

    public KittyButton SlideButton
    {
        get
        {
            return slideButton;
        }
    }

    public KittyButton HurryButton
    {
        get
        {
            return hurryButton;
        }
    }

    public KittyButton WatchButton
    {
        get
        {
            return watchButton;
        }
    }

    public Image WatchIcon
    {
        get
        {
            return watchIcon;
        }
    }

    public TextMeshProUGUI WatchText
    {
        get
        {
            return watchText;
        }
    }

    public KittyButton LuckySpinButton
    {
        get
        {
            return luckySpinButton;
        }
    }

    public Image KittyVisitImage
    {
        get
        {
            return kittyVisitImage;
        }
    }

    public bool IsSlideOpen
    {
        get
        {
            return slideState == SlideState.Open;
        }
    }
    
    public FtuCompletionDelegate ftuCompletionDelegate;

    void Awake()
    {
        this.animator = GetComponent<Animator>();
    }

    void Start()
    {
        slideState = SlideState.Appear;
    }

    /// <summary>
    /// Runs each time the drawer is shown. It resets the state to Appear, so the first OnSlide
    /// opens the drawer. It re-rolls the ad reward, and it registers the ad-finished handler. That
    /// handler grants the reward, stores the time of this watch for the cooldown check in Update,
    /// and then rolls the next reward.
    /// </summary>
    void OnEnable()
    {
        slideState = SlideState.Appear;

        SetWatchAdRewards();

        if (watchAdButton != null)
        {
            watchAdButton.SetPlayDelegate(() => {
                OnFreeCurrency();
                DataController.Instance.lastWatchSlidingDrawerAdDate.Value = DateTime.Now;
                SetWatchAdRewards();
            });
        }
    }

    public void SetFtuCompletionDelegate(FtuCompletionDelegate ftuCompletionDelegate = null)
    {
        this.ftuCompletionDelegate = ftuCompletionDelegate;
    }

    /// <summary>
    /// Outside GameState the button is always disabled. Otherwise every condition must hold: the
    /// level threshold is reached, the tutorial groups and both story moments are done, and the
    /// spin count is below the configured maximum.
    /// </summary>
    private bool LuckySpinAvailability()
    {
        if (!HouseController.Instance.StateMachine.IsState(typeof(GameState)))
        {
            return false;
        }

        return (PlayerLevel.Instance.Level.Value >= PlayerDataManager.Instance.FTU.LevelToShowLuckySpinStoryMoment) &&
                (StoryMomentManager.Instance.AllTutorialGroupsCompleted()) &&
                /* Check luckyspin count*/
                (LuckySpinManager.Instance.SpinCount < PlayerDataManager.Instance.LuckySpin.MaxSpinCount) &&
                (StoryMomentManager.Instance.HasCompletedMysteryIsland) &&
                (StoryMomentManager.Instance.HasCompletedHatsFtu);
    }

    private void Update()
    {
        ToggleLights();

        uiUpdateDelay += Time.deltaTime;
        // Runs the checks below about every 0.3 seconds, not every frame. The lights are toggled
        // above this throttle, so they keep their own timing.
        if (uiUpdateDelay < 0.3f)
        {
            return;
        }

        this.luckySpinButton.Interactable = LuckySpinAvailability();

        allowAdWatch = StoryMomentManager.Instance.AllTutorialGroupsCompleted() &&
            Utils.Date.HasCooldownExpired(DataController.Instance.lastWatchSlidingDrawerAdDate.Value, PlayerDataManager.Instance.Ads.SlidingDrawerAdWatchCooldown);

        watchAdButton.CanShowAds = allowAdWatch;

        if (allowAdWatch)
        {
            DataController.Instance.lastWatchSlidingDrawerAdDate.Value = DateTime.MinValue;
        }

        // The speech bubble shows only while the drawer is open and an ad can be shown. This
        // overrides the plain open check in SetSlideState.
        speechBubble.gameObject.SetActive(slideState == SlideState.Open && watchAdButton.CanShowAds);
        watchAdButton.Pulsing = watchAdButton.CanShowAds;

        uiUpdateDelay = 0;
    }

    void LateUpdate()
    {
        uiLateUpdateDelay += Time.deltaTime;
        if (uiLateUpdateDelay < 0.3f)
        {
            return;
        }

        uiLateUpdateDelay = 0;
    }

    private bool CanHighlightSlidingDrawer()
    {
        return StoryMomentManager.Instance.AllTutorialGroupsCompleted() &&
            (PlayerDataManager.Instance.LuckySpin.GetGemCost(LuckySpinManager.Instance.SpinCount) == 0);
    }

    /// <summary>
    /// Once the timer passes the current display time, highlighting is allowed only while the
    /// tutorials are done and the next lucky spin costs zero gems. When it is allowed, every light
    /// flips its active state and the timer restarts.
    /// </summary>
    void ToggleLights()
    {
        if (lights == null)
        {
            return;
        }

        // Unscaled time keeps the lights blinking even when the game's time scale is zero.
        lightTime += Time.unscaledDeltaTime;
        if (lightTime >= lightDisplayTime)
        {
            Image[] lightArray = lights.GetComponentsInChildren<Image>(true);

            if (CanHighlightSlidingDrawer())
            {
                foreach (Image light in lightArray)
                {
                    if (light != null)
                    {
                        light.gameObject.SetActive(light.gameObject.activeInHierarchy ? false : true);
                    }
                }

                lightDisplayTime = lightDisplayTime == lightOnTime ? lightOffTime : lightOnTime;
                lightTime = 0;
            }
            else
            {
                // In this branch lightTime is not reset, so the check passes again on every later
                // frame. Blinking therefore resumes without delay once highlighting becomes
                // allowed.
                foreach (Image light in lightArray)
                {
                    if (light != null)
                    {
                        light.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Puts the frame back at x = -40 and the state back to Appear, so a re-enabled drawer starts
    /// from the same place whatever state the animator was left in.
    /// </summary>
    void OnDisable()
    {
        slideState = SlideState.Appear;

        Vector2 temp = frameTransform.anchoredPosition;
        temp.x = -40;
        frameTransform.anchoredPosition = temp;
    }

    void SetWatchAdRewards()
    {
        // The integer overload returns 0 to 99. The reward is gems when the roll is at or above
        // CoinsChance. For example, a CoinsChance of 70 gives gems for rolls 70 to 99, which is 30
        // of the 100 values.
        random = UnityEngine.Random.Range(0, 100);
        isGems = (random >= PlayerDataManager.Instance.Ads.CoinsChance);
        speechText.text = string.Format("{0}", isGems ? Translation.Get("Panels/MainHudPanel/WatchAd/FreeGems/Text") : Translation.Get("Panels/MainHudPanel/WatchAd/FreeCoins/Text"));
        speechIcon.sprite = SpriteManager.GetPreloadedSprite(isGems ? "MainGem" : "MainCoin", SpriteManager.TransparentSprite);
        speechIcon.preserveAspect = true;
        speechAmount.text = string.Format("{0}", (isGems) ? PlayerDataManager.Instance.Ads.GemsReward.ToString("n0") : PlayerDataManager.Instance.Ads.CoinsReward.ToString("n0"));
    }

    /// <summary>
    /// Returns early for the current state, so an animator trigger is never re-queued for a state
    /// the drawer is already in. Appear fires no trigger.
    /// </summary>
    public void SetSlideState(SlideState state)
    {
        if (slideState == state)
        {
            return;
        }

        slideState = state;

        switch (slideState)
        {
            case SlideState.Close:
                animator.SetTrigger("Close");
                break;
            case SlideState.Open:
                animator.SetTrigger("Open");
                break;
        }

        speechBubble.gameObject.SetActive(slideState == SlideState.Open);
    }

    public void OnSlide()
    {
        // From Appear or Close this opens the drawer, and from Open it closes it.
        SetSlideState((slideState == SlideState.Open) ? SlideState.Close : SlideState.Open);
    }

    /// <summary>
    /// Unlike LuckySpinAvailability, this does not check the game state, the tutorial groups or the
    /// spin count. It only checks whether the lucky spin story moment still has to be played.
    /// </summary>
    private bool CanTriggerLuckySpinFTU()
    {
        return !StoryMomentManager.Instance.HasCompletedLuckySpin &&
            PlayerLevel.Instance.Level.Value >= PlayerDataManager.Instance.FTU.LevelToShowLuckySpinStoryMoment &&
            StoryMomentManager.Instance.HasCompletedMysteryIsland &&
            StoryMomentManager.Instance.HasCompletedHatsFtu;
    }

    public void OnLuckySpin()
    {
        if (CanTriggerLuckySpinFTU())
        {
            StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.LuckySpin);
        }
        else
        {
            PanelManager.Instance.ShowPanel(typeof(LuckySpinPanel));
        }

        // The delegate is cleared after it is called, so the tutorial step it completes fires at
        // most once for each SetFtuCompletionDelegate call.
        if (this.ftuCompletionDelegate != null)
        {
            this.ftuCompletionDelegate();
            this.ftuCompletionDelegate = null;
        }
    }

    public void OnSpecials()
    {
        ShopCurrencyPanel.ShowForType(ShopCurrencyPanel.ShopCurrencyType.Specials);
    }

    public void OnFreeCurrency()
    {
        if (isGems)
        {
            PlayerCurrency.Instance.AddGems(PlayerDataManager.Instance.Ads.GemsReward, PlayerCurrency.CurrencyTypes.Soft, "AdWatchFreeGems");
            ParticleStorms.Instance.SpawnGemStorm(watchAdButton.GetScreenSpace());
        }
        else
        {
            PlayerCurrency.Instance.AddCoins(PlayerDataManager.Instance.Ads.CoinsReward, PlayerCurrency.CurrencyTypes.Soft, "AdWatchFreeCoins");
            ParticleStorms.Instance.SpawnCoinStorm(watchAdButton.GetScreenSpace());
        }
    }

    public void OnHurry()
    {
        int skipCost = KittySpawner.Instance.CurrentSkipCost;
        // The kitty visit is forced before the gems are taken. Both happen only after the cost
        // check passes. If the player cannot afford it, the cannot-afford flow is shown with the
        // same cost.
        if (PlayerCurrency.Instance.CanSpendGems(skipCost))
        {
            ProcessAction();
            PlayerCurrency.Instance.SpendGems(skipCost, string.Empty, "hurryVisitKitty");
        }
        else
        {
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, skipCost);
        }
    }

    public void OnWatch()
    {
		// ProcessAction runs only on the ad's success callback. A failed ad only logs the error
		// and does not force a visit.
		MKAdManager.ShowAd(Utils.AdPlacementIds.Default,
			ProcessAction,
			(string obj) => Debug.LogError($"Ad failed: {obj}"));
    }

    void ProcessAction()
    {
        KittySpawner.Instance.ForceCatVisit();
        // Records the time of this forced visit in lastWatchAdHudDate. This is separate from the
        // sliding drawer ad date used in Update.
        DataController.Instance.lastWatchAdHudDate.Value = DateTime.Now;
    }

    public void OnFacebookLike()
    {
	    OpenAppOrPage.Open(FacebookAppLink,FacebookLink);
    }

    public void OnInstagramFollow()
    {
	    OpenAppOrPage.Open(InstagramAppLink, InstagramLink);
    }

    public enum SlideState
    {
        Appear,
        Close,
        Open
    }

    public delegate void FtuCompletionDelegate();
}
