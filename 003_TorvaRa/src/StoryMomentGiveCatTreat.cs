/*
 * Guides the player through giving one treat to a target cat. PrepareMoment resolves the cat id,
 * makes sure at least one of the first treat is owned, highlights and unlocks the HUD treat button
 * under a tap hand, moves the camera into the cat's room and, a frame later, disables dragging and
 * colliders on the other cats there. Camera, panel-shown and panel-hidden handlers move the hand
 * between the HUD button, the inventory's first treat cell and the cat in the world. TreatGiven
 * locks the camera onto the cat, TreatComplete ends the moment, and TriggerComplete removes all
 * handlers and re-enables the room's cats.
 */
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentGiveCatTreat")]
public class StoryMomentGiveCatTreat : StoryMoment
{
    /// <summary>
    /// Literal cat id or placeholder; it is copied into targetCatId so resolving never changes the
    /// serialized value.
    /// </summary>
    [SerializeField] string catId;
    string targetCatId;
    /// <summary>
    /// Target cat's controller, used for the world tap hand and left enabled when other cats are
    /// disabled.
    /// </summary>
    KittyController worldTapTarget;
    TutorialHand tutorialHand;
    /// <summary>
    /// Room holding the target cat; while it is null no cats are disabled or restored.
    /// </summary>
    RoomManager room;

