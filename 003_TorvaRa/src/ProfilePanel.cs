/*
 * Shows one cat's profile: name, portrait, rarity label and badge, one bio cell per trait, level
 * progress and collection bonuses. It also offers to keep a visiting cat either in the house, paid
 * in coins through the room selector, or in the collection. ConfigureKitty caches the attributes
 * and sets button visibility and layering before Show, and OnShow fills the bio cells and the cost
 * text. OnHide removes a cat that is still visiting from the rooms and the collection. Both keep
 * paths clear isVisiting before Hide, so OnHide keeps the cat. LockClose and the Force methods
 * restrict the buttons, and ReturnToNormal restores them.
 */
using System;
using System.Collections.Generic;
using Facebook;
using Facebook.Unity;
using TorvaRa;
using TMPro;
using UnityEngine;

/// <summary>
/// Cat Profile to show Stats, and Bio.
/// </summary>
public class ProfilePanel : Panel
{
    #region Delegates

    public delegate void ProfilePanelOpenedDelegate();
    /// <summary>
    /// Invoked at the next OnShow and then cleared, so each delegate set through SetOpenDelegate
    /// fires at most once.
    /// </summary>
    private ProfilePanelOpenedDelegate openedDelegate;

    public delegate void AddedToCollectionDelegate(CustomKittyAttributes kitty);
    #endregion

    #region Unity inspector
    
    [SerializeField] private TextMeshProUGUI titleBack;
    [SerializeField] private TextMeshProUGUI titleFront;
    [SerializeField] private TextMeshProUGUI rarityLabel;
    [SerializeField] private ManagedImage catImage;
    [SerializeField] private ProfileCell profilePrefab;
    [SerializeField] private Transform profileScrollParent;
    [SerializeField] private KittyButton infoButton;
    [SerializeField] private ManagedImage profileBadge;
    [SerializeField] private KittyButton addToCollection;
    [SerializeField] private KittyButton addToHome;
    [SerializeField] private TextMeshProUGUI addToHomeText;
        
    #endregion
    #region Cache
        
    private List<ProfileCell> profileCells;
    private CustomKittyAttributes attributes;
    [SerializeField] private KittyButton closeButton;
    [SerializeField] private LevelProgress levelProgress;
    [SerializeField] private InventoryCatCollectionBonusView multipliersView;

    /// <summary>
    /// Static, so subscribers hear about cats kept through any ProfilePanel. It is raised on both
    /// the house path and the collection path.
    /// </summary>
    public static event AddedToCollectionDelegate onCatAddedToCollection;
    
    private TutorialHand tutorialHand;
    /// <summary>
    /// Set by UnlockCatVisitsOnHide and consumed by the next OnHide, which then clears
    /// LockCatVisits.
    /// </summary>
    private bool unlockVisitsOnClose;
    /// <summary>
    /// Recomputed on every OnShow. The same value is shown on the button, checked for affordability
    /// and spent on the house path.
    /// </summary>
    private int placeCatCost;
    /// <summary>
    /// While true, OnShow leaves addToHome's interactable state alone and keeping a cat does not
    /// open the collection panel. LockClose sets it and ReturnToNormal clears it.
    /// </summary>
    private bool _locked;

    #endregion

    #region Data

    private void FillItems()
    {
        if (profileCells == null)
        {
            profileCells = new List<ProfileCell>();
        }
            
        // Adds one cell per CatTraits value. Each title comes from a translation key with the
        // trait name inserted, and each text from GetBioDetails for the cached cat. Nothing is
        // cleared here, so OnHide's ClearItems keeps repeated shows from stacking cells.
        foreach (PlayerKitties.CatTraits trait in System.Enum.GetValues(typeof(PlayerKitties.CatTraits)))
        {
            //Spawn cell and configure
            var cell = Instantiate(profilePrefab, profileScrollParent);
            if (cell != null)
            {
                cell.Configure(Translation.Get("Cats/Trait/{0}/Title", trait.ToString()),
                    PlayerKitties.Instance.GetBioDetails(attributes, trait));
                profileCells.Add(cell);
            }
        }
    }

    private void ClearItems()
    {
        // Destroy takes effect at the end of the frame, so destroyed children stay under the
        // parent until then.
        foreach (Transform t in profileScrollParent)
        {
            if (t != null)
            {
                Destroy(t.gameObject);
            }
        }

        if (profileCells != null)
        {
            profileCells.Clear();
        }
    }

