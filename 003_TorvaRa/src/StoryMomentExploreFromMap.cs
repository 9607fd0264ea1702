/*
 * Runs a three-step tutorial on the exploration map. PrepareMoment picks the first non-hero kitty
 * in the named room and builds the three dialogue arrays with that cat's name, pronoun and the
 * location name filled in. It puts the map and lures panels into forced states and, after a
 * restart, reopens kitty cam and the map with that cat as explorer. The dialogues then chain
 * through callbacks. The first ends by registering a zoomed-view callback and forcing a location
 * tap; that callback starts the second when the view shows. The second zooms to the location and
 * starts the third, which forces a visit. Completion returns the lures panel to normal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentExploreFromMap")]
public class StoryMomentExploreFromMap : StoryMoment
{
    private RoomManager targetRoom;
    private KittyController targetCat;
    [SerializeField] private string targetRoomName;

    [SerializeField] private DialogueComponent[] firstDialogueComponents;
    /// <summary>
    /// Keyword-filled arrays built in PrepareMoment; the Show*Dialogue coroutines pass these to the
    /// dialogue panel, not the serialized originals.
    /// </summary>
    private DialogueComponent[] firstDialogueComponentsFilled;
    [SerializeField] private DialogueComponent[] secondDialogueComponents;
    private DialogueComponent[] secondDialogueComponentsFilled;
    [SerializeField] private DialogueComponent[] thirdDialogueComponents;
    private DialogueComponent[] thirdDialogueComponentsFilled;

    [SerializeField] private LocationItem location;

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) return;
        base.PrepareMoment(false);

        targetRoom = HouseController.Instance.GetRoom(targetRoomName);

        // Selects the first non-hero kitty; its attributes supply the dialogue keywords and, after
        // a restart, the explorer.
        foreach (KittyController cc in targetRoom.RoomKitties.KittiesInRoom)
        {
            if (!cc.IsHeroCat)
            {
                targetCat = cc;
                break;
            }
        }

        firstDialogueComponentsFilled = GetFilledDialogue(firstDialogueComponents);
        secondDialogueComponentsFilled = GetFilledDialogue(secondDialogueComponents);
        thirdDialogueComponentsFilled = GetFilledDialogue(thirdDialogueComponents);

        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        mapPanel.LockAll(false);

        LuresPanel luresPanel = Singleton<PanelManager>.Instance.GetPanel<LuresPanel>();
        luresPanel.ForceVisit();

        // Only after a restart does the moment itself enter kitty cam, find the matching cat in
        // the player's collection by catId as explorer, and open the map.
        if (firstMomentAfterRestart)
        {
            MasterCamera.Instance.EnterKittyCam(targetCat, false);
            MapManager.Instance.CurrentExplorerKitty = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId.Equals(targetCat.Attributes.catId));
            mapPanel.Show();
        }

        StoryMomentManager.Instance.StartCoroutine(ShowFirstDialogue());
    }

    private DialogueComponent[] GetFilledDialogue(DialogueComponent[] original)
    {
        // ToArray returns a new array; each element then gets three replacements: [CatName],
        // [CatGender] and [SuburbName].
        DialogueComponent[] components = original.ToArray();

        for (int i = 0; i < components.Length; i++)
        {
            components[i].AddKeywords(new Translation.KeyWordReplacement()
            {
                key = "[CatName]",
                value = targetCat.Attributes.Name
            },
            new Translation.KeyWordReplacement()
            {
                key = "[CatGender]",
                value = targetCat.Attributes.GenderPronoun
            },
            new Translation.KeyWordReplacement()
            {
                key = "[SuburbName]",
                value = location.NameText
            });
        }

        return components;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
        LuresPanel luresPanel = Singleton<PanelManager>.Instance.GetPanel<LuresPanel>();
        luresPanel.ReturnToNormal();
    }

    private IEnumerator ShowFirstDialogue()
    {
        yield return new WaitForSecondsRealtime(2f);
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, firstDialogueComponentsFilled, new DialoguePanel.DialogueCompleteDelegate(FirstDialogueComplete), true);
    }

    private void FirstDialogueComplete()
    {
        // The callback is registered before the tap is forced, so it is in place when the map
        // opens the zoomed view.
        MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(new MapZoomedView.ZoomedViewDelete(ZoomedViewShown));

        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        mapPanel.ForceTapLocation(null);
    }

    /// <summary>
    /// Acts only when the view is shown, and clears its own registration so the second dialogue
    /// starts only once.
    /// </summary>
    private void ZoomedViewShown(bool shown)
    {
        if (shown)
        {
            MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            mapPanel.LockAll(false);

            StoryMomentManager.Instance.StartCoroutine(ShowSecondDialogue());

            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(null);
        }
    }

    private IEnumerator ShowSecondDialogue()
    {
        yield return new WaitForSecondsRealtime(1f);
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, secondDialogueComponentsFilled, new DialoguePanel.DialogueCompleteDelegate(SecondDialogueComplete), true);
    }

    private void SecondDialogueComplete()
    {
        MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location), false);

        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        mapPanel.LockAll(false);
        StoryMomentManager.Instance.StartCoroutine(ShowThirdDialogue());
    }

    private IEnumerator ShowThirdDialogue()
    {
        yield return new WaitForSecondsRealtime(2f);
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, thirdDialogueComponentsFilled, new DialoguePanel.DialogueCompleteDelegate(ThirdDialogueComplete), true);
    }

    private void ThirdDialogueComplete()
    {
        // Zooms to the same location again before forcing the visit.
        MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location), false);

        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        mapPanel.ForceVisit();
    }
}
