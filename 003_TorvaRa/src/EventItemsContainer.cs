/*
 * Builds a grid of reward cells for a special event's exploration rewards at a location, marking
 * each cat or furniture reward the player already owns. The event overload adds cat, furniture and
 * hat rewards in that order, then keeps the container active only if any cell exists. Cells are
 * appended and never replaced. Disabling the container destroys them all, so the next
 * configuration starts empty.
 */
using System.Linq;
using UnityEngine;

public class EventItemsContainer : MonoBehaviour {
    [SerializeField] Transform contentParent;
    [SerializeField] MapFindableCell findableCellPrefab;

    void ClearItems()
    {
        //Destroy after container is disabled and re-created to setup
        foreach (Transform childTransform in contentParent)
        {
            // Unity's Destroy takes effect at the end of the frame, so the children still exist
            // for the rest of the current frame.
            Destroy(childTransform.gameObject);
        }
    }

    /// <summary>
    /// A cell is instantiated for each reward before its type is checked. Each branch then
    /// configures that cell with the reward's sprite and an owned flag.
    /// </summary>
    public void ConfigureWithItems<T>(System.Collections.Generic.List<T> rewards) where T : SpecialEventReward
    {
        foreach (T reward in rewards)
        {
            MapFindableCell cellInstance = Instantiate(findableCellPrefab, contentParent);

            if(cellInstance == null)
            {
                continue;
            }

            // With the type constraint, this check fails only for a null reward, and that ends the
            // whole loop rather than skipping just that entry.
            if (!(reward is SpecialEventReward))
            {
                return;
            }
            var specialEventReward = (SpecialEventReward)(object)reward;

            if (specialEventReward.GetEventRewardType() == PlayerReward.Reward.Cat)
            {
                var kitty = specialEventReward.RewardItem as KittyItem;
                if (kitty == null)
                    continue;

                var catId = kitty.Attributes.catId;
                // A cat counts as owned when any collected cat shares its catId.
                bool isAlreadyUnlocked = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(x => x.catId == catId) != null;
                cellInstance.Configure(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite),
                    isAlreadyUnlocked);
                continue;
            }
            
            if (specialEventReward.GetEventRewardType() == PlayerReward.Reward.Furniture)
            {
                var shopItem = specialEventReward.RewardItem as ShopItem;
                if (shopItem == null)
                    continue;

                var isAlreadyUnlocked = ItemManager.Instance.GetItemOwned(shopItem);
                cellInstance.Configure(ManagedSprite.GetParameterWrapper(shopItem, true, SpriteManager.TransparentSprite),
                   isAlreadyUnlocked);
                continue;
            }

            if (specialEventReward.GetEventRewardType() == PlayerReward.Reward.Hat)
            {
                var shopHatItem = specialEventReward.RewardItem as ShopHatItem;
                if (shopHatItem == null)
                    continue;

                // Hats are never shown as owned.
                cellInstance.Configure(ManagedSprite.GetParameterWrapper(shopHatItem, true, SpriteManager.TransparentSprite),
                    false);
                continue;
            }
        }
    }

    public void ConfigureWithItems(SpecialEvent specialEvent, LocationItem location)
    {
        // A null event leaves the container and its active state unchanged.
        if (specialEvent == null)
        {
            return;
        }

        ConfigureWithItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Cat, SpecialEventManager.RewardGiverType.Exploration, location));
        ConfigureWithItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Furniture, SpecialEventManager.RewardGiverType.Exploration, location));
        ConfigureWithItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Hat, SpecialEventManager.RewardGiverType.Exploration, location));


        gameObject.SetActive(contentParent.childCount > 0);
    }

    void OnDisable()
    {
        ClearItems();
    }
}