    #endregion

    #region Events

    public void ConfigureKitty(CustomKittyAttributes attributes, bool showAsModal = false)
    {
        // Stored before the null check, so a null argument also drops the previous cat and returns
        // without showing.
        this.attributes = attributes;

        if(attributes == null)
            return;

        titleBack.text = titleFront.text = attributes.Name;
        SpriteCleanUp();
        catImage.SetSprite(ManagedSprite.GetParameterWrapper(attributes, false, SpriteManager.TransparentSprite));
        // Order matters: ShowButtonsAndRarityUI sets visibility from ownership, and RarityCheck
        // then overrides it by rarity.
        ShowButtonsAndRarityUI();
        RarityCheck(attributes.rarity);

        // For modal display, an index of childCount moves the panel to last sibling, drawn above
        // the others. Otherwise it goes one below DialoguePanel's index, so the dialogue draws
        // over it; a dialogue at index 6 puts this panel at 5.
        if(showAsModal)
            transform.SetSiblingIndex(transform.parent.childCount);
        else
            transform.SetSiblingIndex(Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().transform.GetSiblingIndex()-1);

        panelShowType = showAsModal ? Panel.PanelShowType.Modal : Panel.PanelShowType.FullScreen;
        
        // Modal display hides the info button, but only when the checks above left it visible.
        if(infoButton.gameObject.activeInHierarchy)
            infoButton.gameObject.SetActive(!showAsModal);
        
        Show();
    }

    private void SpriteCleanUp()
    {
        catImage.SetSpriteAsTransparent();
    }

    private void ShowButtonsAndRarityUI()
    {
        if(attributes == null)
            return;
        // Only unowned cats can go home; the collection button also needs the cat to be unplaced.
        addToHome.gameObject.SetActive(attributes.owned==false);

        addToCollection.gameObject.SetActive(attributes.owned==false && attributes.placed==false);

        infoButton.gameObject.SetActive(attributes.rarity != KittyController.Rarity.Hero);

        rarityLabel.text = attributes.GetRarityString();

        profileBadge.SetSprite(ManagedSprite.GetParameterWrapper(attributes.rarity, null));
    }

    private void RarityCheck(KittyController.Rarity rarity)
    {
        // Any non-Common cat loses all three buttons. A cat that IsAdventuresKitty reports true
        // for then gets the info button back.
        if(rarity != KittyController.Rarity.Common)
        {
            MKLog.Log("DISABLING THE BUTTONS!", "green");

            infoButton.gameObject.SetActive(false);
            addToCollection.gameObject.SetActive(false);
            addToHome.gameObject.SetActive(false);
        }

        if(attributes != null && KittyManager.Instance.IsAdventuresKitty(attributes.catId))
        {
            infoButton.gameObject.SetActive(true);
        }
    }

    public void OnInfoSelected()
    {
        NamePanel namePanel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
        if (namePanel != null)
        {
            namePanel.Configure(attributes);
            // A rename updates both title layers.
            namePanel.SetConfirmDelegate((name) => {
                titleBack.text = titleFront.text = name;
            });
        }
    }

    private void RemoveFromHome(bool returnToPan = true)
    {
        if(attributes == null)
            return;
        
        var target = HouseController.Instance.FindCatInRooms(attributes.catId);
        if(target != null)
        {
            var kitty = target.GetComponent<KittyController>();
            if(kitty != null)
            {
                // Only cats flagged as visiting are taken out of the rooms; other cats stay in
                // place.
                if(kitty.Attributes.isVisiting)
                {
                    HouseController.Instance.RemoveCat(kitty);
                    attributes.placed = false;
                    PlayerKitties.Instance.SaveCats(false);
                }
            }
        }

        // OnHide passes false so that closing does not move the camera.
        if(returnToPan)
            MasterCamera.Instance.ReturnToPan(false);
    }

