/*
 * Opens a kitty card chest and reveals the cards in it. ShowWithChestType draws the rewards,
 * configures one cell per card, adds every card to KittyCardManager and shows the panel. The chest
 * type then picks the Animator branch. The first tap while the chest is idle starts the opening,
 * and a later tap hides the panel. For the first-time flow, ConfigureForFTU must be called before
 * ShowWithChestType, because the reward draw reads FtuRewards at that point. Hiding opens the card
 * inventory unless another newly found chest is still waiting.
 */
using System.Collections.Generic;
using System.Collections;
using TorvaRa;
using Utils;
using static KittyChestsManager;
using UnityEngine;
using TMPro;

public class CardRevealPanel : Panel
{
    [SerializeField]
    private KittyButton revealButton;

    [SerializeField]
    private KittyCardCell[] cells;

    [SerializeField]
    private RectTransform chestTransform;

    private List<KittyCard> cardRewards;
    private KittyChestType kittyChestType;

    public delegate void CardRevealDelegate();
    public CardRevealDelegate cardRevealDelegate;

    public bool FtuRewards { get; set; }

    private TutorialHand tutorialHand;

    public void ShowWithChestType(KittyChestType kittyChestType)
    {
        this.kittyChestType = kittyChestType;
        DetermineCardUnlocks(FtuRewards);
        Show();
    }

    public void ConfigureForFTU(CardRevealDelegate cardRevealDelegate = null)
    {
        // The callback runs 3.5 seconds after the chest is tapped, in CardRevealDialogue.
        this.cardRevealDelegate = cardRevealDelegate;

        FtuRewards = true;
    }

    public void ReturnToNormal()
    {
        FtuRewards = false;
        cardRevealDelegate = null;
    }

    protected override void OnShow()
    {
        base.OnShow();

        if (panelAnimator != null)
        {
            // The Animator's cardsInt parameter takes the enum value of the chest type, which
            // selects the animation branch.
            panelAnimator.SetInteger("cardsInt", (int)kittyChestType);
        }

        if (FtuRewards)
        {
            if(chestTransform != null)
            {
                // First-time flow only: a looping tap hand points at the chest and is removed by
                // KillHand on the first reveal tap.
                tutorialHand = PawManager.Instance.PlayTapHandOnUI(chestTransform, 0.3f, 1.0f);

                if (tutorialHand != null)
                {
                    tutorialHand.LoopDelay = 1.5f;
                }
            }
            else
            {
                Debug.Log("chestTransform not assigned a value");
            }
        }
    }

    private void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    private void PlayChestSound()
    {
        switch (kittyChestType)
        {
            case KittyChestType.Small:
                MKAudioManager.Play("SmallChest", "Sounds");
                break;
            case KittyChestType.Medium:
                MKAudioManager.Play("MediumChest", "Sounds");
                break;
            case KittyChestType.Large:
                MKAudioManager.Play("LargeChest", "Sounds");
                break;
        }
    }

    private void PlayRattle()
    {
        TorvaRa.MKAudioManager.Play("ChestRattle","Sounds");
    }

    private void PlayChestOpen()
    {
        TorvaRa.MKAudioManager.Play("ChestOpen","Sounds");
    }

    private void PlayChestLand()
    {
        TorvaRa.MKAudioManager.Play("ChestLand", "Sounds");
    }

    private void PlayCardsToStorage()
    {
        TorvaRa.MKAudioManager.Play("CardsToStorage", "Sounds");
    }

    private void PlaySpin()
    {
        switch (UnityEngine.Random.Range(0, 3))
        {
            case 0:
                // The three slide sounds are picked at random; Random.Range with ints excludes 3,
                // so 0 to 2.
                MKAudioManager.Play("CardSlide1", "Sounds", false, 0.1f);
                break;
            case 1:
                MKAudioManager.Play("CardSlide2", "Sounds", false, 0.1f);
                break;
            case 2:
                MKAudioManager.Play("CardSlide3", "Sounds", false, 0.1f);
                break;
        }
    }
    
