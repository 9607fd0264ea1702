/*
 * Fills one day slot of a seven-day daily reward strip. Configure stores the day index and reward,
 * writes the day label and amount, and picks an icon through GetItemSpriteParameterWrapper. It
 * then styles the cell against the current reward day read from DataController: the current day
 * gets the banner and the selected background sprite, and earlier days are dimmed to half alpha.
 * Configure must store dailyReward before the icon lookup runs, because the lookup reads that
 * field.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DailyRewardsCell : MonoBehaviour {
    [SerializeField] TextMeshProUGUI day;
    [SerializeField] Image banner;
    [SerializeField] ManagedImage item;
    [SerializeField] TextMeshProUGUI amount;
    [SerializeField] Image complete;
    [SerializeField] Sprite selectedSprite;

    int dayIndex;
    DailyReward dailyReward;

    public int DayIndex { get { return dayIndex; } }

    // Initialise
    public void Configure(int dayIndex, DailyReward dailyReward, bool completed = false) {
        this.dayIndex = dayIndex;
        this.dailyReward = dailyReward;
        
        // Day labels are one-based, so dayIndex 0 shows the translated day word followed by 1.
        day.text = string.Format("{0} {1}", Translation.Get("Time/Day"), (dayIndex + 1));
        // Amounts of 1 or less show no number, so a single reward reads as just its icon. Larger
        // amounts get group separators from the current culture, so 2500 shows as 2,500.
        amount.text = (dailyReward.amount > 1) ? string.Format("{0}", dailyReward.amount.ToString ("n0")) : string.Empty;
        item.SetSprite(GetItemSpriteParameterWrapper());
        item.preserveAspect = true;

        // Check if completed today
        complete.gameObject.SetActive (completed);

        // Check if current day to show today's reward
        int currentRewardDay = DataController.Instance.DailyRewardCurrentDay % 7;
        banner.gameObject.SetActive(currentRewardDay == dayIndex);
        if (currentRewardDay == dayIndex) {
            GetComponent<Image>().sprite = selectedSprite;
        }

        // Fade out days in the past
        if (dayIndex < currentRewardDay) {
            var imageComponent = GetComponent<Image>();
            var color = imageComponent.color;
            color.a = 0.5f;
            imageComponent.color = color;

            color = item.color;
            color.a = 0.5f;
            item.color = color;

            color = day.color;
            color.a = 0.5f;
            day.color = color;

            color = amount.color;
            color.a = 0.5f;
            amount.color = color;
        }
    }

    /// <summary>
    /// Maps the stored reward to sprite load parameters. Furniture and treats load by a resource
    /// path built from the identifier, and coins and gems use preloaded sprites. Any other type, or
    /// an empty identifier, falls through to a wrapper around the safe fallback with a transparent
    /// sprite behind it.
    /// </summary>
    ManagedSprite.ParameterWrapper GetItemSpriteParameterWrapper(Sprite fallbackSprite = null)
    {
        Sprite safeFallbackSprite = ManagedSprite.GetSafeFallback(fallbackSprite);

        // Setup icon
        switch (dailyReward.reward) {
            case PlayerReward.Reward.Furniture: {
                if (!string.IsNullOrEmpty(dailyReward.identifier)) {
                    return ManagedSprite.GetParameterWrapper("ShopItemImages/Thumbs/" + dailyReward.identifier, safeFallbackSprite);
                }

                break;
            }
            case PlayerReward.Reward.Treat: {
                if (!string.IsNullOrEmpty(dailyReward.identifier)) {
                    // The identifier containing a space gets a fixed path; every other treat uses
                    // its identifier directly as the resource name.
                    if (dailyReward.identifier == "Jelly Mice") {
                        return ManagedSprite.GetParameterWrapper("Treats/JellyMice", safeFallbackSprite);
                    }

                    return ManagedSprite.GetParameterWrapper("Treats/" + dailyReward.identifier, safeFallbackSprite);
                }

                break;
            }
            case PlayerReward.Reward.Coins: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Coin_Shadow"), ManagedSprite.LoadOrigins.Preloaded, safeFallbackSprite);
            }
            case PlayerReward.Reward.Gems: {
                return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Gem_Shadow"), ManagedSprite.LoadOrigins.Preloaded, safeFallbackSprite);
            }
        }

        return new ManagedSprite.ParameterWrapper(safeFallbackSprite, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }
}
