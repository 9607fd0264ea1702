/*
 * Runs the reveal-and-adopt screen for a newly gained cat. ShowWithKitty stores the cat, its
 * source and which add buttons are allowed, then Show leads to OnShow. OnShow switches the house
 * into AdoptionState, sets the cat up in the new-cat room and renders that room's camera into a
 * temporary texture shown on roomImage. OnReveal opens the curtains, names the cat and swaps the
 * reveal button for the adopt button. OnAdopt then places the cat in a house room for coins, opens
 * the coin shop, or only marks the cat owned in the collection. OnHide undoes the room, camera,
 * texture, buttons, curtains and state, and clears the one-shot overrides.
 */
using System.Collections;
using TorvaRa;
using DG.Tweening;
using Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa.Managers;
using System.Linq;
using Hints;

/// <summary>
/// Holds a curtain's resting local x and its rect width, captured in ConfigureCurtain so
/// PlayCurtainAnimation can work out how far to slide it.
/// </summary>
public struct Curtain
{
    public float initPosX;
    public float width;
    
    public Curtain(float initPosX, float width)
    {
        this.initPosX = initPosX;
        this.width = width;
    }
}
public class NewCatPanel : Panel
{
    public enum NewCatSource
    {
        Exploration = 0,
        DailyReward = 1,
        LuckySpin = 2
    }
    
    [SerializeField]
    private Camera newCatCamera;

    [SerializeField] 
    private Transform buttonContainer;

    [SerializeField]
    private RawImage roomImage;

    [SerializeField]
    private TextMeshProUGUI catName;
    
    [SerializeField] 
    private Transform silhouetteContainer;
    
    [Header("Buttons")]
    [SerializeField] 
    private KittyButton revealButton;

    [SerializeField] 
    private KittyButton adoptButton;
    
    [SerializeField] 
    private KittyButton renameButton;
    
    [SerializeField] 
    private KittyButton addToHouseButton;
    
    [SerializeField] 
    private KittyButton addToCollectionButton;
    
    [Header("Labels")]
    [SerializeField]
    private TextMeshProUGUI addToHouseLabel;

    [Header("Animations")]
    [SerializeField] 
    private Image lightRays;

    [SerializeField] 
    private Transform sparkles;

    [Header("Curtains")] 
    [SerializeField] 
    private Image leftCurtain;
    
    [SerializeField] 
    private Image rightCurtain;
    
    private RenderTexture renderTexture;

    /// <summary>
    /// Unknown keeps the name and rename button hidden behind the curtains; Revealed is set by
    /// OnReveal and drives the adopt flow in UpdateRevealState.
    /// </summary>
    public enum RevealState
    {
        Unknown,
        Revealed
    };

    private RevealState revealState;
    
    private NewCatRoom newCatRoom;
    /// <summary>
    /// Fetched lazily from HouseController and cached. UpdateRevealState reads the backing field
    /// directly, which is already filled because OnShow goes through this getter first.
    /// </summary>
    public NewCatRoom NewCatRoom
    {
        get
        {
            if (newCatRoom == null)
            {
                newCatRoom = HouseController.Instance.NewCatRoom;
            }

            return newCatRoom;
        }
    }

    /// <summary>
    /// Says which add buttons may be interactable: House and Collection each enable one,
    /// HouseAndCollection enables both and None neither. As an override value, None means no
    /// override.
    /// </summary>
    public enum ButtonAddStates
    {
        None,
        House,
        Collection,
        HouseAndCollection,
    }

    private CustomKittyAttributes kitty;
    private KittyItem kittyItem;

    private Curtain leftCurtainRef;
    private Curtain rightCurtainRef;
    
    /// <summary>
    /// Resting x of each curtain; ResetCurtain snaps back to these and PlayCurtainAnimation slides
    /// outward from them.
    /// </summary>
    private const int LeftCurtainInitX = -300;
    private const int RightCurtainInitX = 300;