    protected override void OnHide()
    {
        BetterSingleton<KittyAdventuresManager>.Instance.IsChestRewardClaimed = true;
        cardRewards.Clear();
        cardRewards = null;

        // Releases the managed images held by each card cell before the panel's base hide runs.
        foreach (var cardCell in cells)
        {
            if (cardCell != null)
            {
                cardCell.ClearManagedImages();
            }
        }

        base.OnHide();

        // If any found chest is still a new find, returns early, which skips both the inventory
        // and the story moment.
        foreach (var chest in Singleton<KittyChestsManager>.Instance.FoundChests)
        {
            if (chest.foundState == ChestFoundStates.NewFind)
            {
                return;
            }
        }

        Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().ShowWithCategory(InventoryPanel.CategoryType.CatCards);

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI5_AssignCards, true);
    }

    public override void OnBackPressed()
    {
        base.OnBackPressed();
    }

    private bool IsCardChestIdleState
    {
        // Checks only the current state of Animator layer 0.
        get { return panelAnimator != null && panelAnimator.GetCurrentAnimatorStateInfo(0).IsName("KittyCardChestIdle"); }
    }

    private bool IsCardsIdleState
    {
        get
        {
            return panelAnimator != null && 
                (panelAnimator.GetCurrentAnimatorStateInfo(0).IsName("KittyCardsIdle1") || 
                 panelAnimator.GetCurrentAnimatorStateInfo(0).IsName("KittyCardsIdle2") || 
                 panelAnimator.GetCurrentAnimatorStateInfo(0).IsName("KittyCardsIdle13"));
        }
    }
    

    void Update()
    {
        // The reveal button is visible only while one of the card idle states is playing.
        revealButton.gameObject.SetActive(IsCardsIdleState);
    }

    public void OnReveal()
    {
        KillHand();

        // First Tap
        if (IsCardChestIdleState)
        {
            // The first tap only starts the chest animation and the dialogue timer; the panel
            // stays open.
            panelAnimator.SetTrigger("tapChest");

            StartCoroutine(CardRevealDialogue(3.5f));

            return;
        }
        else if (revealing)
        {
            // Taps are ignored during the 3.5 second dialogue delay, so the panel cannot close
            // before the callback fires.
            return;
        }

        Hide();
    }

    private bool revealing;

    IEnumerator CardRevealDialogue(float delay)
    {
        revealing = true;

        // Realtime wait, so a time scale of zero does not stall the callback.
        yield return new WaitForSecondsRealtime(delay);

        if (cardRevealDelegate != null)
        {
            cardRevealDelegate();
        }

        revealing = false;
    }

    private void DetermineCardUnlocks(bool ftuRewards = false)
    {
        if (ftuRewards)
        {
            cardRewards = Singleton<KittyChestsManager>.Instance.GetCardsThatMatchJude(kittyChestType);
        }
        else
        {
            cardRewards = Singleton<KittyChestsManager>.Instance.GetCardsForGivenChestType(kittyChestType);
        }

        int index = 0;

        var cardRewardsBaked = new List<KittyCard>();

        // Loops over a copy, since adding to cardRewards while enumerating it would throw.
        cardRewardsBaked.AddRange(cardRewards);

        foreach (var card in cardRewardsBaked)
        {
            var numberOfCardsInt = 1;
            if (!ftuRewards)
            {
                // Int Random.Range excludes 4, so 1 to 3 extra copies are added. With 2 the list
                // holds the card three times and the cell shows 3. First-time rewards stay at one
                // of each.
                int cardCountModifier = UnityEngine.Random.Range(1, 4);
                for (int i = 0; i < cardCountModifier; i++)
                {
                    cardRewards.Add(card);
                }
                numberOfCardsInt += cardCountModifier;
            }
            // Cells are filled in card order, so cells must hold at least as many entries as there
            // are distinct reward cards.
            cells[index].Configure(card, 0, false, null, false, numberOfCardsInt, false);
            index++;
        }

        // Every copy, duplicates included, is added to the player's cards.
        Singleton<KittyCardManager>.Instance.AddCards(cardRewards);
    }
}
