/*
 * Describes an exploration location: its map icon, characters and places, a rare-cat lure recipe,
 * and the cats, furniture, hats and clothing that can be found there. When the asset loads, it
 * marks its furniture and hat rewards with itself as their location. Visit times scale with the
 * player's level. CalculateChance scores a player's lure combo against the location's recipe,
 * averaging only the fish types the recipe asks for.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New Location Item.asset", menuName = "KittyKeeper/LocationItems/Location")]
public class LocationItem : ScriptableObject
{
    // Common stuffs
    [SerializeField, FormerlySerializedAs("locationName")] private string id;
    [SerializeField] private string mapIcon;
    [SerializeField] private bool hasVisited;
    [SerializeField] private List<CharacterItem> characters;
    [SerializeField] private List<string> places;
    [SerializeField] private int chanceMultiplier;
    [SerializeField, Header("Rare cat recipes")] private LureCombo locationLureCombo;
    [SerializeField] private List<CatReward> locationKitties;
    [SerializeField] private List<FurnitureReward> locationFurniture;
    [SerializeField] private List<HatReward> locationHats;
    [SerializeField] private List<ShopClothesItem> locationClothing;
    [SerializeField, Range(0, 1)] private float maximumChanceBonusPercentage;
    [SerializeField, Header("Exploration")] private int minVisitTime = 30;
    [SerializeField] private int maxVisitTime = 60;

    public string Id { get { return id; } }

    /// <summary>
    /// The term uses the asset name, not the id field.
    /// </summary>
    public string NameTerm { get { return string.Format("Locations/{0}/Name", name); } }

    public string NameText { get { return Translation.Get(NameTerm); } }

    public string MapIcon { get { return mapIcon; } }

    //A path to the location's sprite
    public string MapIconSpriteResourcePath(bool zoomed = false)
    {
        // Zoomed art is keyed by the asset name; the map icon is keyed by the mapIcon field.
        if (zoomed)
            return string.Format("MapLocations/{0}", name);
        return string.Format("MapIcons/{0}", mapIcon);
    }

    public bool HasVisited { get { return hasVisited; } }

    public List<CharacterItem> Characters { get { return characters; } }

    public List<string> Places { get { return places; } }

    public int ChanceMultiplier { get { return chanceMultiplier; } }

    //Called when this data asset is loaded
    private void OnEnable()
    {
        // Sets each reward item's Location back to this asset. Entries with no item are skipped.
        foreach(var furniReward in locationFurniture)
        {
            if(furniReward.ShopItem != null)
            furniReward.ShopItem.Location = this;
        }
        foreach(var hat in locationHats)
        {
            if(hat.HatItem != null)
            hat.HatItem.Location = this;
        }
    }

    //Exploration
    public int MinVisitTime { get { return minVisitTime; } }
    public int MaxVisitTime { get { return maxVisitTime; } }

    /// <summary>
    /// Below level 10, both bounds are multiplied by the level; e.g. level 3 turns 30 and 60 into
    /// 90 and 180. From level 10 on, the range is fixed at 600 to 18000. Integer Random.Range
    /// excludes the maximum.
    /// </summary>
    public virtual int GetRandomVisitTime()
    {
        int min = minVisitTime;
        int max = maxVisitTime;
        if (PlayerLevel.Instance.Level < 10)
        {
            min *= (int)PlayerLevel.Instance.Level;
            max *= (int)PlayerLevel.Instance.Level;
        }
        else
        {
            min = 600;
            max = 18000;
        }
        return UnityEngine.Random.Range(min, max);
    }

    //Rare cat recipes
    [System.Serializable]
    public struct LureCombo
    {
        public int salmon;
        public int tuna;
        public int mackerel;

        public LureCombo(int salmon, int tuna, int mackerel)
        {
            this.salmon = salmon;
            this.tuna = tuna;
            this.mackerel = mackerel;
        }

        /// <summary>
        /// Counts all three fish; e.g. 2, 1 and 3 give 6.
        /// </summary>
        public int TotalLures { get { return salmon + tuna + mackerel; } }
    }
    public LureCombo LocationLureCombo { get { return locationLureCombo; } }
    public List<CatReward> LocationKitties { get { return locationKitties; } }
    /// <summary>
    /// Cats whose catId is not yet in the player's collection. A new list is built on each read.
    /// </summary>
    public List<CatReward> LocationKittiesUnfound
    {
        get
        {
            List<CatReward> result = new List<CatReward>();
            foreach(CatReward cat in locationKitties)
            {
                if(PlayerKitties.Instance.CatCollection.Where(kitty => kitty.catId == cat.KittyItem.Attributes.catId).Count() == 0)
                {
                    result.Add(cat);
                }
            }
            return result;
        }
    }

    public List<FurnitureReward> LocationFurniture { get { return locationFurniture; } }
    /// <summary>
    /// Furniture rewards whose shop item ItemManager reports as not owned, rebuilt on each read.
    /// </summary>
    public List<FurnitureReward> LocationFurnitureUnfound
    {
        get
        {
            List<FurnitureReward> result = new List<FurnitureReward>();
            foreach(FurnitureReward item in locationFurniture)
            {
                if (!ItemManager.Instance.GetItemOwned(item.ShopItem))
                {
                    result.Add(item);
                }
            }
            return result;
        }
    }
    public List<HatReward> LocationHats { get { return locationHats; } }
    public List<ShopClothesItem> LocationClothing { get { return locationClothing; } }

    //The maximum chance that can be provided by clothing
    public float MaximumChanceBonusPercentage { get { return maximumChanceBonusPercentage; } }

    /// <summary>
    /// Scores one fish type from 0 to 1. A zero requirement scores 0 and adds nothing to
    /// divisionAmount, so that type is left out of the average. Meeting or passing the requirement
    /// scores 1. Falling short scores 1 minus the shortfall over the requirement; e.g. requirement
    /// 4 with 3 given scores 0.75, and 0 given scores 0.
    /// </summary>
    private float GetCompletionPercentage(int locationCombo, int combo, ref float divisionAmount)
    {
        float percentage = 0;
        int difference = Mathf.Abs(locationCombo - combo);
        if (locationCombo != 0)
        {
            if (locationCombo - combo < 0) percentage = 1;
            else percentage = Mathf.Clamp01(1 - (float)difference / (float)locationCombo);
            divisionAmount += 1f;
        }

        return percentage;
    }

    /// <summary>
    /// Averages the per-fish scores over the types the location requires. For example, recipe 4
    /// mackerel, 0 tuna and 2 salmon against a combo of 3, 5 and 2 scores 0.75 and 1 over two
    /// types, giving 0.875. With every recipe count zero, the divisor stays 0 and the float
    /// division gives NaN.
    /// </summary>
    public float CalculateChance(LureCombo combo, bool isCandy = false)
    {
        float divisionAmount = 0f;
        float mackerelPercentage = GetCompletionPercentage(locationLureCombo.mackerel, combo.mackerel, ref divisionAmount);
        float tunaPercentage = GetCompletionPercentage(locationLureCombo.tuna, combo.tuna, ref divisionAmount);
        float salmonPercentage = GetCompletionPercentage(locationLureCombo.salmon, combo.salmon, ref divisionAmount);

        return (mackerelPercentage + tunaPercentage + salmonPercentage) / divisionAmount;
    }
}
