/*
 * Holds the inspector list of cat assets and answers lookups over it: by exact id, by display name
 * with the asset name as a fallback, and by rarity. Each lookup skips null entries and entries
 * without attributes. Special cats resolve through ids held by PlayerKitties, so they read null
 * until a matching asset is in the list. Adventures copies are recognised by an id prefix, and
 * trait names go through the translation table with the raw name as a fallback.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Catalog of the cats the game knows (KittyItem assets), with lookups by id, name and rarity and
/// the special cats sold or given by offers and events.
/// </summary>
public class KittyManager : Singleton<KittyManager>
{
    [SerializeField] private List<KittyItem> kitties = new List<KittyItem>();
    [SerializeField] private List<KittyItem> kittiesToIntroduce = new List<KittyItem>();
    [SerializeField] private bool hideStCatrick;
    [SerializeField] private Transform kittyCelebrationTransitionPoints;

    public static Transform KittyCelebrationTransitionPoints { get; private set; }

    public List<KittyItem> Kitties { get { return kitties; } }
    public List<KittyItem> KittiesToIntroduce { get { return kittiesToIntroduce; } }
    public bool HideStCatrick { get { return hideStCatrick; } }

    /// <summary>
    /// Each of these looks up the cat on every read and is null when the identifier is empty or
    /// matches no asset.
    /// </summary>
    public KittyItem Tipple { get { return GetKittyItem(PlayerKitties.Instance.TippleIdentifier); } }
    public KittyItem Kola { get { return GetKittyItem(PlayerKitties.Instance.KolaIdentifier); } }
    public KittyItem Nosfurratu { get { return GetKittyItem(PlayerKitties.Instance.NosfurratuIdentifier); } }
    public KittyItem Rudolph { get { return GetKittyItem(PlayerKitties.Instance.RudolphIdentifier); } }
    public KittyItem SantaPaws { get { return GetKittyItem(PlayerKitties.Instance.SantaPawsIdentifier); } }
    public KittyItem Snowy { get { return GetKittyItem(PlayerKitties.Instance.SnowyIdentifier); } }

    protected override void Awake()
    {
        base.Awake();
        // Copied into a static so the points can be reached without the instance; the static stays
        // null until Awake runs.
        KittyCelebrationTransitionPoints = kittyCelebrationTransitionPoints;
    }

    /// <summary>
    /// Cats whose picture is generated and saved on the device rather than shipped as a sprite.
    /// </summary>
    public static bool IsSpriteCreatedFromTexture(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            return false;
        }

        // Goes through Instance, so the adventures check needs the manager to exist.
        return kitty.rarity == KittyController.Rarity.Common || Instance.IsAdventuresKitty(kitty.catId);
    }

    public KittyItem GetKittyItem(string catId)
    {
        if (string.IsNullOrEmpty(catId))
        {
            return null;
        }

        // When ids repeat, the first match in list order wins.
        return kitties.FirstOrDefault(kitty => kitty != null && kitty.Attributes != null && kitty.Attributes.catId == catId);
    }

    public CustomKittyAttributes GetKittyAttributesWithId(string catId)
    {
        KittyItem kittyItem = GetKittyItem(catId);
        return kittyItem != null ? kittyItem.Attributes : null;
    }

    public KittyItem GetKittyItemWithName(string kittyName)
    {
        if (string.IsNullOrEmpty(kittyName))
        {
            return null;
        }

        // The display name is tried over the whole list before any asset name, so a display-name
        // match later in the list beats an asset-name match earlier in it.
        return kitties.FirstOrDefault(kitty => kitty != null && kitty.Attributes != null && kitty.Attributes.GeneratedOrUserDefinedName == kittyName)
            ?? kitties.FirstOrDefault(kitty => kitty != null && kitty.name == kittyName);
    }

    public List<KittyItem> GetKittiesWithRarity(KittyController.Rarity rarity)
    {
        return kitties.Where(kitty => kitty != null && kitty.Attributes != null && kitty.Attributes.rarity == rarity).ToList();
    }

    public List<CustomKittyAttributes> GetAttributesFromRarity(KittyController.Rarity rarity)
    {
        // Builds a new list on each call, so callers can change it without touching the catalog.
        return GetKittiesWithRarity(rarity).Select(kitty => kitty.Attributes).ToList();
    }

    /// <summary>
    /// Kitty Adventures cats are copies of a catalog cat whose id gets a counter appended, so a copy
    /// is found through the catalog id it starts with.
    /// </summary>
    public bool IsAdventuresKitty(string catId)
    {
        if (string.IsNullOrEmpty(catId))
        {
            return false;
        }

        // An exact catalog match decides on its own, even when the id also starts with another
        // adventures cat's id.
        KittyItem kittyItem = GetKittyItem(catId);
        if (kittyItem != null)
        {
            return kittyItem.IsKittyAdventuresItem;
        }

        // Example: catalog id "kitten" matches a copy "kitten12". Any id that begins with an
        // adventures cat's catalog id counts.
        return kitties.Any(kitty => kitty != null && kitty.IsKittyAdventuresItem && kitty.Attributes != null
            && !string.IsNullOrEmpty(kitty.Attributes.catId) && catId.StartsWith(kitty.Attributes.catId));
    }

    public string TranslateTrait(string trait)
    {
        if (string.IsNullOrEmpty(trait))
        {
            return string.Empty;
        }

        string term = string.Format("Cats/Trait/{0}", trait);
        // For the trait "Shy" the term is "Cats/Trait/Shy"; a trait with no translation is shown
        // as it is.
        return Translation.Has(term) ? Translation.Get(term) : trait;
    }
}
