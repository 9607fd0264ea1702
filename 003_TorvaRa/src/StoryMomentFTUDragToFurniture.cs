/*
 * Runs a tutorial step in which the player must drag a chosen kitty onto a chosen piece of
 * furniture in one room. PrepareMoment moves the camera to that room, resolves the furniture and
 * the kitty (including placeholder ids), optionally rewrites the forced quest factory to match
 * them, subscribes OnInteractionBegan and shows a looping drag hand from kitty to furniture. When
 * a player-dropped interaction with the right pair starts, the hand is removed, the camera follows
 * the kitty and InteractionComplete is subscribed. When that interaction finishes, a dialogue
 * appears after dialogueDelayTime seconds, and its callback, TriggerComplete, unsubscribes and
 * ends the moment.
 */
using System.Collections;
using System.Linq;
using TorvaRa;
using TorvaRa.Quests;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentFTUDragToFurniture")]
public class StoryMomentFTUDragToFurniture : StoryMoment
{
    /// <summary>
    /// Real-time seconds between the finished interaction and the completion dialogue; default 8.
    /// </summary>
    [SerializeField] float dialogueDelayTime = 8f;
    TutorialHand tutorialHand;
    Transform furnitureTransform;
    Transform kittyTransform;
    /// <summary>
    /// Index into the room's loaded furniture list, used whenever the id lookup leaves furniture
    /// null.
    /// </summary>
    [SerializeField] int forcedFurnitureIndexInRoom;

    /// <summary>
    /// Optional furniture ItemId; empty means ValidFurniture accepts any furniture.
    /// </summary>
    [SerializeField] string targetFurnitureId;
    [SerializeField] bool forceFurnitureAnimToUsePropCycleB;

    /// <summary>
    /// Either a literal catId or one of the placeholders resolved in PrepareMoment: LAST_COMMON,
    /// ADOPTED, HERO or HERO|LAST_COMMON.
    /// </summary>
    [SerializeField] string catId;
    [SerializeField] DialogueComponent[] completeDialogue;
    [SerializeField] string targetRoomID = "R01";

    /// <summary>
    /// Set once the matching interaction starts so later starts are ignored; reset to false in
    /// PrepareMoment.
    /// </summary>
    bool triggered;
    KittyController targetedKitty;
    FurnitureItem furniture;

    protected override string ProcessedReminderText
    {
        // Fills the {cat} placeholder with the targeted kitty's name, so "Drag {cat} to the bed"
        // becomes "Drag Mittens to the bed"; with no kitty picked the raw text is returned.
        get
        {
            if (targetedKitty != null)
                return DefaultReminderText.Replace("{cat}", targetedKitty.Attributes.Name);
            else
                return DefaultReminderText;
        }
    }

    public override bool IsUIMoment() { return false; }

    /// <summary>
    /// First hero in the collection that lives in targetRoomID and is not the JudeIdentifier cat,
    /// or null.
    /// </summary>
    CustomKittyAttributes GetHeroKitty()
    {
        return BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(kitty => kitty.rarity == KittyController.Rarity.Hero && kitty.catId != BetterSingleton<PlayerKitties>.Instance.JudeIdentifier && kitty.roomNumber == targetRoomID);
    }

