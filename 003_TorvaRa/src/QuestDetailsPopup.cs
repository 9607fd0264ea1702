/*
 * Shows one quest's details in a popup: the title, description, reward cells, progress, a skip
 * button and up to two find shortcut buttons, and sends the action, skip, info and title taps on
 * to the quest, map, store, house or cat selection. Configure must run first. It stores Quest and
 * resolves each conditional string into one of the shared fields shopItem, cat, location or
 * hardware, which SetProgress and the click handlers later read. A static FTUHandTarget set
 * through ShowFTUHandOnNext makes the next Configure play a tutorial hand once, and OnDisable
 * cleans that hand up.
 */
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using static Reward;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utils;

public class QuestDetailsPopup : MonoBehaviour {
    
    /// <summary>
    /// Template that PopulateRewards instantiates once per reward entry under rewardCollection.
    /// </summary>
    [Header("Prefabs")]
    
    [SerializeField]
    private QuestRewardCell questReward;
    
    [Header("References")]
    
    [SerializeField]
    private TextMeshProUGUI questTitleBack;
    [SerializeField]
    private TextMeshProUGUI questTitle;
    [SerializeField]
    private TextMeshProUGUI questDescription;
    [SerializeField]
    private Slider progressSlider;
    [SerializeField]
    private TextMeshProUGUI progressBack;
    [SerializeField]
    private TextMeshProUGUI progress;
    [SerializeField]
    private Image tick;
    [SerializeField]
    private Transform rewardCollection;

    [SerializeField]
    private KittyButton skipButton;
    [SerializeField]
    private TextMeshProUGUI skipAmount;

    [SerializeField]
    private KittyButton actionButton;
    [SerializeField]
    private TextMeshProUGUI actionText;

    /// <summary>
    /// Configure indexes this array directly for up to two conditional strings, so it needs that
    /// many entries, and OnDisable clears the image of every entry.
    /// </summary>
    [SerializeField]
    private FindButton[] findButtons;
    [System.Serializable]
    private struct FindButton {
        public KittyButton button;
        public ManagedImage image;
    }

    [SerializeField]
    private KittyButton infoButton;

    [SerializeField]
    private GameObject storyChainProgressGroup;
    [SerializeField]
    private TextMeshProUGUI storyChainProgress;

    [SerializeField]
    private GameObject newBadge;

    public enum FTUHandTarget {
        None,
        Claim,
        Info,
    }
    /// <summary>
    /// Being static, this value is shared by every popup instance, and ShowFTUHandNow resets it to
    /// None after reading it.
    /// </summary>
    private static FTUHandTarget showFTUHand = FTUHandTarget.None;    // State value showing what next should trigger the FTUHand

    public KittyButton ActionButton => actionButton;
    public KittyButton InfoButton => infoButton;
    
    // Tutorial hand currently shown, cleaned up when disabled
    private TutorialHand tutorialHand = null;

    /// <summary>
    /// Created on first use by PopulateRewards, which appends one cell per reward; ClearRewards
    /// empties it.
    /// </summary>
    private List<QuestRewardCell> rewards;

    /// <summary>
    /// Targets filled in by ConfigureFindButton from the quest's conditional strings; Configure
    /// does not reset them, and HasGoAction and the click handlers read them.
    /// </summary>
    private ShopItem shopItem;
    private CustomKittyAttributes cat;
    private LocationItem location;
    private MaterialItem hardware;
    
    /// <summary>
    /// Found in OnEnable and used to turn the popup's world position into the screen point that is
    /// passed to ClaimQuest.
    /// </summary>
    private Camera uiCamera;

    /// <summary>
    /// True for Character quests while a story chain is active; OnTitlePressed reads it.
    /// </summary>
    private bool storyMode;

    private bool[] canDestroyTexture;

    public KittyQuest Quest { get; private set; }

    /// <summary>
    /// Linear search of the player's cat collection by catId that skips null entries; returns null
    /// for a null or empty id or when no cat matches.
    /// </summary>
    private CustomKittyAttributes GetKitty(string id) {
        if (string.IsNullOrEmpty(id)) {
            return null;
        }
        return BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(
            (CustomKittyAttributes kitty) => kitty != null && kitty.catId == id);
    }