    public void OnAddToHome()
    {
        KillHand();
        MKLog.Log("On Add To Home");
        if(attributes == null)
            return;
        
        // Takes out any visiting copy first, so the room selector starts with the cat out of the
        // rooms.
        RemoveFromHome();

        var roomSelector = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        if (roomSelector == null)
        {
            return;
        }
        roomSelector.Configure(false, false);
        roomSelector.ConfigureWithCollection(attributes);
        
        // Runs when the room selector confirms. It reads the cached attributes at that moment.
        void Success(RoomManager manager)
        {
            KittySpawner.Instance.LiftVisitingKittyUILocks(attributes, true);

            // Already owned: the locks are lifted and nothing is spent.
            if (PlayerKitties.Instance.IsOwned(attributes))
            {
                return;
            }
            
            // The room check comes before the spend, so coins are taken only when a room is free.
            if (!manager.HasAvailableRoom)
            {
                MKLog.Log("No Room!", "red");
                return;
            }
            
            // A failed spend takes nothing, so there is nothing to give back.
            if (!BetterSingleton<PlayerCurrency>.Instance.SpendCoins(placeCatCost,
                PlayerCurrency.SpendTypes.PlaceCat, string.Empty, string.Empty))
            {
                MKLog.Log("cant afford.", "red");
                MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
                return;
            }
            
            var newProperties = new Dictionary<string, object>();
            newProperties.Add("keep_mode", "home");
            MKAnalytics.ReportKittyEvent("cat_keep_accepted", newProperties);
            
            // Flags change and are saved before Hide. With isVisiting false, OnHide keeps the cat
            // instead of removing it from the collection.
            attributes.owned = true;
            attributes.placed = true;
            attributes.isVisiting = false;
            PlayerKitties.Instance.SaveCats(false);
            
            KittySpawner.Instance.LiftVisitingKittyUILocks(attributes, true);
            
            BetterSingleton<KittyQuestManager>.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddVisitingCatToHouse);
            var namePanel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
            if(namePanel != null)
            {
                namePanel.Configure(attributes);
            }
            var newKitty = HouseController.Instance.LoadKitty(attributes, manager);
            if(newKitty != null) {
                // The coroutine runs on the camera rather than on this panel, which hides at the
                // end of Success.
                MasterCamera.Instance.StartCoroutine(SetCamNode(newKitty));
                newKitty.GetComponent<KittyController>().ForceNonSleepingIdle();
            }

            MeetCatQuestFactory.MeetCatQuest.NewCatMet(attributes);
            if (onCatAddedToCollection != null)
            {
                onCatAddedToCollection(attributes);
            }
            
            Hide();
        }

