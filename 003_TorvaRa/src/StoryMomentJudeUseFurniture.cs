/*
 * A non-UI moment that sends a living-room cat to a piece of furniture, then shows dialogue after
 * a delay. Preparation picks the cat by catId ("LAST_COMMON" means the last common cat in the
 * collection) or falls back to catIndex in the room. It picks the furniture by targetFurnitureId
 * or the first loaded item, and points any forced start quest at the cat. It then starts
 * coroutines that briefly lock the cat's action choice and put it on the furniture before entering
 * the kitty camera. Triggering waits dialogueDelay real seconds, then shows the dialogue, or
 * completes at once if the dialogue is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TorvaRa;
using System.Linq;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentJudeUseFurniture")]
public class StoryMomentJudeUseFurniture : StoryMoment
{
    [SerializeField]
    private DialogueComponent[] dialogue;
    [SerializeField]
    private float dialogueDelay = 2;
    [SerializeField]
    private int catIndex;
    [SerializeField]
    private string catId;
    [SerializeField]
    private string targetFurnitureId;
    private string targetCatId;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if(prepared)
            return;

        RoomManager livingRoomR01 = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);

		KittyController targetedKitty = null;

        if(!string.IsNullOrEmpty(catId)) {
            targetCatId = catId;
            // For example, a collection of [Common A, Rare B, Common C] gives C. With no common
            // cat, targetCatId becomes null and no room kitty matches.
            if (targetCatId == "LAST_COMMON")
            {
				CustomKittyAttributes commonKitty = BetterSingleton<PlayerKitties>.Instance.CatCollection.LastOrDefault(x => x.rarity == KittyController.Rarity.Common);
                targetCatId = commonKitty != null ? commonKitty.catId : null;
            }

            if(livingRoomR01.RoomKitties.KittiesInRoom != null) {
                // There is no break, so with duplicate ids the last match in the list wins.
                foreach(KittyController kitty in livingRoomR01.RoomKitties.KittiesInRoom) {
                    if(kitty.Attributes.catId == targetCatId) {
                        targetedKitty = kitty;
                    }
                }
            }
        }

		// Index fallback: catIndex 2 needs at least 3 kitties in the room. Otherwise targetedKitty
		// stays null and the interaction is skipped, though the camera and quest setup still run.
		if(targetedKitty == null && livingRoomR01.RoomKitties.KittiesInRoom != null && livingRoomR01.RoomKitties.KittiesInRoom.Count >= catIndex + 1) {
			targetedKitty = livingRoomR01.RoomKitties.KittiesInRoom[catIndex];
			targetCatId = targetedKitty.Attributes.catId;
        }

        base.PrepareMoment();

        // The fallback takes element 0, so the room needs at least one loaded furniture item.
        FurnitureItem analyzableFurniture = livingRoomR01.GetFurnitureWithId(targetFurnitureId);
        if(analyzableFurniture == null) {
            analyzableFurniture = livingRoomR01.GetLoadedFurniture()[0];
        }

        if(MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room) {
            MasterCamera.Instance.EnterRoomCam(livingRoomR01, true);
        }


        if(OnStateInitialise.forceKittyQuestOnStart != null) {
            // If no kitty was found, this passes null or the unmatched catId as the condition.
            OnStateInitialise.forceKittyQuestOnStart.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Cat, targetCatId);
        }

        if(targetedKitty != null) {
            if(livingRoomR01.RoomKitties.KittiesInRoom.Count > 0) {
                // Other kitties are purged from the furniture before the target is sent to it.
                analyzableFurniture.PurgeInteractingKitties();
            }

            // Force the kitty to look at the furniture
            StoryMomentManager.Instance.StartCoroutine(TemporaryActionLock(targetedKitty));
            // The two coroutines run on different hosts. The 1-second action lock covers the frame
            // wait, the instant interaction and the 0.5-second delay before the kitty camera.
            HouseController.Instance.StartCoroutine(EnterKittyCamWithDelay(analyzableFurniture, targetedKitty, 0.5f));
        }
    }

    IEnumerator TemporaryActionLock(KittyController kitty, float lockDuration = 1.0f) {
        kitty.SetChooseActionLock(true);
        yield return new WaitForSecondsRealtime(lockDuration);
        kitty.SetChooseActionLock(false);
    }

    IEnumerator EnterKittyCamWithDelay(FurnitureItem item, KittyController targetedKitty, float delay = 0.5f) {
        if(targetedKitty == null) {
            yield break;
        }
        yield return new WaitForEndOfFrame();
        targetedKitty.InstantFurnitureInteraction(item);
        yield return new WaitForSecondsRealtime(delay);
        MasterCamera.Instance.EnterKittyCam(targetedKitty, false);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        StoryMomentManager.Instance.StartCoroutine(DelayDialogue());
    }

    IEnumerator DelayDialogue() {
        yield return new WaitForSecondsRealtime(dialogueDelay);
        // An empty dialogue array completes right after the delay without showing the panel.
        if(dialogue.Length == 0) {
            TriggerComplete();
            yield break;
        }
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogue, TriggerComplete, false);
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }

    public override void SetReminder() {

    }
}