    /// <summary>
    /// Last common cat in collection order, or null when there is none.
    /// </summary>
    CustomKittyAttributes GetLastCommonKitty()
    {
        return BetterSingleton<PlayerKitties>.Instance.CatCollection.LastOrDefault(x => x.rarity == KittyController.Rarity.Common);
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        // A second call while already prepared does nothing, so handlers and hands are not
        // doubled.
        if (prepared)
            return;

        triggered = false;

        // The room is read from HouseController.CurrentRoom just below, so the camera is moved
        // into targetRoomID first whenever it is on a non-room node.
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
            MasterCamera.Instance.EnterRoomCam(HouseController.Instance.GetRoom(targetRoomID), false);

        RoomManager room = HouseController.Instance.CurrentRoom;

        if (!string.IsNullOrEmpty(targetFurnitureId))
        {
            // Lookup by id comes first; the forcedFurnitureIndexInRoom fallback below runs
            // whenever furniture is still null afterwards.
            furniture = room.GetFurnitureWithId(targetFurnitureId);

            if (forceFurnitureAnimToUsePropCycleB)
                furniture.ForceToUseAnimationB = true;
        }

        if (furniture == null)
            furniture = room.GetLoadedFurniture()[forcedFurnitureIndexInRoom];

        // The drop position is the end point of the drag hand.
        furnitureTransform = furniture.DropPosition;

        targetedKitty = null;

        if (!string.IsNullOrEmpty(catId))
        {
            // The local copy shadows the field, so resolving a placeholder never overwrites the
            // serialized setting; the checks run in sequence, each replacing catId when it
            // matches.
            string catId = this.catId;
            if (catId == "LAST_COMMON")
            {
                var tempCat = BetterSingleton<PlayerKitties>.Instance.CatCollection.LastOrDefault(kitty => kitty.rarity == KittyController.Rarity.Common);
                catId = tempCat.catId;
            }
            if (catId == "ADOPTED")
            {
                // ADOPTED takes the first hero other than the cat matching Jude.catId, in any
                // room; with no such hero catId stays "ADOPTED" and no kitty below will match it.
                var tempCat = BetterSingleton<PlayerKitties>.Instance.CatCollection.Where(kitty => kitty.rarity == KittyController.Rarity.Hero && kitty.catId != BetterSingleton<PlayerKitties>.Instance.Jude.catId).ToList();
                if (tempCat.Count > 0)
                {
                    catId = tempCat[0].catId;
                }

            }
            if (catId == "HERO")
            {
                var tempCat = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(kitty => kitty.rarity == KittyController.Rarity.Hero && kitty.catId != BetterSingleton<PlayerKitties>.Instance.JudeIdentifier && kitty.roomNumber == targetRoomID);
                catId = tempCat.catId;
            }
            // Hero in targetRoomID when one exists, otherwise the last common cat.
            if (catId == "HERO|LAST_COMMON")
            {
                var tempCat = GetHeroKitty();
                if (tempCat == null)
                {
                    tempCat = GetLastCommonKitty();
                }
                catId = tempCat.catId;
            }
            // Only kitties currently in this room are candidates; the loop keeps the last match.
            if (room.RoomKitties.KittiesInRoom != null)
            {
                foreach (KittyController kitty in room.RoomKitties.KittiesInRoom)
                {
                    if (kitty.Attributes.catId == catId)
                        targetedKitty = kitty;
                }
            }
        }

        // Falls back when no id was set or nothing matched; for a non-empty list Mathf.Min(0,
        // Count - 1) is 0, so the first kitty in the room is taken.
        if (targetedKitty == null && room.RoomKitties.KittiesInRoom != null)
            targetedKitty = room.RoomKitties.KittiesInRoom[Mathf.Min(0, room.RoomKitties.KittiesInRoom.Count - 1)];

        kittyTransform = targetedKitty.transform;

        //purge current interacting list to be sure that we will get the first assignation made by the moment quest
        furniture.PurgeInteractingKitties();

        // When a quest is forced at start, its factory is pointed at the resolved cat and
        // furniture so that quest matches this moment.
        if (OnStateInitialise.forceKittyQuestOnStart != null)
            OverrideFactorySettings(targetedKitty, targetFurnitureId);

        base.PrepareMoment(false);

        // Removing before adding keeps exactly one subscription if the moment is prepared again.
        KittyController.onFurnitureInteractionStarted -= OnInteractionBegan;
        KittyController.onFurnitureInteractionStarted += OnInteractionBegan;

        // The class is a ScriptableObject asset with no StartCoroutine of its own, so the
        // coroutine runs on HouseController.
        HouseController.Instance.StartCoroutine(UpdateReminder());

        // Clears any leftover hand before a new one is created.
        KillHand();

        // The hand drags from the kitty's camera node to the furniture drop position and repeats
        // after a 1.5 second loop delay.
        tutorialHand = PawManager.Instance.PlayDragHandInWorld(targetedKitty.GetComponentInChildren<CameraNode>().transform, Vector3.zero, furnitureTransform, Vector3.down, 1f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }

    bool CheckReminder()
    {
        QuestPopupPanel questPopup = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();
        return questPopup.StoryMomentReminder.Showing;
    }

    /// <summary>
    /// Waits half a second in real time, then shows the reminder only if it is not already showing.
    /// </summary>
    IEnumerator UpdateReminder()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        if (!CheckReminder())
        {
            Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().StoryMomentReminderVisibility(true);
        }
    }

