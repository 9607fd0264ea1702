/*
 * Lists the current special event's findable rewards in three containers: rare cats, furniture and
 * hats. The cat and furniture titles show how many of the items are owned. Enabling the panel
 * populates it from the current event, and disabling destroys every cell, so each opening rebuilds
 * the lists. Tapping a cell looks up how the event gives that reward, then either zooms the map to
 * the exploration location or opens the event cat panel.
 */
using DG.Tweening;
using TorvaRa;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class FindableItemsPanel : MonoBehaviour
{
    [SerializeField]
    private MapFindableCell mapFindableCellPrefab;

    [SerializeField]
    private Transform rareCatsContainer;
    public Transform RareCatsContainer { get { return rareCatsContainer; } }
    
    [SerializeField]
    private TextMeshProUGUI rareCatsTitle;

    [SerializeField]
    private Transform furnitureContainer;
    public Transform FurnitureContainer { get { return furnitureContainer; } }

    [SerializeField]
    private TextMeshProUGUI furnitureTitle;


    [SerializeField]
    private Transform hatsContainer;
    public Transform HatsContainer { get { return hatsContainer; } }

    [SerializeField]
    private TextMeshProUGUI hatsTitle;



    void OnEnable()
    {
        // Nothing is added when no event is current, and the containers stay empty as OnDisable
        // left them.
        SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;
        if (specialEvent != null)
        {
            PopulateFindableItems(specialEvent);
        }
    }


    void OnDisable()
    {
        ClearItems();
    }

    private void ClearItems()
    {
        // Destroy is deferred to the end of the frame, so the removals do not disturb iteration
        // over the transform's children.
        foreach (Transform child in rareCatsContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in furnitureContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in hatsContainer)
        {
            Destroy(child.gameObject);
        }
    }

    public void PopulateFindableItems<T>(List<T> rewards, Transform container) where T : SpecialEventReward
    {
        // Local to each call, so the count covers only the rewards in this one list and container.
        int acquiredInCombination = 0;

        foreach (T reward in rewards)
        {
            // The cell is created before the reward is inspected, so a reward skipped further down
            // still leaves an unconfigured cell in the container.
            MapFindableCell findableCell = Object.Instantiate(mapFindableCellPrefab, container);
            if (findableCell == null)
            {
                continue;
            }

            // Because T is constrained to SpecialEventReward, this fails only for a null entry,
            // and a null entry stops the whole list instead of skipping one item.
            if (!(reward is SpecialEventReward))
            {
                return;
            }

            SpecialEventReward rewardItem = (SpecialEventReward)reward;
            bool acquired;
            if (rewardItem.GetEventRewardType() == PlayerReward.Reward.Cat)
            {
                KittyItem rewardCat = rewardItem.RewardItem as KittyItem;
                if (rewardCat == null)
                {
                    continue;
                }

                string catId = rewardCat.Attributes.catId;
                // A cat counts as owned if any cat in the player's collection has the same catId.
                acquired = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(x => x.catId == catId) != null;

                findableCell.Configure(ManagedSprite.GetParameterWrapper(rewardCat, true, SpriteManager.TransparentSprite), acquired);
                findableCell.SetSelectionDelegate(() =>
                {
                    SelectionDelegate(rewardItem);
                });

                if (acquired)
                {
                    acquiredInCombination++;
                }
                // Rewritten for every cat. With three cats where the first and third are owned,
                // the title ends as "(2/3)", because the total is the list size.
                rareCatsTitle.text = string.Format("{0} <size=-10>({1}/{2})</size>", Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/RareCats/Title"), acquiredInCombination, rewards.Count);
            }
            else if (rewardItem.GetEventRewardType() == PlayerReward.Reward.Furniture)
            {
                ShopItem rewardShopItem = rewardItem.RewardItem as ShopItem;
                if (rewardShopItem == null)
                {
                    continue;
                }

                acquired = ItemManager.Instance.GetItemOwned(rewardShopItem);

                findableCell.Configure(ManagedSprite.GetParameterWrapper(rewardShopItem, true, SpriteManager.TransparentSprite), acquired);
                findableCell.SetSelectionDelegate(() =>
                {
                    SelectionDelegate(rewardItem);
                });

                if (acquired)
                {
                    acquiredInCombination++;
                }
                furnitureTitle.text = string.Format("{0} <size=-10>({1}/{2})</size>", Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/Furniture/Title"), acquiredInCombination, rewards.Count);
            }
            else if (rewardItem.GetEventRewardType() == PlayerReward.Reward.Hat)
            {
                ShopHatItem rewardHatItem = rewardItem.RewardItem as ShopHatItem;
                if (rewardHatItem == null)
                {
                    continue;
                }

                // Hats always show as not acquired, and their title carries no count.
                findableCell.Configure(ManagedSprite.GetParameterWrapper(rewardHatItem, true, SpriteManager.TransparentSprite), false);
                findableCell.SetSelectionDelegate(() =>
                {
                    SelectionDelegate(rewardItem);
                });

                hatsTitle.text = string.Format("{0}", Translation.Get("Panels/MapPanel/ZoomedView/ChanceToFind/Hats/Title"));
            }
        }
    }

    private void SelectionDelegate(SpecialEventReward specialEventReward = null)
    {
        if (specialEventReward == null)
        {
            return;
        }

        SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;
        if (specialEvent != null)
        {
            SpecialEventRewardGiver rewardGiver = specialEvent.GetRewardGiver(specialEventReward);

            // Exploration rewards zoom the map to the location that gives them, and purchase
            // rewards open the event cat panel with KittyManager.Instance.Nosfurratu. Any other
            // giver type does nothing.
            switch (rewardGiver.Type)
            {
                case SpecialEventManager.RewardGiverType.Exploration:
                    LocationItem location = rewardGiver.RewardGiver as LocationItem;
                    MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location), false);
                    break;
                case SpecialEventManager.RewardGiverType.Purchase:
                    Singleton<PanelManager>.Instance.GetPanel<EventCatPanel>().ShowWithKitty(KittyManager.Instance.Nosfurratu);
                    break;
            }
        }

    }

    public void PopulateFindableItems(SpecialEvent specialEvent)
    {
        if (specialEvent == null)
        {
            return;
        }

        // Each call passes rewards of a single type, so every item reaches the matching branch
        // inside the generic method.
        this.PopulateFindableItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Cat), RareCatsContainer);
        this.PopulateFindableItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Furniture), FurnitureContainer);
        this.PopulateFindableItems(specialEvent.GetRewardsOfType(PlayerReward.Reward.Hat), HatsContainer);
    }

    public void OnExplore()
    {
    }
}
