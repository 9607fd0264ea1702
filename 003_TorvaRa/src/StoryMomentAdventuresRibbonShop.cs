/*
 * Runs the tutorial step that introduces the ribbon shop. PrepareMoment listens for panels being
 * hidden, opens the store on its ribbons category and plays a dialogue. The dialogue is built from
 * the serialized component, with a ribbon sprite put in place of a keyword. When the dialogue
 * closes, its callback opens the game-loop panel in adventure mode. Hiding any GameLoopPanel then
 * completes the moment: it stops listening, adds the introduction amount to the player's ribbons
 * and marks the moment done on the current group.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentAdventureRibbonShop.asset", menuName = "KittyKeeper/StoryMoments/MomentAdventuresRibbonShop")]
public class StoryMomentAdventuresRibbonShop : StoryMoment
{
    [SerializeField] private DialogueComponent dialogueComponent;
    [SerializeField] private DialogueComponent ribbonGiftDialogueComponent;

    #region Properties

    #endregion


    public override bool IsUIMoment () {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }
        base.PrepareMoment(false);

        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;

        StorePanel storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
        storePanel.ShowWithCategory(StorePanel.Categories.Ribbons);

        RibbonShopIntroduction();
    }

    private void RibbonShopIntroduction()
    {
        DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
        DialoguePanel.DialogueCharacters character = DialoguePanel.DialogueCharacters.Jude;

        // A new component is built so the serialized asset is left unchanged. It copies only the
        // text and term, and it sets a neutral expression and its own keyword replacement.
        DialogueComponent dialogueComponentWithRibbons = new DialogueComponent();
        dialogueComponentWithRibbons.expression = DialoguePanel.Expressions.Neutral;
        dialogueComponentWithRibbons.text = dialogueComponent.text;
        dialogueComponentWithRibbons.term = dialogueComponent.term;
        // The [RIBBONS ICON] key is replaced with a rich-text sprite tag at size 50, so the ribbon
        // icon is drawn inline within the dialogue text.
        dialogueComponentWithRibbons.keywords = new Translation.KeyWordReplacement[] { new Translation.KeyWordReplacement() { key = "[RIBBONS ICON]", value = "<size=50><sprite name=\"Ribbon\"></size>" } };
        
        dialoguePanel.ShowDialogue(character, dialogueComponentWithRibbons, () => {
            GameLoopPanel gameLoopPanel = Singleton<PanelManager>.Instance.GetPanel<GameLoopPanel>();
            gameLoopPanel.ShowWithGameLoop(GameLoopPanel.GameLoop.Adventure);
        });
    }

    private void GiftRibbons()
    {
        TriggerComplete();
    }

    private void OnPanelHidden(Panel panel)
    {
        // Any hide of a GameLoopPanel counts as the end of the adventure introduction and leads
        // straight into the ribbon gift.
        if (panel is GameLoopPanel) {
            GiftRibbons();
        }
    }


    public override void TriggerMoment () {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        // The introduction amount is added to the current value rather than assigned, so ribbons
        // the player already had are kept.
        BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value += PlayerDataManager.Instance.Ribbon.IntroductionAmount;



        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);

        base.TriggerComplete();
    }

    public override void SetReminder () {
    }
}