    /// <summary>
    /// A null or empty id returns null without querying LocationManager; any other id is looked up
    /// by name.
    /// </summary>
    private LocationItem GetLocation(string id) {
        if (string.IsNullOrEmpty(id)) {
            return null;
        }
        return LocationManager.Instance.GetLocationWithName(id);
    }

    /// <summary>
    /// First shop item whose ItemId equals the id, or null when none matches or the id is empty.
    /// </summary>
    private ShopItem GetShop(string id) {
        if (string.IsNullOrEmpty(id)) {
            return null;
        }
        return ItemManager.Instance.ShopItems.FirstOrDefault((ShopItem item) => item.ItemId == id);
    }

    /// <summary>
    /// First hardware whose ID equals the id, or null when none matches or the id is empty.
    /// </summary>
    private MaterialItem GetHardware(string id) {
        if (string.IsNullOrEmpty(id)) {
            return null;
        }
        return HardwareManager.Instance.AllHardware.FirstOrDefault((MaterialItem hardware) => hardware.ID == id);
    }

    /// <summary>
    /// Fills the texts and rewards, shows the find, info and skip buttons, plays any pending FTU
    /// hand, sets up story chain progress, tags the QuestTypeSensitive children and sets slider
    /// visibility; SetProgress and the handlers depend on the Quest stored here.
    /// </summary>
    public void Configure(KittyQuest quest) {
        Quest = quest;

        // The new badge is shown only for quests that have not been seen.
        if (newBadge != null) {
            newBadge.SetActive(!quest.Seen);
        }

        if (InfoButton != null) {
            InfoButton.gameObject.SetActive(quest.Seen);
        }

        // FTU quests use a fixed title, while other classes format their class name into the title
        // template, so a Daily quest passes "Daily" as the {0} argument; the back text mirrors the
        // front.
        string titleKey = quest.QuestClass == KittyQuest.QuestClasses.FTU ? "Panels/QuestPopupPanel/Title" : "Panels/QuestPopupPanel/QuestDetailsPopUp/Title";
        var questString = quest.QuestClass == KittyQuest.QuestClasses.FTU ? Translation.Get(titleKey) : string.Format(Translation.Get(titleKey), quest.QuestClass.ToString());
        questTitle.text = questString;
        questTitleBack.text = questString;


        if (questDescription != null) {
            questDescription.text = quest.RequirementString;
        }

        PopulateRewards();

        // Every find button is hidden first so buttons from a previous quest do not stay visible;
        // ConfigureFindButton shows again only the ones it can resolve.
        canDestroyTexture = new bool[findButtons.Length];
        foreach (FindButton findButton in findButtons) {
            if (findButton.button != null) {
                findButton.button.gameObject.SetActive(false);
            }
        }
        var conditionalStrings = quest.GetConditionalStrings();
        if (conditionalStrings != null && conditionalStrings.Length > 0) {
            // At most two strings get buttons, so with three strings only buttons 0 and 1 are
            // used; listeners are removed first because ConfigureFindButton adds a new one on each
            // call.
            int count = Mathf.Min(2, conditionalStrings.Length);
            for (int i = 0; i < count; i++) {
                findButtons[i].button.OnClickHandler.RemoveAllListeners();
                ConfigureFindButton(findButtons[i], conditionalStrings[i], i);
            }
        }

        // This replaces the Seen-based visibility set earlier, so the button shows whenever the
        // quest has a name.
        if (infoButton != null) {
            bool hasInfoBtn = quest != null && !string.IsNullOrEmpty(quest.QuestName);
            infoButton.gameObject.SetActive(hasInfoBtn);
        }

        // A hand request queued through ShowFTUHandOnNext is played here and used up.
        if (showFTUHand != FTUHandTarget.None) {
            ShowFTUHandNow();
        }

        // Story mode replaces the title with the active chain's name and shows the stage counting
        // from 1, so CurrentStage 2 of 5 stages displays "3 / 5".
        storyMode = quest.QuestClass == KittyQuest.QuestClasses.Character
                    && BetterSingleton<StoryChainController>.Instance != null && BetterSingleton<StoryChainController>.Instance.StoryChainActive;
        if (storyMode) {
            storyChainProgressGroup.gameObject.SetActive(true);
            storyChainProgress.text = string.Format("{0} / {1}", BetterSingleton<StoryChainController>.Instance.CurrentStage + 1, BetterSingleton<StoryChainController>.Instance.TotalStages);
            var economyKittyDisplayName = BetterSingleton<StoryChainController>.Instance.ActiveChainDisplayName;
            questTitle.text = economyKittyDisplayName;
            questTitleBack.text = economyKittyDisplayName;
        } else {
            storyChainProgressGroup.gameObject.SetActive(false);
        }

        // Daily and FTU quests never get a skip button. Other incomplete quests do, and completed
        // ones do only when they are SkipOnClaim; a skip cost currency of None hides the button in
        // every case.
        skipAmount.text = string.Format("{0}", quest.Tier.SkipCost.amount);
        skipButton.Interactable = true;
        bool isSkippable;
        if (quest.IsComplete) {
            isSkippable = quest.QuestClass != KittyQuest.QuestClasses.Daily && quest.QuestClass != KittyQuest.QuestClasses.FTU && 
                Quest.CanSkipOnClaim == KittyQuest.KittyQuestSkippable.Skippable.SkipOnClaim;
        } else {
            isSkippable = quest.QuestClass != KittyQuest.QuestClasses.Daily && quest.QuestClass != KittyQuest.QuestClasses.FTU;
        }
        if (quest.Tier.SkipCost.type == Reward.CurrencyTypes.None) {
            isSkippable = false;
        }
        skipButton.gameObject.SetActive(isSkippable);

        // Passing true includes inactive children, so hidden parts of the popup also switch
        // between story and normal styling.
        QuestTypeSensitive[] sensitives = GetComponentsInChildren<QuestTypeSensitive>(true);
        if (sensitives != null) {
            foreach(QuestTypeSensitive each in sensitives) {
                if (each != null) {
                    each.SetType(storyMode ? QuestTypeSensitive.Type.Story : QuestTypeSensitive.Type.Normal);
                }
            }
        }

        ProgressSliderVisibility(quest);
    }

