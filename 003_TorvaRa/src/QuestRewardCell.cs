/*
 * Shows a quest reward's icon. Setting QuestReward stores the reward and copies its type, while
 * setting RewardType changes only the type. Both then redraw through UpdateRewardType. It picks a
 * preloaded shadow sprite for coin, gem and XP, looks up hardware and furniture by the reward's
 * item id, and shows a transparent sprite for any other type. Amount exposes the label so callers
 * can fill it; this class never writes to it.
 */
using System;
using System.Linq;
using TorvaRa;
using TorvaRa.FurnitureEditor;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class QuestRewardCell : MonoBehaviour
{
    private Reward.QuestReward reward;
    
    private Reward.CurrencyTypes rewardType;

    public Reward.QuestReward QuestReward
    {
        get
        {
            return reward;
        }

        set
        {
            reward = value;
            rewardType = reward.type;
            
            UpdateRewardType();
        }
    }

    public Reward.CurrencyTypes RewardType
    {
        get
        {
            return rewardType;
        }
        set
        {
            rewardType = value;
            UpdateRewardType();
        }
    }

    [SerializeField]
    private ManagedImage rewardImage;

    [SerializeField]
    private TextMeshProUGUI amount;
    public TextMeshProUGUI Amount {  get { return amount; } }

    /// <summary>
    /// Does nothing when no image is assigned. The hardware and furniture cases read itemId from
    /// the reward last assigned through QuestReward, even when RewardType was changed afterwards.
    /// </summary>
    public void UpdateRewardType()
    {
        if (rewardImage == null)
        {
            return;
        }
        
        switch(RewardType)
        {
            case Reward.CurrencyTypes.Coin:
                rewardImage.SetSprite(SpriteManager.GetPreloadedSprite("Coin_Shadow", null));
                break;
            case Reward.CurrencyTypes.Gem:
                rewardImage.SetSprite(SpriteManager.GetPreloadedSprite("Gem_Shadow", null));
                break;
            case Reward.CurrencyTypes.XP:
                rewardImage.SetSprite(SpriteManager.GetPreloadedSprite("Star_Shadow", null));
                break;
            case Reward.CurrencyTypes.Hardware:
                var material = HardwareManager.Instance.GetHardwareItem(reward.itemId);
                rewardImage.SetSprite(ManagedSprite.GetParameterWrapper(material, SpriteManager.TransparentSprite));
                break;
            case Reward.CurrencyTypes.Furniture:
                // Null entries are skipped; when no shop item has the id, the lookup yields null
                // and that null is passed on.
                var shopItem = ItemManager.Instance.ShopItems.FirstOrDefault(item => item != null && item.ItemId == reward.itemId);
                rewardImage.SetSprite(ManagedSprite.GetParameterWrapper(shopItem, true, SpriteManager.TransparentSprite));
                break;
            default:
                rewardImage.SetSpriteAsTransparent();
                break;
        }
        
        // Applied after every branch, including the transparent one.
        rewardImage.preserveAspect = true;
    }
}
