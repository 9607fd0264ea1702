/*
 * One cat in the collection grid. It shows the image, a home marker when the cat is owned and
 * placed, an exploring marker, and for non-common cats in the player's collection a "+N%" bonus
 * from the cat's KittyItem. Purchasable cats also get a rewards badge set to 2. Tapping reports
 * the attributes and grid index to the selection callback and plays a meow.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CollectionCell : MonoBehaviour
{
	public delegate void OnSelectionDelegate(CustomKittyAttributes attributes, int index);

	[SerializeField]
	ManagedImage catImage;

	[SerializeField]
	TextMeshProUGUI newCat;

	[SerializeField]
	Image lockImage;

	[SerializeField]
	TextMeshProUGUI unlockLevel;

	[SerializeField]
	Image homeImage;

	[SerializeField]
	Image exploringImage;

	[SerializeField]
	Image multiplierImage;

	[SerializeField]
	TextMeshProUGUI multiplier;

	[SerializeField]
	RewardsBadge rewardsBadge;

	[SerializeField]
	TextMeshProUGUI catLevel;

	[SerializeField]
	CustomKittyAttributes attributes;
	public CustomKittyAttributes Attributes { get => attributes; }

	public int Index { get; set; }


	public OnSelectionDelegate selectionDelegate;

	public void SetSelectionDelegate(OnSelectionDelegate selectionDelegate)
	{
		this.selectionDelegate = selectionDelegate;
	}

	public void Configure(CustomKittyAttributes attributes, int index)
	{
		this.attributes = attributes;
		this.Index = index;

		// Lock and unlock-level visuals are hidden on every Configure; nothing here shows them
		// again.
		lockImage.gameObject.SetActive(false);
		unlockLevel.gameObject.SetActive(false);
		rewardsBadge.gameObject.SetActive(false);

		catImage.SetSprite(ManagedSprite.GetParameterWrapper(attributes, true, SpriteManager.TransparentSprite));
		homeImage.gameObject.SetActive(attributes.owned && attributes.placed);
		exploringImage.gameObject.SetActive(attributes.exploring);
		multiplierImage.gameObject.SetActive(false);
		multiplier.gameObject.SetActive(false);

		if (attributes.rarity != KittyController.Rarity.Common)
		{
			KittyItem catItem = KittyManager.Instance.GetKittyItem(attributes.catId);
			if (catItem != null)
			{
				// Only cats present in the player's collection get the bonus display.
				bool isOwnedCat = BetterSingleton<PlayerKitties>.Instance.CatCollection.Contains(attributes);
				if (isOwnedCat)
				{
					ShowMultiplierUI(catItem);
				}
			}
		}

		// Looked up again regardless of rarity, so common purchasable cats also get the rewards
		// badge.
		KittyItem item = KittyManager.Instance.GetKittyItem(attributes.catId);
		if (item != null && item.Purchasable)
		{
			rewardsBadge.gameObject.SetActive(true);
			rewardsBadge.SetMultiplier(2);
		}
	}

	void ShowMultiplierUI(KittyItem kitty)
	{
		// Example: Multiplier 15 shows "+15%"; 0 or below hides both parts, so the "0%" text stays
		// hidden.
		bool showMultiplier = kitty.Multiplier > 0;
		multiplierImage.gameObject.SetActive(showMultiplier);
		multiplier.gameObject.SetActive(showMultiplier);
		multiplier.text = showMultiplier ? string.Format("+{0}%", kitty.Multiplier) : "0%";
	}

	public void OnSelection()
	{
		if (selectionDelegate != null)
		{
			selectionDelegate(attributes, Index);
		}
		MKAudioManager.Play("Meow", Utils.SoundLibraries.Sounds);
	}

}
