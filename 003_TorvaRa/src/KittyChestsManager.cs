/*
 * Holds the player's row of chest slots, each a chest size plus a found state, saved as JSON
 * through MKPlayerPrefs. When nothing usable is saved, the slots fall back to the inspector
 * defaults. FoundIndex points at the next slot UpdateChest fills. A gather date pref sets when
 * searching may start, and a notification is scheduled for that moment. Slots 3 and 4 are bonus
 * slots opened by in-app purchases, which also set two islands' lock state on reset. Card rewards
 * are drawn at random from KittyCardManager's catalogue, in the per-size amounts set in the
 * inspector.
 */
using DG.Tweening;
using TorvaRa;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KittyChestsManager : Singleton<KittyChestsManager>
{
    #region enums for kitty chests
    public enum KittyChestType
    {
        Small,
        Medium,
        Large,
    }

    public enum ChestFoundStates
    {
        Locate,
        Found,
        Locked,
        NewFind,
    }

    [Serializable]
    public struct KittyChestItem
    {
        public KittyChestsManager.KittyChestType chestType;
        public KittyChestsManager.ChestFoundStates foundState;
    }

    #endregion

    [Header("Defaults")]
    [SerializeField] private List<KittyChestsManager.KittyChestItem> defaultChests;
    public List<KittyChestsManager.KittyChestItem> DefaultChestFoundStates { get { return defaultChests; } }

    [Header("Card amounts")]
    [SerializeField] private int cardsForSmallChest;
    [SerializeField] private int cardsForMediumChest;
    [SerializeField] private int cardsForLargeChest;

    #region time gathering
    // When Jude can start searching for chests
    const string prefsKey = "KittyChestsManager_GatherDate";
    /// <summary>
    /// Created in Start, so GatherDate is null until Start has run.
    /// </summary>
    ObservablePrefDateTime gatherDate;
    public ObservablePrefDateTime GatherDate { get { return gatherDate; } }

    /// <summary>
    /// Created on first access with 0, so the index starts at the first slot when nothing is saved.
    /// </summary>
    public ObservablePrefInt FoundIndex { get { if (foundIndex == null) { foundIndex = new ObservablePrefInt(indexPrefsKey, 0); } return foundIndex; } }
    // Pref latest index
    const string indexPrefsKey = "KittyChestsManager_FoundIndex";
    public ObservablePrefInt foundIndex;

    /// <summary>
    /// Reloads whenever the list is null or empty; an empty saved list is replaced by the defaults
    /// and saved on that load.
    /// </summary>
    public List<KittyChestsManager.KittyChestItem> FoundChests
    {
        get
        {
            // So using this to load lazily
            if (foundChests == null || foundChests.Count == 0)
            {
                LoadKittyChests();
            }
            return foundChests;
        }
        private set
        {
            foundChests = value;
        }
    }
    // This is the array containing all the chests the user has found
    const string foundChestsPrefsKey = "KittyChestsManager_FoundChests";
    List<KittyChestsManager.KittyChestItem> foundChests;
    #endregion

    /// <summary>
    /// Created in Start with a default of 2.
    /// </summary>
    public ObservablePrefInt LockedChestsCount { get; set; }
    const string lockedChestsCountPrefKey = "KittyChestsManager_LockedChestsCount";
    
    /// <summary>
    /// Both read the purchase state on every access, so they reflect a purchase without any reload.
    /// </summary>
    public bool HasPurchasedBonusChestSlot1 { get { return MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.chestSlot1.friendlyID); } }
    public bool HasPurchasedBonusChestSlot2 { get { return MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.chestSlot2.friendlyID); } }

    void Start()
    {
        // gatherDate must exist before LoadKittyChests runs, because the default and reset paths
        // write its Value. With no saved date, the first search opens CooldownDuration hours from
        // now.
        gatherDate = new ObservablePrefDateTime(prefsKey, DateTime.Now.AddHours(PlayerDataManager.Instance.KittyChests.CooldownDuration));
        LockedChestsCount = new ObservablePrefInt(lockedChestsCountPrefKey, 2);
        LoadKittyChests();
    }

    #region checking utils for chests
    public bool CanGatherChests()
    {
        // True once the gather date is now or past; exactly 0 seconds left counts as ready.
        return ((DateTime)GatherDate - DateTime.Now).TotalSeconds <= 0;
    }

    public string GatherDateTimeFormat()
    {
        // The remaining span becomes negative once the gather date has passed.
        return Utils.Date.TimeFormat((DateTime)GatherDate - DateTime.Now);
    }

    int GetAvailableCount()
    {
        return FoundChests.Count(chest => chest.foundState == KittyChestsManager.ChestFoundStates.Locate);
    }

    int GetFoundCount()
    {
        return FoundChests.Count(chest => chest.foundState == KittyChestsManager.ChestFoundStates.Found);
    }

    int GetLockedCount()
    {
        return FoundChests.Count(chest => chest.foundState == KittyChestsManager.ChestFoundStates.Locked);
    }

    /// <summary>
    /// Requires the mystery island story moment to be complete. Returns false when every unlocked
    /// slot is Found, or when the one-kitty islands counted below exactly match the unlocked slots
    /// that are not Found.
    /// </summary>
    public bool CanFindChestCells()
    {
        if (!StoryMomentManager.Instance.HasCompletedMysteryIsland)
        {
            return false;
        }

        int lockedCount = GetLockedCount();
        int foundCount = GetFoundCount();
        // Example: 5 slots with 2 Locked and 3 Found leave no slot to fill, so the result is
        // false.
        if (foundCount == FoundChests.Count - lockedCount)
        {
            return false;
        }

        // Counts island locations that resolve to a map location; null location items and
        // unresolved map locations are skipped.
        int availableCount = 0;
        foreach (var locationItem in LocationManager.Instance.IslandLocations)
        {
            if (locationItem == null)
            {
                continue;
            }
            MapLocation mapLocation = MapManager.Instance.GetMapLocationFromLocationItem(locationItem);
            if (mapLocation == null)
            {

                continue;
            }

            // Check if mapLocation empty
            if (mapLocation.KittiesAtLocation != null && mapLocation.KittiesAtLocation.Count == 1)
            {
                // Only locations holding exactly one kitty are counted; a null kitty list counts
                // nothing.
                availableCount++;
            }
        }

        // Check if only empty islands are locked
        if (availableCount == (FoundChests.Count - lockedCount - foundCount))
        {
            // Example: 5 slots with 1 Locked and 2 Found leave 2 slots; two one-kitty locations
            // make the counts equal, so the result is false.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Three slots plus one for each bonus slot bought: only slot 1 bought gives 4, and both bought
    /// gives 5.
    /// </summary>
    int GetActiveChestCount(int openByDefault = 3)
    {
        int openChests = openByDefault;
        if (HasPurchasedBonusChestSlot1)
        {
            openChests++;
        }

        if (HasPurchasedBonusChestSlot2)
        {
            openChests++;
        }

        return openChests;
    }
    #endregion

    #region load/save kitty chests
    public void LoadKittyChests()
    {
        foundChests = new List<KittyChestsManager.KittyChestItem>();
        if (TorvaRa.MKPlayerPrefs.HasKey(foundChestsPrefsKey))
        {
            // Parsed from the prefs entry stored under the found chests key.
            KittyChestsManager.KittyChestItem[] chests = JsonHelper.FromMKNetJson<KittyChestsManager.KittyChestItem>(foundChestsPrefsKey);
            // chests is replaced with an empty list when null, so an unparsable save also falls
            // back to the defaults below.
            foundChests = chests == null ? new List<KittyChestItem>() : new List<KittyChestItem>(chests);

            // An empty result copies the defaults, then ResetChests sets the first slots to
            // Locate, saves, and resets the index, gather date and notification. The three lines
            // after it set those same values again.
            if (foundChests.Count == 0)
            {
                foundChests = new List<KittyChestItem>(DefaultChestFoundStates);
                ResetChests();
                FoundIndex.Value = 0;
                gatherDate.Value = DateTime.Now.AddHours(PlayerDataManager.Instance.KittyChests.CooldownDuration);
                SetKittyChestsNotification();
            }
        }
        else
        { // Else use default
            // With no saved key the defaults are used, and nothing is written to the chests pref
            // until SaveKittyChests runs.
            foundChests = DefaultChestFoundStates;
            FoundIndex.Value = 0;
            gatherDate.Value = DateTime.Now.AddHours(PlayerDataManager.Instance.KittyChests.CooldownDuration);
            SetKittyChestsNotification();
        }
    }

    public void SetKittyChestsNotification()
    {
        // Nothing is scheduled while notifications are inactive.
        if (!Notifications.Instance.IsActive)
            return;

        DateTime DT = gatherDate.Value;
        // Cancelling first keeps a single pending notification for this ID when the date changes.
        Notifications.Instance.CancelNotification(NotificationID.MysteryIslandExplorationReady);
        Notifications.Instance.ScheduleNotification(DT, Translation.Get("Notifications/MysteryIslandExplorationReady/Text"), NotificationID.MysteryIslandExplorationReady);
    }

    /// <summary>
    /// A new small chest waiting to be located; ResetChests fills slots with it.
    /// </summary>
    public KittyChestsManager.KittyChestItem AvailableChest()
    {
        return new KittyChestsManager.KittyChestItem()
        {
            chestType = KittyChestType.Small,
            foundState = ChestFoundStates.Locate
        };
    }

    /// <summary>
    /// Writes by index, so foundChests needs at least three entries, and five when bonus slot 2 is
    /// bought; slots 3 and 4 keep their state unless their purchase exists.
    /// </summary>
    public void ResetChests()
    {
        if (foundChests == null)
        {
            foundChests = new List<KittyChestItem>();
        }
        foundChests[0] = AvailableChest();
        foundChests[1] = AvailableChest();
        foundChests[2] = AvailableChest();
        if (HasPurchasedBonusChestSlot1)
        {
            foundChests[3] = AvailableChest();
        }
        if (HasPurchasedBonusChestSlot2)
        {
            foundChests[4] = AvailableChest();
        }

        SaveKittyChests();
        // Clears all locked locations, then locks Treasure Trail unless bonus slot 1 is bought and
        // Mount Meow unless slot 2 is, and saves that state.
        LocationManager.Instance.LockedLocations.Clear();
        LocationManager.Instance.SetIslandLockState("Treasure Trail", !HasPurchasedBonusChestSlot1);
        LocationManager.Instance.SetIslandLockState("Mount Meow", !HasPurchasedBonusChestSlot2);
        LocationManager.Instance.SaveLockedLocations();
        FoundIndex.Value = 0;
        gatherDate.Value = DateTime.Now.AddHours(PlayerDataManager.Instance.KittyChests.CooldownDuration);
        SetKittyChestsNotification();
    }

    public void SaveKittyChests()
    {
        JsonHelper.SaveMKNetJson<KittyChestsManager.KittyChestItem>(foundChestsPrefsKey, FoundChests.ToArray());
    }
    #endregion

    #region helper methods for updating and unlocking chests
    public void UpdateChest(KittyChestsManager.KittyChestItem kittyChestItem)
    {

        // Stops once FoundIndex has passed the last default slot, so with 5 defaults only indexes
        // 0 to 4 are ever written.
        if (FoundIndex.Value >= DefaultChestFoundStates.Count)
        {
            return;
        }

        // A Locked slot is left as it is and FoundIndex is not advanced, so later calls stop at
        // the same slot until its state changes.
        if (FoundChests[FoundIndex.Value].foundState == KittyChestsManager.ChestFoundStates.Locked)
        {
            return;
        }

        FoundChests[FoundIndex.Value] = kittyChestItem;

        // On the first write, if no gather date has been saved under its key, the cooldown starts
        // from now and the notification is rescheduled.
        if (FoundIndex.Value == 0 && !MKPlayerPrefs.HasKey(KittyChestsManager.prefsKey))
        {
            gatherDate.Value = DateTime.Now.AddHours(PlayerDataManager.Instance.KittyChests.CooldownDuration);
            SetKittyChestsNotification();
        }
        // Example: FoundIndex 2 with slot 2 not Locked replaces slot 2, sets FoundIndex to 3 and
        // saves.
        FoundIndex.Value++;
        SaveKittyChests();
    }

    public void UnlockChest(int index)
    {
        // Only Locked slots can be bought.
        if (FoundChests[index].foundState != KittyChestsManager.ChestFoundStates.Locked)
        {
            return;
        }

        // Slot 4 needs bonus slot 1 bought first; instead of starting the purchase, Jude explains
        // this in a dialogue.
        if (index == 4 && !HasPurchasedBonusChestSlot1)
        {
            PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, new DialogueComponent() { expression = DialoguePanel.Expressions.Neutral, text = Translation.Get("IAP/KittyChestsManager/PurchasePreviousSlotFirst") });
            return;
        }

        PurchaseChestSlot(index);
    }

    /// <summary>
    /// Purchase callback; the item argument is not used.
    /// </summary>
    private void PlayCoinSound(string item)
    {
        MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds);
    }

    public void PurchaseChestSlot(int index)
    {
        // Index 3 buys bonus slot 1 and index 4 buys bonus slot 2; any other index starts no
        // purchase.
        switch (index)
        {
            case 3:
                TorvaRa.MKIAPManager.PurchaseItem(PurchaseManager.Instance.chestSlot1.friendlyID, PlayCoinSound);
                break;
            case 4:
                TorvaRa.MKIAPManager.PurchaseItem(PurchaseManager.Instance.chestSlot2.friendlyID, PlayCoinSound);
                break;
            default:
                break;
        }
    }
    #endregion

    #region functions for kitty cards/chests

    public int AmountOfCardsForChestType(KittyChestsManager.KittyChestType chestType)
    {
        switch (chestType)
        {
            case KittyChestType.Small:
                return cardsForSmallChest;
            case KittyChestType.Medium:
                return cardsForMediumChest;
            case KittyChestType.Large:
                return cardsForLargeChest;
        }
        // Reached only for values outside the three sizes.
        return 0;
    }

    public List<KittyCard> GetCardsThatMatchJude(KittyChestsManager.KittyChestType chestType)
    {
        // Cards are drawn with repeats from the cards matching Jude, so a size set to 3 cards gets
        // three draws; if no cards match, an empty list comes back.
        List<KittyCard> kittyCards = KittyCardManager.Instance.GetCardsThatMatch(PlayerKitties.Instance.Jude);
        if (kittyCards.Count == 0)
        {
            return new List<KittyCard>();
        }

        List<KittyCard> retList = new List<KittyCard>();

        for (int i = 0; i < AmountOfCardsForChestType(chestType); i++)
        {
            KittyCard kittyCard = kittyCards.RandomItem();
            retList.Add(kittyCard);
        }

        return retList;
    }

    public List<KittyCard> GetCardsForGivenChestType(KittyChestsManager.KittyChestType chestType)
    {
        List<KittyCard> cards = new List<KittyCard>();
        for (int i = 0; i < AmountOfCardsForChestType(chestType); i++)
        {
            KittyCard card;
            int validForJude = 0;
            int counter = 0;
            // Redraws up to ten times, looking for a card that at least one of the player's cats
            // matches.
            do
            {
                card = KittyCardManager.Instance.KittyCards.RandomItem();
                validForJude = NumberOfCatsMatchingCardConditions(card);
                counter++;
            }
            while (validForJude == 0 && counter < 10);

            // Once the loop has run ten times, another random card is drawn with no match check.
            if (counter == 10)
            {
                card = KittyCardManager.Instance.KittyCards.RandomItem();
            }

            cards.Add(card);
        }
        return cards;
    }

    public int NumberOfCatsMatchingCardConditions(KittyCard card)
    {
        // Counts the player's cats that FilteredList keeps for this card; for any non-null
        // collection, Unknown category cards give 0.
        return KittyCardManager.Instance.FilteredList(card, PlayerKitties.Instance.CatCollection).Count;
    }
    #endregion

    #region helper methods for sprites 

    /// <summary>
    /// Unlisted values use the small sprite; Large with open true gives
    /// "KittyChests/Chest_Big_Box".
    /// </summary>
    public string GetSpriteResourcePathForChestType(KittyChestsManager.KittyChestType kittyChestType, bool open = false, string prefix = "KittyChests/Chest_")
    {
        switch (kittyChestType)
        {
            case KittyChestType.Small:
            default:
                return prefix + (open ? "Small_Box" : "Small");
            case KittyChestType.Medium:
                return prefix + (open ? "Medium_Box" : "Medium");
            case KittyChestType.Large:
                return prefix + (open ? "Big_Box" : "Big");
        }
    }

    /// <summary>
    /// NewFind has no icon and returns null, so callers must handle a missing sprite.
    /// </summary>
    public Sprite GetStateIcon(ChestFoundStates chestFoundStates, string prefix = "ChestCell/Icon_")
    {
        switch (chestFoundStates)
        {
            case ChestFoundStates.Locate:
                return SpriteManager.GetResourceSprite(prefix + "Search");
            case ChestFoundStates.Found:
                return SpriteManager.GetResourceSprite(prefix + "Tick");
            case ChestFoundStates.Locked:
                return SpriteManager.GetResourceSprite(prefix + "Lock");
        }
        return null;
    }
    #endregion
}
