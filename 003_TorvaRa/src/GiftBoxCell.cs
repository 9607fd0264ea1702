/*
 * Shows one gift reward. Configure stores the reward, sets the icon from its type and the
 * formatted amount, and hides the number for zero amounts and for single object rewards. Ribbons,
 * coins and gems use preloaded sprites, and treats, chests and hats use their typed items. Any
 * other type, or a stored reward that is not the matching subclass, gets the safe fallback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GiftBoxCell : MonoBehaviour {

    [SerializeField] ManagedImage giftImage;
    [SerializeField] TextMeshProUGUI giftAmount;

    BaseReward playerReward;

    /// <summary>
    /// playerReward must be stored before GetSpriteParameterWrapperForType runs, because its treat,
    /// chest and hat cases cast it.
    /// </summary>
    public void Configure(BaseReward playerReward) {
        this.playerReward = playerReward;
        PlayerReward reward = playerReward.GetReward();

        // Setup icon
        giftImage.SetSprite(GetSpriteParameterWrapperForType(reward.type));
        giftImage.preserveAspect = true;

        // Setup number
        int amount = reward.amount;
        giftAmount.text = amount.ToString("n0");
        // An amount of 0 hides the label. An amount of 1 also hides it for cats, furniture, hats
        // and chests, so one chest shows only its icon while one coin shows 1.
        giftAmount.gameObject.SetActive(amount > 0);
        if (IsObjectReward(reward.type) && amount == 1) {
            giftAmount.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike the exploration cell's version of this check, chests count as objects here.
    /// </summary>
    bool IsObjectReward(PlayerReward.Reward type) {
        if (type == PlayerReward.Reward.Cat ||
            type == PlayerReward.Reward.Furniture ||
            type == PlayerReward.Reward.Hat ||
            type == PlayerReward.Reward.Chest) {
            return true;
        }

        return false;
    }

    ManagedSprite.ParameterWrapper GetSpriteParameterWrapperForType(PlayerReward.Reward type, Sprite fallbackSprite = null) {
        Sprite safeFallbackSprite = ManagedSprite.GetSafeFallback(fallbackSprite);

        // Setup icon
        switch (type) {
            case PlayerReward.Reward.Ribbon: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Ribbon"), ManagedSprite.LoadOrigins.Preloaded, safeFallbackSprite);
            }
            case PlayerReward.Reward.Coins: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("MainCoin"), ManagedSprite.LoadOrigins.Preloaded, safeFallbackSprite);
            }
            case PlayerReward.Reward.Gems: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("MainGem"), ManagedSprite.LoadOrigins.Preloaded, safeFallbackSprite);
            }
            case PlayerReward.Reward.Treat: {
                TreatReward treatReward = playerReward as TreatReward;
                if (treatReward != null) {
                    // TreatReward.GetTreatItem resolves the treat item from the reward before the
                    // parameters are built.
                    return ManagedSprite.GetParameterWrapper(TreatReward.GetTreatItem(treatReward), safeFallbackSprite);
                }

                break;
            }
            case PlayerReward.Reward.Chest: {
                ChestReward chestReward = playerReward as ChestReward;
                if (chestReward != null) {
                    return ManagedSprite.GetParameterWrapper(chestReward.ChestType, false, safeFallbackSprite);
                }

                break;
            }
            case PlayerReward.Reward.Hat: {
                HatReward hatReward = playerReward as HatReward;
                if (hatReward != null && hatReward.HatItem != null) {
                    return ManagedSprite.GetParameterWrapper(hatReward.HatItem, false, safeFallbackSprite);
                }

                break;
            }
        }

        // Types with no case here, and cases whose cast fails, show the safe fallback with
        // transparency behind it.
        return new ManagedSprite.ParameterWrapper(safeFallbackSprite, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }
}