    /// <summary>
    /// Treats the forced factory as a FurnitureInteractionQuestFactory; sets its cat condition and
    /// quest giver to the target cat, and its furniture condition when an id is given.
    /// </summary>
    void OverrideFactorySettings(KittyController targetCat, string furnitureID)
    {
        FurnitureInteractionQuestFactory factory = OnStateInitialise.forceKittyQuestOnStart as FurnitureInteractionQuestFactory;

        if (targetCat != null)
        {
            factory.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Cat, targetCat.Attributes.catId);
            factory.OverrideQuestGiver(new KittyQuest.QuestGiverItem() { type = KittyQuest.QuestGiverItem.QuestGiverType.Cat, identifier = targetCat.Attributes.catId });
        }

        if (!string.IsNullOrEmpty(furnitureID))
            factory.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Furniture, furnitureID);
    }

    void OnInteractionBegan(KittyController kitty, FurnitureItem furniture)
    {
        // Counts only a player drop of the targeted kitty (or of any kitty when none was picked)
        // onto allowed furniture, and only once.
        if (!triggered && ValidCat(kitty) && ValidFurniture(furniture))
        {
            triggered = true;

            SetReminderTick(true);
            KillHand();

            if (targetedKitty != null)
            {
                // When tap is locked, tap is switched off and on again and drag is locked as well
                // before the camera moves to the kitty.
                var lockKittyDrag = MasterCamera.Instance.LockKittyTap;
                if (lockKittyDrag)
                {
                    MasterCamera.Instance.LockKittyTap = false;
                    MasterCamera.Instance.LockKittyTap = true;
                    MasterCamera.Instance.LockKittyDrag = true;
                }

                HouseController.Instance.StartCoroutine(EnterKittyCamWithDelay(targetedKitty));
            }

            // Completion is listened for only after a valid start, so the completion handler is
            // tied to this interaction.
            KittyController.onFurnitureInteractionComplete += InteractionComplete;
        }
    }

    /// <summary>
    /// Half a second real-time default delay before entering kitty view; a null kitty exits without
    /// moving the camera.
    /// </summary>
    IEnumerator EnterKittyCamWithDelay(KittyController targetedKitty, float delay = 0.5f)
    {
        if (targetedKitty == null)
            yield break;
        yield return new WaitForSecondsRealtime(delay);
        MasterCamera.Instance.EnterKittyCam(targetedKitty, false, false);
    }

    /// <summary>
    /// Clears every hand PawManager holds, not just tutorialHand, but only when this moment holds
    /// one.
    /// </summary>
    void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupAllHands(true);
            tutorialHand = null;
        }
    }

    IEnumerator DelayDialogueIE(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        // The dialogue's callback is TriggerComplete, so the moment ends when the player finishes
        // the dialogue.
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, completeDialogue, TriggerComplete);
    }

    void InteractionComplete(KittyController kitty, FurnitureItem furniture)
    {
        if (ValidCat(kitty) && ValidFurniture(furniture))
        {
            // Unsubscribes at once so another matching completion during the delay cannot start a
            // second dialogue.
            KittyController.onFurnitureInteractionComplete -= InteractionComplete;

            KillHand();

            //Show the dialogue after a delay or it will not open as it should for a bug in Unity
            StoryMomentManager.Instance.StartCoroutine(DelayDialogueIE(dialogueDelayTime));
        }
    }

    protected override void TriggerComplete()
    {
        KillHand();

        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }

        // Unsubscribing here also covers completion paths that did not pass through
        // InteractionComplete.
        KittyController.onFurnitureInteractionComplete -= InteractionComplete;

        DisableLockKittyDrag();

        base.TriggerComplete();
    }

    bool ValidCat(KittyController cat)
    {
        // Interactions without InteractionCausedByPlayerDrop set never count, even for the right
        // kitty.
        return (targetedKitty == null || targetedKitty == cat) && cat.InteractionCausedByPlayerDrop;
    }

    bool ValidFurniture(FurnitureItem item)
    {
        // Empty targetFurnitureId accepts any item; otherwise the ItemId must match exactly.
        return string.IsNullOrEmpty(targetFurnitureId) || item.Data.ItemId == targetFurnitureId;
    }
}
