/*
 * Applies the selected kitty card or cards to the selected kitty's level when the assign-card
 * animator state exits, but only while the collection panel is in AssignCard mode. The single-card
 * and assign-all paths both fire the progress bar's "Animate" trigger and call its Animate method.
 * Card removal and the choice of the next selected card happen in the callback passed to Animate.
 * If no cards remain, the inventory and collection panels are hidden and the selection is cleared.
 * A kitty already at max level is left unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssignCardCompleteBehaviour : StateMachineBehaviour
{
    public override void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        // Captured by the single-card callback. It becomes true when a card with the same name is
        // still owned after one copy is removed.
        bool bFoundCard = false;
        InventoryCatCollectionPanel catCollectionPanel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
        if( catCollectionPanel.Type != InventoryCatCollectionPanel.CollectionType.AssignCard ) {
            return;
        }

        CustomKittyAttributes kittyAttributes = catCollectionPanel.SelectedKitty;
        if( kittyAttributes != null ) {
            if( !catCollectionPanel.AssigningAll ) {
                // The max-level check comes before any animation, so a maxed kitty gets no
                // trigger, no card removal and no particles.
                if( CatLevelManager.Instance.HasReachedMaxLevel( kittyAttributes.level ) ) {
                    return;
                }
                // Animate progress bar level up animation.
                catCollectionPanel.LevelProgress.gameObject.GetComponent<Animator>().SetTrigger( "Animate" );
                // Single-card path: the bar is given the current XP and an amount of 1, and the
                // callback removes exactly one card.
                catCollectionPanel.LevelProgress.Animate( kittyAttributes.levelXP, 1,  delegate () {
                    KittyCardManager.Instance.RemoveCard( (KittyCard) catCollectionPanel.SelectedKittyCard );
                    List<KittyCard> ownedCards = KittyCardManager.Instance.GetCardList( KittyCardManager.KittyCardSort.None, KittyCard.Owned );
                    if( KittyCardManager.Instance.PlayerHasCards ) {
                        // If a copy of the same card remains, it stays selected and cell refresh
                        // is suppressed. Otherwise refresh is allowed and a random owned card is
                        // selected instead.
                        catCollectionPanel.CurrentInventoryCategoryContainer.NoRefreshCells = true;
                        foreach( KittyCard kittyCard in ownedCards ) {
                            // Cards are matched by name, so any owned card sharing the removed
                            // card's name becomes the new selection.
                            if( catCollectionPanel.SelectedKittyCard.Value.name == kittyCard.name ) {
                                catCollectionPanel.SelectedKittyCard = kittyCard;
                                bFoundCard = true;
                                break;
                            }
                        }
                        if( !bFoundCard ) {
                            catCollectionPanel.CurrentInventoryCategoryContainer.NoRefreshCells = false;
                            catCollectionPanel.SelectedKittyCard = KittyCardManager.Instance.GetRandomPlayerCard();
                        }
                    }
                    else {
                        Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().Hide();
                        catCollectionPanel.SelectedKittyCard = null;
                        catCollectionPanel.Hide();
                    }
                } );
                catCollectionPanel.AssignAllButton.gameObject.SetActive( true );
                catCollectionPanel.Particles.gameObject.SetActive( true );
            }
            else {
                // Assign-all caps removals at the points still needed for this level. For example,
                // with 7 owned, PointsForCurrentLevel 10 and levelXP 6, 4 are needed, so
                // assigningAllCount becomes 4.
                int assigningAllCount = KittyCardManager.Instance.GetOwnedCardCount( (KittyCard) catCollectionPanel.SelectedKittyCard );
                int pointsProgress = catCollectionPanel.LevelProgress.PointsForCurrentLevel - kittyAttributes.levelXP;
                if( pointsProgress <= assigningAllCount ) {
                    assigningAllCount = pointsProgress;
                }
                if( CatLevelManager.Instance.HasReachedMaxLevel( kittyAttributes.level ) ) {
                    return;
                }
                // Animate progress bar level up animation.
                catCollectionPanel.LevelProgress.gameObject.GetComponent<Animator>().SetTrigger( "Animate" );
                // The bar receives the full owned count (7 in that example), while the callback
                // removes only the capped count (4).
                catCollectionPanel.LevelProgress.Animate( kittyAttributes.levelXP, KittyCardManager.Instance.GetOwnedCardCount( (KittyCard) catCollectionPanel.SelectedKittyCard ), delegate () {
                    for( int i = 0; i < assigningAllCount; i++ ) {
                        KittyCardManager.Instance.RemoveCard( (KittyCard) catCollectionPanel.SelectedKittyCard );
                    }
                    if( KittyCardManager.Instance.PlayerHasCards ) {
                        catCollectionPanel.CurrentInventoryCategoryContainer.NoRefreshCells = false;
                        catCollectionPanel.SelectedKittyCard = KittyCardManager.Instance.GetRandomPlayerCard();
                    }
                    else {
                        Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().Hide();
                        catCollectionPanel.SelectedKittyCard = null;
                        catCollectionPanel.Hide();
                    }
                } );
                catCollectionPanel.Particles.gameObject.SetActive( true );
                catCollectionPanel.AssignAllButton.gameObject.SetActive( true );
                // Reset here, so the next exit takes the single-card path unless assign-all is
                // requested again.
                catCollectionPanel.AssigningAll = false;
            }
        }
    }
}
