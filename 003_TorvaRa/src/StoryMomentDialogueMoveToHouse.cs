/*
 * Hides the HUD buttons when the moment is prepared, then on trigger moves the camera to a house
 * room, waits, and plays this moment's dialogue. TriggerMoment starts FadeToHouseIE on the
 * StoryMomentManager. That coroutine picks the room, shows its renovation info, pans the camera to
 * it and, after the delay, opens the dialogue panel, whose completion callback finishes the
 * moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentDialogueMoveToHouse")]
public class StoryMomentDialogueMoveToHouse : StoryMomentDialogue
{
    /// <summary>
    /// Room to focus on; if left empty, it falls back to the living room identifier.
    /// </summary>
    [SerializeField] private string targetRoomId;

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) return;
        base.PrepareMoment(false);

        HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        if (hud != null) hud.HideButtons(true);
    }

    public override void TriggerMoment()
    {
        StoryMomentManager.Instance.StartCoroutine(FadeToHouseIE());
    }

    private IEnumerator FadeToHouseIE(float delay = 1.5f)
    {
        if (string.IsNullOrEmpty(targetRoomId)) targetRoomId = HouseController.Instance.LivingRoomR01Identifier;

        RoomManager room = HouseController.Instance.GetRoom(targetRoomId);
        if (room != null) room.RenovateInfo.gameObject.SetActive(true);
        
        MasterCamera.Instance.ReturnToPan(true);
        HouseController.Instance.FocusOnRoom(targetRoomId, true);
        yield return new WaitForSeconds(delay);

        DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
        if (dialoguePanel != null) dialoguePanel.ShowDialogue(dialogueCharacter, dialogue, new DialoguePanel.DialogueCompleteDelegate(TriggerComplete), false);
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }

    public override void SetReminder()
    {
    }
}
