/*
 * Treat asset for rooms or cats with a cost, a level lock, pack images and timed tiers. Resource
 * paths sit under Treats/, and a pack's index is found by looking up its amount in the player's
 * treat data. Duration is taken from the first tier only.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Treat Item.asset", menuName = "KittyKeeper/TreatItems/Treat")]
public class TreatItem : ScriptableObject
{
    public enum Type
    {
        Room, Cat
    };

    [Header("Details")]
    [SerializeField]
    [Tooltip("this is a unique id and should not be changed")]
    private string treatName;
    [SerializeField]
    private string treatDisplayName;
    [SerializeField]
    private string treatDescription;
    [SerializeField]
    private int treatCost;
    [SerializeField]
    private Type treatType;
    [SerializeField]
    private string imageName;

    [Header("Lock")]
    [SerializeField]
    private int minimumLevelRequired;

    [SerializeField]
    [Header("Packs")]
    private string[] packImages;

    [Header("Tiers")]
    [SerializeField]
    private TreatTier[] tiers;

    /// <summary>
    /// treatName serves as the treat's unique ID.
    /// </summary>
    public string TreatId
    {
        get { return treatName; }
    }

    public string TreatDisplayName 
    {
        get
        {
            // The key uses the treat type and the asset object's name, for example
            // Treats/Cat/<asset name>/DisplayName.
            return Translation.Get("Treats/{0}/{1}/DisplayName", treatType.ToString(), name);
        }
    }

    public string TreatDescription
    {
        get { return treatDescription; }
    }

    public int TreatCost
    {
        get { return treatCost; }
    }

    public Type TreatType 
    {
        get { return treatType; }
    }

    public string ImageName
    {
        get { return imageName; }
    }

    public string ImageResourcePath => "Treats/" + ImageName;

    public int MinimumLevelRequired
    {
        get { return minimumLevelRequired; }
    }

    public string[] PackImages
    {
        get { return packImages; }
    }

    public string GetSpriteResourcePathForTreatPack(int packIndex)
    {
        // Returns null for any index outside packImages instead of throwing.
        if (packIndex < 0 || PackImages.Length <= packIndex)
        {
            return null;
        }

        return "Treats/" + PackImages[packIndex];
    }

    public static int GetPackIndex(int pack)
    {
         if (PlayerDataManager.Instance == null ||
             PlayerDataManager.Instance.Treats.PackAmounts == null ||
             PlayerDataManager.Instance.Treats.PackAmounts.Length < 1)
        {
            return -1;
        }

        // Gives the position of the pack amount in PackAmounts, or -1 when the amount is absent or
        // player data is not ready.
        return Array.IndexOf(PlayerDataManager.Instance.Treats.PackAmounts, pack);
    }

    public TreatTier[] Tiers
    {
        get { return tiers; }
    }

    public int Duration
    {
        get
        {
            // Missing or empty tiers give 0 hours and log a message.
            if (tiers == null || tiers.Length < 1)
            {
                Debug.Log("no treat tiers available");
                return 0;
            }

            if (tiers[0] == null)
            {
                Debug.Log("invalid tier data");
                return 0;
            }

            return tiers[0].duration;
        }
    }
}

[Serializable]
public class TreatTier
{
    [Tooltip("Duration in hours")]
    public int duration;
    /// <summary>
    /// These multipliers are whole numbers, unlike the float multipliers on shop items.
    /// </summary>
    public int xpMultiplier;
    public int coinMultiplier;
    public int explorationLuckMultiplier;
}