    private NewCatSource newCatSource;
    
    private ButtonAddStates buttonAddStates;

    /// <summary>
    /// When not None, replaces the buttonAddStates passed to ShowWithKitty; OnHide sets it back to
    /// None, so it lasts for one showing.
    /// </summary>
    private ButtonAddStates overrideButtonAddStates;

    public ButtonAddStates OverrideButtonAddStates
    {
        get
        {
            return overrideButtonAddStates;
        }
        set
        {
            overrideButtonAddStates = value;
        }
    }

    /// <summary>
    /// Room ID handed to RoomSelectionManager.ForceSingleRoomID by OnAddToHouse when not null or
    /// empty; cleared in OnHide.
    /// </summary>
    public string ForceAddToRoom { get; set; }

    /// <summary>
    /// Invoked after the cat is placed or sent to the collection, then set to null so it cannot
    /// fire twice.
    /// </summary>
    public CompletionDelegate completionDelegate;
    public delegate void CompletionDelegate();

    /// <summary>
    /// Set when the coin shop closes during this showing; makes OnAdopt fall back to the collection
    /// if coins are still short. Cleared in OnHide.
    /// </summary>
    private bool forceAddToCollection;

    /// <summary>
    /// Raised after a cat's saved entry is marked owned, whether it went to a house room or only to
    /// the collection.
    /// </summary>
    public static event AddedToCollectionDelegate onCatAddedToCollection;
    public delegate void AddedToCollectionDelegate(CustomKittyAttributes kitty);
    
    /// <summary>
    /// Clears kittyItem, so OnAddToHouse takes the plain-attributes path that loads a rig through
    /// KittyGenerator. CheckButtonStates runs after the override is applied, so the buttons match
    /// the final state.
    /// </summary>
    public void ShowWithKitty(CustomKittyAttributes kitty, NewCatSource newCatSource = NewCatSource. Exploration, ButtonAddStates buttonAddStates = ButtonAddStates.HouseAndCollection)
    {
        kittyItem = null;
        this.kitty = kitty;
        this.newCatSource = newCatSource;
        this.buttonAddStates = buttonAddStates;

        if (overrideButtonAddStates != ButtonAddStates.None)
        {
            this.buttonAddStates = overrideButtonAddStates;
        }
        
        CheckButtonStates();
        Show();
    }
    
    /// <summary>
    /// Keeps the KittyItem so OnAddToHouse adds it through PlayerKitties and its own AddKittyRig
    /// instead of editing the saved collection entry.
    /// </summary>
    public void ShowWithKitty(KittyItem kitty, NewCatSource newCatSource = NewCatSource. Exploration, ButtonAddStates buttonAddStates = ButtonAddStates.HouseAndCollection)
    {
        kittyItem = kitty;
        this.kitty = kitty.Attributes;
        this.newCatSource = newCatSource;
        this.buttonAddStates = buttonAddStates;
        
        if (overrideButtonAddStates != ButtonAddStates.None)
        {
            this.buttonAddStates = overrideButtonAddStates;
        }
        
        CheckButtonStates();
        Show();
    }

    public void SetCompletionDelegate(CompletionDelegate completionDelegate = null)
    {
        this.completionDelegate = completionDelegate;
    }

    /// <summary>
    /// Example: House or HouseAndCollection gives true, while Collection or None gives false.
    /// </summary>
    bool CanAddToHome(ButtonAddStates buttonAddStates)
    {
        return buttonAddStates == ButtonAddStates.House || buttonAddStates == ButtonAddStates.HouseAndCollection;
    }

    bool CanAddToCollection(ButtonAddStates buttonAddStates)
    {
        return buttonAddStates == ButtonAddStates.Collection || buttonAddStates == ButtonAddStates.HouseAndCollection;
    }

