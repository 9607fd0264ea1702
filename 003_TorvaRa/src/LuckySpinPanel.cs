/*
 * Drives a lucky spin wheel panel. On show it refreshes free-spin status, builds one segment per
 * reward from LuckySpinManager.Rewards, and shows the gem cost and an optional ad offer. OnSpin
 * spends the cost, then Spin turns the wheel (to a fixed index during the forced tutorial), turns
 * the landed reward into a BaseReward and registers it as pending. OnCollectRewards applies that
 * reward, and RewardCollectionComplete rebuilds the wheel and returns SpinState to Ready.
 * SpinState, collectedReward and baseCollectedReward carry the flow between these steps, and
 * ftuCompletionDelegate is cleared after its first call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

public class LuckySpinPanel : Panel
{
    #region Editor

    [SerializeField]
    [Header("Segment reference")]
    private LuckySpinSegment segmentPrefab;

    [Header("Spin wheel")]
    [SerializeField] private Image wheel;
    [SerializeField] private Image pin;

    [SerializeField] private KittyButton spinButton;
    [SerializeField] private TextMeshProUGUI spinLabel;
    [SerializeField] private Image spinGem;
    [SerializeField] private TextMeshProUGUI spinAmount;

    [Header("Rewards")]
    [SerializeField] private Transform framePanel;
    [SerializeField] private Transform rewardsPanel;
    [SerializeField] private ManagedImage rewardItem;
    [SerializeField] private TextMeshProUGUI rewardAmount;
    [SerializeField] private Image lightRays;

    [Header("Segment positions")]
    [SerializeField] private Transform[] segmentPositions;

    [Header("Ads")]
    [SerializeField] private WatchVideoCamera watchVideoCamera;

    [SerializeField] private KittyButton closeButton;
    [SerializeField] private KittyButton collectRewardButton;

    #endregion Editor

    #region Enums

    /// <summary>
    /// Gift, Cat and Furniture collections use CollectingRewardWithPanels and finish through
    /// OnEnable. Coins, Gems, Hardware and Treats use CollectingRewardSimple and finish through a
    /// coroutine started in OnCollectRewards.
    /// </summary>
    private enum SpinStates
    {
        Ready = 0,
        Spinning = 1,
        CollectingRewardWithPanels = 2,
        CollectingRewardSimple = 3,
    }

    public delegate void FtuCompletionDelegate();

    #endregion Enums

    #region Fields

    /// <summary>
    /// Hides the inherited member. It is fetched in OnShow and receives the "Reward" and "Idle"
    /// triggers.
    /// </summary>
    private new Animator animator;
    private SpinStates spinState;

    /// <summary>
    /// Null until the wheel stops. After that it holds Rewards[position] and stays set through
    /// collection, so OnHide can check its type.
    /// </summary>
    private LuckySpinManager.LuckySpinReward? collectedReward;
    /// <summary>
    /// Built when the wheel stops and cleared in OnCollectRewards after it is applied, so each spin
    /// is applied at most once.
    /// </summary>
    private BaseReward baseCollectedReward;

    /// <summary>
    /// Set when the ad finishes playing. It makes GemCost 0 and CanOfferAd false. Spin clears it,
    /// but by then OnSpin has already spent the zero cost.
    /// </summary>
    private bool adWatchFreeSpin;

    private UnlockSpecialPanel unlockSpecialPanel;
    public UnlockSpecialPanel UnlockSpecialPanel
    {
        get
        {
            return unlockSpecialPanel;
        }
    }

    #endregion Fields

    #region Properties

    private SpinStates SpinState
    {
        get
        {
            return spinState;
        }
        set
        {
            spinState = value;
            MKLog.Log("SPIN STATE SET TO: " + value.ToString(),"green");
        }
    }

    public bool ForcedFtuReward { get; set; }

    public bool ForcedFtuRewardWin { get; set; }

    /// <summary>
    /// Free during either forced tutorial mode or after an ad. Otherwise the price comes from the
    /// lucky spin config for the current spin count.
    /// </summary>
    private int GemCost
    {
        get
        {
            if (ForcedFtuReward || ForcedFtuRewardWin || adWatchFreeSpin)
            {
                return 0;
            }

            return PlayerDataManager.Instance.LuckySpin.GetGemCost(LuckySpinManager.Instance.SpinCount);
        }
    }

    /// <summary>
    /// Set by ShowWithFtuDelegate and nulled right after it is invoked. Cat and furniture rewards
    /// call it on completion, and OnHide calls it for other reward types, so it runs at most once
    /// per assignment.
    /// </summary>
    private FtuCompletionDelegate ftuCompletionDelegate;

    /// <summary>
    /// The ad is offered only when exactly one spin has been counted and the next spin is not
    /// already free.
    /// </summary>
    private bool CanOfferAd
    {
        get
        {
            return LuckySpinManager.Instance.SpinCount == 1 &&
                !ForcedFtuReward &&
                !ForcedFtuRewardWin &&
                !adWatchFreeSpin;

        }
    }

    #endregion Properties

    #region Overrides

    /// <summary>
    /// A panel-based reward leaves the state at CollectingRewardWithPanels, so re-enabling the
    /// panel resumes the return to the wheel.
    /// </summary>
    private void OnEnable()
    {
        if (SpinState == SpinStates.CollectingRewardWithPanels)
        {
            StartCoroutine(RewardCollectionComplete());
        }
    }

    /// <summary>
    /// Replaces any pending lucky spin notification. A new one is scheduled only when LastSpinDate
    /// is not later than now. Example: with a last spin at 10:00 and a 24 hour cooldown, it fires
    /// at 10:00 the next day.
    /// </summary>
    public void SetLuckySpinNotification()
    {
        if (!Notifications.Instance.IsActive)
        {
            return;
        }

        Notifications.Instance.CancelNotification(NotificationID.LuckySpinReady);

        int compareDate = System.DateTime.Compare(LuckySpinManager.Instance.LastSpinDate, DateTime.Now);

        if (compareDate <= 0)
        {
            Notifications.Instance.ScheduleNotification(LuckySpinManager.Instance.LastSpinDate.Value.AddHours(PlayerDataManager.Instance.LuckySpin.SpinCountCooldown), Translation.Get("Notifications/LuckySpinReady/Text"), NotificationID.LuckySpinReady);
        }
    }

    protected override void OnShow()
    {
        base.OnShow();

        // The free-spin check runs before the cost label is built, and the check time is recorded
        // on every opening.
        LuckySpinManager.Instance.CheckForFreeSpin();
        DataController.Instance.LuckySpinLastCheckDate.Value = System.DateTime.Now;

        collectedReward = null;
        animator = GetComponent<Animator>();

        // spin button interactable
        spinButton.Interactable = LuckySpinManager.Instance.SpinCount < 12;

        UpdateSpinDetails();
        PopulateRewards();

        // The play delegate hides the offer and makes the next spin free, then refreshes the label
        // so it reads 0.
        ShowAdOffer(CanOfferAd);
        watchVideoCamera.SetPlayDelegate(delegate
        {
            ShowAdOffer(false);
            adWatchFreeSpin = true;
            UpdateSpinDetails();
        });
    }

    /// <summary>
    /// The ad camera appears only when it is requested and an ad is actually available.
    /// </summary>
    private void ShowAdOffer(bool show)
    {
        bool canShowAd = watchVideoCamera.CanShowAds;

        watchVideoCamera.gameObject.SetActive(show && canShowAd);

        if (show && !canShowAd)
        {
            Debug.Log("Ad not available for Lucky Spin. Check back later");
        }
    }

    /// <summary>
    /// Close stays disabled so the tutorial spin cannot be skipped. OnHide enables it again.
    /// </summary>
    public void ShowWithFtuDelegate(FtuCompletionDelegate ftuCompletionDelegate = null)
    {
        this.ftuCompletionDelegate = ftuCompletionDelegate;

        closeButton.Interactable = false;

        Show();
    }

    #endregion Overrides

    #region Methods

    // Update the spin button and cost label
    private void UpdateSpinDetails()
    {
        // update the gem cost text
        spinAmount.text = string.Format("{0}", GemCost);

        // gem icon visibility
        spinGem.gameObject.SetActive(GemCost > 0);

        // The button pulses whenever the spin is free.
        spinButton.Pulsing = GemCost == 0;
    }

    // Clear the winnings panels
    private void ClearRewards()
    {
        // Only the first LuckySpinSegment under each position is destroyed, and null positions are
        // skipped.
        foreach (Transform position in segmentPositions)
        {
            if (position != null)
            {
                if (position.GetComponentInChildren<LuckySpinSegment>() != null)
                {
                    Destroy(position.GetComponentInChildren<LuckySpinSegment>().gameObject);
                }
            }
        }
    }

    // Populate the rewards
    private void PopulateRewards()
    {
        ClearRewards();

        // The reward list is regenerated before it is read, so the segments always match the
        // current Rewards.
        LuckySpinManager.Instance.GenerateRewardTypes();

        List<LuckySpinManager.LuckySpinReward> rewards = LuckySpinManager.Instance.Rewards;
        LuckySpinSegment segment;
        int index = 0;
        foreach (LuckySpinManager.LuckySpinReward reward in rewards)
        {
            // The post-increment pairs reward i with position i.
            segment = Instantiate(segmentPrefab, segmentPositions[index++]);

            if (segment == null) 
            {
                continue;
            }

            segment.Configure(reward);       
        }
    }

    /// <summary>
    /// Tears down the segments and resets the forced tutorial flags. It then reschedules the
    /// notification from the possibly updated LastSpinDate.
    /// </summary>
    protected override void OnHide()
    {
        foreach (Transform position in segmentPositions)
        {
            if (position != null)
            {
                if (position.GetComponentInChildren<LuckySpinSegment>() != null)
                {
                    Destroy(position.GetComponentInChildren<LuckySpinSegment>().gameObject);
                }
            }
        }

        ForcedFtuReward = false;
        ForcedFtuRewardWin = false;

        closeButton.Interactable = true;

        // Cat and furniture rewards call the tutorial delegate from their own completion handler.
        // All other collected types call it here when the panel closes.
        if (collectedReward != null &&
            collectedReward.Value.type != LuckySpinManager.LuckySpinRewardType.Cat &&
            collectedReward.Value.type != LuckySpinManager.LuckySpinRewardType.Furniture)
        {
            if (ftuCompletionDelegate != null)
            {
                ftuCompletionDelegate();
            }

            ftuCompletionDelegate = null;
        }

        SetLuckySpinNotification();

        base.OnHide();
    }

    private void Update()
    {
        if (lightRays != null && lightRays.gameObject.activeInHierarchy)
        {
            // Rotates at 50 degrees per second using unscaled time, so the rays keep turning when
            // Time.timeScale is 0.
            lightRays.transform.Rotate(0, 0, Time.unscaledDeltaTime * -50);
        }
    }

    /// <summary>
    /// Back is ignored while close is disabled, which is during a spin and during the tutorial.
    /// </summary>
    public override void OnBackPressed()
    {
        if (closeButton != null && closeButton.Interactable)
        {
            Hide();
        }
    }

    #endregion Methods

    /// <summary>
    /// Returns -1 for a normal, unforced spin. ForcedFtuReward lands beside the cat segment, and
    /// ForcedFtuRewardWin lands on it.
    /// </summary>
    private int GetForcedPosition()
    {
        if (ForcedFtuReward)
        {
            return GetPositionCloseToReward(LuckySpinManager.LuckySpinRewardType.Cat);
        }
        else if (ForcedFtuRewardWin)
        {
            return GetPositionForRewardType(LuckySpinManager.LuckySpinRewardType.Cat);
        }

        return -1;
    }

    private void Spin()
    {
        // Cleared before the guard, so a repeated call during a spin still uses up the ad's free
        // spin.
        adWatchFreeSpin = false;
        if (SpinState == SpinStates.Spinning)
        {
            return;
        }

        // Disable buttons
        spinButton.Interactable = false;
        closeButton.Interactable = false;

        SpinState = SpinStates.Spinning;

        // Record the last spin date the first time a spin was available
        if (LuckySpinManager.Instance.SpinCount == 0)
        {
            LuckySpinManager.Instance.LastSpinDate.Value = DateTime.Now;
        }

        // Increment the spin count unless it is the max
        if (LuckySpinManager.Instance.SpinCount < PlayerDataManager.Instance.LuckySpin.MaxSpinCount)
        {
            LuckySpinManager.Instance.SpinCount.Value++;
        }

        // Spining wheel
        wheel.GetComponent<LuckySpin>().SpinWheel(GetForcedPosition(), delegate (int position)
        {
            collectedReward = LuckySpinManager.Instance.Rewards[position];
            if (collectedReward == null)
            {
                return;
            }

            // If no reward can be built, the buttons and cost are restored and the state returns
            // to Ready. The spin count increase and the gems spent are kept.
            baseCollectedReward = GenerateBaseReward(collectedReward);
            if (baseCollectedReward == null)
            {
                Debug.Log("Unable to generate base reward");
                spinButton.Interactable = LuckySpinManager.Instance.SpinCount < PlayerDataManager.Instance.LuckySpin.MaxSpinCount;
                closeButton.Interactable = true;
                UpdateSpinDetails();
                SpinState = SpinStates.Ready;
                return;
            }

            // The reward is registered as pending before the player collects it.
            HouseController.Instance.PendingManager.AddPendingItem(baseCollectedReward.UniqueIdentifier, baseCollectedReward.RewardIdentifier, baseCollectedReward.RewardAmount, PendingManager.PendingType.LuckySpin, baseCollectedReward.GetRewardType());

            rewardAmount.text = LuckySpinManager.Instance.GetItemAmount(collectedReward.Value);

            rewardItem.preserveAspect = true;
            rewardItem.SetSprite(ManagedSprite.GetParameterWrapper(collectedReward.Value, null));

            MKAudioManager.Play(LuckySpinManager.Instance.RewardRevealClip);

            if (animator != null)
            {
                animator.SetTrigger("Reward");
            }

        });
    }

    /// <summary>
    /// If the gems cannot be spent, the gem tab of the currency shop panel is selected instead.
    /// </summary>
    public void OnSpin()
    {
        if (PlayerCurrency.Instance.SpendGems(GemCost, string.Empty, "luckySpin"))
        {
            ShowAdOffer(false);
            Spin();
        }
        else
        {
            ShopCurrencyPanel shopPanel = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();
            if (shopPanel != null)
            {
                shopPanel.SelectTab(1); // gems tab
            }
        }
    }

    /// <summary>
    /// Shows the rewards panel and hides the frame, or the reverse when show is false.
    /// </summary>
    private void ShowRewards(bool show = true)
    {
        if (rewardsPanel != null)
        {
            rewardsPanel.gameObject.SetActive(show);
        }

        if (framePanel != null)
        {
            framePanel.gameObject.SetActive(!show);
        }
    }

    /// <summary>
    /// Returns null when no kitty can be created, which makes the spin fall back to Ready.
    /// </summary>
    private CatReward CatReward()
    {
        CustomKittyAttributes newKitty = PlayerKitties.Instance.CreateKitty();

        if (newKitty == null)
        {
            return null;
        }

        CatReward reward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "LuckySpin"), newKitty, Singleton<PanelManager>.Instance.ScalarParent);
        reward.ForcedLuckySpinFtu = ForcedFtuReward;
        reward.ForcedLuckySpinFtuWin = ForcedFtuRewardWin;
        reward.IsCommon = true;
        reward.OnCompletion += delegate
        {
            if (ftuCompletionDelegate != null)
            {
                ftuCompletionDelegate();
            }

            ftuCompletionDelegate = null;
        };

        reward.SetPendingRewardInfo(reward.Kitty.catId, 1);

        return reward;
    }

    /// <summary>
    /// Returns the first shop item whose ItemId matches, or null for an empty identifier or when
    /// nothing matches.
    /// </summary>
    private ShopItem GetShopItem(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
        {
            return null;
        }

        return (from ShopItem shop
                in ItemManager.Instance.ShopItems
                where shop != null &&
                shop.ItemId == identifier
                select shop).FirstOrDefault();
    }

    /// <summary>
    /// Reads the identifier from collectedReward, so it must be called after the wheel has stopped.
    /// A Gift segment uses its own identifier here.
    /// </summary>
    private FurnitureReward FurnitureReward()
    {
        ShopItem shopItem = GetShopItem(collectedReward.Value.identifier);
        if (shopItem == null)
        {
            return null;
        }

        FurnitureReward reward = new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1, "LuckySpin"), shopItem, true);
        reward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
        reward.ForcedLuckySpinFtu = ForcedFtuReward;
        reward.ForcedLuckySpinFtuWin = ForcedFtuRewardWin;
        reward.OnCompletion += delegate
        {
            if (ftuCompletionDelegate != null)
            {
                ftuCompletionDelegate();
            }

            ftuCompletionDelegate = null;
        };

        reward.SetPendingRewardInfo(shopItem.ItemId, 1);
        return reward;
    }

    private Vector3 GetCentreScreenSpace()
    {
        // Halves each dimension with a shift. For example, a 1080x1920 screen gives (540, 960, 0).
        return new Vector3(Screen.width >> 1, Screen.height >> 1);
    }

    public void OnCollectRewards()
    {
        if (collectedReward == null)
        {
            Debug.LogErrorFormat("No collected reward found!");
            Hide();
            return;
        }

        if (baseCollectedReward == null)
        {
            Debug.LogErrorFormat("unable to award collected reward found!");
            Hide();
            return;
        }

        // Stays disabled until RewardCollectionComplete finishes or the tutorial path hides the
        // panel.
        collectRewardButton.Interactable = false;

        switch (collectedReward.Value.type)
        {
            case LuckySpinManager.LuckySpinRewardType.Gift:
                SpinState = SpinStates.CollectingRewardWithPanels;
                baseCollectedReward.ApplyReward();
                break;
            case LuckySpinManager.LuckySpinRewardType.Cat:
                SpinState = SpinStates.CollectingRewardWithPanels;
                baseCollectedReward.ApplyReward();
                MKAudioManager.Play(LuckySpinManager.Instance.CatRewardClip);
                break;
            case LuckySpinManager.LuckySpinRewardType.Furniture:
                SpinState = SpinStates.CollectingRewardWithPanels;
                baseCollectedReward.ApplyReward();
                MKAudioManager.Play(LuckySpinManager.Instance.FurnitureRewardClip);
                break;
            case LuckySpinManager.LuckySpinRewardType.Coins:
                SpinState = SpinStates.CollectingRewardSimple;
                baseCollectedReward.ApplyWithParticles(GetCentreScreenSpace());
                MKAudioManager.Play(LuckySpinManager.Instance.CoinRewardClip);
                break;
            case LuckySpinManager.LuckySpinRewardType.Gems:
                SpinState = SpinStates.CollectingRewardSimple;
                baseCollectedReward.ApplyWithParticles(GetCentreScreenSpace());
                MKAudioManager.Play(LuckySpinManager.Instance.GemRewardClip);
                break;
            case LuckySpinManager.LuckySpinRewardType.Hardware:
                SpinState = SpinStates.CollectingRewardSimple;
                baseCollectedReward.ApplyWithParticles(GetCentreScreenSpace());
                MKAudioManager.Play(LuckySpinManager.Instance.HardwareRewardClip);
                break;
            case LuckySpinManager.LuckySpinRewardType.Treats:
                SpinState = SpinStates.CollectingRewardSimple;
                baseCollectedReward.ApplyWithParticles(GetCentreScreenSpace());
                MKAudioManager.Play(LuckySpinManager.Instance.TreatRewardClip);
                break;
        }

        baseCollectedReward = null;

        if (animator != null)
        {
            animator.SetTrigger("Idle");
        }

        // Segments are removed now and rebuilt in RewardCollectionComplete with freshly generated
        // rewards.
        ClearRewards();

        if (SpinState == SpinStates.CollectingRewardSimple)
        {
            // Runs on PanelManager, because Unity stops coroutines on an inactive GameObject and
            // this panel may not stay active.
            PanelManager.Instance.StartCoroutine(RewardCollectionComplete());
        }
    }

    /// <summary>
    /// The parameter is only null-checked. The type, identifier and amount come from
    /// collectedReward, which Spin sets to the same value just before the call.
    /// </summary>
    private BaseReward GenerateBaseReward(System.Nullable<LuckySpinManager.LuckySpinReward> luckySpinReward)
    {
        if (luckySpinReward == null)
        {
            return null;
        }

        BaseReward reward = null;

        switch (collectedReward.Value.type)
        {
            case LuckySpinManager.LuckySpinRewardType.Gift:

                // Range(0, 100) returns 0 to 99, so values below 50 give an even split between cat
                // and furniture.
                if (UnityEngine.Random.Range(0, 100) < 50)
                {
                    reward = CatReward();
                }
                else
                {
                    reward = FurnitureReward();
                }

                break;
            case LuckySpinManager.LuckySpinRewardType.Cat:
                reward = CatReward();
                break;

            case LuckySpinManager.LuckySpinRewardType.Furniture:
                reward = FurnitureReward();
                break;
            case LuckySpinManager.LuckySpinRewardType.Coins:
                {
                    CoinReward coinReward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, collectedReward.Value.amount, "LuckySpin"));
                    coinReward.SetPendingRewardInfo("Coins", collectedReward.Value.amount);

                    reward = coinReward;
                    break;
                }
            case LuckySpinManager.LuckySpinRewardType.Gems:
                {
                    GemReward gemReward = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, collectedReward.Value.amount, "LuckySpin"));
                    gemReward.SetPendingRewardInfo("Gems", collectedReward.Value.amount);

                    reward = gemReward;
                    break;
                }

            case LuckySpinManager.LuckySpinRewardType.Hardware:
                {
                    // If the hardware identifier is unknown, reward stays null and the spin is
                    // treated as a failure.
                    MaterialItem materialItem = HardwareManager.Instance.GetHardwareItem(collectedReward.Value.identifier);
                    if (materialItem != null)
                    {
                        HardwareReward hardwardReward = new HardwareReward(new PlayerReward(PlayerReward.Reward.Hardware, collectedReward.Value.amount, "LuckySpin"), materialItem);
                        hardwardReward.SetPendingRewardInfo(materialItem.MaterialKey, collectedReward.Value.amount);

                        reward = hardwardReward;
                    }

                    break;
                }

            case LuckySpinManager.LuckySpinRewardType.Treats:
                {
                    // An unknown treat identifier likewise leaves reward null.
                    Treat treatCat = PlayerTreats.Instance.GetTreat(collectedReward.Value.identifier);
                    if (treatCat != null)
                    {
                        TreatReward treatReward = new TreatReward(new PlayerReward(PlayerReward.Reward.Treat, collectedReward.Value.amount, "LuckySpin"), treatCat);
                        treatReward.SetPendingRewardInfo(treatCat.name, collectedReward.Value.amount);

                        reward = treatReward;
                    }

                    break;
                }
        }

        return reward;
    }

    /// <summary>
    /// Waits the delay in real time, then waits until the panel is active again. After a tutorial
    /// spin it just closes. Otherwise it rebuilds the wheel, waits again, and only then enables the
    /// spin button and returns to Ready.
    /// </summary>
    private IEnumerator RewardCollectionComplete(float delay = 0.5f)
    {
        yield return new WaitForSecondsRealtime(delay);

        while (!gameObject.activeInHierarchy)
        {
            yield return new WaitForEndOfFrame();
        }

        // Tutorial spins end the panel here, and OnHide clears both forced flags.
        if (ForcedFtuReward || ForcedFtuRewardWin)
        {
            collectRewardButton.Interactable = true;
            Hide();
            yield break;
        }

        PopulateRewards();
        ShowAdOffer(CanOfferAd);

        // hide the rewards panel - return to the spin panel
        rewardsPanel.gameObject.SetActive(false);

        closeButton.Interactable = true;

        UpdateSpinDetails();

        // The second wait keeps the spin button locked briefly after the wheel is rebuilt.
        yield return new WaitForSecondsRealtime(delay);

        // spin button interactable
        spinButton.Interactable = LuckySpinManager.Instance.SpinCount < PlayerDataManager.Instance.LuckySpin.MaxSpinCount;

        collectRewardButton.Interactable = true;

        SpinState = SpinStates.Ready;
    }

    /// <summary>
    /// Returns the first matching index, or -1 when the type is not on the wheel.
    /// </summary>
    private int GetPositionForRewardType(LuckySpinManager.LuckySpinRewardType type)
    {
        for (int i = 0; i < LuckySpinManager.Instance.Rewards.Count; i++)
        {
            if (LuckySpinManager.Instance.Rewards[i].type == type)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Picks the segment just after the target, wrapping at the end. If that segment is the first
    /// furniture, it picks the one before instead. Example: with 8 rewards, a cat at 7 and
    /// furniture at 0, the result is 6. A missing target returns -1.
    /// </summary>
    private int GetPositionCloseToReward(LuckySpinManager.LuckySpinRewardType type)
    {
        int index = GetPositionForRewardType(type);

        if (index < 0)
        {
            return -1;
        }

        int closerIndex = index + 1;
        if (closerIndex >= LuckySpinManager.Instance.Rewards.Count)
        {
            closerIndex = 0;
        }

        // If the closer index is a furniture item - flip to the other side
        int furnitureIndex = GetPositionForRewardType(LuckySpinManager.LuckySpinRewardType.Furniture);
        if (furnitureIndex == closerIndex)
        {
            closerIndex = index - 1;
            if ((index - 1) < 0)
            {
                closerIndex = LuckySpinManager.Instance.Rewards.Count - 1;
            }
        }

        return closerIndex;
    }
}
