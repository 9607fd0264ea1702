/*
 * Shows the popup for a newly found cat, furniture item or hat and lets the player add it to the
 * house or the collection. A Configure method fills the labels and often records ownership at
 * once. OnShow applies forced-button or hat-tutorial modes. The button handlers go through
 * AddToHouse or AddToCollection, which branch on whichever of kitty, kittyItem, shopFurnitureItem
 * or shopHatItem is set. Cats are placed through the room selector and furniture through the
 * exploration panel. Update spins the rays and polls for the cat sprite, and handlers set
 * canDestroy before Hide so OnHide destroys the object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;
using System;
using System.Collections;
using TMPro;

public class UnlockSpecialPanel : Panel
{
    /// <summary>
    /// Signature of the static onCatAddedToCollection event, which receives the attributes of the
    /// cat that was just saved or added.
    /// </summary>
    public delegate void AddedToCollectionDelegate( CustomKittyAttributes kitty );
    /// <summary>
    /// Callback supplied by the lucky-spin configure methods; each lucky-spin completion path
    /// invokes it and then clears it, so it fires at most once per path.
    /// </summary>
    private LuckySpinDelegate luckySpinDelegate;
    public delegate void HatFoundDelegate();
    /// <summary>
    /// Stored by SetHatFoundDelegate and cleared in OnHide.
    /// </summary>
    private HatFoundDelegate hatFoundDelegate;

    /// <summary>
    /// Raised after the cat is saved by the common and special cat paths of AddToHouse and
    /// AddToCollection, and by the common lucky-spin house path. It is static, so subscribers hear
    /// every instance of this panel.
    /// </summary>
    public static event AddedToCollectionDelegate onCatAddedToCollection;

    [Header( "Rarity / Badge")]
    [SerializeField] private ManagedImage rarityBadge = null;
    /// <summary>
    /// SetRarityBadge does nothing if either this or rarityBadge is unassigned, and hides this
    /// container for shop items and hats.
    /// </summary>
    [SerializeField] private Image badgeContainer = null;

    [Header( "Item Data")]
    [SerializeField] private TextMeshProUGUI itemName = null;
    /// <summary>
    /// For cats this starts out transparent and inactive, and Update fills it in once the generated
    /// sprite is available.
    /// </summary>
    [SerializeField] private ManagedImage itemImage = null;
    [SerializeField] private TextMeshProUGUI rarityUnlocked = null;
    /// <summary>
    /// Headline text: purchases use the IAP variant of its translation key, and quest furniture
    /// rewards leave it empty.
    /// </summary>
    [SerializeField] private TextMeshProUGUI unlocked = null;

    [Header( "Effects" )]
    [SerializeField] private Image lightRays = null;
    [SerializeField] private ParticleSystem particles = null;

    [Header( "Add Buttons")]
    [SerializeField] private KittyButton addToHouseButton = null;
    /// <summary>
    /// Shows the coin cost for cats, and a translated label for furniture and hats.
    /// </summary>
    [SerializeField] private TextMeshProUGUI addToHouseCost = null;
    [SerializeField] private KittyButton addToCollectionButton = null;
    /// <summary>
    /// Shown for shop items and hats, hidden for cats.
    /// </summary>
    [SerializeField] private KittyButton addItemButton = null;


    /// <summary>
    /// Set only for special cats, by the KittyItem overload of ConfigureKitty; together with
    /// foundRareCat it selects the special-cat branches.
    /// </summary>
    private KittyItem kittyItem;
    private ShopFurnitureItem shopFurnitureItem;
    private ShopHatItem shopHatItem;

    /// <summary>
    /// Attributes of the cat on show: kittyItem.Attributes for special cats, or the attributes
    /// passed in for common cats.
    /// </summary>
    private CustomKittyAttributes kitty;

    private TutorialHand tutorialHand = null;
    /// <summary>
    /// foundRareCat separates special (KittyItem) cats from common ones. canDestroy makes OnHide
    /// destroy the object. needCatImage keeps Update polling for the sprite. The two force flags
    /// are applied in OnShow. isLuckySpin routes to the lucky-spin paths. hatFtuMode shows the hat
    /// tutorial dialogue.
    /// </summary>
    private bool foundRareCat = false,
        canDestroy = false,
        needCatImage = false,
        forceAddToHouse = false,
        forceAddToCollection = false,
        isLuckySpin = false,
        hatFtuMode = false;
    /// <summary>
    /// Dialogue text that OnShow shows when hatFtuMode is set.
    /// </summary>
    private string hatFtuText = "";

    public UnlockSpecialPanel()
    {
    }

    /// <summary>
    /// Adventure cats are cloned and renamed by ConfigureAdventuresKitty instead. Other special
    /// cats are added to the collection here, except the cat matching SirHerbertSherbetIdentifier,
    /// which instead forces the add-to-house choice. The cat image is saved before ShowCatDetails
    /// so that Update can later pick up the sprite.
    /// </summary>
    public void ConfigureKitty( KittyItem kittyItem, bool canPlace, bool isIap = false, bool forceAddToCollection = false )
    {
        if( kittyItem.KittyType == KittyItem.KittyEventType.KittyAdventures )
        {
            ConfigureAdventuresKitty( kittyItem );
            return;
        }

        this.kittyItem = kittyItem;
        this.kitty = kittyItem.Attributes;

        // This cat is not added here; forceAddToHouse below makes the player place it instead.
        if( kittyItem.Attributes.catId != PlayerKitties.Instance.SirHerbertSherbetIdentifier )
        {
            PlayerKitties.Instance.AddKittyToCollection( kittyItem );
        }

        this.foundRareCat = true;
        // Appends "IAP" to the key for purchases, giving the key ending in UnlockTextIAP.
        unlocked.text = Translation.Get( "Panels/UnlockSpecialPanel/UnlockText" + ( isIap ? "IAP" : string.Empty ) );

        KittyGenerator.Instance.SaveCatImage( this.kittyItem.Attributes );
        ShowCatDetails( kittyItem.Attributes );

        if( kittyItem.Attributes.catId == PlayerKitties.Instance.SirHerbertSherbetIdentifier )
        {
            forceAddToHouse = true;
        }

        this.forceAddToCollection = forceAddToCollection;
    }

    /// <summary>
    /// Works on an instantiated copy of kittyItem rather than on the passed object, and gives the
    /// copy a numbered id, a random gender, a themed name and a bio. The cat is not added to the
    /// collection here; the house and collection handlers do that. Returns without changes if
    /// kittyItem is null or no adventures manager exists.
    /// </summary>
    private void ConfigureAdventuresKitty( KittyItem kittyItem )
    {
        if( kittyItem == null )
        {
            return;
        }

        if( KittyAdventuresManager.Instance == null )
        {
            MKLog.LogError( "Unable to configure kittyItem as KittyAdventuresManager not available" );
            return;
        }

        this.kittyItem = GameObject.Instantiate( kittyItem );
        this.kitty = this.kittyItem.Attributes;

        var templateCatName = this.kitty.catId;
        // Appends the running count as four zero-padded digits: a template id KADinoX with count 7
        // becomes KADinoX0007, and counts of 10000 or more give five digits. The count is then
        // incremented so the next cat gets a different id.
        this.kitty.catId = string.Format( this.kitty.catId + KittyAdventuresManager.Instance.CurrentKittyCount.ToString( "D4" ) );
        KittyAdventuresManager.Instance.CurrentKittyCount++;

        // Picks one value uniformly at random from all values of the Gender enum.
        var values = Enum.GetValues( typeof( KittyController.Gender ) );
        this.kitty.gender = (KittyController.Gender)values.GetValue( new System.Random().Next( values.Length ) );

        NamesManager namesManager = DataController.Instance.NamesManager;
        // The name generator is chosen by id prefix; an id that matches none of the four prefixes
        // keeps its existing name.
        if( this.kitty.catId.StartsWith( "KADino" ) )
        {
            this.kitty.GeneratedOrUserDefinedName = namesManager.GenerateDinosaurCatName();
        }
        else if( this.kitty.catId.StartsWith( "KAShark" ) )
        {
            this.kitty.GeneratedOrUserDefinedName = namesManager.GenerateSharkCatName();
        }
        else if( this.kitty.catId.StartsWith( "KAPosh" ) )
        {
            this.kitty.GeneratedOrUserDefinedName = namesManager.GeneratePoshCatName();
        }
        else if( this.kitty.catId.StartsWith( "KADonut" ) )
        {
            this.kitty.GeneratedOrUserDefinedName = namesManager.GenerateDonutCatName();
        }
        this.kitty.SetBio( DataController.Instance.CatBioManager.GenerateBio() );

        this.foundRareCat = true;
        unlocked.text = Translation.Get( "Panels/UnlockSpecialPanel/UnlockText" );

        // Saves the image under the new id, using the template id as the source.
        KittyGenerator.Instance.SaveAdventureCatImage( templateCatName, this.kitty.catId );
        ShowCatDetails( this.kittyItem.Attributes );
    }

    /// <summary>
    /// Common-cat overload: the cat is not recorded as owned here, because AddToHouse or
    /// AddToCollection does that later.
    /// </summary>
    public void ConfigureKitty( CustomKittyAttributes kitty, bool canPlace, bool forceAddToHouse = false, bool forceAddToCollection = false )
    {
        this.kitty = kitty;
        this.foundRareCat = false;
        unlocked.text = Translation.Get( "Panels/UnlockSpecialPanel/UnlockText" );

        ShowCatDetails( this.kitty );

        this.forceAddToHouse = forceAddToHouse;
        this.forceAddToCollection = forceAddToCollection;
    }

    /// <summary>
    /// Marks the furniture item owned immediately, so the item is kept however the panel is later
    /// closed. SelectedItem is set only for purchases and cleared otherwise; the add handlers
    /// introduce it with the event cat only when it is set.
    /// </summary>
    public void ConfigureShopItem( ShopItem shopFurnitureItem, bool canPlace = true, bool daily = false, bool questReward = false, bool isIap = false, bool forceAddToCollection = false )
    {
        this.shopFurnitureItem = (ShopFurnitureItem)shopFurnitureItem;
        this.forceAddToCollection = forceAddToCollection;

        ItemManager.Instance.SelectedItem = isIap ? shopFurnitureItem : null;
        if( isIap )
        {
            unlocked.text = Translation.Get( "Panels/UnlockSpecialPanel/UnlockTextIAP" );
        }
        else
        {
            unlocked.text = questReward ? string.Empty : Translation.Get( "Panels/UnlockSpecialPanel/UnlockText" );
        }

        ShowShopItemDetails( shopFurnitureItem );
        // Runs after ShowShopItemDetails so that the quest label replaces the category text that
        // method wrote.
        if( questReward )
        {
            this.rarityUnlocked.text = Translation.Get( "Panels/UnlockSpecialPanel/RarityUnlockText/Quest" );
        }

        if( daily )
        {
            shopFurnitureItem.DailyRewardUnlocked();
        }

        ItemManager.Instance.SetItemOwned( this.shopFurnitureItem );
    }

    public void SetHatFoundDelegate( HatFoundDelegate hatFoundDelegate = null )
    {
        this.hatFoundDelegate = hatFoundDelegate;
    }

    /// <summary>
    /// Hat tutorial mode disables add to house and leaves the add-item button. Quest and
    /// special-event hats are marked unlocked here, and the owned count of every configured hat is
    /// increased whichever button is pressed later.
    /// </summary>
    public void ConfigureHatItem( ShopHatItem shopHatItem, bool hatFtuMode = false, string hatFtuText = "" )
    {
        this.shopHatItem = shopHatItem;
        this.hatFtuMode = hatFtuMode;
        this.hatFtuText = hatFtuText;
        this.addToHouseButton.Interactable = true;

        if( hatFtuMode )
        {
            this.addToHouseButton.Interactable = false;
        }

        unlocked.text = Translation.Get( "Panels/UnlockSpecialPanel/UnlockText" );

        ShowHatItemDetails( shopHatItem );

        if( this.shopHatItem.QuestReward || this.shopHatItem.IsSpecialEventItem )
        {
            HatManager.Instance.SetHatUnlocked( shopHatItem );
        }

        HatManager.Instance.IncreaseHatOwned( shopHatItem );
    }

    /// <summary>
    /// Sets the lucky-spin state before the common-cat configure, so the later button handlers take
    /// the lucky-spin paths, which place the cat without charging coins.
    /// </summary>
    public void ConfigureKittyForLuckySpin( CustomKittyAttributes kitty, bool canPlace, LuckySpinDelegate luckySpinDelegate = null )
    {
        this.luckySpinDelegate = luckySpinDelegate;
        this.isLuckySpin = true;
        this.ConfigureKitty( kitty, canPlace );
    }

    /// <summary>
    /// Sets the lucky-spin state, then configures the item as ConfigureShopItem does with its
    /// remaining defaults, which marks it owned.
    /// </summary>
    public void ConfigureShopItemForLuckSpin( ShopItem shopItem, bool canPlace, LuckySpinDelegate luckySpinDelegate = null )
    {
        this.luckySpinDelegate = luckySpinDelegate;
        this.isLuckySpin = true;
        this.ConfigureShopItem( shopItem, canPlace );
    }

    void Update()
    {
        if( lightRays != null )
        {
            // Turns 50 degrees per second clockwise using unscaled time, so it keeps spinning
            // while the game is paused; a full turn takes 7.2 seconds.
            lightRays.transform.Rotate( 0.0f, 0.0f, -50.0f * Time.unscaledDeltaTime );
        }

        if( needCatImage )
        {
            if( kitty != null || kittyItem != null )
            {
                // Reassigns the sprite every frame until a real one arrives, preferring the
                // KittyItem source for special cats.
                if( kittyItem != null )
                {
                    itemImage.SetSprite( ManagedSprite.GetParameterWrapper( kittyItem ) );
                }
                else if( kitty != null )
                {
                    itemImage.SetSprite( ManagedSprite.GetParameterWrapper( kitty ) );
                }

                // Once the sprite is neither missing nor the transparent placeholder, the image is
                // shown and polling stops.
                if( !IsWaitingForKittySprite() )
                {
                    itemImage.gameObject.SetActive( true );
                    needCatImage = false;
                }
            }
        }
    }
    /// <summary>
    /// True while a cat sprite is still pending: the image exists, polling is on, and the sprite is
    /// null, the given fallback, or the transparent placeholder. With no argument, the fallback
    /// test only matches a null sprite.
    /// </summary>
    private bool IsWaitingForKittySprite( Sprite fallbackSprite = null )
    {
        return itemImage != null && needCatImage && ( itemImage.sprite == null ||
                   itemImage.sprite == fallbackSprite || itemImage.sprite == SpriteManager.TransparentSprite );
    }

    /// <summary>
    /// Force flags set by the configure methods or by ForceAddToHouseNextShow take effect here, so
    /// they must be set before the panel is shown.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();

        if( this.forceAddToHouse )
        {
            this.ForceAddToHouse();
        }

        if( this.forceAddToCollection )
        {
            this.ForceAddToCollection();
        }

        if( this.hatFtuMode )
        {
            DialoguePanel panel = PanelManager.Instance.GetPanel<DialoguePanel>();
            DialoguePanel.DialogueCharacters character = DialoguePanel.DialogueCharacters.Noodle;
            DialogueComponent comp = new DialogueComponent()
            {
                expression = DialoguePanel.Expressions.Neutral,
                text = this.hatFtuText
            };

            panel.ShowDialogue( character, comp, () => { }, true );
            // Puts this panel directly below the dialogue panel in sibling order; in Unity UI
            // later siblings draw on top, so the dialogue stays visible above the popup.
            this.transform.SetSiblingIndex( PanelManager.Instance.GetPanel<DialoguePanel>().transform.GetSiblingIndex() - 1 );
        }
    }

    /// <summary>
    /// Resets the per-show button state and forceAddToHouse, so a forced choice applies to one
    /// showing only.
    /// </summary>
    protected override void OnHide()
    {
        base.OnHide();

        this.forceAddToHouse = false;
        this.addToCollectionButton.Interactable = true;
        this.addToCollectionButton.Pulsing = false;
        this.addToHouseButton.Pulsing = false;
        this.hatFoundDelegate = null;

        // Calls the house controller's found callback each time this panel hides.
        if( HouseController.Instance.foundDelegate != null )
        {
            HouseController.Instance.foundDelegate();
        }

        // Destroy takes effect at the end of the frame, so the cleanup below still runs.
        if( this.canDestroy )
        {
            Destroy( this.gameObject );
        }

        if( this.tutorialHand != null )
        {
            PawManager.Instance.CleanupHand( this.tutorialHand );
            this.tutorialHand = null;
        }
        
        // Closing the popup also exits the daily rewards state when that state is active.
        if( HouseController.Instance.StateMachine.IsState( typeof( DailyRewardsState ) ) )
        {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }
    }

    /// <summary>
    /// Resets the image to a transparent, hidden placeholder and sets needCatImage so that Update
    /// shows the generated sprite when it is ready. Shows both cat buttons and the coin cost of
    /// placing the cat.
    /// </summary>
    private void ShowCatDetails( CustomKittyAttributes kitty )
    {
        // Finding this cat advances the tutorial quest.
        if( kitty.catId == PlayerKitties.Instance.SirHerbertSherbetIdentifier )
        {
            FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress( FtuTriggerQuestFactory.FTUQuestTrigger.HerbertFound );
        }

        addToHouseButton.gameObject.SetActive( true );
        addToCollectionButton.gameObject.SetActive( true );
        addItemButton.gameObject.SetActive( false );

        // The label is the rarity followed by the translated word for cat.
        this.rarityUnlocked.text = string.Format( "{0} {1}", kitty.GetRarityString(), Translation.Get( "Panels/Common/Term/Cat" ) );
        SetRarityBadge( kitty );

        this.itemName.text = kitty.Name;
        this.itemImage.SetSpriteAsTransparent();
        this.itemImage.gameObject.SetActive( false );

        needCatImage = true;
        // The TextMeshPro sprite tag puts a coin icon before the cost, which is formatted with
        // group separators; for example, 1500 shows as 1,500 in an English culture.
        addToHouseCost.text = string.Format( "<sprite name=\"Coin\">{0}", GetPlaceCatCost().ToString( "n0" ) );
    }

    /// <summary>
    /// A null argument, as passed for shop items and hats, clears the sprite and hides the badge.
    /// </summary>
    private void SetRarityBadge( CustomKittyAttributes cka = null )
    {
        if( badgeContainer == null || rarityBadge == null )
        {
            return;
        }

        badgeContainer.gameObject.SetActive( true );

        if( cka != null )
        {
            rarityBadge.SetSprite( ManagedSprite.GetParameterWrapper( cka.rarity ) );
        }
        else
        {
            rarityBadge.SetSpriteAsTransparent();
            badgeContainer.gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// Shop items get their image at once, so no sprite polling is needed; the label uses the
    /// category's ToString, which is not translated.
    /// </summary>
    private void ShowShopItemDetails( ShopItem item )
    {
        this.addToHouseButton.gameObject.SetActive( true );
        this.addToCollectionButton.gameObject.SetActive( false );
        this.addItemButton.gameObject.SetActive( true );

        this.rarityUnlocked.text = string.Format( "{0} {1}", item.ItemCategory.ToString(), Translation.Get( "Panels/Common/Term/item" ) );
        SetRarityBadge();

        this.itemName.text = item.ItemName;
        this.itemImage.SetSprite( ManagedSprite.GetParameterWrapper( item ) );
        this.addToHouseCost.text = Translation.Get( "Panels/UnlockSpecialPanel/AddToCostText/Item" );

        MKAudioManager.Play( "furniture found", Utils.SoundLibraries.Sounds );
    }

    /// <summary>
    /// Same layout as ShowShopItemDetails, but with the hat cost label.
    /// </summary>
    private void ShowHatItemDetails( ShopItem item )
    {
        this.addToHouseButton.gameObject.SetActive( true );
        this.addToCollectionButton.gameObject.SetActive( false );
        this.addItemButton.gameObject.SetActive( true );

        this.rarityUnlocked.text = string.Format( "{0} {1}", item.ItemCategory.ToString(), Translation.Get( "Panels/Common/Term/item" ) );
        SetRarityBadge();

        this.itemName.text = item.ItemName;
        this.itemImage.SetSprite( ManagedSprite.GetParameterWrapper( item ) );
        this.addToHouseCost.text = Translation.Get( "Panels/UnlockSpecialPanel/AddToCostText/Hat" );

        MKAudioManager.Play( "furniture found", Utils.SoundLibraries.Sounds );
    }

    /// <summary>
    /// Waits for two end-of-frame points before and after switching to the room camera, then starts
    /// placement. The completion callback closes the map and hides this panel, flagged for
    /// destruction.
    /// </summary>
    private IEnumerator PlaceFurnitureItem( RoomManager room, ShopFurnitureItem item )
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        MasterCamera.Instance.EnterRoomCam( room, false );

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        ItemPlacement.Instance.SetCompletionDelegate( delegate ()
        {
            PanelManager.Instance.HidePanel( typeof( MapPanel ) );
            this.canDestroy = true;
            this.Hide();
        } );
        ItemPlacement.Instance.PlaceFurnitureItem( item );
    }

    /// <summary>
    /// In pan view with a room selector available, the player picks a room first and placement
    /// continues in PlaceFurnitureItem. Otherwise furniture, matched by exact type, is placed
    /// directly, and the map panel is hidden.
    /// </summary>
    private void PlaceItem( ShopItem item )
    {
        // Select Room
        if( MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan )
        {
            RoomSelectorPanel roomSelector = PanelManager.Instance.GetPanel<RoomSelectorPanel>();
            if( roomSelector != null )
            {
                roomSelector.Configure( true, forceAddToHouse );
                roomSelector.SetConfirmDelegate( ( RoomManager room ) =>
                {
                    MasterCamera.Instance.StartCoroutine( PlaceFurnitureItem( room, item as ShopFurnitureItem ) );
                } );

                return;
            }
        }

        if( item.GetType() == typeof( ShopFurnitureItem ) )
        {
            ItemPlacement.Instance.PlaceFurnitureItem( (ShopFurnitureItem)item );
            PanelManager.Instance.HidePanel( typeof( MapPanel ) );
            this.Hide();
        }

        MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
        mapPanel.Hide();
    }

    /// <summary>
    /// Gives the hat straight away with no room selection, then closes the map and this panel.
    /// </summary>
    private void UseHat( ShopHatItem hatItem )
    {
        HatManager.Instance.GiveHat( hatItem );
        PanelManager.Instance.HidePanel( typeof( MapPanel ) );
        this.Hide();
    }

    /// <summary>
    /// Has the event's cat introduce the selected item; categories other than Halloween and
    /// Christmas do nothing.
    /// </summary>
    private void IntroduceShopItem( SpecialEventManager.EventCategory category )
    {
        switch( category )
        {
            case SpecialEventManager.EventCategory.Halloween:
            {
                ItemManager.Instance.IntroduceShopItem( KittyManager.Instance.Nosfurratu, ItemManager.Instance.SelectedItem );
                break;
            }
            case SpecialEventManager.EventCategory.Christmas:
            {
                ItemManager.Instance.IntroduceShopItem( KittyManager.Instance.SantaPaws, ItemManager.Instance.SelectedItem );
                break;
            }
        }
    }

    /// <summary>
    /// Hides the panel first, then introduces the item only when a purchase set SelectedItem during
    /// an active special event.
    /// </summary>
    public void OnAddShopItem()
    {
        if( KittyAdventuresManager.Instance != null )
        {
            KittyAdventuresManager.Instance.IsHatRewardClaimed = true;
        }

        this.canDestroy = true;
        this.Hide();
        if( ItemManager.Instance.SelectedItem != null )
        {
            SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;
            if( currentEvent != null )
            {
                IntroduceShopItem( currentEvent.EventCategory );
            }
        }
    }

    public void OnAddToHouse()
    {
        AddToHouse();
    }

    /// <summary>
    /// Also passed to the room selector as its collection delegate, so choosing the collection
    /// there ends here too.
    /// </summary>
    public void OnAddToCollection()
    {
        AddToCollection();
        this.canDestroy = true;
        this.Hide();
    }

    /// <summary>
    /// Configures the room selector with the current cat, the confirm and cancel callbacks, and the
    /// collection shortcut. The map panel is hidden even when no selector is found.
    /// </summary>
    private void SelectRoom( RoomSelectorPanel.OnConfirmDelegate confirmDelegate, RoomSelectorPanel.OnCancelDelegate cancelDelegate = null )
    {
        RoomSelectorPanel roomSelector = PanelManager.Instance.GetPanel<RoomSelectorPanel>();
        if( roomSelector != null )
        {
            roomSelector.Configure( true, forceAddToHouse );
            roomSelector.ConfigureWithCollection( this.kitty );
            roomSelector.SetConfirmDelegate( confirmDelegate, cancelDelegate );
            roomSelector.SetCollectionDelegate( OnAddToCollection );
        }

        MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
        mapPanel.Hide();
    }

    /// <summary>
    /// Common cats come from the attributes overload, which clears foundRareCat.
    /// </summary>
    private bool IsCommonCat => !foundRareCat && kitty != null;

    private bool IsRareCat => foundRareCat && kittyItem != null;

    /// <summary>
    /// Lucky-spin placement: a common cat goes into the chosen room without a coin charge, and a
    /// full room falls back to the collection. The spin callback runs when the name panel is
    /// confirmed, or through the collection fallback. Furniture goes to the exploration panel, and
    /// the callback runs on completion. Any other case does nothing.
    /// </summary>
    private void AddLuckySpinItemToHouse()
    {
        if( IsCommonCat )
        {
            SelectRoom( ( RoomManager room ) =>
            {
                if( room.HasAvailableRoom )
                {
                    kitty.owned = true;
                    this.kitty.placed = true;
                    this.kitty.roomNumber = room.RoomNumber;

                    PlayerKitties.Instance.SaveCats();

                    if( onCatAddedToCollection != null )
                    {
                        MKLog.Log( "AddToCollection delegate", "yellow" );
                        onCatAddedToCollection( this.kitty );
                    }

                    GameObject catObj = KittyGenerator.Instance.LoadKitty( this.kitty );
                    HouseController.Instance.AddCat( catObj, room );
                    if( MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Placement )
                    {
                        MasterCamera.Instance.StartCoroutine( SetCamNode( catObj ) );
                    }

                    MeetCatQuestFactory.MeetCatQuest.NewCatMet( this.kitty );

                    NamePanel namePanel = PanelManager.Instance.GetPanel<NamePanel>();
                    if( namePanel != null )
                    {
                        namePanel.SetConfirmDelegate( ( string name ) =>
                         {
                             // Cleared after running so the callback fires at most once.
                             if( this.luckySpinDelegate != null )
                             {
                                 this.luckySpinDelegate();
                             }
                             this.luckySpinDelegate = null;
                         } );
                        namePanel.Configure( this.kitty );
                    }
                }
                else
                {
                    AddLuckySpinItemToCollection();
                }

                // Runs for both the placed outcome and the collection outcome.
                this.canDestroy = true;
                this.Hide();
            } );
        }
        else
        {
            if( this.shopFurnitureItem != null )
            {
                ExplorationFurniturePanel explorationPanel = PanelManager.Instance.GetPanel<ExplorationFurniturePanel>();
                explorationPanel.Show( this.shopFurnitureItem, () =>
                 {
                     if( this.luckySpinDelegate != null )
                     {
                         this.luckySpinDelegate();
                     }
                     this.luckySpinDelegate = null;
                     this.canDestroy = true;
                     this.Hide();
                 } );
            }
        }
    }

    /// <summary>
    /// Returns the camera to pan view, then branches in order: common cat, special cat, furniture,
    /// hat. The cat branches check coins before opening the room selector and charge them only on
    /// confirm, checking the balance again at that point.
    /// </summary>
    private void AddToHouse()
    {
        MasterCamera.Instance.ReturnToPan( false );

        if( !foundRareCat && kitty != null )
        {
            if( isLuckySpin )
            {
                AddLuckySpinItemToHouse();
                return;
            }

            // common cat
            if( !PlayerCurrency.Instance.CanSpendCoins( GetPlaceCatCost() ) )
            {
                Utils.Currency.OnCannotAfford( ShopItemCost.CostTypes.Coin, GetPlaceCatCost() );
                return;
            }

            SelectRoom( ( RoomManager room ) =>
            {
                // If the charge fails at confirm time, the cat goes to the collection instead.
                if( PlayerCurrency.Instance.SpendCoins( GetPlaceCatCost(), PlayerCurrency.SpendTypes.PlaceCat ) )
                {
                    if( room.HasAvailableRoom )
                    {
                        kitty.owned = true;
                        this.kitty.placed = true;
                        this.kitty.roomNumber = room.RoomNumber;

                        PlayerKitties.Instance.SaveCats();
                        if( onCatAddedToCollection != null )
                        {
                            MKLog.Log( "AddToCollection delegate", "yellow" );
                            onCatAddedToCollection( this.kitty );
                        }

                        GameObject catObj = KittyGenerator.Instance.LoadKitty( this.kitty );
                        HouseController.Instance.AddCat( catObj, room );
                        if( MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Placement )
                        {
                            MasterCamera.Instance.StartCoroutine( SetCamNode( catObj ) );
                        }

                        MeetCatQuestFactory.MeetCatQuest.NewCatMet( this.kitty );

                        // Only cats of Common rarity are offered the name panel here.
                        if( kitty.rarity == KittyController.Rarity.Common )
                        {
                            NamePanel namePanel = PanelManager.Instance.GetPanel<NamePanel>();
                            if( namePanel != null )
                            {
                                namePanel.Configure( this.kitty );
                            }
                        }
                    }
                    else
                    {
                        // With the cat limit reached, the message's callback calls AddToHouse
                        // again; this panel is still hidden and flagged for destruction below.
                        MessagePanel messagePanel = MessagePanel.ShowMessage( MessagePanel.MessageType.CatLimitReached );
                        messagePanel.SetMessageDelegate(() => 
                        {
                            AddToHouse();
                        });
                    }
                }
                else
                {
                    AddToCollection();
                }
                
                PanelManager.Instance.HidePanel( typeof( MapPanel ) );

                this.canDestroy = true;
                this.Hide();
            }, () =>
            {
                AddToCollection();
                PanelManager.Instance.HidePanel( typeof( MapPanel ) );
            } );
        }
        else if( kittyItem != null )
        {
            if( !PlayerCurrency.Instance.CanSpendCoins( GetPlaceCatCost() ) )
            {
                Utils.Currency.OnCannotAfford( ShopItemCost.CostTypes.Coin, GetPlaceCatCost() );
                return;
            }
            
            // special cat
            SelectRoom( ( RoomManager room ) =>
            {
                if( PlayerCurrency.Instance.SpendCoins( GetPlaceCatCost(), PlayerCurrency.SpendTypes.PlaceCat ) )
                {
                    if( room.HasAvailableRoom )
                    {
                        // Adds the special cat as placed in the chosen room, then spawns its rig
                        // there.
                        PlayerKitties.Instance.AddKittyToCollection( this.kittyItem, true, room.RoomNumber );
                        GameObject kittyObj = this.kittyItem.AddKittyRig( room );

                        MeetCatQuestFactory.MeetCatQuest.NewCatMet( this.kitty );
                        
                        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup( StoryMomentManager.MomentTriggers.AddSpecialCatToHouse );
                        if( kittyObj != null )
                        {
                            MasterCamera.Instance.StartCoroutine( SetCamNode( kittyObj ) );
                        }
                    }
                    else
                    {
                        MessagePanel messagePanel = MessagePanel.ShowMessage( MessagePanel.MessageType.CatLimitReached );
                        messagePanel.SetMessageDelegate( () => 
                        {
                            AddToHouse();
                        } );
                    }
                }
                else
                {
                    // A failed charge still adds the cat, unplaced.
                    PlayerKitties.Instance.AddKittyToCollection( this.kittyItem, false, string.Empty );
                }
                
                // Raised for every confirm outcome of this branch, including the cat-limit case.
                if( onCatAddedToCollection != null )
                {
                    MKLog.Log( "AddToCollection delegate", "yellow" );
                    onCatAddedToCollection( this.kitty );
                }
                PanelManager.Instance.HidePanel( typeof( MapPanel ) );

                this.canDestroy = true;
                this.Hide();
            }, () =>
            {
                PlayerKitties.Instance.AddKittyToCollection( this.kittyItem, false, string.Empty );
                PanelManager.Instance.HidePanel( typeof( MapPanel ) );
            } );
        }
        else if( this.shopFurnitureItem != null )
        {
            ExplorationFurniturePanel explorationPanel = PanelManager.Instance.GetPanel<ExplorationFurniturePanel>();
            // The callback runs when the exploration panel finishes; a purchased item is then
            // introduced by the Halloween or Christmas event cat, as IntroduceShopItem does.
            explorationPanel.Show( this.shopFurnitureItem, () =>
            {
                MKLog.Log( "Furniture Placement Complete." );
                if( ItemManager.Instance.SelectedItem != null )
                {
                    SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;
                    if( currentEvent != null )
                    {
                        if( currentEvent.EventCategory == SpecialEventManager.EventCategory.Halloween )
                        {
                            ItemManager.Instance.IntroduceShopItem( KittyManager.Instance.Nosfurratu, ItemManager.Instance.SelectedItem );
                        }
                        if( currentEvent.EventCategory == SpecialEventManager.EventCategory.Christmas )
                        {
                            ItemManager.Instance.IntroduceShopItem( KittyManager.Instance.SantaPaws, ItemManager.Instance.SelectedItem );
                        }
                    }
                }
                this.canDestroy = true;
                this.Hide();
            } );
        }
        else if( this.shopHatItem != null )
        {
            this.UseHat( this.shopHatItem );
        }
    }

    /// <summary>
    /// Waits for the end of the frame before pointing the camera at the KittyController among the
    /// cat's children.
    /// </summary>
    private IEnumerator SetCamNode( GameObject newKitty )
    {
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam( newKitty.GetComponentInChildren<KittyController>(), false, false );
    }

    /// <summary>
    /// A common lucky-spin cat is kept as owned but unplaced. The spin callback runs for any item
    /// type and is then cleared. onCatAddedToCollection is not raised on this path.
    /// </summary>
    private void AddLuckySpinItemToCollection()
    {
        if( IsCommonCat )
        {
            // keep putting in kittyAttributes and not kittyItem.attributes
            this.kitty.owned = true;
            this.kitty.placed = false;
            PlayerKitties.Instance.SaveCats();

            MeetCatQuestFactory.MeetCatQuest.NewCatMet( this.kitty );
        }

        if( this.luckySpinDelegate != null )
        {
            this.luckySpinDelegate();
        }
        this.luckySpinDelegate = null;
    }

    /// <summary>
    /// Non-spin path: a common cat is marked owned, unplaced and saved, while a special cat is
    /// added through PlayerKitties; both count as met and raise onCatAddedToCollection. Furniture
    /// and hats do nothing here, because their Configure methods already recorded ownership.
    /// </summary>
    private void AddToCollection()
    {
        if( isLuckySpin )
        {
            AddLuckySpinItemToCollection();
            return;
        }

        if( !foundRareCat && kitty != null )
        {
            // keep putting in kittyAttributes and not kittyItem.attributes
            this.kitty.owned = true;
            this.kitty.placed = false;
            PlayerKitties.Instance.SaveCats();

            MeetCatQuestFactory.MeetCatQuest.NewCatMet( this.kitty );
            if( onCatAddedToCollection != null )
            {
                MKLog.Log( "AddToCollection delegate", "yellow" );
                onCatAddedToCollection( this.kitty );
            }
        }
        else if( kittyItem != null )
        {
            PlayerKitties.Instance.AddKittyToCollection( this.kittyItem, false, string.Empty );
            MeetCatQuestFactory.MeetCatQuest.NewCatMet( this.kitty );

            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup( StoryMomentManager.MomentTriggers.AddVisitingCatToCollection );

            if( onCatAddedToCollection != null )
            {
                MKLog.Log( "AddToCollection delegate", "yellow" );
                onCatAddedToCollection( this.kitty );
            }
        }
    }

    /// <summary>
    /// The cost is read from Utils.Currency on each call, so the affordability check and the charge
    /// each read it separately.
    /// </summary>
    private int GetPlaceCatCost()
    {
        return Utils.Currency.AddCatToHouseCost();
    }

    /// <summary>
    /// Sets the flag that the next OnShow consumes, making add to house the only enabled button.
    /// </summary>
    public void ForceAddToHouseNextShow()
    {
        this.forceAddToHouse = true;
    }

    /// <summary>
    /// Leaves add to house as the only enabled button, pulses it, and loops a tutorial hand on it
    /// with a 1.5 loop delay; OnHide cleans up the hand.
    /// </summary>
    private void ForceAddToHouse()
    {
        this.addItemButton.Interactable = false;
        this.addToCollectionButton.Interactable = false;

        this.addToHouseButton.Interactable = true;
        this.addToHouseButton.Pulsing = true;

        this.tutorialHand = PawManager.Instance.PlayTapHandOnUI( (RectTransform)this.addToHouseButton.transform );
        this.tutorialHand.LoopDelay = 1.5f;
    }

    /// <summary>
    /// Disables add to house and enables the add-item and collection buttons.
    /// </summary>
    private void ForceAddToCollection()
    {
        this.addItemButton.Interactable = true;
        this.addToCollectionButton.Interactable = true;
        this.addToHouseButton.Interactable = false;
    }

    /// <summary>
    /// The back button is ignored, so pressing back does not dismiss the popup.
    /// </summary>
    public override void OnBackPressed()
    {
        // Ignore
    }

    /// <summary>
    /// Callback type for lucky-spin completion, run after the spun item is placed or kept.
    /// </summary>
    public delegate void LuckySpinDelegate();
}
