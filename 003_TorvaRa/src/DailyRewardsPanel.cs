/*
 * Shows a week of daily rewards and grants the one for today. OnShow records the check time,
 * reschedules the ready notification, reads the stored day count and builds one cell per reward
 * except the last, which fills the separate day-seven area. The position in the week is the day
 * count modulo 7, and position 6 switches the highlight and pulse from a cell to the day-seven
 * banner. OnCollect builds a reward object for the entry at that position, registers it as
 * pending, applies it, plays a sound and increments the stored day. It then hides the panel after
 * one real-time second, and OnHide destroys the generated cells so the next OnShow rebuilds them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardsPanel : Panel {
    #region Inspector Vars

    [SerializeField]
    [Header("Cell prefab")]
    private DailyRewardsCell dailyRewardsCell;

    [SerializeField]
    private Transform collection;

    [Header("Highlights")]
    [SerializeField]
    private Image highlightCell;

    [SerializeField]
    private Image highlightBanner;

    [SerializeField]
    private Transform[] highlightPositions;

    [Header("Items")]
    [SerializeField]
    private KittyButton mainButton;

    [SerializeField]
    private ManagedImage catImage;

    [SerializeField]
    private ManagedImage rarityBadge;

    [SerializeField]
    private TextMeshProUGUI catName;

    [SerializeField]
    private TextMeshProUGUI catInfo;

    [SerializeField]
    private Image lightRays;

    #endregion

    #region Private Vars

    /// <summary>
    /// Running count of days, not a week index; PiecePosition reduces it, so day 9 gives position
    /// 2.
    /// </summary>
    private int currentDay;
    /// <summary>
    /// Filled by GenerateRewards; the last entry is the day-seven reward, and OnCollect indexes the
    /// array by PiecePosition.
    /// </summary>
    private DailyReward[] dailyRewards;
    /// <summary>
    /// Set by ForceAddToHouseForFurniture and cleared in OnHide, so it only affects a furniture
    /// reward collected during the same showing.
    /// </summary>
    private bool forceAddFurnitureToHouse = false;

    [SerializeField]
    private GameObject burstParticlePrefab;
    /// <summary>
    /// Burst spawned by OnCollect; OnShow destroys any one left over from a previous collect.
    /// </summary>
    private GameObject burstParticle;

    // Convention is {audioplayer}/{sound} i.e LoadingPanel/PaymentComplete
    [SerializeField]
    private string collectSound;

    [SerializeField]
    private TextMeshProUGUI daySevenText;

    [SerializeField]
    private Image daySevenBackground;

    [SerializeField]
    private Sprite selectedSprite;

    [SerializeField]
    private Sprite deselectedSprite;
    #endregion

    #region Private vars

    /// <summary>
    /// Holds cells in creation order, so list index equals day index; PulseCell relies on this.
    /// </summary>
    private List<DailyRewardsCell> cells;

    /// <summary>
    /// Ranges 0 to 6; for example, currentDay 13 gives 6, the day-seven slot.
    /// </summary>
    private int PiecePosition {
        get {
            return currentDay % 7;
        }
    }
    #endregion

    /// <summary>
    /// Cancels before scheduling so only one ready notification stays queued, timed one day after
    /// the last check date.
    /// </summary>
    public void SetDailyRewardsNotification() {
        if(!Notifications.Instance.IsActive)
            return;

        Notifications.Instance.CancelNotification(NotificationID.DailyRewardsReady);
        Notifications.Instance.ScheduleNotification(DataController.Instance.DailyRewardLastCheckDate.Value.AddDays(1), Translation.Get("Notifications/DailyRewardsReady/Text"), NotificationID.DailyRewardsReady, null);
    }

    #region Protected Methods

    protected override void OnShow() {
        base.OnShow();

        // Set before SetDailyRewardsNotification so the notification lands one day after this
        // opening.
        DataController.Instance.DailyRewardLastCheckDate.Value = System.DateTime.Now;
        SetDailyRewardsNotification();

        mainButton.Interactable = true;

        if (burstParticle != null) {
            Destroy(burstParticle);
        }

        HouseController.Instance.ShowDailyRewardsPanel = false;

        currentDay = DataController.Instance.DailyRewardCurrentDay;

        GenerateRewards();
    }

    protected override void OnHide() {
        base.OnHide();

        forceAddFurnitureToHouse = false;

        // Only children carrying DailyRewardsCell are destroyed, so other objects under the
        // collection stay in place.
        foreach (Transform c in collection) {
            if (c == null) {
                continue;
            }

            if (c.GetComponent<DailyRewardsCell>() != null) {
                Destroy(c.gameObject);
            }
        }

        ClearSprites();
    }

    private void ClearSprites() {
        if (catImage != null) {
            catImage.SetSpriteAsTransparent();
        }

        if (rarityBadge != null) {
            rarityBadge.SetSpriteAsTransparent();
        }
    }

    private Transform GetCurrentCellTransform() {
        // Day seven has no cell in the collection, so callers get null and skip the burst.
        if (PiecePosition == 6) //end of the week, do not match by position
        {
            return null;
        }

        // Looks up the cell by its DayIndex rather than by sibling order.
        DailyRewardsCell[] children = collection.GetComponentsInChildren<DailyRewardsCell>();

        foreach (DailyRewardsCell a in children) {
            if (a == null) {
                continue;
            }

            if (a.DayIndex == PiecePosition) {
                return a.transform;
            }
        }

        return null;
    }

    private Vector3 GetCurrentCellScreenSpace() {
        // A null from GetCurrentCellTransform passes through the cast and falls to the zero
        // return.
        RectTransform currentCell = (RectTransform)GetCurrentCellTransform();

        if (currentCell != null) {
            return MasterCamera.Instance.UiCam.WorldToScreenPoint(currentCell.transform.position);
        }

        // Reached on day seven or when no cell matches, so reward particles start from the screen
        // origin.
        return Vector3.zero;
    }

    private void ShowHighlight() {
        bool showFinalBanner = PiecePosition == 6;

        highlightBanner.gameObject.SetActive(showFinalBanner);
        highlightCell.gameObject.SetActive(!showFinalBanner);
        lightRays.gameObject.SetActive(showFinalBanner);

        if (!showFinalBanner) {
            // Needs at least six entries, one for each position 0 to 5.
            highlightCell.transform.position = highlightPositions[PiecePosition].position;
            daySevenBackground.sprite = deselectedSprite;
        } else {
            daySevenBackground.sprite = selectedSprite;
        }
    }

    private void Update() {
        // Uses unscaled time so the rays keep turning while the game's time scale is paused.
        if (lightRays)
            lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
    }

    private void GenerateRewards() {
        // On null the method stops before creating cells, so nothing is shown and cells stays as
        // it was.
        dailyRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(currentDay);

        if (dailyRewards == null)
            return;

        //instantiate from prefab
        cells = new List<DailyRewardsCell>();
        // Stops one short of the end; with seven rewards this makes cells for days 0 to 5.
        for (int i = 0; i < dailyRewards.Length - 1; i++) {
            DailyRewardsCell cell = Instantiate(dailyRewardsCell, collection);

            if (cell != null) {
                //mark collected as true if the day is less than the current position
                cell.Configure(i, dailyRewards[i], i < PiecePosition);
                cells.Add(cell);
            }
        }

        //set up day 7
        PopulateDay7Reward(dailyRewards[dailyRewards.Length - 1]);

        ShowHighlight();
        // On day seven PulseCell ignores the index and pulses the day-seven background instead.
        PulseCell(PiecePosition);
    }

    private void PulseCell(int index) {
        if (PiecePosition == 6) {
            Animator anim = daySevenBackground.gameObject.GetComponent<Animator>();

            if (anim != null) {
                anim.SetTrigger("Pulse");
            }

            return;
        }

        if (cells[index] != null) {
            Animator anim = cells[index].gameObject.GetComponent<Animator>();

            if (anim != null) {
                anim.SetTrigger("Pulse");
            }
        }
    }

    /// <summary>
    /// Reward types other than Cat and Furniture leave the day-seven texts and images unchanged. If
    /// the cat or shop item is not found, the method returns early and the earlier texts remain.
    /// </summary>
    private void PopulateDay7Reward(DailyReward dailyReward) {
        switch (dailyReward.reward) {
            case PlayerReward.Reward.Cat:
                // A random cat shows a silhouette and Common rarity because the actual cat is only
                // created on collect.
                if (dailyReward.isRandom) {
                    daySevenText.text = string.Format("{0} {1}", Translation.Get("Time/Day"), "7");
                    catName.text = string.Empty;
                    catInfo.text = KittyController.RarityCatText(KittyController.Rarity.Common);
                    SetCatImage(ManagedSprite.GetParameterWrapper(PlayerKitties.UnknownCatSilhouetteSpriteResourcePath, SpriteManager.TransparentSprite));

                    rarityBadge.gameObject.SetActive(true);
                    rarityBadge.SetSprite(ManagedSprite.GetParameterWrapper(KittyController.Rarity.Common));
                } else {
                    KittyItem kittyItem = KittyManager.Instance.GetKittyItem(dailyReward.identifier);

                    if (kittyItem == null) {
                        return;
                    }

                    daySevenText.text = string.Format("{0} {1}", Translation.Get("Time/Day"), "7");
                    catName.text = kittyItem.Attributes.Name;
                    // The text says LimitedEdition, while the badge below uses the item's own
                    // rarity.
                    catInfo.text = KittyController.RarityCatText(KittyController.Rarity.LimitedEdition);
                    SetCatImage(ManagedSprite.GetParameterWrapper(kittyItem));

                    rarityBadge.gameObject.SetActive(true);
                    rarityBadge.SetSprite(ManagedSprite.GetParameterWrapper(kittyItem.Attributes.rarity));
                }
                break;
            case PlayerReward.Reward.Furniture:
                ShopItem shopItem = ItemManager.Instance.ShopItems.FirstOrDefault(shop => shop.ItemId == dailyReward.identifier);

                if (shopItem == null) {
                    return;
                }

                daySevenText.text = string.Format("{0} {1}", Translation.Get("Time/Day"), "7");
                catName.text = shopItem.ItemName;

                SetCatImage(ManagedSprite.GetParameterWrapper(shopItem));
                rarityBadge.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Returns false when catImage is missing; its current callers ignore the result.
    /// </summary>
    private bool SetCatImage(ManagedSprite.ParameterWrapper spriteParameterWrapper) {
        bool spriteSuccessfullySet = false;

        if (catImage != null) {
            spriteSuccessfullySet = catImage.SetSprite(spriteParameterWrapper);
            catImage.preserveAspect = true;
        }

        return spriteSuccessfullySet;
    }

    /// <summary>
    /// A random reward creates a new kitty at grant time and is flagged common; otherwise the kitty
    /// item is looked up by identifier.
    /// </summary>
    private CatReward GetKittyReward(string identifier, bool random = false) {
        CatReward reward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "DailyReward"), Singleton<PanelManager>.Instance.ScalarParent);
        reward.IsCommon = random;
        reward.IsDailyReward = true;

        if (random) {
            reward.Kitty = BetterSingleton<PlayerKitties>.Instance.CreateKitty();
        } else {
            reward.KittyItem = KittyManager.Instance.GetKittyItem(identifier);
        }

        return reward;
    }

    /// <summary>
    /// Returns null for an empty identifier or when no shop item matches, so OnCollect then grants
    /// nothing.
    /// </summary>
    private FurnitureReward GetFurnitureReward(string identifier) {
        if (string.IsNullOrEmpty(identifier)) {
            return null;
        }

        ShopItem shop = ItemManager.Instance.ShopItems.FirstOrDefault(s => s != null && s.ItemId == identifier);
        if (shop != null) {
            return new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1, "DailyReward"), shop, true) {
                Parent = Singleton<PanelManager>.Instance.ScalarParent,
                IsDailyReward = true,
                ForceAddFurnitureToHouse = forceAddFurnitureToHouse,
            };
        }

        return null;
    }

    public void OnCollect() {
        // On day seven PiecePosition is 6, which with seven rewards selects the last entry, the
        // same one shown by PopulateDay7Reward.
        DailyReward dailyReward = dailyRewards[PiecePosition];
        BaseReward reward = null;

        //grant the reward and pewpewing
        switch (dailyReward.reward) {
            case PlayerReward.Reward.Cat:
                reward = GetKittyReward(dailyReward.identifier, dailyReward.isRandom);
                break;
            case PlayerReward.Reward.Furniture:
                reward = GetFurnitureReward(dailyReward.identifier);
                break;
            case PlayerReward.Reward.Treat:
                Treat treatData = PlayerTreats.Instance.GetTreat(dailyReward.identifier);
                reward = new TreatReward(new PlayerReward(PlayerReward.Reward.Treat, dailyReward.amount, "DailyReward"), treatData);
                break;
            case PlayerReward.Reward.Coins:
                reward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, dailyReward.amount, "DailyReward"));
                break;
            case PlayerReward.Reward.Gems:
                reward = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, dailyReward.amount, "DailyReward"));
                break;
        }

        //add this to pending
        if (reward != null) {
            // Registers the reward as pending before it is applied, using the reward's own
            // identifiers and type.
            HouseController.Instance.PendingManager.AddPendingItem(reward.UniqueIdentifier, reward.RewardIdentifier, reward.RewardAmount, PendingManager.PendingType.DailyReward, reward.GetRewardType());
        }

        if (reward != null) {
            // Particles fly from the current cell's screen point.
            reward.ApplyWithParticles(GetCurrentCellScreenSpace());
        }

        //add burst

        if (GetCurrentCellTransform() != null && burstParticlePrefab != null) {
            // Spawned under the panel manager's scalar parent at the cell's position, then doubled
            // in scale.
            burstParticle = Instantiate(burstParticlePrefab, GetCurrentCellTransform().position, Quaternion.identity, Singleton<PanelManager>.Instance.ScalarParent);
            burstParticle.transform.localScale = new Vector3(2, 2, 2);
        }

        //play sound
        string[] audioPlayerAndSoundArr = collectSound.Split('/');
        // Only a value with exactly one slash plays anything; "LoadingPanel/PaymentComplete" plays
        // PaymentComplete on LoadingPanel, and any other form is silent.
        if (audioPlayerAndSoundArr.Length == 2) {
            string audioPlayer = audioPlayerAndSoundArr[0];
            string sound = audioPlayerAndSoundArr[1];

            MKAudioManager.Play(sound, audioPlayer);
        }

        //update current day
        DataController.Instance.DailyRewardCurrentDay.Value++;

        // Leaves the daily rewards state only for coins, gems and treats; cat and furniture
        // rewards keep that state active.
        if (dailyReward.reward != PlayerReward.Reward.Cat && dailyReward.reward != PlayerReward.Reward.Furniture && HouseController.Instance.StateMachine.IsState(typeof(DailyRewardsState))) {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }

        //close after animation
        Singleton<PanelManager>.Instance.StartCoroutine(HideDelayed());
    }

    /// <summary>
    /// Started on the panel manager rather than on this panel, and disables the button first so a
    /// second tap cannot collect again during the wait.
    /// </summary>
    private IEnumerator HideDelayed() {
        //disable button
        mainButton.Interactable = false;

        // Real-time wait, so the one second passes even when the time scale is zero.
        yield return new WaitForSecondsRealtime(1f);

        Hide();
    }

    /// <summary>
    /// Must be called while the panel is shown and before OnCollect, since OnHide clears the flag.
    /// </summary>
    public void ForceAddToHouseForFurniture() {
        forceAddFurnitureToHouse = true;
    }

    //disable back event
    public override void OnBackPressed() { }

    #endregion
}
