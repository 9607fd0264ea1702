/*
 * A shop item for clothing with a sub-category. Its translation term fills the base term with
 * Clothes and a key cut from the item id.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopClothesItem : ShopItem {
    [SerializeField, Header("Clothes Details")] protected ItemManager.ClothingSubCategories subCategory;

    public ItemManager.ClothingSubCategories SubCategory { get { return subCategory; } }

    public override string NameTerm
    {
        get
        {
            // base.NameTerm is used here as a format string for those two values.
            return string.Format(base.NameTerm, "Clothes", UniqueTranslationKey);
        }
    }

    string UniqueTranslationKey
    {
        get
        {
            // Keeps the first five characters, e.g. hat01red becomes hat01; shorter ids stay
            // whole.
            return ItemId.Length > 5 ? ItemId.Remove(5) : ItemId;
        }
    }

    protected override void SetCategory()
    {
        itemCategory = ItemManager.ItemCategories.Furniture;
    }
}
