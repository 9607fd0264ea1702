/*
 * A UI moment that chains three panels. Preparation shows dialogueCharacter's dialogue with
 * TriggerMoment as its callback, and triggering opens the cat-choice panel with
 * PlayerDataManager's ChooseCats. After a choice, the adopted-kitty panel is shown for
 * PlayerKitties' selected kitty. Closing that panel reports an ftu_cat_adopted analytics event
 * with the cat's name and completes the moment.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TorvaRa;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentIntroInheritedMansion")]
public class StoryMomentIntroInheritedMansion : StoryMomentDialogue
{
    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if(prepared)
            return;

        base.PrepareMoment(firstMomentAfterRestart);

        DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
        if(dialoguePanel != null) {
            // Finishing the dialogue is what triggers the moment. If the dialogue panel is absent,
            // nothing here triggers it.
            dialoguePanel.ShowDialogue(dialogueCharacter, dialogue, TriggerMoment, false);
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        MKLog.Log("Trigger dialogue moment: (" + Time.frameCount + ")" + this.name);

        ShowAdoptionPanel();
    }

    void ShowAdoptionPanel() {
        ChooseCatPanel chooseCatPanel = PanelManager.Instance.GetPanel<ChooseCatPanel>();

        // If the choose-cat panel is absent, no callback is registered and completion is never
        // reached from here.
        if(chooseCatPanel == null) return;

        chooseCatPanel.ConfigureWithCats(PlayerDataManager.Instance.ChooseCats.Kitties, delegate() {
            // Runs after the choice. The kitty is read from SelectedKitty, so the choose panel
            // must have set it by then.
            KittyItem catItem = KittyManager.Instance.GetKittyItem(PlayerKitties.Instance.SelectedKitty.catId);
            AdoptedKittyPanel adoptKittyPanel = PanelManager.Instance.GetPanel<AdoptedKittyPanel>();

            if(adoptKittyPanel != null) {
                adoptKittyPanel.ShowWithKitty(catItem, delegate {
                    Dictionary<string, object> param = new Dictionary<string, object> { { "name", catItem.Attributes.GeneratedOrUserDefinedName } };
                    MKAnalytics.ReportKittyEvent("ftu_cat_adopted", param);
                    TriggerComplete();
                });
            }
        });
    }

    protected override void TriggerComplete()
    {
        Debug.LogFormat("StoryMomentDialogue TriggerComplete called {0} ", Time.frameCount);

        base.TriggerComplete();
    }

    public override void SetReminder() {
    }
}
