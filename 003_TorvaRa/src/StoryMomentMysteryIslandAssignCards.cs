/*
 * Walks the player through assigning a kitty card. If the temporary player card list is empty,
 * PrepareMoment first adds the cards that match a small chest. It then hides the Mystery Island
 * view and the map, and sets up the cat collection panel to assign the first card in that list. A
 * dialogue follows, and when it closes the panel is locked down. Hiding the collection panel
 * restores it and completes the moment.
 */
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentMysteryIslandAssignCards.asset", menuName = "KittyKeeper/StoryMoments/MomentMysteryIslandAssignCards")]
public class StoryMomentMysteryIslandAssignCards : StoryMoment
{
    public DialogueComponent[] dialogueComponents;

    #region Properties
    private InventoryCatCollectionPanel InventoryCatCollectionPanel { get { return Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>(); } }
    private DialoguePanel DialoguePanel { get { return Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>(); } }
    private MapPanel MapPanel { get { return Singleton<PanelManager>.Instance.GetPanel<MapPanel>(); } }
    #endregion


    public override bool IsUIMoment () {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }
        base.PrepareMoment(false);

        // Filling the empty list gives the indexed read of PlayerCardsCounterTemp[0] below a card
        // to use.
        if(Singleton<KittyCardManager>.Instance.PlayerCardsCounterTemp.Count == 0) {
            Singleton<KittyCardManager>.Instance.AddCards(Singleton<KittyChestsManager>.Instance.GetCardsThatMatchJude(KittyChestsManager.KittyChestType.Small));
        }

        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;

        MapPanel.HideMysteryIsland();
        MapPanel.Hide();

        InventoryCatCollectionPanel.ConfigureForFtu();

        InventoryCatCollectionPanel.ConfigureWithType
        (
            InventoryCatCollectionPanel.CollectionType.AssignCard, 
            Singleton<KittyCardManager>.Instance.GetCard(Singleton<KittyCardManager>.Instance.PlayerCardsCounterTemp[0].identifier),
            null
        );
        // FtuLockdown runs only after the dialogue closes, so the panel is set up but not yet
        // locked while the dialogue is shown.
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.FiskLofoten, dialogueComponents[0], () => { InventoryCatCollectionPanel.FtuLockdown(); });
    }

    private void OnPanelHidden(Panel panel)
    {
        if (panel is InventoryCatCollectionPanel) {
            ((InventoryCatCollectionPanel)panel).ReturnToNormal();
            TriggerComplete();
        }
    }

    public override void TriggerMoment () {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);
        base.TriggerComplete();
    }

    public override void SetReminder () {
    }
}
