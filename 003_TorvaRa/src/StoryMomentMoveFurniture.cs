/*
 * Guides the player through moving a piece of furniture in a target room. Preparing disables the
 * room's cats, shows a tap-and-hold hand and the first dialogue, and subscribes to the edit-mode
 * and furniture-moved events. Each handler removes itself, so each fires once and advances the
 * reminder text. TriggerComplete removes the hand, clears the reminder, turns off the done-button
 * hand and re-enables the cats.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentFTUMoveFurniture")]
public class StoryMomentMoveFurniture : StoryMoment
{
    private TutorialHand tutorialHand;
    private Transform furnitureTransform;
    private Coroutine handCoroutine;
    private RoomManager currentRoom;
    [SerializeField] private string targetRoomId;
    [SerializeField] private string targetFurnitureId;
    [SerializeField] private DialogueComponent firstDialogue;

    public override bool IsUIMoment() { return false; }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }
        base.PrepareMoment();

        // Both subscriptions are one-shot, since each handler removes itself on its first call.
        ItemPlacement.Instance.onEditModeEntered += EnteredEditMode;
        ItemPlacement.Instance.onFurnitureMoved += FurnitureMoved;

        RoomManager room = HouseController.Instance.GetRoom(targetRoomId);
        currentRoom = room;
        DisableAllCats(currentRoom);
        // The hand is placed at the centre of the room bounds, offset by (-1, 0.5, 1). The final
        // flag is true only for furniture id "00007a".
        tutorialHand = PawManager.Instance.PlayTapHandInWorld(room.GetBounds().center + new Vector3(-1f, 0.5f, 1f), 1f, 1.5f, targetFurnitureId == "00007a");
        tutorialHand.TapHoldTime = 1.25f;

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room) {
            MasterCamera.Instance.EnterRoomCam(room, false);
        }

        // show message for move
        if (firstDialogue.HasText)
            Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, firstDialogue);

        SetReminderText(GetReminderText(0));
    }

    private void EnteredEditMode() {
        ItemPlacement.Instance.onEditModeEntered -= EnteredEditMode;
        StoryMomentManager.Instance.StartCoroutine(EnteredEditModeIE());
    }

    /// <summary>
    /// Hides the hand and ticks the first reminder at once. Then, after two frame ends, it shows
    /// the next reminder and makes the HUD confirm button non-interactable.
    /// </summary>
    IEnumerator EnteredEditModeIE() {
        if (tutorialHand != null) {
            tutorialHand.ForceHide(false);

        }
        SetReminderTick();
        // correct timing of event and UI show
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        SetReminderText(GetReminderText(1));

        HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hud.FurnitureConfirmButton.Interactable = false;
    }

    private void FurnitureMoved() {
        ItemPlacement.Instance.onFurnitureMoved -= FurnitureMoved;
        SetReminderTick();
        SetReminderText(GetReminderText(2));
        // From here on, the hand points at the done button.
        ItemPlacement.Instance.ShowHandOnDone = true;
    }

    public override void TriggerMoment() {
        base.TriggerMoment();

        TriggerComplete();
    }

    protected override void TriggerComplete() {
        if(tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }

        SetReminderTick();
        SetReminderText(string.Empty);

        ItemPlacement.Instance.ShowHandOnDone = false;
        RestoreAllCats(currentRoom);
        currentRoom = null;

        base.TriggerComplete();
    }

    public override void SetReminder() { }


    /// <summary>
    /// Turns off dragging and the first collider found in each cat's hierarchy, so the cats cannot
    /// be grabbed while furniture is moved. Null entries are skipped, and a null room does nothing.
    /// </summary>
    private void DisableAllCats(RoomManager room) {
        if (room != null) {
            foreach (KittyController kitty in room.RoomKitties.KittiesInRoom) {
                if (kitty == null) { continue; }
                kitty.GetComponent<DragKitty>().enabled = false;
                kitty.GetComponentInChildren<Collider>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Reverses DisableAllCats. TriggerComplete calls it with the room saved in PrepareMoment.
    /// </summary>
    private void RestoreAllCats(RoomManager room) {
        if (room != null) {
            foreach (KittyController kitty in room.RoomKitties.KittiesInRoom) {
                if (kitty == null) { continue; }
                kitty.GetComponent<DragKitty>().enabled = true;
                kitty.GetComponentInChildren<Collider>().enabled = true;
            }
        }
    }
}