    public override bool IsUIMoment() { return false; }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        targetCatId = catId;
        // LAST_COMMON picks the last common cat in collection order and also writes it into the
        // forced quest's cat condition.
        if (targetCatId == "LAST_COMMON")
        {
            var cat = BetterSingleton<PlayerKitties>.Instance.CatCollection.LastOrDefault(x => x.rarity == KittyController.Rarity.Common);
            targetCatId = cat.catId;
            if (OnStateInitialise.forceKittyQuestOnStart != null)
            {
                OnStateInitialise.forceKittyQuestOnStart.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Cat, targetCatId);
            }
        }
        // ADOPTED picks the first hero other than the JudeIdentifier cat, in any room, and writes
        // it into the forced quest too.
        if (targetCatId == "ADOPTED")
        {
            var cat = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(x => x.rarity == KittyController.Rarity.Hero && x.catId != BetterSingleton<PlayerKitties>.Instance.JudeIdentifier);
            targetCatId = cat.catId;
            if (OnStateInitialise.forceKittyQuestOnStart != null)
            {
                OnStateInitialise.forceKittyQuestOnStart.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Cat, targetCatId);
            }
        }

        base.PrepareMoment(firstMomentAfterRestart);

        SetReminderTick(false);
        // Only the first treat in TreatsManager is checked: an amount below 1 is raised by one, so
        // 0 becomes 1, and the amount is saved either way.
        Treat treat = BetterSingleton<PlayerTreats>.Instance.GetTreat(TreatsManager.Instance.Treats[0].TreatId);
        if (treat != null)
        {
            if (treat.amount < 1)
                treat.amount++;

            BetterSingleton<PlayerTreats>.Instance.SaveTreats();
        }

        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hudPanel.ShowButtons(true);
        hudPanel.HighlightTreat(true);
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.Treats });
        // Cancellation is switched off during the tutorial and switched back on in TreatGiven.
        hudPanel.EnableTreatCancelation = false;

        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.Treats), 0.3f);
        tutorialHand.LoopDelay = 1.5f;

        // Receives the resolved id, so placeholders never reach TreatsManager.
        TreatsManager.Instance.ConfigureForFTU(targetCatId, false);

        KittyController.onTreatGiven += TreatGiven;

        // Remove-then-add leaves one subscription even if preparation runs again.
        KittyController.onTreatAnimationComplete -= TreatComplete;
        KittyController.onTreatAnimationComplete += TreatComplete;

        if (!string.IsNullOrEmpty(targetCatId))
        {
            room = HouseController.Instance.FindRoomWithCat(targetCatId);

            if (room != null)
            {
                MasterCamera.Instance.EnterRoomCam(room, false);
                MasterCamera.Instance.LockPlayerInRoom = true;
            }

            // worldTapTarget stays null when the cat is in no room, and then no world tap hand is
            // shown.
            if (HouseController.Instance.FindCatInRooms(targetCatId) != null)
                worldTapTarget = HouseController.Instance.FindCatInRooms(targetCatId).GetComponent<KittyController>();

            //Wait a frame to disable the non target cats so they kidnt wander anywhere else
            StoryMomentManager.Instance.StartCoroutine(Delay(1, DisableNonTargetCats));
        }

        // Called once right away with the current camera type so the first hand matches the
        // current view.
        MasterCamera.onCameraNodeTypeChanged += OnCameraNodeChange;
        OnCameraNodeChange(MasterCamera.Instance.CurrentCamType);
    }

    /// <summary>
    /// Reacts only to the inventory opening: it swaps this handler for the hidden handler and locks
    /// the panel, and when the treats tab is active it also blocks closing, taps the first treat
    /// cell and locks every HUD button.
    /// </summary>
    void OnPanelShown(Panel panel)
    {
        if (panel is InventoryPanel)
        {
            Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
            Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;

            KillHand();
            Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().LockDown(2, false, 0, -99, true, true, false);

            InventoryPanel invPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();

            if (invPanel.CurrentInventoryCategoryContainer.GetType() == typeof(InventoryPanelTreatsContainer))
            {
                invPanel.LockClose();
                StoryMomentManager.Instance.StartCoroutine(PlayTreatTap(invPanel));

                HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
                hudPanel.LockButtons(hudPanel.AllButtons());
            }

        }
    }

    IEnumerator PlayTreatTap(InventoryPanel invPanel)
    {
        yield return new WaitForSecondsRealtime(0.5f);
        // The cast expects the treats container to still be current half a second later; a null
        // cell shows no tap.
        InventoryShopPanelCell cell = ((InventoryPanelTreatsContainer)invPanel.CurrentInventoryCategoryContainer).GetCellAtIndex(0);
        if (cell != null)
        {
            invPanel.PlayTapOnCell(cell);
        }
    }

    /// <summary>
    /// After the inventory closes, the hand moves onto the target cat and closing returns to
    /// normal; the handler removes itself, so this runs once per opening.
    /// </summary>
    void OnPanelHidden(Panel panel)
    {
        if (panel is InventoryPanel)
        {
            Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;


            if (worldTapTarget != null)
            {
                tutorialHand = PawManager.Instance.PlayTapHandInWorld(worldTapTarget.GetComponentInChildren<CameraNode>().transform);
                tutorialHand.LoopDelay = 1.5f;
            }

            ((InventoryPanel)panel).SetCloseToNormal();
        }

        // While subscribed, any hidden panel seen in kitty view removes the hand.
        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty)
        {
            KillHand();
        }
    }

    /// <summary>
    /// Outside kitty view the hand is recreated on the HUD treat button and the inventory-open
    /// handler reinstalled, removed first to stay single; in kitty view the hand is removed.
    /// </summary>
    void OnCameraNodeChange(CameraNode.CameraNodeTypes camType)
    {
        if (camType != CameraNode.CameraNodeTypes.Kitty)
        {
            KillHand();
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().GetButtonRect(HUDPanel.Buttons.Treats), 0.3f);
            tutorialHand.LoopDelay = 1.5f;

            Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
            Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;
        }

        if (camType == CameraNode.CameraNodeTypes.Kitty)
        {
            KillHand();
        }
    }

    void TreatGiven(KittyController kitty)
    {
        // An empty target accepts a treat given to any cat.
        if (string.IsNullOrEmpty(targetCatId) || targetCatId == kitty.Attributes.catId)
        {
            // The camera handler is dropped first so the camera change below cannot bring a HUD
            // hand back.
            MasterCamera.onCameraNodeTypeChanged -= OnCameraNodeChange;

            KillUITap();
            KittyController.onTreatGiven -= TreatGiven;

            HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
            hudPanel.HighlightTreat(false);
            hudPanel.LockButtons(hudPanel.AllButtons());
            hudPanel.HideButtons();
            hudPanel.EnableTreatCancelation = true;

            KillHand();
            SetTick();

            // Enters kitty view only if the camera is not already on this cat, then sets the room,
            // kitty, drag and tap locks.
            if (MasterCamera.Instance.CurrentKittyCamKitty != kitty)
                MasterCamera.Instance.EnterKittyCam(kitty, false, false);

            MasterCamera.Instance.LockPlayerInRoom = true;
            MasterCamera.Instance.LockPlayerInKitty = true;
            MasterCamera.Instance.LockKittyDrag = true;
            MasterCamera.Instance.LockKittyTap = true;

            TreatsManager.Instance.ReturnToNormal();
        }
    }

    /// <summary>
    /// Ends the moment when the target's treat animation finishes; afterwards the room and kitty
    /// locks are released while the drag and tap locks stay set.
    /// </summary>
    void TreatComplete(KittyController kitty)
    {
        if (string.IsNullOrEmpty(targetCatId) || targetCatId == kitty.Attributes.catId)
        {
            UnlockAllGestures();

            TriggerComplete();

            MasterCamera.Instance.LockPlayerInRoom = false;
            MasterCamera.Instance.LockPlayerInKitty = false;
            MasterCamera.Instance.LockKittyDrag = true;
            MasterCamera.Instance.LockKittyTap = true;
        }
    }

    void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// Base completion runs first, then the hand and every handler this class added are removed and
    /// the room's cats are restored.
    /// </summary>
    protected override void TriggerComplete()
    {
        base.TriggerComplete();
        KillHand();

        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        KittyController.onTreatGiven -= TreatGiven;

        KittyController.onTreatAnimationComplete -= TreatComplete;
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().UnlockDetails();

        //re enable cats
        RestoreAllCats();
    }

    /// <summary>
    /// After one end-of-frame wait, hides the target cat's menu if the cat is found in a room; with
    /// no target id nothing happens.
    /// </summary>
    IEnumerator HideCatMenuIE()
    {
        if (string.IsNullOrEmpty(targetCatId))
            yield break;

        yield return new WaitForEndOfFrame();

        GameObject targetCatGO = HouseController.Instance.FindCatInRooms(targetCatId);

        if (targetCatGO != null)
            targetCatGO.GetComponent<KittyController>().HideCatMenu();
    }


    /// <summary>
    /// Turns off DragKitty and the first child collider on every cat in the room except the target.
    /// </summary>
    void DisableNonTargetCats()
    {
        if (room != null)
        {
            foreach (KittyController cat in room.RoomKitties.KittiesInRoom)
            {
                if (cat == worldTapTarget)
                    continue;
                cat.GetComponent<DragKitty>().enabled = false;
                cat.GetComponentInChildren<Collider>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Re-enables both on every cat in the room, including the target, which was never disabled.
    /// </summary>
    void RestoreAllCats()
    {
        if (room != null)
        {
            foreach (KittyController cat in room.RoomKitties.KittiesInRoom)
            {
                cat.GetComponent<DragKitty>().enabled = true;
                cat.GetComponentInChildren<Collider>().enabled = true;
            }
        }
    }

    /// <summary>
    /// Waits the given number of frames, one null yield each, then calls action; a null action
    /// returns at once, and zero or negative frames call it without waiting.
    /// </summary>
    IEnumerator Delay(int frames, System.Action action)
    {
        if (action == null)
            yield break;

        while (frames > 0)
        {
            yield return null;
            frames--;
        }

        action();
    }
}
