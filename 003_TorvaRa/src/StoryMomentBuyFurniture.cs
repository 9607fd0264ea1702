/*
 * Guides the player through buying one piece of furniture from the store. PrepareMoment locks the
 * HUD down to its shop button, points a tap hand at that button and wires the store-panel
 * callbacks. When the store opens, PanelShown locks the panel to the tutorial path and starts
 * TapCheckIE on the story-moment manager. That coroutine reads the three playing flags every frame
 * and replays a hint hand at most every two seconds. OnTabSelected and OnItemSelected advance the
 * guide from tab to item to buy by flipping those flags. TriggerComplete undoes the locks, clears
 * the callbacks and stops the coroutine.
 */
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Complete Quest.asset", menuName = "KittyKeeper/StoryMoments/StoryMomentBuyFurniture")]

public class StoryMomentBuyFurniture : StoryMoment
{
    /// <summary>
    /// The item the player must buy. When it is null, the tab and item steps are skipped, and the
    /// Buy hint plays only once a selected cell's main button is active and interactable.
    /// </summary>
    [SerializeField]
    private ShopItem forceSelectedShopItem;
    /// <summary>
    /// When set, the player must pick subCategoryToTutorial and find the item themselves. Otherwise
    /// PanelShown jumps straight to the item's subcategory and selects its cell.
    /// </summary>
    [SerializeField]
    private bool tutorialTabSelectAndFindManually;
    [SerializeField]
    private int subCategoryToTutorial;

    /// <summary>
    /// The room the camera enters. When it is non-empty, it is also forced as the single room for
    /// RoomSelectionManager.
    /// </summary>
    [SerializeField]
    private string roomId;

    /// <summary>
    /// Handle to TapCheckIE, which runs on the manager. TriggerComplete uses it to stop the loop.
    /// </summary>
    private Coroutine tapCheckRoutine;
    /// <summary>
    /// TapCheckIE checks these flags in Buy, Item, Tab order, so if several are set, the later
    /// step's hint wins.
    /// </summary>
    private bool playingTapOnTab;
    private bool playingTapOnItem;
    private bool playingTapOnBuy;

    /// <summary>
    /// Hints replay once more than 2 seconds have passed since this time. MinValue makes the next
    /// check fire at once. Setting it 1.5 s in the past makes the hand appear about 0.5 s later.
    /// </summary>
    private System.DateTime lastHandShownTime = System.DateTime.MinValue;

    private TutorialHand buttonHand;
    private StorePanel storePanel;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        // Without this guard, a second call would re-lock the HUD and spawn another shop-button
        // hand.
        if (prepared)
            return;
        base.PrepareMoment(false);

        storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();

        playingTapOnTab = false;
        playingTapOnItem = false;
        playingTapOnBuy = false;
        lastHandShownTime = System.DateTime.MinValue;

        SetReminderTick(false);

