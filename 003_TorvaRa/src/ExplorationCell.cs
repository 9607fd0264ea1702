/*
 * Shows one reward in an exploration list. Configure stores the reward, sets the icon from its
 * type and the amount text, and tints the background if the reward is furniture that one of the
 * first two quests asks for. Icons come from preloaded sprites, resource paths or typed items
 * depending on the type, with a safe fallback when the concrete reward class or its item is
 * missing. Candy icons follow the current special event's category, and challenge items are
 * resolved by KittyAdventuresManager.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using TorvaRa.Quests;

public class ExplorationCell : MonoBehaviour {

    [SerializeField] ManagedImage itemImage;
    [SerializeField] TextMeshProUGUI amount;

    BaseReward playerReward;

    /// <summary>
    /// Background tint used by CheckAcquiredFurnitureQuest while StoryChainController reports an
    /// active story chain; a new Color is built on each read.
    /// </summary>
    Color StoryChainColour {
        get {
            return new Color(77f/255f, 153f/255f, 218f/255f, 1f);
        }
    }

    /// <summary>
    /// Tint for the same quest match when no story chain is active.
    /// </summary>
    Color QuestColour {
        get {
            return new Color(200f/255f, 100f/255f, 218f/255f, 1f);
        }
    }

    /// <summary>
    /// Both UI references are null-checked, so a prefab without an icon or amount label still
    /// configures. The quest tint check runs in every case.
    /// </summary>
    public void Configure(BaseReward playerReward) {
        this.playerReward = playerReward;
        PlayerReward reward = playerReward.GetReward();

        // Setup icon
        if (itemImage != null) {
            itemImage.SetSprite(GetParameterWrapper(reward.type));
            itemImage.preserveAspect = true;
        }

        // Setup number
        if (amount != null) {
            // This local shadows the label field, which is why the text component is reached
            // through this.amount.
            int amount = reward.amount;
            this.amount.text = string.Format("{0}", amount.ToString ("n0"));
            // Zero or negative amounts hide the label, and so does a single cat, furniture or hat.
            // Three coins show 3, while one furniture item shows only its icon.
            this.amount.gameObject.SetActive(amount > 0);
            if (IsObjectReward(reward.type) && amount == 1) {
                this.amount.gameObject.SetActive(false);
            }
        }

        CheckIfQuestReward();
    }

    /// <summary>
    /// Cats, furniture and hats count as object rewards here; chests do not, unlike the same check
    /// in GiftBoxCell.
    /// </summary>
    bool IsObjectReward(PlayerReward.Reward type) {
        if (type == PlayerReward.Reward.Cat ||
            type == PlayerReward.Reward.Furniture ||
            type == PlayerReward.Reward.Hat) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Tints the image and returns true only if the quest in the given slot is an acquire-furniture
    /// quest whose conditional strings include this reward's shop item ID. A missing quest, another
    /// kind of quest or no match returns false and leaves the colour untouched.
    /// </summary>
    bool CheckAcquiredFurnitureQuest(int index, FurnitureReward reward, Image image) {
        // Get current quest
        IQuest quest = KittyQuestManager.Instance.Quests.GetQuest(index);
        if (quest == null) {
            return false;
        }

        // Check if this is an acquire furniture quest
        AcquireFurnitureQuestFactory.AcquireFurnitureQuest acquireFurnitureQuest = quest as AcquireFurnitureQuestFactory.AcquireFurnitureQuest;
        if (acquireFurnitureQuest == null) {
            return false;
        }

        // If is then check if this is the reward we're looking for
        string[] conditionalStrings = acquireFurnitureQuest.GetConditionalStrings();
        foreach(string conditional in conditionalStrings) {
            if (conditional == reward.ShopItem.ItemId) {
                // Colour whether in story chain or not
                image.color = StoryChainController.Instance.StoryChainActive ? StoryChainColour : QuestColour;
            
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Resets the background to white first, so a reused cell loses any earlier tint. It then
    /// checks quest slot 0 and tries slot 1 only if slot 0 does not match, so slot 0 decides the
    /// colour when both match. Non-furniture rewards stay white.
    /// </summary>
    void CheckIfQuestReward() {
        var image = GetComponent<Image>();
        if (image == null) {
            return;
        }

        // Reset by default
        image.color = Color.white;

        // Get reward type
        FurnitureReward reward = playerReward as FurnitureReward;
        if (reward == null) {
            return;
        }

        // Check furniture quests
        if (CheckAcquiredFurnitureQuest(0, reward, image)) {
            return;
        }
        CheckAcquiredFurnitureQuest(1, reward, image);
    }

    /// <summary>
    /// Chooses sprite load parameters by reward type. Cases that need a concrete reward subclass
    /// cast the stored playerReward, and break to the final fallback when the cast or its item is
    /// null. The challenge item case passes the transparent sprite instead of the computed
    /// fallback.
    /// </summary>
    ManagedSprite.ParameterWrapper GetParameterWrapper(PlayerReward.Reward type, Sprite fallbackSprite = null) {
        Sprite safeFallbackSprite = ManagedSprite.GetSafeFallback(fallbackSprite);

        switch (type) {
            case PlayerReward.Reward.Coins: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("MainCoin"), ManagedSprite.LoadOrigins.Preloaded, safeFallbackSprite);
            }
            case PlayerReward.Reward.Gems: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("MainGem"), ManagedSprite.LoadOrigins.Preloaded, safeFallbackSprite);
            }
            case PlayerReward.Reward.Cat: {
                return ManagedSprite.GetParameterWrapper(PlayerKitties.UnknownCatSilhouetteSpriteResourcePath, safeFallbackSprite);
            }
            case PlayerReward.Reward.Furniture: {
                FurnitureReward furnitureReward = playerReward as FurnitureReward;
                if (furnitureReward != null && furnitureReward.ShopItem != null) {
                    return ManagedSprite.GetParameterWrapper(furnitureReward.ShopItem, false, safeFallbackSprite);
                }

                break;
            }
            case PlayerReward.Reward.Hardware: {
                HardwareReward hardwareReward = playerReward as HardwareReward;
                if (hardwareReward != null && hardwareReward.Hardware != null) {
                    return ManagedSprite.GetParameterWrapper(hardwareReward.Hardware, safeFallbackSprite);
                }

                break;
            }
            case PlayerReward.Reward.XP: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Star"), ManagedSprite.LoadOrigins.Preloaded, safeFallbackSprite);
            }
            case PlayerReward.Reward.Hat: {
                HatReward hatReward = playerReward as HatReward;
                if (hatReward != null && hatReward.HatItem != null) {
                    return ManagedSprite.GetParameterWrapper(hatReward.HatItem, false, safeFallbackSprite);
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
            // Candy is drawn as the current event's currency; with no running event it falls
            // through to the default wrapper.
            case PlayerReward.Reward.Candy: {
                SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;
                if (currentEvent != null) {
                    return GetParameterWrapper(currentEvent.EventCategory, safeFallbackSprite);
                }

                break;
            }
            case PlayerReward.Reward.Ribbon: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Ribbon"), ManagedSprite.LoadOrigins.Preloaded, safeFallbackSprite);
            }
            case PlayerReward.Reward.ChallengeItem: {
                if (KittyAdventuresManager.Instance != null) {
                    return KittyAdventuresManager.Instance.GetParameterWrapperForChallengeItem(SpriteManager.TransparentSprite);
                }

                break;
            }
        }

        // Default wrapper: the safe fallback is the sprite shown, with a transparent sprite as its
        // own fallback.
        return new ManagedSprite.ParameterWrapper(safeFallbackSprite, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    /// <summary>
    /// Maps an event category to its preloaded candy sprite; a category with no case here yields a
    /// wrapper around spriteFallback.
    /// </summary>
    ManagedSprite.ParameterWrapper GetParameterWrapper(SpecialEventManager.EventCategory eventCategory, Sprite spriteFallback) {
        switch (eventCategory) {
            case SpecialEventManager.EventCategory.Christmas: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("CandyCane_Shadow"), ManagedSprite.LoadOrigins.Preloaded, spriteFallback);
            }
            case SpecialEventManager.EventCategory.Easter: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Egg_Shadow"), ManagedSprite.LoadOrigins.Preloaded, spriteFallback);
            }
            case SpecialEventManager.EventCategory.Halloween: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Candy_Shadow"), ManagedSprite.LoadOrigins.Preloaded, spriteFallback);
            }
        }

        return new ManagedSprite.ParameterWrapper(spriteFallback, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

}