    /// <summary>
    /// Unassigned buttons are skipped; UpdateRevealState later sets addToHouseButton again based on
    /// coins.
    /// </summary>
    void CheckButtonStates()
    {
        if (addToHouseButton != null)
        {
            addToHouseButton.Interactable = CanAddToHome(buttonAddStates);
        }

        if (addToCollectionButton != null)
        {
            addToCollectionButton.Interactable = CanAddToCollection(buttonAddStates);
        }            
    }
    
    /// <summary>
    /// Must run before PlayCurtainAnimation, since the Curtain values start as zero; the start x
    /// comes from the constants, not from the current transform.
    /// </summary>
    void ConfigureCurtain()
    {
        if (leftCurtain != null)
        {
            leftCurtainRef = new Curtain(LeftCurtainInitX, leftCurtain.GetComponent<RectTransform>().rect.width);
        }

        if (rightCurtain != null)
        {            
            rightCurtainRef = new Curtain(RightCurtainInitX, rightCurtain.GetComponent<RectTransform>().rect.width);
        }
    }

    /// <summary>
    /// A null kitty hides the panel at once. Otherwise the reveal state is reset to Unknown before
    /// the room is configured. The PanelManager handler is removed before it is added, so repeated
    /// showings do not subscribe twice.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();

        if (kitty == null)
        {
            Hide();
            return;
        }

        ConfigureCurtain();
        
        revealState = RevealState.Unknown;
        
        UpdateRevealState(revealState);
        
        HouseController.Instance.StateMachine.ChangeState(new AdoptionState());
        
        NewCatRoom.ConfigureRoom(kitty);

        ShowCatView();

        if (newCatCamera != null)
        {
            newCatCamera.gameObject.SetActive(true);
        }

