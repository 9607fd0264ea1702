/*
 * A story moment that offers the Tipple kitty. Preparation completes the moment at once if the
 * player already owns Tipple. Otherwise it plays the optional Jude dialogue and then shows the
 * special-deal banner and the special cat panel. Completion waits for a SpecialCatPanel hide,
 * reported through PanelManager's onPanelHidden event, which DialogueComplete subscribes to and
 * OnPanelHidden unsubscribes from.
 */
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

[CreateAssetMenu(fileName = "IAP Offer Moment.asset", menuName = "KittyKeeper/StoryMoments/Special Offer IAP")]
public class StoryMomentSpecialOfferIAP : StoryMoment
{
    [SerializeField] private DialogueComponent[] dialogue;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }
        base.PrepareMoment(false);

        // If player already has Tipple, skip this moment.
        if (PlayerKitties.Instance.ContainsKittyId(PlayerKitties.Instance.TippleIdentifier))
        {
            TriggerComplete();
        }
        else if (dialogue != null && dialogue.Length > 0)
        {
            DialoguePanel panel = PanelManager.Instance.GetPanel<DialoguePanel>();
            if (panel != null)
            {
                panel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogue, DialogueComplete, true);
            }
                
        }
        else
        {
            DialogueComplete();
        }
    }


    private void DialogueComplete()
    {
        PanelManager.Instance.onPanelHidden += OnPanelHidden;

        HUDPanelRef.SpecialDealBanner.ShowOffer( KittyManager.Instance.Tipple );

        SpecialCatPanel panel = PanelManager.Instance.GetPanel<SpecialCatPanel>();
        // A false return from ShowWithKitty is handled as if the panel were already hidden: the
        // handler is called directly, so the subscription is dropped and the moment completes.
        if ( !panel.ShowWithKitty(KittyManager.Instance.Tipple) )
        {
            OnPanelHidden(PanelManager.Instance.GetPanel<SpecialCatPanel>());
        }
    }

    private void OnPanelHidden(Panel panel)
    {
        if ( panel is SpecialCatPanel )
        {
            PanelManager.Instance.onPanelHidden -= OnPanelHidden;
            TriggerComplete();
        }
    }


    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
