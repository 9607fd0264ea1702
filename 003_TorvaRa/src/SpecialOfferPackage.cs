/*
 * Asset grouping the kitties, shop items and hat items offered together in one special offer, with
 * a membership check on the kitty list.
 */
using System.Collections.Generic;

using UnityEngine;

[CreateAssetMenu(fileName = "New SpecialOfferPackage.asset", menuName = "KittyKeeper/SpecialOffers/SpecialOfferPackage")]
public class SpecialOfferPackage : ScriptableObject
{
    [SerializeField] private List<KittyItem> kittyItems;
    [SerializeField] private List<ShopItem> shopItems;
    [SerializeField] private List<ShopHatItem> shopHatItems;

    public List<KittyItem> KittyItems
    {
        get
        {
            return kittyItems;
        }
    }

    public List<ShopItem> ShopItems
    {
        get
        {
            return shopItems;
        }
    }

    public List<ShopHatItem> ShopHatItems
    {
        get
        {
            return shopHatItems;
        }
    }

    public bool ContainsKitty(KittyItem kitty)
    {
        // Uses List.Contains, so matching follows KittyItem's Equals, which is reference equality
        // unless that type overrides it.
        return KittyItems.Contains(kitty);
    }
}
