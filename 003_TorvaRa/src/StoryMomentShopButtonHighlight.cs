/*
 * Teaches the shop button. PrepareMoment enters the master bedroom camera, unlocks and shows all
 * HUD buttons, subscribes to panel-shown events and highlights the shop button with a looping tap
 * hand. When the store panel opens, the dialogue starts and the hand and highlight are removed;
 * the dialogue's completion callback calls TriggerComplete, which unsubscribes and cleans up.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New MomentShopButtonHighlight.asset", menuName = "KittyKeeper/StoryMoments/MomentShopButtonHighlight")]
public class StoryMomentShopButtonHighlight : StoryMoment
{
    [SerializeField, Header("Dialogue")]
    DialogueComponent[] dialogue;

    [SerializeField]
    DialoguePanel.DialogueCharacters dialogueCharacter;

    private TutorialHand tutorialHand;

    /// <summary>
    /// Fetched from PanelManager on every access rather than cached.
    /// </summary>
    private DialoguePanel DialoguePanel
    {
        get
        {
            return Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
        }
    }

    public override bool IsUIMoment() { return false; }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment();

        RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.MasterBedroomR02Identifier);

        MasterCamera.Instance.EnterRoomCam(room);

        HUDPanelRef.UnlockButtons(HUDPanelRef.AllButtons());
        HUDPanelRef.ShowButtons();

        // Removed before being added so a repeated prepare keeps one subscription.
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;

        HighlightShopButton();
    }

    void OnPanelShown(Panel panel)
    {
        // Other panels are ignored, so the hand and highlight stay until the store opens.
        if (panel is StorePanel)
        {
            StoreIntroduction();
            KillHand();
            DisableHudButtonHighlight(HUDPanel.Buttons.Shop);
        }
    }

    /// <summary>
    /// overrideModal defaults to true and is passed through to ShowDialogue.
    /// </summary>
    void StoreIntroduction(bool overrideModal = true)
    {
        DialoguePanel.ShowDialogue(dialogueCharacter, dialogue,
            delegate
            {
            TriggerComplete();
            },
            overrideModal
        );
    }

    /// <summary>
    /// Enables the shop highlight and starts a tap hand whose loop delay defaults to 1.5 s.
    /// </summary>
    void HighlightShopButton(float delay = 1.5f)
    {
        EnableHudButtonHighlight(HUDPanel.Buttons.Shop);
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(HUDPanelRef.GetButtonRect(HUDPanel.Buttons.Shop), 0.3f, 1);
        tutorialHand.LoopDelay = delay;
    }

    void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// Triggering alone does not complete; completion comes from the dialogue callback.
    /// </summary>
    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;

        // KillHand does nothing if the hand was already cleared when the store opened.
        KillHand();

        base.TriggerComplete();
    }

    public override void SetReminder() { }
}
