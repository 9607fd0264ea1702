/*
 * Shows a cat's level-up result. It displays the previous and new level with their bonus
 * percentages, a cell for each unlock tier earned at the new level, and a frame material picked by
 * rarity. ShowWithKitty fills the UI, turns off dragging and colliders for cats in the new-cat
 * room, and saves the room the cat will return to. It then locks the camera and starts a coroutine
 * that plays the celebration and particles before calling Show and unlocking the camera. On hide
 * it focuses the return room, turns interaction back on, saves the cat's room again and removes
 * the cat from the new-cat room.
 */
using TorvaRa;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CatLevelUpPanel : Panel
{
    [SerializeField]
    private Image frame;
    [SerializeField]
    private TMPro.TextMeshProUGUI title;
    [SerializeField]
    private Transform contentParent;
    [SerializeField]
    private CatLevelUpCell cellPrefab;
    [SerializeField]
    private TMPro.TextMeshProUGUI previousLevel;
    [SerializeField]
    private TMPro.TextMeshProUGUI previousMultipliers;
    [SerializeField]
    private TMPro.TextMeshProUGUI currentLevel;
    [SerializeField]
    private TMPro.TextMeshProUGUI currentMultipliers;
    [SerializeField]
    private ParticleSystem particles;

    /// <summary>
    /// The kitty being shown; PopulateItems compares its catId to skip unlock tiers that belong to
    /// another kitty.
    /// </summary>
    private CustomKittyAttributes kitty;
    /// <summary>
    /// Unlocks for the new level, or null when the manager has none; only PopulateItems reads it.
    /// </summary>
    private UnlockLevel unlockLevel;
    /// <summary>
    /// Room the cat goes to when the panel hides; null means the living room is used.
    /// </summary>
    private RoomManager returnTo;

    /// <summary>
    /// Turns a percentage into a label, e.g. 5 becomes "+5%".
    /// </summary>
    private const string MultiplierFormat = "+{0}%";
    public void ShowWithKitty(CustomKittyAttributes kitty, RoomManager returnTo = null)
    {
        this.kitty = kitty;
        title.text = string.Format(Translation.Get("Panels/CatLevelUpPanel/LevelUpDescription"), kitty.Name);
        this.returnTo = returnTo;

        //set the values 
        previousLevel.text = string.Format("{0}", kitty.level - 1);
        currentLevel.text = string.Format("{0}", kitty.level);

        // The previous bonus uses level - 1; for a level-1 cat that is 0, which MultiplierAmount
        // maps to 0 without a lookup.
        previousMultipliers.text = string.Format(MultiplierFormat, MultiplierAmount(kitty.level -1));
        currentMultipliers.text = string.Format(MultiplierFormat, MultiplierAmount(kitty.level));

        //get the unlock information
        unlockLevel = CatLevelManager.Instance.GetUnlocksForLevel(kitty.level);
        // With no unlocks, PopulateItems is skipped and no cells are built; OnHide's ClearItems
        // empties the content either way.
        if (unlockLevel != null)
        {
            PopulateItems();
        }

        frame.material = Utils.Colours.LoadRarityMaterial(kitty.rarity);

        // The cat is taken from the new-cat room, not from the kitty argument, and the room save
        // below matches the collection entry by this cat's catId.
        KittyController newCat = HouseController.Instance.NewCatRoom.GetCat();

        //Turn off collisions and drag.
        DisableCatInteraction();

        //need to update the room location, so that if the game is close and no claim has been pressed we know where she will load.
        //and store that properly.
        CustomKittyAttributes playerKitty = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(cat => cat.catId == newCat.Attributes.catId);
        // Saving now means a restart before Done still loads the cat in the return room, or in the
        // living room when returnTo is null.
        if (playerKitty != null)
        {
            playerKitty.roomNumber = returnTo == null ? HouseController.Instance.LivingRoomR01Identifier : returnTo.RoomNumber;
            BetterSingleton<PlayerKitties>.Instance.SaveCats();
        }
        
        //lockcamera
        MasterCamera.Instance.LockCamera = true;
        // The coroutine runs on CoroutineHelper, not on this panel, so it runs apart from the
        // panel's own active state until Show is called.
        CoroutineHelper.Instance.StartCoroutine(ShowOnAnimComplete());
    }
    /// <summary>
    /// Uses real time, so a paused time scale does not stall it. It waits the delay (1 s by
    /// default), starts the celebration and particles, then waits 3 s more before Show, about 4 s
    /// in all with the camera locked.
    /// </summary>
    private IEnumerator ShowOnAnimComplete(float delay = 1f)
    {
        yield return new WaitForSecondsRealtime(delay);

        KittyController newCat = HouseController.Instance.NewCatRoom.GetCat();
        if (newCat != null)
        {
            GameObject go = newCat.gameObject;
            newCat.StartCelebration(ref go);
            CoroutineHelper.Instance.StartCoroutine(ShowParticles(newCat.transform));
        }

        //add a delay as well.
        yield return new WaitForSecondsRealtime(3f);
        Show();

        MasterCamera.Instance.LockCamera = false;
    }

    //fairly brute force approach for kitty control disabling
    private void DisableCatInteraction()
    {
        // Every cat in the new-cat room has its DragKitty and Collider disabled when present; cats
        // without one of these are still handled for the other. EnableCatInteractions reverses
        // this.
        foreach(KittyController k in HouseController.Instance.NewCatRoom.Room.RoomKitties.KittiesInRoom)
        {
            DragKitty dragKitty;
            if ((dragKitty = k.GetComponent<DragKitty>()) != null)
            {
                dragKitty.enabled = false;
            }
            Collider col;
            if ((col = k.GetComponent<Collider>()) != null)
            {
                col.enabled = false;
            }
        }
    }
    /// <summary>
    /// Mirror of DisableCatInteraction, called from OnHide before the new cat is removed.
    /// </summary>
    private void EnableCatInteractions()
    {
        foreach (KittyController k in HouseController.Instance.NewCatRoom.Room.RoomKitties.KittiesInRoom)
        {
            DragKitty dragKitty;
            if ((dragKitty = k.GetComponent<DragKitty>()) != null)
            {
                dragKitty.enabled = true;
            }
            Collider col;
            if ((col = k.GetComponent<Collider>()) != null)
            {
                col.enabled = true;
            }
        }
    }

    /// <summary>
    /// The particle appears 0.5 s after the call, is parented to the cat so it follows it, and is
    /// destroyed 5 s later whether or not the panel is still open.
    /// </summary>
    private IEnumerator ShowParticles(Transform transform)
    {
        yield return new WaitForSecondsRealtime(0.5f);
        GameObject particle = Instantiate(particles.gameObject, transform.position, transform.rotation, transform);

        yield return new WaitForSecondsRealtime(5f);
        Destroy(particle);
    }
    /// <summary>
    /// Returns the bonus as a percentage: an xpAndCoinBonus of 0.05 gives 5. Level 0, or a level
    /// with no entry, gives 0.
    /// </summary>
    private float MultiplierAmount(int level)
    {
        if(level == 0)
        {
            return 0;
        }
        CatLevel? catLevel = CatLevelManager.Instance.GetCatLevel(level);
        if(catLevel == null)
        {
            return 0;
        }
        return ((CatLevel)catLevel).xpAndCoinBonus * 100;
    }
    private void ClearItems()
    {
        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }
    }
    /// <summary>
    /// Rebuilds the unlock cells. A tier is skipped when it has no item, when its item is findable
    /// furniture, or when it is tied to a different kitty than the one shown.
    /// </summary>
    private void PopulateItems()
    {
        ClearItems();
        foreach (UnlockTier tier in unlockLevel.unlockTiers)
        {
            if(tier.unlockItem == null)
            {
                continue;
            }

            ShopFurnitureItem furniture = (tier.unlockItem as ShopFurnitureItem);
            if(furniture != null && furniture.IsFindable)
            {
                continue; // for a findable furniture dont show it
            }
            //for a cat for kitty only show the kitty for this cat card.
            if (tier.kitty != null && tier.kitty.Attributes.catId != kitty.catId)
            {
                continue;
            }

            CatLevelUpCell cell = Instantiate(cellPrefab, contentParent);
            if(cell == null)
            {
                continue;
            }

            cell.ConfigureCell(tier.unlockItem, GetReward(tier));
        }
    }
    /// <summary>
    /// Picks sprite parameters by item type: furniture and keepsakes pass true, locations pass
    /// false. Any other type gets a preloaded transparent sprite with the fallback.
    /// </summary>
    private ManagedSprite.ParameterWrapper GetReward(UnlockTier unlockTier)
    {
        Sprite fallback = ManagedSprite.GetSafeFallback(null);

        switch (unlockTier.unlockItem)
        {
            case ShopFurnitureItem shopFurniture:
                return ManagedSprite.GetParameterWrapper(shopFurniture, true, fallback);
            case LocationItem locationItem:
                return ManagedSprite.GetParameterWrapper(locationItem, false, fallback);
            case KeepsakeItem keepsakeItem:
                return ManagedSprite.GetParameterWrapper(keepsakeItem, true, fallback);
            default:
                break;

        }
        return new ManagedSprite.ParameterWrapper(fallback, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    //this is called by the done button.
    public void OnDone()
    {
        // After hiding, a random card is offered for assignment, but only when the player has any
        // cards.
        Hide();
        if (KittyCardManager.Instance.PlayerHasCards)
        {
            PanelManager.Instance.GetPanel<InventoryCatCollectionPanel>().ConfigureWithType(InventoryCatCollectionPanel.CollectionType.AssignCard, KittyCardManager.Instance.GetRandomPlayerCard());
        }
    }
    protected override void OnShow()
    {
        base.OnShow();
    }
    protected override void OnHide()
    {
        //load the right room back up. if no return to specified go back to living room.
        RoomManager newCatRoom = returnTo != null ? returnTo : HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
        //careful this focus on room and set current room is not happy together!
        HouseController.Instance.FocusOnRoom(newCatRoom.RoomNumber);
        EnableCatInteractions();
        // Keep this after FocusOnRoom; the warning above is about these two calls together.
        HouseController.Instance.CurrentRoom = newCatRoom;

        ClearItems();

        KittyController newCat = HouseController.Instance.NewCatRoom.GetCat();


        // Repeats the room save from ShowWithKitty, now with the resolved room, while the cat is
        // still in the new-cat room.
        CustomKittyAttributes playerKitty = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(cat => cat.catId == newCat.Attributes.catId);
        if (playerKitty != null)
        {
            playerKitty.roomNumber = newCatRoom.RoomNumber;
            BetterSingleton<PlayerKitties>.Instance.SaveCats();
        }

        // Removal comes last because the lookups above still need the cat in the new-cat room.
        HouseController.Instance.RemoveCat(newCat, false);

        base.OnHide();
    }

    /// <summary>
    /// Back does nothing here; OnDone is the way out that this class provides.
    /// </summary>
    public override void OnBackPressed()
    {
        //cant back out of this one
    }
}