    /// <summary>
    /// The slider shows for every quest except FTU trigger quests whose IsReachLevelQuest returns
    /// true.
    /// </summary>
    private void ProgressSliderVisibility(KittyQuest quest) {
        progressSlider.gameObject.SetActive(true);
        if (quest is FtuTriggerQuestFactory.FtuTriggerQuest) {
            FtuTriggerQuestFactory.FtuTriggerQuest ftu = quest as FtuTriggerQuestFactory.FtuTriggerQuest;
            progressSlider.gameObject.SetActive(!ftu.IsReachLevelQuest());
        }
    }

    /// <summary>
    /// Plays the looping tap hand on the Claim or Info button, depending on the static target, then
    /// resets the target so the hand plays only once; with None it only resets.
    /// </summary>
    public void ShowFTUHandNow() {
        if (showFTUHand == FTUHandTarget.Claim) {
            tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)actionButton.transform, 0.3f, 1f);
            tutorialHand.LoopDelay = 1.5f;
        } else if (showFTUHand == FTUHandTarget.Info) {
            tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)infoButton.transform, 0.3f, 1f);
            tutorialHand.LoopDelay = 1.5f;
        }
        showFTUHand = FTUHandTarget.None;
    }
    
    /// <summary>
    /// Tries the id as a shop item, then a cat, a location and hardware, stopping at the first
    /// match. It stores the match in its field, sets the sprite and shows the button, wiring OnFind
    /// for cats and OnFindFurniture for the rest; an empty or unmatched id leaves the button
    /// hidden.
    /// </summary>
    private void ConfigureFindButton(FindButton findButton, string item, int index) {
        findButton.image.preserveAspect = true;
        if (!string.IsNullOrEmpty(item)) {
            ShopItem shop = GetShop(item);
            if (shop != null) {
                shopItem = shop;
                if (shopItem != null) {
                    findButton.image.SetSprite(shopItem.GetParameterWrapper(true));
                    findButton.button.OnClickHandler.AddListener(OnFindFurniture);
                    findButton.button.gameObject.SetActive(true);
                }
                return;
            }
            CustomKittyAttributes kitty = GetKitty(item);
            if (kitty != null) {
                cat = kitty;
                if (cat != null) {
                    findButton.image.SetSprite(cat.GetParameterWrapper(true));
                    findButton.button.OnClickHandler.AddListener(OnFind);
                    findButton.button.gameObject.SetActive(true);
                }
                return;
            }
            LocationItem loc = GetLocation(item);
            if (loc != null) {
                location = loc; 
                if (location != null) {
                    findButton.image.SetSprite(location.GetParameterWrapper(false));
                    findButton.button.OnClickHandler.AddListener(OnFindFurniture);
                    findButton.button.gameObject.SetActive(true);
                }
                return;
            }
            MaterialItem hw = GetHardware(item);
            if (hw != null) {
                hardware = hw;
                if (hardware != null) {
                    findButton.image.SetSprite(hardware.GetParameterWrapper());
                    findButton.button.OnClickHandler.AddListener(OnFindFurniture);
                    findButton.button.gameObject.SetActive(true);
                }
                return;
            } 
        }
    }

    /// <summary>
    /// Looks up the camera once, taking the parent canvas's world camera or else Camera.main; the
    /// true argument also searches inactive parents.
    /// </summary>
    private void OnEnable() {
        if (uiCamera == null) {
            Canvas canvas = transform.GetComponentInParent<Canvas>(true);
            
            if (canvas != null) {
                uiCamera = canvas.worldCamera ?? Camera.main;
            }
            else {
                uiCamera = Camera.main;
            }
        }
    }

    private void OnDisable() {
        // Remove all the textures from the find button images
        for (int i = 0; i < findButtons.Length; i++) {
            findButtons[i].image.SetSpriteAsTransparent();
        }


        // The hand is cleaned up so it does not outlive the popup, and the reference is cleared so
        // a later disable does not clean it up twice.
        if (tutorialHand != null) {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// Needs Quest from Configure. The label shows Completed, or else the progress as a whole
    /// percent, so a Progress of 0.456 shows as "46%".
    /// </summary>
    public void SetProgress() {

        string value = Quest.IsComplete ? Translation.Get("Panels/Common/Term/Completed") : string.Format("{0:0}%", Quest.Progress * 100);
        progress.text = value;
        progressBack.text = value;
        if (progressSlider != null) {
            progressSlider.value = Quest.Progress;
        }
        if (tick != null) {
            tick.gameObject.SetActive(Quest.IsComplete);
        }

        // The action button reads Claim when the quest is complete, and Go when there is a find
        // target, an actionable quest type or SkipOnClaim; otherwise it shows Claim and is
        // disabled.
        if (Quest.IsComplete) {
            actionButton.Interactable = true;
            actionText.text = Translation.Get("Panels/Common/Term/Claim");
        } else if (HasGoAction() || Quest.CanSkipOnClaim == KittyQuest.KittyQuestSkippable.Skippable.SkipOnClaim) {
            actionButton.Interactable = true;
            actionText.text = Translation.Get("Panels/Common/Term/Go");
        } else {
            actionText.text = Translation.Get("Panels/Common/Term/Claim");
            actionButton.Interactable = false;
        }

        // For completed quests that are not FTU or Daily and are outside a story chain, this
        // replaces the skip button state set by Configure: it is shown and enabled only for
        // SkipOnClaim quests.
        bool storyMode = Quest.QuestClass == KittyQuest.QuestClasses.Character
            && BetterSingleton<StoryChainController>.Instance != null && BetterSingleton<StoryChainController>.Instance.StoryChainActive;
        if (IsCharacterQuestComplete(Quest, storyMode)) {
            if (skipButton != null) {
                if (Quest.CanSkipOnClaim == KittyQuest.KittyQuestSkippable.Skippable.SkipOnClaim) {
                    skipButton.Interactable = true;
                    skipButton.gameObject.SetActive(true);
                }
                else {
                    skipButton.Interactable = false;
                    skipButton.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// True only for a complete quest that is neither FTU nor Daily and is not in an active story
    /// chain; the Character class is not checked.
    /// </summary>
    private bool IsCharacterQuestComplete(KittyQuest quest, bool isStoryChain) {
        return quest.IsComplete && 
            quest.QuestClass != KittyQuest.QuestClasses.FTU && 
            quest.QuestClass != KittyQuest.QuestClasses.Daily && 
            !isStoryChain;
    }

    /// <summary>
    /// Destroys every child of rewardCollection, not only the tracked cells, and empties the list,
    /// which must already exist.
    /// </summary>
    private void ClearRewards() {
        foreach (Transform child in rewardCollection) {
            if (child != null) {
                Destroy(child.gameObject);
            }
        }
        rewards.Clear();
    }

    /// <summary>
    /// Instantiates one cell per reward of the current tier, sets its reward and its amount with
    /// group separators (12500 shows as "12,500" in an English culture) and tracks it; cells from
    /// earlier calls are not removed here.
    /// </summary>
    private void PopulateRewards() {
        if (rewards == null) {
            rewards = new List<QuestRewardCell>();
        }
        QuestRewardCell currentReward;
        foreach (QuestReward current in Quest.Tier.Reward.Rewards) {
            currentReward = Instantiate(questReward, rewardCollection);
            if (currentReward != null) {
                currentReward.QuestReward = current;
                currentReward.Amount.text = current.amount.ToString("n0");
                rewards.Add(currentReward);
            }
        }
    }

    /// <summary>
    /// Does nothing when the map panel cannot be found. With no location the panel just opens; with
    /// a location it zooms to it if the panel is already active, or else opens the panel at that
    /// location.
    /// </summary>
    private void ShowMap(LocationItem location) {
        MapPanel panel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        if (panel == null)
            return;

        if (location == null) {
            panel.Show();
            return;
        }
        else if (panel.gameObject.activeSelf && location != null) {
            MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location), false);
        }
        else if (location != null) {
            panel.ShowWithLocation(location);
        }
        else {
            panel.Show();
        }
    }

    /// <summary>
    /// Needs cat to be set. An exploring cat is shown on the map at the stored location, which may
    /// be null, in which case the map simply opens. A cat at home is followed with the kitty camera
    /// when it is found in a room; otherwise the cat collection panel is configured.
    /// </summary>
    private void FindCat() {
        if (cat.exploring) {
            ShowMap(location);
        }
        else {
            GameObject catObject = HouseController.Instance.FindCatInRooms(cat.catId);
            if (catObject != null) {
                MasterCamera.Instance.EnterKittyCam(catObject.GetComponentInChildren<KittyController>(), false, false);
            }
            else {
                InventoryCatCollectionPanel collectionPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
                if (collectionPanel != null) {
                    collectionPanel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection);
                }
            }
        }
    }

    /// <summary>
    /// Looks through every room for placed furniture with the shop item's id and, on the first
    /// match, makes that room current and returns the camera there without hiding the details. If
    /// it is not placed, a findable furniture item opens the map at the location ItemManager
    /// reports, and any other item opens the store on it; both of these paths hide the details.
    /// </summary>
    private void FindFurniture() {
        if (shopItem == null) {
            return;
        }
        bool found = false;
        
        foreach (RoomManager current in HouseController.Instance.AllRooms()) {
            if (current == null) {
                continue;
            }
            FurnitureItem furnitureWithID = current.GetFurnitureWithId(shopItem.ItemId);
            if (furnitureWithID != null) {
                found = true;
                Debug.LogFormat("@@@ {0} found in {1}, {2}", shopItem.ItemName, current.RoomNumber, current.Name);
                HouseController.Instance.CurrentRoom = current;
                MasterCamera.Instance.ReturnToRoom(false);
                return;
            } 
        }

        if (!found) {
            ShopFurnitureItem shopFurnitureItem = shopItem as ShopFurnitureItem;
            if (shopFurnitureItem != null && shopFurnitureItem.IsFindable) {
                LocationItem location = ItemManager.Instance.FindLocationForItem(shopFurnitureItem);
                if (location != null) {
                    ShowMap(location);
                }
                Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().HideDetails();
                return;
            }
            StorePanel store = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
            if (store != null) {
                store.ShowWithSelectedItem(shopItem);
            }
        }

        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().HideDetails();
    }

    /// <summary>
    /// Hides the details and closes an open map, then finds the stored cat if there is one.
    /// </summary>
    public void OnFind() {
        QuestPopupPanel questPopupPanel = GetComponentInParent<QuestPopupPanel>();

        if (questPopupPanel != null) {
            questPopupPanel.HideDetails();
        }

        CloseMapPanel();
        if (cat != null) {
            FindCat();
        }
    }

    /// <summary>
    /// Closes the map only when it is active and enabled, hiding the island map first if asked;
    /// returns whether it closed anything, and returns false when there is no PanelManager.
    /// </summary>
    private bool CloseMapPanel(bool hideMysteryIsland = false) {
        if (Singleton<PanelManager>.Instance == null) {
            return false;
        }

        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        if (mapPanel != null && mapPanel.isActiveAndEnabled) {
            if (hideMysteryIsland) {
                HideMysteryIslandMap(mapPanel);
            }

            mapPanel.CloseMap();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks up the map panel when none is passed, and hides the island only when its map object is
    /// active; returns whether it did.
    /// </summary>
    private bool HideMysteryIslandMap(MapPanel mapPanel = null) {
        if (mapPanel == null) {
            mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        }

        if (mapPanel != null && mapPanel.IslandMap.gameObject.activeSelf) {
            mapPanel.HideMysteryIsland();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the first target that is set, in the order shop item, location, hardware, so a stored
    /// shop item comes first whichever find button was tapped; for hardware it opens the storage
    /// info panel and then closes the map.
    /// </summary>
    public void OnFindFurniture() {
        QuestPopupPanel questPopupPanel = GetComponentInParent<QuestPopupPanel>();
        if (questPopupPanel != null) {
            questPopupPanel.HideDetails();
        }
        if (shopItem != null) {
            // The map is closed before FindFurniture, so a map it opens for a findable item stays
            // open.
            CloseMapPanel();
            FindFurniture();
        } else if (location != null) {
            ShowMap(location);
        } else if (hardware != null) {
            Singleton<PanelManager>.Instance.ShowPanel(typeof(StorageInfoPanel));
            CloseMapPanel();
        }
    }

    private KittyQuest.KittyQuestTier.Skip GetSkipCost() {
        return Quest.Tier.SkipCost;
    }

    /// <summary>
    /// Hides the details, then acts on the first case that applies: claim a complete quest, donate
    /// for hardware, currency or furniture giveaway quests, find a cat at home, find furniture,
    /// show the location on the map, pick a cat for a kitty giveaway, or else trigger the generic
    /// giveaway moment and open the map.
    /// </summary>
    public void OnActionButton() {
        QuestPopupPanel questPopupPanel = GetComponentInParent<QuestPopupPanel>();

        if (questPopupPanel != null) {
            questPopupPanel.HideDetails();
        }
    
        if (Quest == null)
            return;
        if (Quest.IsComplete) {
            // The camera from OnEnable turns the popup's world position into the screen point that
            // ClaimQuest receives.
            BetterSingleton<KittyQuestManager>.Instance.ClaimQuest(Quest.QuestSlotID, uiCamera.WorldToScreenPoint(transform.position));
        } else if (Quest is HardwareRequestQuestFactory.HardwareRequestQuest) {
            (Quest as HardwareRequestQuestFactory.HardwareRequestQuest).TryDonate();
        } else if (Quest is CurrencyRequestQuestFactory.CurrencyRequestQuest) {
            (Quest as CurrencyRequestQuestFactory.CurrencyRequestQuest).TryDonate();
        } else if (Quest is FurnitureGiveawayQuestFactory.FurnitureGiveawayQuest) {
            (Quest as FurnitureGiveawayQuestFactory.FurnitureGiveawayQuest).TryDonate();
        } else if (cat != null && cat.IsInHouse) {
            OnFind();
        } else if (shopItem != null) {
            FindFurniture();
        } else if (location != null) {
            MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            // mapPanel is dereferenced here before the null check below.
            if (mapPanel.gameObject.activeSelf) {
                MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location), false);
            }
            else if (mapPanel != null) {
                mapPanel.ShowWithLocation(location);
            }
        } else if (Quest is KittyGiveawayQuestFactory.KittyGiveawayQuest) {
            CatSelectForGiveaway();
        } else {
            StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.GiveawayGeneric);
            Singleton<PanelManager>.Instance.GetPanel<MapPanel>().Show();
        }
    }

    /// <summary>
    /// Sets the Go label in SetProgress; it covers the same targets that OnActionButton handles
    /// before its final fallback.
    /// </summary>
    bool HasGoAction() {
        return (cat != null && cat.IsInHouse) || 
            shopItem != null || location != null || 
            IsActionableQuest();
    }

    bool IsActionableQuest() {
        if (Quest == null) {
            return false;
        }
        return
            Quest is KittyGiveawayQuestFactory.KittyGiveawayQuest ||
            Quest is HardwareRequestQuestFactory.HardwareRequestQuest ||
            Quest is CurrencyRequestQuestFactory.CurrencyRequestQuest ||
            Quest is FurnitureGiveawayQuestFactory.FurnitureGiveawayQuest;
    }

    /// <summary>
    /// Shows a confirmation with the skip cost. On confirm the cost is read again, and the quest is
    /// skipped only if the player can spend that many gems; otherwise the cannot-afford flow runs
    /// for gems.
    /// </summary>
    public void OnSkip() {
        var skipCost = GetSkipCost().amount;
        MessagePanel skipPanel = MessagePanel.ShowMessage(MessagePanel.MessageType.SkipQuestConfirm, skipCost.ToString());
        skipPanel.SetItemButton(skipPanel.GemSprite, Translation.Get("Panels/Common/Term/SKIP"), skipCost);
        skipPanel.SetMessageDelegate(delegate {
            MKLog.Log("Skip action confirmed.");
            if (BetterSingleton<PlayerCurrency>.Instance.CanSpendGems(GetSkipCost().amount)) {
                BetterSingleton<KittyQuestManager>.Instance.SkipQuest(Quest.QuestSlotID);
            } else {
                Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, GetSkipCost().amount);
            }
        }, delegate {
            MKLog.Log("Skip action cancelled.");
        });
    }

    /// <summary>
    /// Queues a tutorial hand for the next Configure or ShowFTUHandNow call on any popup.
    /// </summary>
    public static void ShowFTUHandOnNext(FTUHandTarget target) {
        showFTUHand = target;
    }

    /// <summary>
    /// Shows the quest name and helper info, and does nothing for a null quest or an empty name,
    /// the same condition Configure uses to show the info button.
    /// </summary>
    public void OnInfoPressed() {
        if (Quest != null && !string.IsNullOrEmpty(Quest.QuestName)) {
            MessagePanel.ShowMessage(MessagePanel.MessageType.TitleAndMessage, Quest.QuestName, Quest.QuestHelperInfo);
        }
    }

    /// <summary>
    /// In story mode with an active chain this swaps the details for the story overview of that
    /// chain; otherwise it acts like dismiss.
    /// </summary>
    public void OnTitlePressed() {
        if (storyMode && BetterSingleton<StoryChainController>.Instance.ActiveChain != null) {
            Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().HideDetails();
            Singleton<PanelManager>.Instance.GetPanel<StoryOverviewPanel>().ConfigureAndShow(BetterSingleton<StoryChainController>.Instance.ActiveChain);
        } else {
            OnDismissPressed();
        }
    }

    public void OnDismissPressed() {
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().HideDetails();
    }

    /// <summary>
    /// Assumes Quest is a kitty giveaway quest. It opens selection for exactly one cat, checked
    /// with the quest's IsCatValid, and gives that cat away only when a single non-null cat comes
    /// back.
    /// </summary>
    public void CatSelectForGiveaway() {
        KittyGiveawayQuestFactory.KittyGiveawayQuest kittyQuest = Quest as KittyGiveawayQuestFactory.KittyGiveawayQuest;

        CatSelectionPanel.SelectCats(Translation.Get("Panels/Common/Term/Select"), 1, requireMax: true, 
            validationDelegate: kittyQuest.IsCatValid, configure: null,
            onSelect: (CustomKittyAttributes[] selected) => {
                    if (selected != null && selected.Length == 1 && selected[0] != null) {
                        kittyQuest.GiveawayKitty(selected[0]);
                    }
                }
        );
    }

    private static MessagePanel.OnMessageDelegate cachedMessageDelegate;
}
