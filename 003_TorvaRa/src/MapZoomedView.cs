/*
 * Drives the zoomed-in panel for one map location. ConfigureLocation fills it with explorer icons
 * at the location's anchors, cells for findable items (cats, furniture and hats, or chest types on
 * islands), titles with found counts, and the visit button state. OnEnable scales the art in,
 * hides map panel extras, shows character details and may play a one-time introduction dialogue.
 * OnDisable resets sprites, gestures and the cat button, and clears currentLocation. The visit
 * button opens cat selection, whose result is passed on to the lures panel. Most methods read
 * currentLocation, so ConfigureLocation must run before them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MapZoomedView : MonoBehaviour
{
    [SerializeField] private ManagedImage locationImage = null;
    /// <summary>
    /// Icons spawned for the current location, kept so ClearIcons can destroy them and GetFirstIcon
    /// can return one; created in Awake and again lazily in ConfigureLocation.
    /// </summary>
    private List<MapKittyIcon> kittyIcons = null;
    [SerializeField]
    private UnityEngine.UI.Image locationIcon = null;

    [SerializeField]
    private GameObject kittyIconPrefab = null;
    [SerializeField]
    private KittyButton visitButton = null;
    [SerializeField]
    private KittyButton closeButton = null;

    [SerializeField]
    private TextMeshProUGUI locationTitle = null;
    [SerializeField]
    private TextMeshProUGUI locationTitleBack = null;
    [SerializeField]
    private TextMeshProUGUI locationDescription = null;

    [SerializeField]
    private GameObject selectLocationText = null;
    [SerializeField]
    private TextMeshProUGUI locationFullText = null;

    [Header("Character")]
    [SerializeField] private ManagedImage characterImage = null;
    [SerializeField] private TextMeshProUGUI characterName = null;
    [SerializeField]
    private TextMeshProUGUI levelLockedIndicator = null;

    [Header("Items to find")]
    [SerializeField] private MapFindableCell mapFindableCellPrefab = null;
    [SerializeField] private Transform rareCatsContainer = null;
    [SerializeField] private TextMeshProUGUI rareCatsTitle = null;
    [SerializeField] private Transform furnitureContainer = null;
    [SerializeField] private Transform hatContainer = null;
    [SerializeField] private Transform chestsContainer = null;
    [SerializeField] private TextMeshProUGUI furnitureTitle = null;
    [SerializeField] private TextMeshProUGUI hatTitle = null;
    [SerializeField] private EventItemsContainer eventItemsContainer = null;
    [SerializeField] private UnityEngine.UI.Image lightRays = null;
    /// <summary>
    /// When true, ClosePanel neither clears nor hides the view; set it through LockView so the
    /// close button's interactability stays in step.
    /// </summary>
    private bool lockView = false;
    public bool LockView
    {
        get { return lockView; }
        set { lockView = value; closeButton.Interactable = !lockView; }
    }
    /// <summary>
    /// Invoked with true from OnEnable and with false from OnDisable, letting the owner track
    /// whether the view is shown.
    /// </summary>
    private ZoomedViewDelete zoomedViewDelegate = null;
    public delegate void ZoomedViewDelete(bool shown);

    private MapLocation currentLocation = null;
    public MapLocation CurrentLocation { get { return currentLocation; } set { currentLocation = value; } }

    /// <summary>
    /// Only read by ConfigureVisitButton, so changing it through SetVisitButtonLocked has no effect
    /// until that method runs again.
    /// </summary>
    private bool lockVisitButton = false;

    /// <summary>
    /// When true, VisitButtonPressed lets the player select just one cat.
    /// </summary>
    public bool FtuMode { get; set; }

    private void Awake()
    {
        kittyIcons = new List<MapKittyIcon>();
        if (locationImage != null)
        {
            // Unity ignores raycasts on pixels whose alpha is below 0.4, so taps on transparent
            // parts of the location art pass through.
            locationImage.alphaHitTestMinimumThreshold = 0.4f;
        }
    }

    private void Update()
    {
        if (lightRays != null && lightRays.gameObject.activeSelf)
        {
            // Turns the rays 50 degrees per second clockwise, about 0.83 degrees per frame at 60
            // fps; unscaled time keeps them turning when Time.timeScale is 0.
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
        }
    }

    /// <summary>
    /// pulseRush makes each kitty icon pulse and forces the map cat button off, islandLocation
    /// swaps the findable sections for the chest section, and forceFree is passed to every icon. A
    /// null location returns before anything changes, so the previous contents stay.
    /// </summary>
    public void ConfigureLocation(MapLocation location, bool pulseRush, bool islandLocation, bool forceFree = false)
    {
        if (location == null)
        {
            return;
        }
        // The quest popup is hidden while the view is configured; ClosePanel shows it again.
        var popup = PanelManager.Instance.GetPanel<QuestPopupPanel>();

        if (popup != null)
            popup.gameObject.SetActive(false);

        if (kittyIcons == null)
        {
            kittyIcons = new List<MapKittyIcon>();
        }
        locationTitle.text = locationTitleBack.text = location.LocationItem.NameText;
        // Assigned before ClearIcons, so that method's anchor sweep runs over the new location's
        // anchors; icons from the previous location are reached through kittyIcons.
        currentLocation = location;
        locationIcon.sprite = location.MapIcon;

        ClearIcons();
        // Stops at the first of: a second icon on an island, the per-location cat limit, or
        // running out of anchors. Finished kitties are skipped but keep their index, leaving a
        // gap; with a limit of 3, four kitties and kitty 1 finished, icons appear at anchors 0 and
        // 2 and the loop stops at i = 3.
        for (int i = 0; i < location.KittiesAtLocation.Count; i++)
        {
            if (currentLocation.LocationItem as IslandLocationItem != null && i >= 1)
                break;
            if (i >= PlayerDataManager.Instance.Exploration.MaxLimitOfCatsPerLocation)
                break;
            if (location.MapZoomedAnchors.KittyAnchors.Length <= i)
                break;
            if (location.KittiesAtLocation[i].HasFinishedExploring())
                continue;
            GameObject f = Instantiate(kittyIconPrefab, location.MapZoomedAnchors.KittyAnchors[i]);
            if (f != null)
            {
                MapKittyIcon k = f.GetComponent<MapKittyIcon>();
                k.SetIcon(location.KittiesAtLocation[i], forceFree);
                kittyIcons.Add(k);
                k.PulseRush(pulseRush);
            }
        }
        // The anchor's world position is copied, so the location icon follows wherever the anchor
        // sits in the zoomed layout.
        if (location.MapZoomedAnchors != null && location.MapZoomedAnchors.IconAnchor != null)
        {
            locationIcon.transform.position = location.MapZoomedAnchors.IconAnchor.position;
        }

        locationImage.SetSprite(ManagedSprite.GetParameterWrapper(location.LocationItem, true));
        locationImage.preserveAspect = true;
        PopulateFindableRareCats();
        PopulateFindableFurnitureItems();
        PopulateFindableHatItems();
        if (islandLocation)
        {
            // Chest cells are only built for islands, but ClearIcons empties all four containers
            // on every call.
            PopulateFindableChests();
        }
        ConfigureVisitButton();

        // True when the location's id is in LocationInventory; it decides the map cat button's
        // state unless pulseRush forces it off.
        bool currentlySelected = LocationInventory.Instance.GetItems().Contains(location.LocationItem.Id);
        if (pulseRush)
        {
            PanelManager.Instance.GetPanel<MapPanel>().CatButtonInteractivity(false);
        }
        else
        {
            PanelManager.Instance.GetPanel<MapPanel>().CatButtonInteractivity(currentlySelected);
        }

        // Islands show only the chests section; other locations show the rare cats, furniture and
        // hats sections.
        rareCatsContainer.transform.parent.gameObject.SetActive(!islandLocation);
        furnitureContainer.transform.parent.gameObject.SetActive(!islandLocation);
        hatContainer.transform.parent.gameObject.SetActive(!islandLocation);
        chestsContainer.transform.parent.gameObject.SetActive(islandLocation);

        List<BaseReward> discoverables = new List<BaseReward>();
        foreach (var catReward in location.LocationItem.LocationKitties)
        {
            discoverables.Add(catReward);
        }

        foreach (var furnitureReward in location.LocationItem.LocationFurniture)
        {
            discoverables.Add(furnitureReward);
        }

        foreach (var hatReward in location.LocationItem.LocationHats)
        {
            discoverables.Add(hatReward);
        }
    }

    /// <summary>
    /// Runs from OnEnable. It returns early for a missing or island location, one that is not yet
    /// available, or one already introduced. Otherwise it turns on the light rays, which ClosePanel
    /// turns off, and shows the first character's introduction dialogue.
    /// </summary>
    private void TryIntroducingLocation()
    {
        //Show character dialog introducing the location for the first time
        if (currentLocation == null)
        {
            return;
        }

        LocationItem locationItem = currentLocation.LocationItem;

        if (locationItem == null || locationItem is IslandLocationItem)
        {
            return;
        }

        if (!LocationManager.Instance.IsLocationAvailable(locationItem))
        {
            return;
        }

        if (LocationManager.Instance.IntroducedLocations.Contains(locationItem.Id))
        {
            return;
        }

        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(true);
        }

        // The id is recorded and saved before the dialogue is shown, so the introduction plays
        // once per location even if the dialogue is cut short.
        LocationManager.Instance.IntroducedLocations.Add(locationItem.Id);
        LocationManager.Instance.SaveIntroducedLocations();

        DialogueComponent dialogue = new DialogueComponent();
        // The same IntroductionTerm supplies the translated text and the raw term stored on the
        // dialogue.
        dialogue.text = Translation.Get(locationItem.Characters[0].IntroductionTerm);
        dialogue.term = locationItem.Characters[0].IntroductionTerm;
        dialogue.expression = DialoguePanel.Expressions.Neutral;

        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(locationItem.Characters[0].DialogueCharacter, dialogue);
    }

    /// <summary>
    /// Only the first character is shown; if it is null, the portrait is made transparent and the
    /// name text keeps its previous value.
    /// </summary>
    private void AddLocationCharacterDetails(MapLocation location)
    {
        CharacterItem character = location.LocationItem.Characters[0];
        if (character == null)
        {
            characterImage.SetSpriteAsTransparent();
            return;
        }
        characterImage.SetSprite(ManagedSprite.GetParameterWrapper(character, false, SpriteManager.TransparentSprite));
        characterName.text = character.Name;
    }

    /// <summary>
    /// A location whose unlocking level exceeds the player's level shows the unlock indicator and
    /// hides the button; with player level 5 and unlocking level 7, the player sees the
    /// unlocks-at-level-7 text.
    /// </summary>
    public void ConfigureVisitButton()
    {
        int unlockingLevel = LocationManager.Instance.GetUnlockedLevel(currentLocation.LocationItem).Value;

        bool canAddAnotherExploringCat = CanAddAnotherExploringCat();

        if (unlockingLevel > (int)PlayerLevel.Instance.Level)
        {

            if (levelLockedIndicator != null)
            {
                levelLockedIndicator.gameObject.SetActive(true);
                levelLockedIndicator.text = IconAndText.UnlocksAtLevel(unlockingLevel);
            }

            visitButton.gameObject.SetActive(false);
        }
        else
        {
            if (levelLockedIndicator != null)
            {
                levelLockedIndicator.gameObject.SetActive(false);
            }
            visitButton.gameObject.SetActive(true);
            // Interactable reflects both capacity and lockVisitButton, but the next line then
            // hides the button whenever there is no room, so on a visible button only
            // lockVisitButton can disable it.
            visitButton.Interactable = canAddAnotherExploringCat && !lockVisitButton;
            visitButton.gameObject.SetActive(canAddAnotherExploringCat && currentLocation != null);
        }

        // The location-full text appears whenever CanAddAnotherExploringCat is false, which also
        // covers a null currentLocation.
        locationFullText.gameObject.SetActive(!canAddAnotherExploringCat);
        selectLocationText.gameObject.SetActive(currentLocation == null);
    }

    /// <summary>
    /// Island locations hold one explorer; others hold up to MaxLimitOfCatsPerLocation. With a
    /// limit of 3, two kitties give true and three give false. The count includes finished kitties
    /// that the icon loop skips.
    /// </summary>
    private bool CanAddAnotherExploringCat()
    {
        if (currentLocation == null)
        {
            return false;
        }

        if (currentLocation.LocationItem as IslandLocationItem != null)
        {
            return currentLocation.KittiesAtLocation.Count < 1;
        }

        return currentLocation.KittiesAtLocation.Count < PlayerDataManager.Instance.Exploration.MaxLimitOfCatsPerLocation;
    }

    /// <summary>
    /// Destroys the first MapKittyIcon under each anchor of currentLocation, then every tracked
    /// icon, then all cells in the four findable containers. Unity defers Destroy to the end of the
    /// frame, so iterating a container's children while destroying them is fine, and an icon
    /// reached by both loops is only scheduled again.
    /// </summary>
    public void ClearIcons()
    {
        if (currentLocation != null && currentLocation.MapZoomedAnchors != null)
        {
            foreach (Transform t in currentLocation.MapZoomedAnchors.KittyAnchors)
            {
                MapKittyIcon i = t.GetComponentInChildren<MapKittyIcon>();
                if (i != null)
                {
                    Destroy(i.gameObject);
                }
            }
        }

        if (kittyIcons != null)
        {
            foreach (MapKittyIcon m in kittyIcons)
            {
                if (m != null)
                {
                    Destroy(m.gameObject);
                }
            }
            kittyIcons.Clear();
        }

        foreach (Transform t in rareCatsContainer)
        {
            if (t != null)
            {
                Destroy(t.gameObject);
            }
        }
        foreach (Transform t in furnitureContainer)
        {
            if (t != null)
            {
                Destroy(t.gameObject);
            }
        }
        foreach (Transform t in hatContainer)
        {
            if (t != null)
            {
                Destroy(t.gameObject);
            }
        }
        foreach (Transform t in chestsContainer)
        {
            if (t != null)
            {
                Destroy(t.gameObject);
            }
        }
    }

    /// <summary>
    /// Removes icons only under the given location's anchors; kittyIcons is left as is, and entries
    /// for destroyed icons then compare equal to null, which ClearIcons' null check tolerates.
    /// </summary>
    public void ClearIconForLocation(MapLocation location)
    {
        if (location == null)
        {
            return;
        }

        if (location.MapZoomedAnchors == null)
        {
            return;
        }

        foreach (Transform t in location.MapZoomedAnchors.KittyAnchors)
        {
            MapKittyIcon i = t.GetComponentInChildren<MapKittyIcon>();
            if (i != null)
            {
                Destroy(i.gameObject);
            }
        }
    }

    /// <summary>
    /// The art scales from 0 to 1 over 0.2 s; SetUpdate(true) runs the tween on unscaled time. The
    /// candy bar and gift box bar hidden here are restored in OnDisable only under the Christmas
    /// conditions.
    /// </summary>
    private void OnEnable()
    {
        locationImage.rectTransform.localScale = Vector3.zero;
        locationImage.rectTransform.DOScale(1, 0.2f).SetUpdate(true);

        if (zoomedViewDelegate != null)
        {
            zoomedViewDelegate(true);
        }
        var mapPanel = PanelManager.Instance.GetPanel<MapPanel> ();
        
        mapPanel.EventsPanel.ConfigureForMapPanel(null, false);
        mapPanel.FindableItemsPanel.gameObject.SetActive (false);

        mapPanel.CandyBar.gameObject.SetActive(false);
        mapPanel.GiftBoxProgressBar.gameObject.SetActive (false);

        // Character details appear only if ConfigureLocation ran before the view was activated;
        // otherwise currentLocation is still null here.
        if (currentLocation != null)
        {
            AddLocationCharacterDetails(currentLocation);
        }

        TryIntroducingLocation();
    }

    /// <summary>
    /// Releases the map gesture lock and re-enables the cat button. It clears currentLocation, so
    /// reopening the view needs ConfigureLocation again.
    /// </summary>
    private void OnDisable()
    {
        if (locationImage != null)
        {
            locationImage.SetSpriteAsTransparent();
        }
        if (characterImage != null)
        {
            characterImage.SetSpriteAsTransparent();
        }
        MapManager.Instance.MapTouch.LockGestures = false;
        PanelManager.Instance.GetPanel<MapPanel>().CatButtonInteractivity(true);
        gameObject.SetActive(false);
        if (zoomedViewDelegate != null)
        {
            zoomedViewDelegate(false);
        }
        // Cleared after the delegate runs, so handlers of the false notification can still read
        // CurrentLocation.
        currentLocation = null;

        PanelManager.Instance.GetPanel<MapPanel>().ConfigureEventsPanel();

        MapPanel pnl = PanelManager.Instance.GetPanel<MapPanel>();
        // The candy bar returns only outside the island map and during a Christmas event that
        // meets its minimum level; the gift box bar also needs CanShowGiftBoxProgressBar.
        if (pnl != null && !pnl.IslandMap.gameObject.activeInHierarchy)
        {
            SpecialEvent currEvent = SpecialEventManager.CurrentSpecialEvent;
            if (SpecialEventManager.SpecialEventHasReachedMinimumLevelRequirements(currEvent)
                && currEvent.EventCategory == SpecialEventManager.EventCategory.Christmas)
            {
                pnl.CandyBar.gameObject.SetActive(true);

                if (SpecialEventManager.CanShowGiftBoxProgressBar)
                {
                    pnl.GiftBoxProgressBar.gameObject.SetActive(true);
                    pnl.GiftBoxProgressBar.Configure();
                }
            }
        }
    }

    /// <summary>
    /// The light rays and quest popup are restored even when lockView is set; only clearing and
    /// hiding are skipped.
    /// </summary>
    public void ClosePanel()
    {
        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(false);
        }

        var popup = PanelManager.Instance.GetPanel<QuestPopupPanel>();

        if (popup != null)
            popup.gameObject.SetActive(true);

        if (!lockView)
        {
            if (visitButton != null)
            {
                // Disabled first so the visit button cannot be pressed during the 0.21 s hide
                // animation.
                visitButton.Interactable = false;
            }
            ClearIcons();
            Hide();
        }
    }

    public void Hide()
    {
        StartCoroutine(HideIE());
    }

    /// <summary>
    /// The 0.21 s realtime wait outlasts the 0.2 s scale tween, so the art reaches zero before
    /// deactivation triggers OnDisable.
    /// </summary>
    private IEnumerator HideIE()
    {
        locationImage.rectTransform.DOScale(0, 0.2f).SetUpdate(true);
        yield return new WaitForSecondsRealtime(0.21f);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// An explorer already chosen in MapManager is sent straight on, with LuresPanel told to
    /// preserve it. Otherwise the selection limit is the free slots; with a limit of 3 and one
    /// kitty present, that is 2. Islands use 1 minus the count. A missing SirHerbertSherbet or
    /// FtuMode overrides it to 1.
    /// </summary>
    public void VisitButtonPressed()
    {
        if (MapManager.Instance.CurrentExplorerKitty != null)
        {
            PanelManager.Instance.GetPanel<LuresPanel>().SetPreserveExploringKitty(true);
            OnCatSelectionMade(new CustomKittyAttributes[] { MapManager.Instance.CurrentExplorerKitty });
            return;
        }

        PanelManager.Instance.GetPanel<LuresPanel>().SetPreserveExploringKitty(false);
        int totalMaximum = PlayerDataManager.Instance.Exploration.MaxLimitOfCatsPerLocation -
            currentLocation.KittiesAtLocation.Count;

        if (currentLocation.LocationItem as IslandLocationItem != null)
        {
            totalMaximum = 1 - currentLocation.KittiesAtLocation.Count;
        }

        if (PlayerKitties.Instance.SirHerbertSherbet == null)
            totalMaximum = 1;

        if (FtuMode)
            totalMaximum = 1;

        CatSelectionPanel.SelectCats(Translation.Get("Panels/Common/Term/Select"), totalMaximum, false, CatSelectValidation,
            CatSelectionConfigure, OnCatSelectionMade);
    }

    /// <summary>
    /// Lets CatSelectionPanel set up each cell against the current location's item.
    /// </summary>
    private void CatSelectionConfigure(List<CatSelectCell> cells)
    {
        CatSelectionPanel.CatSelectionConfigure(cells, CurrentLocation.LocationItem);
    }

    /// <summary>
    /// A kitty can be chosen only if it is placed and not already exploring; null is rejected.
    /// </summary>
    private bool CatSelectValidation(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            return false;
        }

        return !PlayerKitties.Instance.IsExploring(kitty)
            && PlayerKitties.Instance.IsPlaced(kitty);
    }

    /// <summary>
    /// Island selections of more than one cat are ignored, and one cat goes to the island lures
    /// setup. For other locations, an empty selection does nothing. Both paths report MapPanel as
    /// the source.
    /// </summary>
    private void OnCatSelectionMade(CustomKittyAttributes[] kitties)
    {
        if (currentLocation == null)
        {
            MKLog.Log("[MapZoomedView] OnCatSelectionMade(): currentLocation == null", "red");
            return;
        }
        if (kitties == null)
        {
            return;
        }

        if (currentLocation.LocationItem as IslandLocationItem != null)
        {
            //Island lure. We can only send one cat.
            if (kitties.Length > 1)
            {
                return;
            }

            LuresPanel luresPanel = PanelManager.Instance.GetPanel<LuresPanel>();

            if (luresPanel != null)
            {
                luresPanel.ConfigureIslandLures(kitties, currentLocation.LocationItem as IslandLocationItem, LuresPanel.PanelSource.MapPanel);
            }

            return;
        }


        if (kitties.Length > 0)
        {
            LuresPanel luresPanel = PanelManager.Instance.GetPanel<LuresPanel>();
            if (luresPanel != null)
            {
                luresPanel.Configure(kitties, currentLocation.LocationItem, LuresPanel.PanelSource.MapPanel);
            }
        }
    }


    /// <summary>
    /// Formats the pair as "owned/found", so 3 and 5 give "3/5".
    /// </summary>
    private string FormatCount(int owned, int found)
    {
        return string.Format("{0}/{1}", owned, found);
    }

    /// <summary>
    /// Counts owned cats as listed cats minus unfound ones; 6 listed with 2 unfound gives 4.
    /// </summary>
    private int FindOwnedCats()
    {
        return currentLocation.LocationItem.LocationKitties.Count - currentLocation.LocationItem.LocationKittiesUnfound.Count;
    }

    /// <summary>
    /// Counts items ItemManager reports as owned, skipping null entries; a null list gives 0.
    /// </summary>
    private int FindOwnedShopItems(List<ShopItem> items)
    {
        int count = 0;
        if (items == null)
        {
            return count;
        }

        foreach (ShopItem i in items)
        {
            if (i == null)
            {
                continue;
            }

            if (ItemManager.Instance.GetItemOwned(i))
            {
                ++count;
            }
        }
        return count;
    }

    public void SetZoomedViewDelegate(ZoomedViewDelete zoomedViewDelegate)
    {
        this.zoomedViewDelegate = zoomedViewDelegate;
    }

    public void SetVisitButtonLocked(bool locked)
    {
        lockVisitButton = locked;
    }

    /// <summary>
    /// With a zero total the plain title is returned; otherwise a smaller TextMeshPro count is
    /// appended, so "Hats", 2 and 5 give "Hats &lt;size=-10&gt;(2/5)&lt;/size&gt;".
    /// </summary>
    private string FindableItemsTitle(string title, int foundCount, int totalCount)
    {
        if (totalCount == 0)
        {
            return title;
        }

        return string.Format("{0} <size=-10>({1}/{2})</size>", title, foundCount, totalCount);
    }

    /// <summary>
    /// A cat counts as found when any CatCollection entry shares its catId. The total comes from
    /// GetCatCount, which drops null items and a hidden St Catrick, so both numbers cover the same
    /// set; 4 rewards with one null and one hidden give a total of 2.
    /// </summary>
    private void PopulateFindableRareCats()
    {
        var container = rareCatsContainer;

        var rewards = currentLocation.LocationItem.LocationKitties;

        int foundCount = 0;

        foreach (var item in rewards)
        {
            if (KittyManager.Instance.HideStCatrick && item.KittyItem != null && CheckStCatrickAvailability(item.KittyItem))
            {
                continue;
            }

            MapFindableCell cell = Instantiate(mapFindableCellPrefab, container);
            if (cell != null)
            {
                if (item.KittyItem == null)
                {
                    continue;
                }
                string catId = item.KittyItem.Attributes.catId;
                bool found = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == catId) != null;
                cell.Configure(ManagedSprite.GetParameterWrapper(item.KittyItem, true, SpriteManager.TransparentSprite), found);

                if (found)
                {
                    ++foundCount;
                }
            }
        }
        rareCatsTitle.text = FindableItemsTitle(Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/RareCats/Title"), foundCount, GetCatCount(rewards));
    }

    /// <summary>
    /// True means hide: the hide flag is on, the cat is St Catrick and the player does not own it
    /// yet, so it appears once owned.
    /// </summary>
    private bool CheckStCatrickAvailability(KittyItem kitty)
    {
        return KittyManager.Instance.HideStCatrick && kitty.Attributes.catId == PlayerKitties.Instance.StCatrickIdentifier 
            && !PlayerKitties.Instance.ContainsKittyId(PlayerKitties.Instance.StCatrickIdentifier);
    }

    /// <summary>
    /// Applies the same exclusions as PopulateFindableRareCats so the title's total matches the
    /// cells.
    /// </summary>
    private int GetCatCount(List<CatReward> rewards)
    {
        int count = 0;

        foreach (CatReward item in rewards)
        {
            KittyItem catItem = item.KittyItem;
            
            if (catItem == null)
            {
                continue;
            }

            if (CheckStCatrickAvailability(catItem))
            {
                continue;
            }

            count++;
        }

        return count;
    }

    /// <summary>
    /// One cell per KittyChestType enum value, each configured as found, and no title is updated.
    /// </summary>
    private void PopulateFindableChests()
    {
        MapFindableCell cell;
        var chestTypes = Enum.GetValues(typeof(KittyChestsManager.KittyChestType)).OfType<KittyChestsManager.KittyChestType>().ToArray();
        foreach (var chestType in chestTypes)
        {
            cell = Instantiate(mapFindableCellPrefab, chestsContainer);
            if (cell != null)
            {
                cell.Configure(ManagedSprite.GetParameterWrapper(chestType, false, SpriteManager.TransparentSprite), true);
            }
        }
    }

    /// <summary>
    /// Ownership comes from ItemManager, and the title total is the length of the reward list.
    /// </summary>
    private void PopulateFindableFurnitureItems()
    {
        var rewards = currentLocation.LocationItem.LocationFurniture;
        MapFindableCell cell;
        bool owned;
        int foundCount = 0;
        foreach (var item in rewards)
        {
            cell = Instantiate(mapFindableCellPrefab, furnitureContainer);
            if (cell != null)
            {
                if (item.ShopItem == null)
                {
                    continue;
                }
                owned = ItemManager.Instance.GetItemOwned(item.ShopItem);
                cell.Configure(ManagedSprite.GetParameterWrapper(item.ShopItem, true, SpriteManager.TransparentSprite), owned);
                if (owned)
                {
                    ++foundCount;
                }
            }
        }
        furnitureTitle.text = FindableItemsTitle(Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/Furniture/Title"), foundCount, rewards.Count);
    }

    /// <summary>
    /// A hat counts as found when HatManager reports it unlocked.
    /// </summary>
    private void PopulateFindableHatItems()
    {
        var rewards = currentLocation.LocationItem.LocationHats;
        MapFindableCell cell;
        bool owned;
        int foundCount = 0;
        foreach (var item in rewards)
        {
            cell = Instantiate(mapFindableCellPrefab, hatContainer);
            if (cell != null)
            {
                if (item.HatItem == null)
                {
                    continue;
                }
                owned = HatManager.Instance.IsHatUnlocked(item.HatItem);
                cell.Configure(ManagedSprite.GetParameterWrapper(item.HatItem, true, SpriteManager.TransparentSprite), owned);
                if (owned)
                {
                    ++foundCount;
                }
            }
        }
        hatTitle.text = FindableItemsTitle(Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/Hats/Title"), foundCount, rewards.Count);
    }

    /// <summary>
    /// Returns null when no icons were spawned; otherwise the icon for the lowest-index kitty that
    /// had not finished exploring.
    /// </summary>
    public MapKittyIcon GetFirstIcon()
    {
        if (kittyIcons == null || kittyIcons.Count == 0)
        {
            return null;
        }
        return kittyIcons[0];
    }
}
