/*
 * Describes one cat biography entry (an interest, a personality trait or a favourite food) tagged
 * with a rarity, and builds its translation key from the rarity, the type and the asset name.
 * Comparison checks a search value against the asset name and the alternative search terms before
 * it falls back to the translated text.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Cat Bio Item.asset", menuName = "KittyKeeper/CatBio/CatBioItem")]
public class CatBioItem : ScriptableObject
{
    [SerializeField] private CatBioType type;
    [SerializeField] private KittyController.Rarity rarity;
    [SerializeField] private string[] alternativeSearchTerms;

    // Not necessary to use this method from an asset
    public CatBioItem(KittyController.Rarity rarity, CatBioType type)
    {
        this.rarity = rarity;
        this.type = type;
    }

    /// <summary>
    /// Hides ScriptableObject.CreateInstance so code can build an entry in memory, with rarity and
    /// type already set and no asset behind it.
    /// </summary>
    internal new static T CreateInstance<T>(KittyController.Rarity rarity, CatBioType type) where T:CatBioItem
    {
        CatBioItem data = ScriptableObject.CreateInstance<CatBioItem>();
        data.type = type;
        data.rarity = rarity;
        return data as T;
    }

    public CatBioType Type
    {
        get
        {
            return type;
        }
    }

    public KittyController.Rarity Rarity
    {
        get
        {
            return rarity;
        }
    }

    public string Term
    {
        get
        {
            // Enum values format as their member names, so rarity R, type Interest and an asset
            // named Yarn give Cats/Bio/R/Interest/Yarn.
            return String.Format("Cats/Bio/{0}/{1}/{2}", rarity, type.ToString(), name);
        }
    }

    public string Text
    {
        get
        {
            return Translation.Get(Term);
        }
    }


    /// <summary>
    /// An exact, case-sensitive match on the asset name or on any alternative term returns 0. Only
    /// when none matches is the localized Text compared with value.
    /// </summary>
    public static int Comparison(CatBioItem item, string value)
    {
        if (String.Compare(item.name, value) == 0)
            return 0;

        foreach (string searchTerm in item.alternativeSearchTerms)
        {
            if (String.Compare(searchTerm, value) == 0)
                return 0;
        }

        if (String.Compare(item.Text, value) <= 0)
            return -1;
        if (String.Compare(item.Text, value) >= 0)
            return 1;
        return 0;
    }

    public enum CatBioType
    {
        Interest,
        Personality,
        FavouriteFood
    }
}
