/*
 * Shows the level-up results: on show it writes the current level, builds coin and gem rewards
 * plus shop items unlocked at this level, and immediately unlocks any new room or location.
 * FillItems spawns currency cells and then category cells with a growing stagger delay, and each
 * category cell's select delegate opens the store, map or daily rewards panel, or moves the
 * camera. On hide, every reward in the rewards list is applied from screen centre, cells are
 * destroyed, and the unlock fields and one-shot flags are reset. LockEverythingNextShow and
 * LockButtonsNextShow take effect only if called before the next FillItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelUpPanel : Panel
{
    #region Variables

    // UI
    [Header("UI")]
    [SerializeField] TextMeshProUGUI playerLevel;
    /// <summary>
    /// Levels at which hiding this panel asks RateUsPanel to show; each entry equal to the current
    /// level triggers one ShowIfPossible call.
    /// </summary>
    [SerializeField] int[] rateLevels;

    // Cells
    [Header("Cells")]
    [SerializeField] ResultCell currencyResultPrefab;
    [SerializeField] ResultCell categoryResultPrefab;

    // Sprites
    [Header("Sprites")]
    [SerializeField] Sprite coin;
    [SerializeField] Sprite gem;
    [SerializeField] Sprite xp;

    // Scrollviews
    [Header("Scroll-views")]
    [SerializeField] Transform currencyTarget;
    [SerializeField] ScrollRect currencyScrollRect;
    [SerializeField] Transform categoryTarget;
    [SerializeField] ScrollRect categoryScrollRect;
    [SerializeField] KittyButton closeButton;
    /// <summary>
    /// Holds only category cells added through AddCategoryRewardItem, not currency cells; rebuilt
    /// on each FillItems and read by the tutorial-hand and locking methods.
    /// </summary>
    List<ResultCell> currentCells;

    [Header("Rewards")]
    [SerializeField] List<BaseReward> rewards;

    [Tooltip("Delay between instantiating reward tiles.")]
    [SerializeField] float staggerDelay;

    // Unlock of room, location or toy
    RoomManager room;
    /// <summary>
    /// Set in PopulateData before FillItems reads it to add a location cell; OnHide marks the map
    /// region and then nulls it.
    /// </summary>
    LocationItem location;
    TutorialHand tutorialHand;
    /// <summary>
    /// Assigned only in TryUnlockingToy and reset to null in OnHide.
    /// </summary>
    ToyItem toy;

    [SerializeField] Canvas canvas;

    /// <summary>
    /// Set by the Lock...NextShow methods and consumed once by FillItems, so the lock applies to a
    /// single show.
    /// </summary>
    bool lockAllButtons;
    HUDPanel hud;
    #endregion

    #region Properties

    /// <summary>
    /// One-shot flags for the next show; OnHide sets both back to false.
    /// </summary>
    public bool UnlockDailyRewards { get; set; } = false;
    public bool HideFurnitureRewards { get; set; } = false;
    /// <summary>
    /// Looked up from PanelManager on first access and cached; looked up again if the cached panel
    /// becomes null.
    /// </summary>
    public HUDPanel Hud
    {
        get
        {
            if (hud == null)
                hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
            return hud;
        }
    }
    #endregion

    #region UITableController

    /// <summary>
    /// Returns null for a null reward or failed instantiation; the delay default of -1 is passed to
    /// ConfigureCell for currency cells, which are created without a stagger.
    /// </summary>
    ResultCell CreateCell(ResultCell result, Transform parent, ScrollRect scrollRect, BaseReward reward,
    float delay = -1)
    {
        if (reward == null) return null;

        var cell = Instantiate(result, parent);

        if (cell == null) return null;

        cell.ConfigureCell(reward, delay);

        if (scrollRect != null)
            StartCoroutine(Reposition(scrollRect));

        return cell;
    }

    /// <summary>
    /// Waits until end of frame so the layout has placed the new cell before the scroll view is
    /// reset to its left edge.
    /// </summary>
    IEnumerator Reposition(ScrollRect scrollRect)
    {
        yield return new WaitForEndOfFrame();

        if (scrollRect != null)
            scrollRect.horizontalNormalizedPosition = 0;
    }
    #endregion

    #region Reward methods
    /// <summary>
    /// Delay is passed by ref so later cells continue the stagger: with staggerDelay 0.2 and three
    /// items, cells get 0, 0.2 and 0.4, and a following room cell gets 0.6.
    /// </summary>
    void AddFurnitureRewards(List<BaseReward> categoryRewardItems, ref float delay)
    {
        if (categoryRewardItems == null) return;

        foreach (var reward in categoryRewardItems)
        {
            // Each iteration's delegate captures its own reward, so tapping a cell opens the store
            // on that cell's shop item; non-furniture rewards do nothing on tap.
            AddCategoryRewardItem(reward, delay, () =>
            {
                if (reward is FurnitureReward)
                {
                    var item = (reward as FurnitureReward).ShopItem;

                    var storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();

                    if (storePanel != null)
                        storePanel.ShowWithSelectedItem(item);

                    // Clears the shop notification that PopulateData raised for new unlocks.
                    Hud.ToggleShopNotification(false);
                }
            });

            delay += staggerDelay;

        }
    }

    void AddRoomReward(ref float delay)
    {
        var roomReward = new RoomReward(new PlayerReward(PlayerReward.Reward.Room, 0), room);

        if (roomReward != null)
        {
            AddCategoryRewardItem(roomReward, delay, () =>
            {
                // The room field is copied first because Hide runs OnHide, which sets room to null
                // before the camera position is read.
                var unlockedRoom = room;
                Hide();
                MasterCamera.Instance.ReturnToPan();
                if (unlockedRoom != null)
                    MasterCamera.Instance.SetPassiveCamPosition(unlockedRoom.RoomCameraNode.cameraPosition.position);
            });
        }

        delay += staggerDelay;
    }

    void AddLocationReward(ref float delay)
    {
        var locationReward = new LocationReward(new PlayerReward(PlayerReward.Reward.Location, 0), location);

        if (locationReward != null)
        {
            AddCategoryRewardItem(locationReward, delay, () =>
            {
                // Uses the location stored in the reward, since OnHide clears the location field
                // during Hide.
                Hide();
                ShowMap(locationReward.Location);
            });
        }

        delay += staggerDelay;
    }

    /// <summary>
    /// Does not advance the delay; FillItems adds this cell last, so no later cell depends on it.
    /// </summary>
    void AddDailyReward(ref float delay)
    {
        var dailyReward = new DailyPlayerReward(new PlayerReward(PlayerReward.Reward.Daily, 0));

        if (dailyReward != null)
        {
            AddCategoryRewardItem(dailyReward, delay, () =>
            {
                Hide();
                Singleton<PanelManager>.Instance.ShowPanel(typeof(DailyRewardsPanel));
            });
        }
    }

    /// <summary>
    /// Order of cells: currency cells without delay, then furniture unless hidden, room, location
    /// and daily, all sharing one running delay starting at 0.
    /// </summary>
    public void FillItems(List<BaseReward> currencyRewardItems, List<BaseReward> categoryRewardItems)
    {
        currentCells = new List<ResultCell>();

        foreach (var currRewardItem in currencyRewardItems)
            CreateCell(currencyResultPrefab, currencyTarget, currencyScrollRect, currRewardItem);

        var delay = 0f;


        if (!HideFurnitureRewards) 
            AddFurnitureRewards(categoryRewardItems, ref delay);

        if (room != null) AddRoomReward(ref delay);
        if (location != null) AddLocationReward(ref delay);
        if (UnlockDailyRewards) AddDailyReward(ref delay);

        if (lockAllButtons)
        {
            // The coroutine waits a frame so cells are configured before their buttons are
            // disabled; the flag is reset so the next show is unlocked.
            StartCoroutine(LockAllButtonsIE());

            lockAllButtons = false;
        }
    }

    void ShowMap(LocationItem location = null)
    {
        var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        if (mapPanel == null) return;

        if (location != null)
        {
            mapPanel.ShowWithLocation(location);
        }
        else
        {
            mapPanel.Show();
        }
    }

    /// <summary>
    /// Category cells only reach currentCells through here, so tutorial and lock methods see them
    /// in creation order.
    /// </summary>
    void AddCategoryRewardItem(BaseReward reward, float delay, ResultCell.SelectDelegate selectionDelegate = null)
    {
        if (reward == null) return;

        var cell = CreateCell(categoryResultPrefab, categoryTarget, categoryScrollRect, reward, delay);
        if (cell == null) return;
        
        cell.SetSelectDelegate(selectionDelegate);

        currentCells.Add(cell);
    }

    IEnumerator ForceFirstItemIE()
    {
        yield return new WaitForEndOfFrame();

        SetFirstCellFtuHand();
    }

    /// <summary>
    /// Leaves only the first category cell pulsing and interactable, disables the rest, and points
    /// the tutorial hand at the first one.
    /// </summary>
    public void SetFirstCellFtuHand()
    {
        if (currentCells != null && currentCells.Count > 0)
        {
            for (int i = 0; i < currentCells.Count; i++)
            {
                currentCells[i].Button.Pulsing = (i == 0);
                currentCells[i].Button.Interactable = (i == 0);

                if (i == 0)
                    RunHand(currentCells[i]);
            }
        }
    }

    public void LockAllCells()
    {
        if (currentCells != null && currentCells.Count > 0)
        {
            for (int i = 0; i < currentCells.Count; i++)
            {
                currentCells[i].Button.Pulsing = false;
                currentCells[i].Button.Interactable = false;
            }
        }
    }

    void RunHand(ResultCell cell)
    {
        if (cell == null) return;

        // The hand is kept in tutorialHand so OnHide can clean it up.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(cell.transform as RectTransform, 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }

    /// <summary>
    /// Only interactability is changed here; pulsing state is left as it was.
    /// </summary>
    IEnumerator LockAllButtonsIE()
    {
        yield return new WaitForEndOfFrame();

        if (currentCells == null || currentCells.Count == 0) yield break;

        for (int i = 0; i < currentCells.Count; i++)
        {
            currentCells[i].Button.Interactable = false;
        }
    }

    /// <summary>
    /// Destroys all children of both scroll targets; currentCells is not cleared here, and OnHide
    /// still reads currentCells[0] afterwards, which works because Unity defers Destroy to the end
    /// of the frame.
    /// </summary>
    void ClearItems()
    {
        foreach (Transform child in currencyTarget)
        {
            if (child != null)
                Destroy(child.gameObject);
        }

        foreach (Transform child in categoryTarget)
        {
            if (child != null)
                Destroy(child.gameObject);
        }

        rewards.Clear();
    }

    /// <summary>
    /// Room and location must be resolved before FillItems, which checks those fields to add their
    /// cells; the room is unlocked and the location added to inventory as soon as the panel is
    /// shown.
    /// </summary>
    public void PopulateData()
    {
        if (rewards == null)
            rewards = new List<BaseReward>();

        var currencyRewardItems = CurrencyRewards();
        rewards = rewards.Concat(currencyRewardItems).ToList();

        var categoryRewardItems = ShopUnlocks();
        rewards = rewards.Concat(categoryRewardItems).ToList();
		
		room = PlayerLevel.Instance.GetUnlockedRoomManager();
		if (room != null)
		    room.RoomUnlock.Unlock();

		location = PlayerLevel.Instance.GetUnlockedLocation();
        if (location != null)
        {
            LocationInventory.Instance.AddItem(location.Id);

            PlayerInventory.Instance.UpdateItems();
        }

        FillItems(currencyRewardItems, categoryRewardItems);

        // Raised whenever there are shop unlocks, even when HideFurnitureRewards keeps their cells
        // from showing.
        if (categoryRewardItems.Count > 0)
            Hud.ToggleShopNotification(true);
    }

    void TryUnlockingToy()
    {
        toy = PlayerLevel.Instance.GetUnlockedToy();

        if (toy != null)
        {
            ToyInventory.Instance.AddItem(toy.ToyId);

            PlayerInventory.Instance.UpdateItems();
        }
    }

    /// <summary>
    /// With the close button disabled, OnBackPressed will not hide the panel; OnHide re-enables the
    /// button.
    /// </summary>
    public void LockEverythingNextShow()
    {
        if (closeButton != null)
            closeButton.Interactable = false;

        lockAllButtons = true;
    }

    public override void OnBackPressed()
    {
        if (closeButton != null && closeButton.Interactable == true)
            Hide();
    }

    public void LockButtonsNextShow()
    {
        lockAllButtons = true;
    }

    void RoomUnlocked(RoomManager room)
    {
        MasterCamera.Instance.ReturnToPan();

        if (room != null)
            MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position);
    }

    void LocationUnlocked(LocationItem location)
    {
        Hud.MapRegionUnlocked(true);
    }

    void ToyUnlocked(ToyItem toy)
    {
        if (toy == null) return;
    }
    #endregion

    #region RewardDataManager
    /// <summary>
    /// Always returns exactly two rewards, coins then gems, with amounts read from PlayerLevel.
    /// </summary>
    List<BaseReward> CurrencyRewards()
    {

        var currencyRewardItems = new List<BaseReward>();

        currencyRewardItems.Add(new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, PlayerLevel.Instance.CoinsReward, "LevelUp")));
        currencyRewardItems.Add(new GemReward(new PlayerReward(PlayerReward.Reward.Gems, PlayerLevel.Instance.GemsReward, "LevelUp")));

        return currencyRewardItems;
    }

    /// <summary>
    /// Skips findable furniture and marks the rest as new; priority items are inserted at the
    /// front, so A (normal), B (priority), C (priority) become C, B, A.
    /// </summary>
    List<BaseReward> ShopUnlocks()
    {
        var categoryRewardItems = new List<BaseReward>();

        var priorityItems = new List<ShopItem>();
        var items = ItemManager.Instance.AllItemsForMinimumLevel(PlayerLevel.Instance.Level.Value, true);

        ShopFurnitureItem furnitureItem;
        foreach (var item in items)
        {
            furnitureItem = item as ShopFurnitureItem;
            if (furnitureItem != null && furnitureItem.IsFindable)
                continue;

            if (!item.PriorityUnlock)
            {
                priorityItems.Add(item);
            }
            else
            {
                priorityItems.Insert(0, item);
            }
        }

        foreach (var item in priorityItems)
        {
            item.IsNew = true;

            categoryRewardItems.Add(new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 0, "LevelUp"), item, false));
        }

        return categoryRewardItems;
    }

    #endregion

    #region PanelUIController
    /// <summary>
    /// Called when the panel is shown
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();

        // The level text is set before PopulateData so it shows even if rewards are empty.
        playerLevel.text = PlayerLevel.Instance.Level.Value.ToString();

        PopulateData();
    }

    /// <summary>
    /// Called when the panel is hidden
    /// </summary>
    protected override void OnHide()
    {
        // CleanUp tutorial hand
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }

        // Screen centre, e.g. 1080x1920 gives (540, 960, 0); this must run before ClearItems,
        // which empties the rewards list.
        ApplyLevelUpRewards(new Vector3(Screen.width, Screen.height, 0) * 0.5f);

        ClearItems();

        // If new room, camera move in
        if (room != null)
            RoomUnlocked(room);

        room = null;

        // If new location, mark the map region as unlocked
        if (location != null)
        {
            LocationUnlocked(location);
            // Records when the new location was unlocked for map character display.
            PlayerInventory.Instance.ShowMapCharacterDate.Value = DateTime.Now;
        }

        location = null;

        if (toy != null)
            ToyUnlocked(toy);

        toy = null;

        // Reset Close Button
        closeButton.Interactable = true;

        // Stop the pulse of first cell
        if (currentCells != null && currentCells.Count > 0)
        {
            // Only the first cell can be pulsing, as set by SetFirstCellFtuHand.
            currentCells[0].Button.Pulsing = false;
        }
		
		if (PlayerLevel.Instance.Level == 6)
			StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.Level6);
		
        HouseController.Instance.ShowSpecialKolaDealPanel = true;

        // Duplicate entries equal to the current level call ShowIfPossible once per entry.
        for (int i = 0; i < rateLevels.Length; i++)
        {
            if (rateLevels[i] == PlayerLevel.Instance.Level)
            {
                var panel = Singleton<PanelManager>.Instance.GetPanel<RateUsPanel>();

                if (panel != null)
                {
                    panel.ShowIfPossible();
                }
            }
        }

        // Marks the panel as shown for this level in PlayerLevel.
        PlayerLevel.Instance.LevelUpPanelShown = true;

        if (UnlockDailyRewards)
            UnlockDailyRewards = false;

        if (HideFurnitureRewards)
            HideFurnitureRewards = false;

        base.OnHide();
    }

    void ApplyLevelUpRewards(Vector3 screenPos)
    {
        foreach (var reward in rewards)
        {
            reward.ApplyWithParticles(screenPos);
        }
    }

    #endregion
}
