/*
 * Hat asset built on ShopItem that adds an image name, a duration and reward flags, with its own
 * sprite folder and the Hats name term.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Hat Item.asset", menuName = "KittyKeeper/HatItems/Hat")]
public class ShopHatItem : ShopItem
{
    [SerializeField]
    private string imageName;
    [SerializeField]
    private int duration;
    [SerializeField]
    private bool explorationReward;
    [SerializeField]
    private bool questReward;

    public static bool IsHatOwned(ShopHatItem shopHatItem) {
        return HatManager.Instance.GetHatOwned(shopHatItem);
    }

    public string ImageName
    {
        get { return imageName; }
    }
    public int Duration
    {
        get { return duration; }
    }

    public bool ExplorationReward
    {
        get { return explorationReward; }
    }

    public bool QuestReward
    {
        get { return questReward; }
    }

    /// <summary>
    /// Turns the multiplier into a percentage; for example, 0.25 gives 25.
    /// </summary>
    public float XpPercent => XpMultiplier * 100;

	public override string GetSpriteResourcePath(bool thumbnail = false)
	{
		// The full image path is HatItemImages/<itemId>, and the thumbnail adds Thumbs/ before the
		// ID.
		return string.Format("HatItemImages/{0}", (thumbnail ? "Thumbs/" : string.Empty) + itemId);
	}

	/// <summary>
	/// Uses the whole ItemId as the key, unlike furniture.
	/// </summary>
	public override string NameTerm => string.Format(base.NameTerm, "Hats", UniqueTranslationKey);
	private string UniqueTranslationKey => ItemId;

	protected override void SetCategory()
	{
		itemCategory = ItemManager.ItemCategories.Hat;
	}
}
