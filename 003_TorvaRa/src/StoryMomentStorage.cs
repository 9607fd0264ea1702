/*
 * Shows a two-part dialogue, reopens the map on Mystery Island and then completes. PrepareMoment
 * subscribes to the map manager's return-to-house delegate and plays the dialogue. When the
 * dialogue ends, its callback shows the map if the panel exists and starts a half-second realtime
 * delay before completion. Completion unsubscribes, marks the moment done on the current group and
 * shows the HUD's primary buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentStorage.asset", menuName = "KittyKeeper/StoryMoments/MomentStorage")]
public class StoryMomentStorage : StoryMoment
{
    public DialogueComponent[] dialogueComponents;

    #region Properties
    private DialoguePanel dialoguePanel;
    private DialoguePanel DialoguePanelRef
    {
        get
        {
            // The panel is looked up on first access and cached, so later accesses skip the
            // PanelManager lookup.
            if (dialoguePanel == null) {
                dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
            }
            return dialoguePanel;
        }
    }
    #endregion


    public override bool IsUIMoment () {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }
        base.PrepareMoment(false);

        MapManager.Instance.returnToHouseDelegate -= OnReturnToMap;
        MapManager.Instance.returnToHouseDelegate += OnReturnToMap;

        // dialogueComponents needs at least two entries; the first two are shown in order.
        DialoguePanelRef.ShowDialogue
        (
            DialoguePanel.DialogueCharacters.FiskLofoten, 
            new DialogueComponent[] { dialogueComponents[0], dialogueComponents[1] },
            () => {
                MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
                if(mapPanel != null) {
                    mapPanel.Show();
                    mapPanel.OnMysteryIsland();
                }

                // WaitForSecondsRealtime ignores Time.timeScale, so the half-second wait still
                // elapses while game time is scaled or paused.
                HouseController.Instance.StartCoroutine(DelayTriggerComplete(0.5f));
            }
        );
    }

    private void OnReturnToMap()
    {
    }

    private IEnumerator DelayTriggerComplete(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        TriggerComplete();
    }

    public override void TriggerMoment () {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        MapManager.Instance.returnToHouseDelegate -= OnReturnToMap;

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);

        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        if(hudPanel != null) {
            // The primary buttons are restored only when the HUD panel is found.
            hudPanel.ShowPrimaryButtons(true);
        }

        base.TriggerComplete();
    }

    public override void SetReminder () {
    }
}