        AnimateSparkles();

        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;
    }

    /// <summary>
    /// Reacts only to ShopCurrencyPanel closing, which OnAdopt opens when coins are short; the
    /// adopt label is rebuilt from the coin balance left after the shop.
    /// </summary>
    void OnPanelHidden(Panel panel)
    {
        if (panel is ShopCurrencyPanel)
        {
            forceAddToCollection = true;

            if (BetterSingleton<PlayerCurrency>.Instance.CanSpendCoins(Utils.Currency.AddCatToHouseCost()))
            {
                adoptButton.GetComponentInChildren<TextMeshProUGUI>().text =
                    $"{Translation.Get("Panels/Common/Term/AddToHouse")} {CoinCostFormat(Utils.Currency.AddCatToHouseCost())}";
            }
            else
            {
                adoptButton.GetComponentInChildren<TextMeshProUGUI>().text =
                    $"{Translation.Get("Panels/Common/Term/AddToCollection")}";
            }
        }
    }

    /// <summary>
    /// Runs the OnShow steps in reverse and resets the per-showing flags. AdoptionState is exited
    /// only if it is still the current state, so a state changed elsewhere is left alone.
    /// </summary>
    protected override void OnHide()
    {
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        
        forceAddToCollection = false;
        ForceAddToRoom = null;
        
        if (newCatCamera != null)
        {
            newCatCamera.gameObject.SetActive(false);
        }

        NewCatRoom.ClearRoom();

        HideCatView();
        
        ResetAdoptionButtons();
        
        ResetCurtain();

        if (HouseController.Instance.StateMachine.IsState(typeof(AdoptionState)))
        {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }

        // Both add buttons are made interactable again; CheckButtonStates sets them anew on the
        // next ShowWithKitty.
        addToHouseButton.Interactable = true;
        addToCollectionButton.Interactable = true;
        StopSparkles();

        overrideButtonAddStates = ButtonAddStates.None;
        
        base.OnHide();
    }

    /// <summary>
    /// Puts the buttons back in the pre-reveal layout: reveal shown, adopt button and button
    /// container hidden.
    /// </summary>
    private void ResetAdoptionButtons()
    {
        if (buttonContainer != null)
        {
            buttonContainer.gameObject.SetActive(false);
        }

        if (revealButton != null)
        {
            revealButton.gameObject.SetActive(true);
        }

        if (adoptButton != null)
        {
            adoptButton.gameObject.SetActive(false);
        }
    }

    public override void OnBackPressed() { }

    /// <summary>
    /// Each child of sparkles scales to 0.7 over duration seconds after its own random delay in [0,
    /// delay), looping without end. SetUpdate(true) keeps it running when Time.timeScale is 0.
    /// </summary>
    private void AnimateSparkles(float duration = 1f, float delay = 1f)
    {
        foreach (Transform sparkle in sparkles)
        {
            if (sparkle != null)
            {
                sparkle.DOScale(0.7f, duration).SetDelay(Random.Range(0f, delay)).SetLoops(-1).SetUpdate(true);
            }
        }
    }
    
    /// <summary>
    /// Kills the tweens targeting each sparkle transform, ending the endless loops started by
    /// AnimateSparkles.
    /// </summary>
    private void StopSparkles()
    {
        foreach (Transform sparkle in sparkles)
        {
            if (sparkle != null)
            {
                DOTween.Kill(sparkle);
            }
        }
    }
    
    /// <summary>
    /// Spins the light rays clockwise at 50 degrees per second of unscaled time, and only while
    /// they are active in the hierarchy.
    /// </summary>
    void Update()
    {
        if (lightRays != null && lightRays.gameObject.activeInHierarchy)
        {
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
        }
    }
    
    /// <summary>
    /// Slides each curtain outward by three quarters of its width. Example: with a width of 400,
    /// the left curtain moves from -300 to -300 - 300 = -600 and the right from 300 to 600 over 2
    /// seconds, unaffected by time scale.
    /// </summary>
    private void PlayCurtainAnimation(float duration = 2f)
    {
        if (leftCurtain != null)
        {
            leftCurtain.transform.DOLocalMoveX(leftCurtainRef.initPosX - leftCurtainRef.width * 0.75f, duration).SetUpdate(true);
        }
        
        if (rightCurtain != null)
        {   
            rightCurtain.transform.DOLocalMoveX(rightCurtainRef.initPosX + rightCurtainRef.width * 0.75f, duration).SetUpdate(true);
        }
    }
    
    /// <summary>
    /// Snaps each curtain's x straight back to its constant, then kills any running slide.
    /// </summary>
    private void ResetCurtain(float duration = 0f)
    {
        Vector3 localPosition;
        
        if (leftCurtain != null)
        {
            localPosition = leftCurtain.transform.localPosition;
            localPosition.x = LeftCurtainInitX;
            leftCurtain.transform.localPosition = localPosition;
            leftCurtain.transform.DOKill();
        }

        if (rightCurtain != null)
        {
            localPosition = rightCurtain.transform.localPosition;
            localPosition.x = RightCurtainInitX;
            rightCurtain.transform.localPosition = localPosition;
            rightCurtain.transform.DOKill();
        }
    }

    /// <summary>
    /// Rename shows only after reveal and works only for Common rarity. When revealed, the adopt
    /// label reads Add to House with the coin cost if any renovated room has space, else Add to
    /// Collection. Separately, addToHouseButton is enabled only if the player can pay. The first
    /// kitty in the new-cat room is taken to be the shown cat and plays its intro.
    /// </summary>
    private void UpdateRevealState(RevealState revealState)
    {
        renameButton.gameObject.SetActive(revealState == RevealState.Revealed);
        renameButton.Interactable = kitty.rarity == KittyController.Rarity.Common;
            
        switch (revealState)
        {
            case RevealState.Unknown:
                if (catName != null)
                {
                    catName.text = Translation.Get("Cats/UnknownName");
                }
                break;
            case RevealState.Revealed:
                if (newCatRoom != null)
                {
                    newCatRoom.ResetKittyPosition();
                }

                PlayCurtainAnimation();

                if (revealButton != null)
                {
                    revealButton.gameObject.SetActive(false);
                }

                if (adoptButton != null)
                {
                    adoptButton.gameObject.SetActive(true);
                }

                if (CanAddToHouse())
                {
                    adoptButton.GetComponentInChildren<TextMeshProUGUI>().text =
                        $"{Translation.Get("Panels/Common/Term/AddToHouse")} {CoinCostFormat(Utils.Currency.AddCatToHouseCost())}";
                }
                else
                {
                    adoptButton.GetComponentInChildren<TextMeshProUGUI>().text =
                        $"{Translation.Get("Panels/Common/Term/AddToCollection")}";
                }

                if (catName != null)
                {
                    catName.text = kitty.GeneratedOrUserDefinedName;
                }

                addToHouseButton.Interactable = BetterSingleton<PlayerCurrency>.Instance.CanSpendCoins(Utils.Currency.AddCatToHouseCost());
                addToHouseLabel.text = $"{Translation.Get("Panels/Common/Term/AddToHouse")} {CoinCostFormat(Utils.Currency.AddCatToHouseCost())}";
                
                var newCat = NewCatRoom.Room.RoomKitties.KittiesInRoom[0];
                if (newCat != null)
                {
                    newCat.ShowAdoptionIntroAnim();
                }
                break;
        }
    }

    /// <summary>
    /// Builds a TextMeshPro sprite tag followed by the cost with group separators; a cost of 1500
    /// under an English culture gives the coin sprite then 1,500.
    /// </summary>
    private string CoinCostFormat(int cost)
    {
        return $"<sprite name=\"Coin\"> {cost.ToString("n0")}";
    }

    /// <summary>
    /// Borrows a 1200 by 800 temporary texture with a 32-bit depth buffer and points both the
    /// camera output and roomImage at it; HideCatView releases it.
    /// </summary>
    void ShowCatView(int width = 1200, int height = 800)
    {
        renderTexture = RenderTexture.GetTemporary(width, height, 32, RenderTextureFormat.ARGB32);
        RenderTexture.active = renderTexture;
        newCatCamera.targetTexture = renderTexture;
        roomImage.texture = renderTexture;
    }

    /// <summary>
    /// Returns early if no texture was ever borrowed. Otherwise it unhooks roomImage, releases the
    /// texture and clears the camera target.
    /// </summary>
    void HideCatView()
    {
        if(renderTexture == null) return;

        roomImage.texture = null;
        RenderTexture.ReleaseTemporary(renderTexture);
        RenderTexture.active = null;
        newCatCamera.targetTexture = null;
    }

    /// <summary>
    /// Called by the reveal button; moves to Revealed and runs the whole reveal sequence.
    /// </summary>
    public void OnReveal()
    {
        revealState = RevealState.Revealed;
        UpdateRevealState(revealState);
    }

    /// <summary>
    /// Decision order, traced. After a shop visit with coins still short, the cat goes straight to
    /// the collection. Otherwise, if some renovated room has space, the cat is placed when coins
    /// suffice, or the coin shop opens when they do not. With no room space, the cat goes to the
    /// collection.
    /// </summary>
    public void OnAdopt()
    {
        if (forceAddToCollection && !BetterSingleton<PlayerCurrency>.Instance.CanSpendCoins(Utils.Currency.AddCatToHouseCost()))
        {
            OnAddToCollection(false);
            return;
        }
        
        if (CanAddToHouse())
        {
            if (BetterSingleton<PlayerCurrency>.Instance.CanSpendCoins(Utils.Currency.AddCatToHouseCost()))
            {
                OnAddToHouse();
            }
            else
            {
                ShopCurrencyPanel.ShowForType(ShopCurrencyPanel.ShopCurrencyType.Coins);
            }
        }
        else
        {
            OnAddToCollection();
        }
    }

    /// <summary>
    /// Unlike CanAddToHome, which looks only at the button state, this checks the house itself:
    /// true when at least one renovated room has free space.
    /// </summary>
    private bool CanAddToHouse()
    {
        var availableRoom = HouseController.Instance.RoomsRenovated.FirstOrDefault((room) =>
        {
            return room != null && room.HasAvailableRoom;
        });
        return availableRoom != null;
    }

    /// <summary>
    /// Opens the naming panel for this cat and, on confirm, refreshes the shown name from
    /// GeneratedOrUserDefinedName.
    /// </summary>
    public void OnRenameKitty()
    {
        if(kitty == null) return;
        
        var panel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
        if (panel != null)
        {
            panel.Configure(kitty);
            panel.SetConfirmDelegate((name) =>
            {
                if (catName != null)
                {
                    catName.text = kitty.GeneratedOrUserDefinedName;
                }
            });
        }
    }

    /// <summary>
    /// Turns off RoomSelectorPanel.checkForExpansion while a room is picked; the success path in
    /// OnAddToHouse and OnAddToCollection turn it back on. The selector's collection option sends
    /// the cat to the collection, and the map panel is hidden.
    /// </summary>
    void SelectRoom(RoomSelectorPanel.OnConfirmDelegate confirmDelegate, RoomSelectorPanel.OnCancelDelegate cancelDelegate = null)
    {
        RoomSelectorPanel.checkForExpansion = false;
        
        var panel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        if (panel != null)
        {
            panel.ConfigureWithCollection(kitty);
            panel.SetConfirmDelegate(confirmDelegate, cancelDelegate);
            panel.SetCollectionDelegate(() =>
            {
                OnAddToCollection(false);
            });
        }

        Singleton<PanelManager>.Instance.GetPanel<MapPanel>().Hide();
    }
    
    /// <summary>
    /// Waits until the end of the frame before looking for the KittyController under the new rig,
    /// then moves the camera into kitty view; a null object ends at once.
    /// </summary>
    private IEnumerator SetCamNode(GameObject kittyGO)
    {
        if(kittyGO == null) yield break;

        yield return new WaitForEndOfFrame();
            
        var kittyController = kittyGO.GetComponentInChildren<KittyController>();
        if (kittyController != null)
        {
            MasterCamera.Instance.EnterKittyCam(kittyController);
        }
    }

    /// <summary>
    /// Cost is read once and reused for both the check and the spend. Hide runs as soon as
    /// SelectRoom returns. The room callbacks can still use kitty, kittyItem and completionDelegate
    /// because OnHide does not clear them, and ForceAddToRoom has already been passed on.
    /// </summary>
    public void OnAddToHouse()
    {
        int cost = Utils.Currency.AddCatToHouseCost();
        if (BetterSingleton<PlayerCurrency>.Instance.CanSpendCoins(cost))
        {
            if (kitty != null)
            {
                HouseController.Instance.FocusOnRoom(HouseController.Instance.LivingRoomR01Identifier);
                if (!string.IsNullOrEmpty(ForceAddToRoom))
                {
                    RoomSelectionManager.Instance.ForceSingleRoomID = ForceAddToRoom;
                }
                SelectRoom((room) =>
                {
                    // A full room shows the cat-limit message, whose button retries the whole
                    // placement.
                    if (!room.HasAvailableRoom)
                    {
                        var panel = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
                        panel.SetMessageDelegate(() =>
                        {
                            OnAddToHouse();
                        });
                    }
                    else
                    {
                        // Coins are spent only after a room with space is chosen.
                        BetterSingleton<PlayerCurrency>.Instance.SpendCoins(cost, PlayerCurrency.SpendTypes.PlaceCat, string.Empty, string.Empty);
                        
                        // A KittyItem goes through PlayerKitties and its own rig; plain attributes
                        // update the saved entry and load a rig from KittyGenerator.
                        if(kittyItem != null)
                        {
                            BetterSingleton<PlayerKitties>.Instance.AddKittyToCollection(kittyItem, true, room.RoomNumber);
                            
                            var kittyGO = kittyItem.AddKittyRig(room, true, kitty);
                            
                            MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);
                            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddSpecialCatToHouse);
                        }
                        else
                        {
                            var attrFromSave = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(x => x.catId == kitty.catId);
                            if (attrFromSave != null)
                            {
                                attrFromSave.owned = true;
                                attrFromSave.placed = true;
                                attrFromSave.roomNumber = room.RoomNumber;
                                BetterSingleton<PlayerKitties>.Instance.SaveCats();
                            }

                            var kittyGO = KittyGenerator.Instance.LoadKitty(kitty);
                            HouseController.Instance.AddCat(kittyGO, room);
                            
                            // The camera follow is skipped while the placement camera is active;
                            // the coroutine is started on MasterCamera, so it belongs to that
                            // object rather than to this panel.
                            if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Placement)
                            {
                                MasterCamera.Instance.StartCoroutine(SetCamNode(kittyGO));
                            }
                            
                            MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);
                    
                            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.PlacementComplete);
                            
                            // completionDelegate is nulled here, so the later call below does
                            // nothing on this path; on the KittyItem path, the later call is the
                            // one that fires.
                            if (completionDelegate != null) {
                                completionDelegate();
                            }
                        
                            completionDelegate = null;
                        }
                        
                        if (onCatAddedToCollection != null) {
                            onCatAddedToCollection(kitty);
                        }
                        
                        if (completionDelegate != null) {
                            completionDelegate();
                        }
                        
                        completionDelegate = null;
                        
                        RoomSelectorPanel.checkForExpansion = true;
                    }
                }, () =>
                {
                    // Cancelling the room choice adds the cat to the collection instead.
                    OnAddToCollection(false);
                });
            }
        }
        else
        {
            // Without enough coins, the cat goes to the collection.
            OnAddToCollection(false);
        }
        
        Hide();
    }

    /// <summary>
    /// Marks the saved entry owned but unplaced with no room, and raises onCatAddedToCollection
    /// only when such an entry exists. Quest and story progress, refocusing the living room, the
    /// completion callback and Hide happen in every case, even with a null kitty.
    /// </summary>
    public void OnAddToCollection(bool showMessage = false)
    {
        if (kitty != null)
        {
            var attrFromSave = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(x=>x.catId == kitty.catId);
            if(attrFromSave != null)
            {
                attrFromSave.owned = true;
                attrFromSave.placed = false;
                attrFromSave.roomNumber = string.Empty;
                BetterSingleton<PlayerKitties>.Instance.SaveCats();

                if (onCatAddedToCollection != null) {
                    onCatAddedToCollection(kitty);
                }
            }

            MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.PlacementComplete);
            
        }
        
        FocusOnDefaultRoom();
            
        if (completionDelegate != null)
        {
            completionDelegate();
        }
        
        completionDelegate = null;
            
        RoomSelectorPanel.checkForExpansion = true;

        if (showMessage)
        {
            MessagePanel.ShowMessage(MessagePanel.MessageType.CatAddedToCollection);
        }
        
        Hide();
    }

    /// <summary>
    /// Focuses the living room named by LivingRoomR01Identifier, if that room exists.
    /// </summary>
    void FocusOnDefaultRoom()
    {            
        RoomManager startingRoom = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
        if (startingRoom != null)
        {
            HouseController.Instance.FocusOnRoom(startingRoom.RoomNumber);
        }
    }

    /// <summary>
    /// Opens the inventory collection on this cat and refocuses the living room when that panel
    /// hides.
    /// </summary>
    void ShowCollection()
    {
        var panel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
        if (panel != null)
        {
            panel.hidePanelDelegate = () =>
            {
                FocusOnDefaultRoom();
            };
            
            panel.ShowWithKitty(kitty);
        }
    }
}
