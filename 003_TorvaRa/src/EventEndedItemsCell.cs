/*
 * Shows one special-event reward with a sprite from SpecialEventManager, and plays the Activate
 * trigger either directly or only when that reward is reported as collected.
 */
using UnityEngine;

public class EventEndedItemsCell : MonoBehaviour
{
    [SerializeField] ManagedImage item;

    SpecialEventReward reward;
    
    // Initialise
    public bool ConfigureCell(SpecialEventReward reward) {
        // A null reward reports false and leaves the stored reward unchanged. Otherwise the result
        // is whatever SetSprite returns.
        if (reward == null) {
            return false;
        }

        this.reward = reward;

        return item.SetSprite(SpecialEventManager.GetSpecialEventRewardSprite(reward));
    }

    public bool RevealIfCollected() {
        if (SpecialEventManager.SpecialEventRewardWasCollected(reward)) {
            RevealCell();
            return true;
        }

        return false;
    }

    public void RevealCell() {
        if (GetComponent<Animator>() != null) {
            GetComponent<Animator>().SetTrigger("Activate");
        }
    }
}
