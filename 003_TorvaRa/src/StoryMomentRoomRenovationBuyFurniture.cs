/*
 * Guides the player through buying one piece of furniture in a room-renovation tutorial, and
 * completes when furniture placement begins. PrepareMoment moves the camera into the room, points
 * a hand at the HUD shop button and hooks store-panel callbacks. PanelShown runs when the store
 * opens, locks the store down and starts TapCheckIE. Three flags (playingTapOnTab,
 * playingTapOnItem, playingTapOnBuy) form a small state machine: OnTabSelected and OnItemSelected
 * advance it, and TapCheckIE reads it each frame to repeat the matching hint hand.
 * TriggerComplete, fired by ItemPlacement's onFurniturePlacement event, undoes the hooks and flags
 * and triggers RR10_PlaceFurniture.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using TorvaRa;

[CreateAssetMenu(fileName = "StoryMomentRoomRenovationBuyFurniture.asset", menuName = "KittyKeeper/StoryMoments/MomentRoomRenovationBuyFurniture")]
public class StoryMomentRoomRenovationBuyFurniture : StoryMoment
{
  /// <summary>
  /// Item the tutorial steers the player to. When null, the player may pick any furniture, and the
  /// buy hint follows the state of the store's main button.
  /// </summary>
  [SerializeField]
  private ShopItem forceSelectedShopItem;
  /// <summary>
  /// When true, the player must open the subcategory tab and find the item themselves. When false,
  /// PanelShown jumps straight to the item and selects it.
  /// </summary>
  [SerializeField]
  private bool tutorialTabSelectAndFindManually;
  /// <summary>
  /// Tab index the player is walked to in manual mode, compared against the index passed to
  /// OnTabSelected.
  /// </summary>
  [SerializeField]
  private int subCategoryToTutorial;
  [SerializeField]
  private string roomId;
  /// <summary>
  /// Soft coins gifted through a dialogue, only for the terraced garden room; zero or less disables
  /// the gift.
  /// </summary>
  [SerializeField]
  private int coinsForPurchase;
  /// <summary>
  /// Preferences flag recording that the gift was given; once it is set, CanOfferCoinsForPurchase
  /// returns false.
  /// </summary>
  private const string CoinsForPurchasePrefsKey = "FTU_GiftCoinsForFY02";
  private Coroutine tapCheckRoutine;
  private bool playingTapOnTab;
  private bool playingTapOnItem;
  private bool playingTapOnBuy;
  private TutorialHand buttonHand;
  private StorePanel storePanel;
  /// <summary>
  /// Time the last hint hand was played. TapCheckIE replays a hand once more than 2 seconds have
  /// passed, so MinValue makes the next hand show on the following frame, and Now minus 1.5 seconds
  /// makes it show about half a second later.
  /// </summary>
  private DateTime lastHandShownTime = DateTime.MinValue;

  /// <summary>
  /// Looks the store panel up through PanelManager and caches it, and looks it up again whenever
  /// the cached reference is null.
  /// </summary>
  private StorePanel StorePanelRef
  {
    get
    {
      if (storePanel == null)
        storePanel = PanelManager.Instance.GetPanel<StorePanel>();
      return storePanel;
    }
  }

  public override bool IsUIMoment()
  {
    return false;
  }

  /// <summary>
  /// Restricts the HUD so only the given button can be pressed. All buttons are shown and then
  /// locked, the one button is unlocked, and the shop highlight, dim overlay and a looping tap hand
  /// are added. The hand is kept in buttonHand so KillHand can remove it once the store opens.
  /// </summary>
  private void HighlightButton(HUDPanel.Buttons button)
  {
    HUDPanelRef.ShowButtons();
    HUDPanelRef.LockButtons(HUDPanelRef.AllButtons());
    HUDPanelRef.UnlockButtons(new List<HUDPanel.Buttons>()
    {
      button
    });
    HUDPanelRef.HighLightShop(true);
    HUDPanelRef.ShowOverlay(true);
    this.buttonHand = PawManager.Instance.PlayTapHandOnUI(HUDPanelRef.GetButtonRect(button), 0.3f, 1f);
    this.buttonHand.LoopDelay = 1.5f;
  }

  public override void PrepareMoment(bool firstMomentAfterRestart = false)
  {
    // Prepares only once; later calls return before any hook is added again.
    if (this.prepared)
      return;
    base.PrepareMoment(false);
    // An empty roomId falls back to the terraced garden room, which is also the only room for
    // which CanOfferCoinsForPurchase can be true.
    if (string.IsNullOrEmpty(this.roomId))
      this.roomId = HouseController.Instance.TerracedGardenFY02Identifier;
    this.playingTapOnTab = false;
    this.playingTapOnItem = false;
    this.playingTapOnBuy = false;
    this.lastHandShownTime = DateTime.MinValue;
    this.SetReminderTick(false);
    ItemPlacement.Instance.ForceBuyNextShow = true;
    ItemPlacement.Instance.ShowHandOnBuy = true;
    // Removing before adding keeps a single subscription even if the handler is still attached
    // from earlier.
    ItemPlacement.Instance.onFurniturePlacement -= new ItemPlacement.FurniturePlacementDelegate(this.OnFurniturePlacement);
    ItemPlacement.Instance.onFurniturePlacement += new ItemPlacement.FurniturePlacementDelegate(this.OnFurniturePlacement);
    if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
      MasterCamera.Instance.EnterRoomCam(HouseController.Instance.GetRoom(this.roomId), false);
    this.HighlightButton(HUDPanel.Buttons.Shop);
    // PanelShown does the store-side setup when the store is shown; until then only the HUD shop
    // button is live.
    this.StorePanelRef.onShowDelegate = new InventoryShopBasePanel.OnShowDelegate(this.PanelShown);
    // The store cannot be closed until TriggerComplete calls SetCloseToNormal.
    this.StorePanelRef.LockClose();
    if (this.forceSelectedShopItem != null)
    {
      // Manual mode starts on the tab hint and waits for tab and item selections to advance the
      // flags.
      if (this.tutorialTabSelectAndFindManually)
      {
        this.StorePanelRef.SubCategorySelectedDelegate = new InventoryShopBasePanel.OnSubCategorySelectedDelegate(this.OnTabSelected);
        this.StorePanelRef.ItemSelectedDelegate = new InventoryShopBasePanel.OnCellSelected(this.OnItemSelected);
        this.playingTapOnTab = true;
      }
      else
      {
        // Automatic mode: PanelShown selects the item itself, so only the buy hint is needed from
        // the start.
        this.StorePanelRef.PulseMainButton();
        this.playingTapOnBuy = true;
      }
    }
    else
      this.StorePanelRef.ItemSelectedDelegate = new InventoryShopBasePanel.OnCellSelected(this.OnItemSelected);
    if (string.IsNullOrEmpty(this.roomId))
      return;
    // Limits room selection to this room.
    Singleton<RoomSelectionManager>.Instance.ForceSingleRoomID = this.roomId;
  }

  private void OnFurniturePlacement()
  {
    this.TriggerComplete();
  }

  /// <summary>
  /// Reacts only to furniture cells. Picking the forced item switches from the item hint to the buy
  /// hint, schedules the next hand about 0.5 seconds out and unlocks the main button. Picking any
  /// other cell does nothing when an item is forced; with no forced item, the buy hint is on only
  /// while the main button is active and interactable.
  /// </summary>
  private void OnItemSelected(InventoryShopPanelCell cell)
  {
    if (cell.GetType() != typeof (StoreFurnitureCell))
      return;
    if (((StoreFurnitureCell) cell).Item == this.forceSelectedShopItem)
    {
      this.playingTapOnItem = false;
      this.playingTapOnBuy = true;
      this.lastHandShownTime = DateTime.Now.AddSeconds(-1.5);
      this.StorePanelRef.UnlockMainButton();
    }
    else
    {
      if (!(this.forceSelectedShopItem == null))
        return;
      this.playingTapOnBuy = this.StorePanelRef.MainButton.gameObject.activeInHierarchy && this.StorePanelRef.MainButton.Interactable;
    }
  }

  /// <summary>
  /// Ignores every tab but the tutorial one. On that tab, it locks all tabs and the panel so the
  /// player stays there, then switches to the item hint.
  /// </summary>
  private void OnTabSelected(int tabIndex)
  {
    if (tabIndex != this.subCategoryToTutorial)
      return;
    this.StorePanelRef.LockAllSubCategories();
    this.StorePanelRef.LockDown(-99, true, -99, -99, true, true, true);
    this.lastHandShownTime = DateTime.Now.AddSeconds(-1.5);
    this.playingTapOnTab = false;
    this.playingTapOnItem = true;
  }

  /// <summary>
  /// Runs every frame until TriggerComplete stops it. Buy outranks item, which outranks tab, so
  /// only the most advanced flag's hand plays, and each branch replays its hand at most every 2
  /// seconds. The item and tab branches also re-enable the target cell or tab each frame, keeping
  /// it pressable after the lockdowns.
  /// </summary>
  private IEnumerator TapCheckIE()
  {
    while (true)
    {
      if (this.playingTapOnBuy)
      {
        if ((DateTime.Now - this.lastHandShownTime).TotalSeconds > 2.0)
        {
          this.lastHandShownTime = DateTime.Now;
          this.PlayTapOnBuy();
        }
      }
      else if (this.playingTapOnItem)
      {
        // The cell lookup applies only while the furniture container is showing; other containers
        // are skipped.
        if (this.StorePanelRef.CurrentInventoryCategoryContainer.GetType() == typeof (StorePanelFurnitureContainer))
        {
          KittyButton kittyButton = ((StorePanelFurnitureContainer) this.StorePanelRef.CurrentInventoryCategoryContainer).GetCellForItem(this.forceSelectedShopItem);
          if (kittyButton != null)
            kittyButton.Interactable = true;
        }
        if ((DateTime.Now - this.lastHandShownTime).TotalSeconds > 2.0)
        {
          this.lastHandShownTime = DateTime.Now;
          this.PlayTapOnItem();
        }
      }
      else if (this.playingTapOnTab)
      {
        this.StorePanelRef.UnlockSubCategory(this.subCategoryToTutorial);
        if ((DateTime.Now - this.lastHandShownTime).TotalSeconds > 2.0)
        {
          this.lastHandShownTime = DateTime.Now;
          this.PlayTapOnTab();
        }
      }
      yield return new WaitForEndOfFrame();
    }
  }

  private void PlayTapOnTab()
  {
    this.StorePanelRef.UnlockSubCategory(this.subCategoryToTutorial);
    this.StorePanelRef.ShowFTUHandOnSubCategory(this.subCategoryToTutorial);
  }

  private void PlayTapOnItem()
  {
    // No hand is shown when another container is showing or the item has no cell there.
    if (this.StorePanelRef.CurrentInventoryCategoryContainer.GetType() != typeof (StorePanelFurnitureContainer))
      return;
    InventoryShopPanelCell cellForItem = ((StorePanelFurnitureContainer) this.StorePanelRef.CurrentInventoryCategoryContainer).GetCellForItem(this.forceSelectedShopItem);
    if (cellForItem == null)
      return;
    this.StorePanelRef.PlayTapOnCell(cellForItem);
  }

  private void PlayTapOnBuy()
  {
    this.StorePanelRef.ShowFTUHandOnMainButton();
  }

  /// <summary>
  /// True only for the terraced garden room, with a positive gift amount, when the preferences key
  /// has not been set.
  /// </summary>
  private bool CanOfferCoinsForPurchase()
  {
    return this.roomId == HouseController.Instance.TerracedGardenFY02Identifier && this.coinsForPurchase > 0 && !MKPlayerPrefs.HasKey(CoinsForPurchasePrefsKey);
  }

  /// <summary>
  /// Called by the store panel when it shows. It clears the overlay, lets the next hand show at
  /// once, locks the panel for the chosen mode, starts TapCheckIE and removes the HUD button hand.
  /// </summary>
  private void PanelShown()
  {
    HUDPanelRef.ShowOverlay(false);
    this.lastHandShownTime = DateTime.MinValue;
    if (this.forceSelectedShopItem != null)
    {
      if (this.tutorialTabSelectAndFindManually)
      {
        this.StorePanelRef.LockDown(0, true, -99, this.subCategoryToTutorial, true, true, true);
      }
      else
      {
        this.StorePanelRef.LockDown(0, true, -99, -99, true, true, false);
        // SubCategory is cast to int and reduced by one to get the tab index; for example, a
        // SubCategory value of 3 selects tab 2.
        this.StorePanelRef.ForceSubCategory((int) ((ShopFurnitureItem) this.forceSelectedShopItem).SubCategory - 1);
        InventoryShopPanelCell cellForItem = ((StorePanelFurnitureContainer) this.StorePanelRef.CurrentInventoryCategoryContainer).GetCellForItem(this.forceSelectedShopItem);
        if (cellForItem != null)
        {
          cellForItem.OnCellSelected();
          // Selection is repeated a frame later in UnlockCellIE, after the cell is made
          // interactable.
          StoryMomentManager.Instance.StartCoroutine(this.UnlockCellIE(cellForItem));
          if (this.CanOfferCoinsForPurchase())
            PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, new DialogueComponent()
            {
              expression = DialoguePanel.Expressions.Happy,
              term = Translation.Get("StoryMoments/BuyFurnitureThirdRoom/DialogueComponent/Index0/Text", new object[0])
            }, () =>
            {
              // Coins and the preferences key are set together in the dialogue's completion
              // callback, so the gift is recorded only when it is granted.
              BetterSingleton<PlayerCurrency>.Instance.AddCoins(this.coinsForPurchase, PlayerCurrency.CurrencyTypes.Soft, "FTU_UnlockFY02", string.Empty);
              MKPlayerPrefs.SetBool(CoinsForPurchasePrefsKey, true);
            }, true);
        }
      }
    }
    // The handle is kept so TriggerComplete can stop the loop.
    this.tapCheckRoutine = StoryMomentManager.Instance.StartCoroutine(this.TapCheckIE());
    this.KillHand();
  }

  /// <summary>
  /// Waits one frame, then makes the cell interactable and selects it again.
  /// </summary>
  private IEnumerator UnlockCellIE(InventoryShopPanelCell cell)
  {
    yield return new WaitForEndOfFrame();
    if (cell != null)
    {
      cell.Interactable = true;
      cell.OnCellSelected();
    }
  }

  /// <summary>
  /// Does nothing when no hand exists; otherwise it removes the hand and clears the field.
  /// </summary>
  private void KillHand()
  {
    if (this.buttonHand == null)
      return;
    PawManager.Instance.CleanupHand(this.buttonHand, true);
    this.buttonHand = null;
  }

  public override void TriggerMoment()
  {
    base.TriggerMoment();
  }

  /// <summary>
  /// Undoes what PrepareMoment and PanelShown set: the placement hook, store callbacks and close
  /// lock, HUD highlight and overlay, the tap loop and ItemPlacement flags. The moment is completed
  /// on its group before base.TriggerComplete, and RR10_PlaceFurniture is triggered last, passing
  /// true while this asset still exists.
  /// </summary>
  protected override void TriggerComplete()
  {
    ItemPlacement.Instance.onFurniturePlacement -= new ItemPlacement.FurniturePlacementDelegate(this.OnFurniturePlacement);
    this.StorePanelRef.SetCloseToNormal();
    this.StorePanelRef.SubCategorySelectedDelegate = null;
    this.StorePanelRef.ItemSelectedDelegate = null;
    this.StorePanelRef.onShowDelegate = null;
    HUDPanelRef.HighLightShop(false);
    HUDPanelRef.ShowOverlay(false);
    if (this.tapCheckRoutine != null)
    {
      StoryMomentManager.Instance.StopCoroutine(this.tapCheckRoutine);
      this.tapCheckRoutine = null;
    }
    PanelManager.Instance.GetPanel<QuestPopupPanel>().UnlockCells();
    ItemPlacement.Instance.ForceBuyNextShow = false;
    ItemPlacement.Instance.ShowHandOnBuy = false;
    StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this, true);
    base.TriggerComplete();
    StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RR10_PlaceFurniture, (bool) this);
  }
}
