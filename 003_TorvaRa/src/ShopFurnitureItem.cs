/*
 * Shop item asset for furniture that adds a prefab, a material and availability flags. It caps the
 * quantity for findable pieces and fills the shared name term with the Furniture category. The
 * category itself is set by SetCategory when the base Awake runs.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Shop Furniture Item.asset", menuName = "KittyKeeper/ShopItems/ShopFurnitureItem")]
public class ShopFurnitureItem : ShopItem
{
	public FurnitureItem FurniturePrefab => furniturePrefab;
	public Material FurnitureMaterial => furnitureMaterial;
	public bool StoryQuestFindable => storyQuestFindable;
	public ItemManager.FurnitureSubCategories SubCategory => subCategory;
	public bool IapItem
	{
		get { return iapItem; }
		set { iapItem = value; }
	}
	public bool IsFindable => findable;

	public override int Quantity
	{
		get
		{
			// Findable furniture outside special events is limited to one; otherwise the base
			// level and daily-reward rule applies.
			if (IsFindable && !IsSpecialEventItem)
			{
				return 1;
			}

			return base.Quantity;
		}
	}

	public override string NameTerm => string.Format(base.NameTerm, "Furniture", UniqueTranslationKey);
	/// <summary>
	/// Keeps at most the first five characters of ItemId, so IDs sharing a five-character prefix
	/// share a translation key.
	/// </summary>
	private string UniqueTranslationKey => ItemId.Length > 5 ? ItemId.Remove(5) : ItemId;

	[SerializeField]
	[Header("Furniture Details")]
	private FurnitureItem furniturePrefab;
	[SerializeField]
	private Material furnitureMaterial;
	[SerializeField]
	private bool storyQuestFindable;
	[SerializeField]
	protected ItemManager.FurnitureSubCategories subCategory;
	[SerializeField]
	private bool iapItem;
	[SerializeField]
	private bool findable;

	public static bool IsOwned(ShopItem shopItem) {
		return ItemManager.Instance.GetItemOwned(shopItem.ItemId);
	}

	protected override void SetCategory()
	{
		itemCategory = ItemManager.ItemCategories.Furniture;
	}
}