        // These ItemPlacement flags stay on until TriggerComplete clears them.
        ItemPlacement.Instance.ForceBuyNextShow = true;
        ItemPlacement.Instance.ShowHandOnBuy = true;
        MasterCamera.Instance.EnterRoomCam(HouseController.Instance.GetRoom(roomId), true);

        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        // Every HUD button is locked, then only the shop is unlocked, so opening the store is the
        // one available action.
        hud.LockButtons(hud.AllButtons());
        hud.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Shop});
        hud.HighLightShop(true);
        hud.ShowOverlay(true);
        
        // This looping hand is removed by KillHand at the end of PanelShown, once the store is
        // shown.
        buttonHand = PawManager.Instance.PlayTapHandOnUI(hud.GetButtonRect(HUDPanel.Buttons.Shop), .3f, 1f);
        buttonHand.LoopDelay = 1.5f;

        
        // Assignment rather than += replaces any earlier show handler. TriggerComplete sets it
        // back to null.
        storePanel.onShowDelegate = PanelShown;
        storePanel.LockClose();

        // With a forced item, manual mode waits on tab selection and starts with the Tab hint.
        // Direct mode pulses the main button and starts straight on the Buy hint.
        if(forceSelectedShopItem != null)
        {
            if (tutorialTabSelectAndFindManually)
            {
                storePanel.SubCategorySelectedDelegate = OnTabSelected;
                storePanel.ItemSelectedDelegate = OnItemSelected;
                playingTapOnTab = true;
            }
            else
            {
                storePanel.PulseMainButton();
                playingTapOnBuy = true;
            }
        }
        else
        {
            storePanel.ItemSelectedDelegate = OnItemSelected;
        }

        if(!string.IsNullOrEmpty(roomId))  //Let the buyfurniture force the start camera room
        {
            RoomSelectionManager.Instance.ForceSingleRoomID = roomId;
        }
    }

    /// <summary>
    /// Selecting the forced item jumps to the Buy hint and unlocks the main button. Other cells are
    /// ignored unless no item is forced.
    /// </summary>
    private void OnItemSelected(InventoryShopPanelCell cell)
    {
        // This is an exact type comparison, so subclasses of StoreFurnitureCell do not pass it.
        if(cell.GetType() == typeof(StoreFurnitureCell))
        {
            if(((StoreFurnitureCell)cell).Item == forceSelectedShopItem)
            {
                playingTapOnItem = false;
                playingTapOnBuy = true;
                lastHandShownTime = System.DateTime.Now.AddSeconds(-1.5f); //Show it Nice and fast... but showing it right away can interfer with other interface controls (confirmation box)
                storePanel.UnlockMainButton();
            }
            else if (forceSelectedShopItem == null)
            {
                playingTapOnBuy = storePanel.MainButton.gameObject.activeInHierarchy && storePanel.MainButton.Interactable;
            }
        }
    }

    /// <summary>
    /// Only the target tab advances the guide. It locks every subcategory and the panel so the
    /// player stays on that tab, then switches from the tab hint to the item hint.
    /// </summary>
    private void OnTabSelected(int tabIndex)
    {
        if(tabIndex == subCategoryToTutorial)
        {
            storePanel.LockAllSubCategories();
            storePanel.LockDown(-99, true, -99, -99, true, true, true);
            lastHandShownTime = System.DateTime.Now.AddSeconds(-1.5f); //Show it Nice and fast... but showing it right away can interfer with other interface controls (confirmation box)
            playingTapOnTab = false;
            playingTapOnItem = true;
        }
    }

    /// <summary>
    /// Runs until TriggerComplete stops it, with one pass per frame at end of frame. Each branch
    /// re-arms its own hint once more than 2 seconds have passed since lastHandShownTime.
    /// </summary>
    private IEnumerator TapCheckIE()
    {
        while (true)
        {
            if (playingTapOnBuy == true)
            {
                if ((System.DateTime.Now - lastHandShownTime).TotalSeconds > 2)
                {
                    lastHandShownTime = System.DateTime.Now;
                    PlayTapOnBuy();
                }
            }
            else if (playingTapOnItem == true)
            {
                // While the item step is active, the target cell is set interactable every frame,
                // undoing any lock placed on it since the previous frame.
                if (storePanel.CurrentInventoryCategoryContainer.GetType() == typeof(StorePanelFurnitureContainer))
                {
                    KittyButton cellButton = ((StorePanelFurnitureContainer)storePanel.CurrentInventoryCategoryContainer).GetCellForItem(forceSelectedShopItem);
                    if(cellButton != null)
                    {
                        cellButton.Interactable = true;
                    }
                }
                if ((System.DateTime.Now - lastHandShownTime).TotalSeconds > 2)
                {
                    lastHandShownTime = System.DateTime.Now;
                    PlayTapOnItem();
                }
            }
            else if (playingTapOnTab == true)
            {
                // The target tab is also unlocked every frame, not only when the hand replays.
                storePanel.UnlockSubCategory(subCategoryToTutorial);
                if ((System.DateTime.Now - lastHandShownTime).TotalSeconds > 2)
                {
                    lastHandShownTime = System.DateTime.Now;
                    PlayTapOnTab();   
                }
            }
            
            yield return new WaitForEndOfFrame();
        }
    }

    void PlayTapOnTab()
    {
        storePanel.UnlockSubCategory(subCategoryToTutorial);
        storePanel.ShowFTUHandOnSubCategory(subCategoryToTutorial);
    }

    /// <summary>
    /// Does nothing unless the current container is a furniture container that already holds a cell
    /// for the item.
    /// </summary>
    private void PlayTapOnItem()
    {
        if(storePanel.CurrentInventoryCategoryContainer.GetType() == typeof(StorePanelFurnitureContainer))
        {
          
            InventoryShopPanelCell cell = ((StorePanelFurnitureContainer)storePanel.CurrentInventoryCategoryContainer).GetCellForItem(forceSelectedShopItem);
            if(cell != null)
            {
                storePanel.PlayTapOnCell(cell);
            }
        }
    }

    void PlayTapOnBuy()
    {
        storePanel.ShowFTUHandOnMainButton();
    }
    
    /// <summary>
    /// Runs when the store opens. It hides the HUD overlay and resets the hand timer so the first
    /// hint shows at once. It then locks the panel for the chosen mode, starts the hint loop and
    /// removes the shop-button hand.
    /// </summary>
    private void PanelShown()
    {
        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hud.ShowOverlay(false);
        lastHandShownTime = System.DateTime.MinValue;

        if (forceSelectedShopItem != null)
        {
            if (tutorialTabSelectAndFindManually)
            {
                storePanel.LockDown(0, true, -99, subCategoryToTutorial, true, true, true);
            }
            else
            {
                storePanel.LockDown(0, true, -99, -99, true, true, false);
                // SubCategory minus one is the index ForceSubCategory takes; for example, a value
                // of 3 opens index 2.
                storePanel.ForceSubCategory((int)((ShopFurnitureItem)forceSelectedShopItem).SubCategory - 1);
                InventoryShopPanelCell cell = ((StorePanelFurnitureContainer)storePanel.CurrentInventoryCategoryContainer).GetCellForItem(forceSelectedShopItem);
                if(cell != null)
                {
                    cell.OnCellSelected();
                    // The cell is re-selected a frame later through UnlockCellIE. The coroutine is
                    // run on the manager because this moment is created as an asset.
                    StoryMomentManager.Instance.StartCoroutine(UnlockCellIE(cell));
                    // The prefs key makes this dialogue and coin gift happen once for this room.
                    // The coins are added only in the dialogue's completion callback.
                    if (roomId == "FY02" && !MKPlayerPrefs.HasKey("FTU_GiftCoinsForFY02"))
                    {
                        DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
                       
                        DialoguePanel.DialogueCharacters speaker = DialoguePanel.DialogueCharacters.Jude;
                        DialogueComponent dialogue = new DialogueComponent
                        {
                            expression = DialoguePanel.Expressions.Happy,
                            term = Translation.Get("StoryMoments/BuyFurnitureThirdRoom/DialogueComponent/Index0/Text")
                        };

                        dialoguePanel.ShowDialogue(speaker, dialogue, () =>
                        {
                            PlayerCurrency.Instance.AddCoins(7000, PlayerCurrency.CurrencyTypes.Soft, "FTU_UnlockFY02", string.Empty);
                            MKPlayerPrefs.SetBool("FTU_GiftCoinsForFY02", true);
                        }
                        , true);
                    }
                }
            }
        }

        // The coroutine starts only after the panel lockdown above, so the first pass sees the
        // locked panel.
        tapCheckRoutine = StoryMomentManager.Instance.StartCoroutine(TapCheckIE());
        KillHand();
    }

    private IEnumerator UnlockCellIE(InventoryShopPanelCell cell)
    {
        //Short wait, but needed to override annoyances within the SelectCell code
        yield return new WaitForEndOfFrame();
        if(cell != null)
        {
            cell.Interactable = true;
            cell.OnCellSelected();
        }
    }

    /// <summary>
    /// Completes at once when triggered; all cleanup lives in TriggerComplete.
    /// </summary>
    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    /// <summary>
    /// Reverses PrepareMoment and PanelShown: it restores normal closing, clears the three store
    /// delegates, drops the shop highlight and overlay, stops the hint loop and clears both
    /// ItemPlacement flags before the base completion.
    /// </summary>
    protected override void TriggerComplete()
    {
        storePanel.SetCloseToNormal();

        storePanel.SubCategorySelectedDelegate = null;
        storePanel.ItemSelectedDelegate = null;
        storePanel.onShowDelegate = null;

        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hud.HighLightShop(false);
        hud.ShowOverlay(false);

        if (tapCheckRoutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(tapCheckRoutine);
            tapCheckRoutine = null;
        }

        PanelManager.Instance.GetPanel<QuestPopupPanel>().UnlockCells();
        ItemPlacement.Instance.ForceBuyNextShow = false;
        ItemPlacement.Instance.ShowHandOnBuy = false;
        base.TriggerComplete();
    }

    /// <summary>
    /// The field is nulled after cleanup, so repeated calls do nothing.
    /// </summary>
    void KillHand()
    {
        if (buttonHand != null)
        {
            PawManager.Instance.CleanupHand(buttonHand, true);
            buttonHand = null;
        }
    }
}