        roomSelector.SetConfirmDelegate(Success, null);
        // Choosing the collection from the room selector takes the same path as the collection
        // button.
        roomSelector.SetCollectionDelegate(() =>
        {
            OnAddToCollection();
        });
    }
    
    private System.Collections.IEnumerator SetCamNode(GameObject newKitty)
    {
        // Waits until the end of the frame before the camera focuses on the newly loaded kitty.
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>());
    }

    public void OnAddToCollection()
    {
        if(attributes == null)
            return;

         // Uses the default, so the camera returns to pan.
         RemoveFromHome();

        // Same flags as the house path except placed is false. Clearing isVisiting keeps OnHide
        // from removing the cat again.
        attributes.owned = true;
        attributes.placed = false;
        attributes.isVisiting = false;
        PlayerKitties.Instance.SaveCats(false);
        
        KillHand();

        if(!_locked)
        {
            var panel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
            if(panel != null)
            {
                panel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection);
            }
        }

        var newProperties = new Dictionary<string, object>();
        newProperties.Add("keep_mode", "collection");
        MKAnalytics.ReportKittyEvent("cat_keep_accepted", newProperties);
        
        MKLog.Log("Added cat to collection");
        
        if (onCatAddedToCollection != null)
        {
            onCatAddedToCollection(attributes);
        }
        MeetCatQuestFactory.MeetCatQuest.NewCatMet(attributes);
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddVisitingCatToCollection);
        Hide();
    }

    private string PlaceCatCostString(int cost)
    {
        // A TextMesh Pro inline sprite tag followed by the cost with group separators; 12500 shows
        // as 12,500 under an English culture.
        return $"<sprite name=\"Coin\">{cost:n0}";
    }

    protected override void OnShow()
    {
        base.OnShow();
        placeCatCost = Utils.Currency.AddCatToHouseCost();
        addToHomeText.text = PlaceCatCostString(placeCatCost);
        FillItems();
        if(!_locked)
        {
            // Affordability controls the button only when the panel is unlocked; when locked, the
            // state set by LockClose or a Force method stays.
            addToHome.Interactable = BetterSingleton<PlayerCurrency>.Instance.CanSpendCoins(placeCatCost);   
        }
        if(openedDelegate != null)
        {
            openedDelegate();
            openedDelegate = null;
        }


        // Passed by ref, so the call can replace the cached attributes.
        levelProgress.Configure(ref attributes);

        if(multipliersView != null)
        { 
            multipliersView.LoadBonuses(attributes, false);
        }
    }

    private void Update()
    {
    }

    protected override void OnHide()
    {
        ClearItems();
        KillHand();
        // A null cat skips all of the cleanup below.
        if(attributes == null)
        {
            return;
        }

        // False keeps the camera where it is while closing.
        RemoveFromHome(false);
        
        // A cat still marked visiting was not kept. It is taken out of the rooms if found and
        // removed from the collection.
        if(attributes.isVisiting)
        {
            var target = HouseController.Instance.FindCatInRooms(attributes.catId);
            if(target != null)
            {
                var kitty = target.GetComponent<KittyController>();
                if(kitty != null)
                {
                    HouseController.Instance.RemoveCat(kitty);
                }
                attributes.placed = false;
                PlayerKitties.Instance.SaveCats(false);
            }
            PlayerKitties.Instance.RemoveCatFromCollection(attributes);
        }

        // Releases the visiting-kitty UI locks with false, whereas the house path passes true.
        KittySpawner.Instance.LiftVisitingKittyUILocks(attributes, false);

        if(unlockVisitsOnClose)
        {
            unlockVisitsOnClose = false;
            LockdownManager.Instance.LockCatVisits = false;
        }
        
        SpriteCleanUp();
        base.OnHide();
    }

    public void LockClose()
    {
        _locked = true;
        // Disables close and both keep buttons, so the player can neither dismiss the panel nor
        // keep the cat until ReturnToNormal.
        closeButton.Interactable = false;
        addToCollection.Interactable = false;
        addToHome.Interactable = false;
    }

    public override void OnBackPressed()
    {
        // Back closes only when the close button is usable, so LockClose and the Force methods
        // also block back.
        if (closeButton != null && closeButton.Interactable)
        {
            ClosePressed();
        }
    }

    public void LockKittyInfo(bool unlock)
    {
        infoButton.Interactable = unlock;
    }

    public void ForceAddToCollection()
    {
        addToCollection.Interactable = true;

        KillHand();
        // KillHand first leaves a single hand on screen; it appears after 0.3 seconds and repeats
        // every 1.5 seconds.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(addToCollection.transform as RectTransform, delay: 0.3f);
        tutorialHand.LoopDelay = 1.5f;

        addToCollection.Pulsing = true;
        closeButton.Interactable = false;
        addToHome.Interactable = false;
    }

    public void ForceAddToHouse()
    {
        addToHome.Interactable = true;

        KillHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(addToHome.transform as RectTransform, delay: 0.3f);
        tutorialHand.LoopDelay = 1.5f;

        addToHome.Pulsing = true;
        closeButton.Interactable = false;
        addToCollection.Interactable = false;
    }

    public void ReturnToNormal()
    {
        _locked = false;
        closeButton.Interactable = true;
        addToCollection.Interactable = true;
        addToHome.Interactable = true;
        addToCollection.Interactable = true;
        addToHome.Pulsing = false;
        addToCollection.Pulsing = false;
    }

    public void SetOpenDelegate(ProfilePanelOpenedDelegate openedDelegate)
    {
        this.openedDelegate = openedDelegate;
    }

    #endregion

    #region UI Callbacks

    public void ClosePressed()
    {
        // A placed cat counts as kept, so closing just opens the collection and records the
        // meeting. Otherwise closing falls through to adding the cat to the collection.
        if(PlayerKitties.Instance.IsPlaced(attributes))
        {
            KillHand();
            if(!_locked)
            {
                var panel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
                if(panel != null)
                { 
                    panel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection);
                }
            }
            MeetCatQuestFactory.MeetCatQuest.NewCatMet(attributes);
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddVisitingCatToCollection);
            Hide();
        }
        else
        {
            OnAddToCollection();
        }
    }

    #endregion

    private void KillHand()
    {
        if(tutorialHand != null)
        {
            // Cleared after cleanup, so later calls do nothing.
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    public void UnlockCatVisitsOnHide()
    {
        unlockVisitsOnClose = true;
    }

}
