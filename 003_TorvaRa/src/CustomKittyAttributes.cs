/*
 * Holds one cat's saved state along with the rules that change it. Dates are stored as tick counts
 * behind DateTime properties, and a tick field left at zero reads as DateTime.MinValue. The XP
 * multiplier is shared by treat and hat. SetTreat and ClearTreat rebuild it from the treat tier
 * plus the current hat bonus, while SetHat subtracts the old hat bonus and adds the new one, so
 * calls in either order keep both. The copy constructor duplicates every field into a separate
 * record.
 */
using System;
using UnityEngine;

/// <summary>
/// Saved record of one cat: identity, bio, level, where it is (house, collection, exploring,
/// visiting) and its active treat and hat. KittyItem assets hold the catalog copy; the player's
/// copies live in PlayerKitties and are saved as JSON.
/// </summary>
[Serializable]
public class CustomKittyAttributes
{
    public string catId;
    [SerializeField] private string kittyName;
    public KittyController.Rarity rarity;
    public KittyController.Gender gender;

    [Header("Bio")]
    public string interests;
    public string personalities;
    public string favouriteFoods;
    public string favouriteToys;

    [Header("Level")]
    public int level = 1;
    public int levelXP;

    [Header("State")]
    public bool owned;
    public bool placed;
    public bool isNew;
    public bool isVisiting;
    public bool isSpecialEventCat;
    public string roomNumber;

    [Header("Exploration")]
    public bool exploring;
    public string location;
    [SerializeField] private float luresChanceModifier;

    [Header("Multipliers")]
    public float xpMultiplier = 1f;
    public float coinMultiplier = 1f;
    public float luckMultiplier = 1f;

    [Header("Treat")]
    public string treatId;
    public int treatIdx;
    [SerializeField] private int treatDuration;

    [Header("Hat")]
    public string hatId;
    [SerializeField] private int hatDuration;
    [SerializeField] private float hatXpMultiplier;

    public string lastUsedItemId;

    public int playerAgeOnCreation;
    public int playerSessionCountOnCreation;

    // Dates are kept as ticks, since the serializer leaves DateTime fields out.
    [SerializeField] private long visitingStartTicks;
    /// <summary>
    /// Starts at the maximum, so a new record already reads as not given away; the other tick
    /// fields start at zero.
    /// </summary>
    [SerializeField] private long giveawayStartTicks = DateTime.MaxValue.Ticks;
    [SerializeField] private long explorationStartTicks;
    [SerializeField] private long explorationReturnTicks;
    [SerializeField] private long treatStartTicks;
    [SerializeField] private long hatStartTicks;
    [SerializeField] private long lastUsedDateTicks;

    public CustomKittyAttributes()
    {
    }

    public CustomKittyAttributes(CustomKittyAttributes other)
    {
        // With a null source the new record keeps the field defaults: level 1, multipliers of 1
        // and the giveaway date at its maximum.
        if (other == null)
        {
            return;
        }

        catId = other.catId;
        kittyName = other.kittyName;
        rarity = other.rarity;
        gender = other.gender;
        interests = other.interests;
        personalities = other.personalities;
        favouriteFoods = other.favouriteFoods;
        favouriteToys = other.favouriteToys;
        level = other.level;
        levelXP = other.levelXP;
        owned = other.owned;
        placed = other.placed;
        isNew = other.isNew;
        isVisiting = other.isVisiting;
        isSpecialEventCat = other.isSpecialEventCat;
        roomNumber = other.roomNumber;
        exploring = other.exploring;
        location = other.location;
        luresChanceModifier = other.luresChanceModifier;
        xpMultiplier = other.xpMultiplier;
        coinMultiplier = other.coinMultiplier;
        luckMultiplier = other.luckMultiplier;
        treatId = other.treatId;
        treatIdx = other.treatIdx;
        treatDuration = other.treatDuration;
        hatId = other.hatId;
        hatDuration = other.hatDuration;
        hatXpMultiplier = other.hatXpMultiplier;
        lastUsedItemId = other.lastUsedItemId;
        playerAgeOnCreation = other.playerAgeOnCreation;
        playerSessionCountOnCreation = other.playerSessionCountOnCreation;
        visitingStartTicks = other.visitingStartTicks;
        giveawayStartTicks = other.giveawayStartTicks;
        explorationStartTicks = other.explorationStartTicks;
        explorationReturnTicks = other.explorationReturnTicks;
        treatStartTicks = other.treatStartTicks;
        hatStartTicks = other.hatStartTicks;
        lastUsedDateTicks = other.lastUsedDateTicks;
    }

    #region Names and bio

    public string GeneratedOrUserDefinedName
    {
        get { return kittyName; }
        set { kittyName = value; }
    }

    /// <summary>
    /// Reads the same field as GeneratedOrUserDefinedName but cannot set it.
    /// </summary>
    public string Name
    {
        get { return kittyName; }
    }

    public string GenderText
    {
        // The key is built from the enum member's name, so renaming a Gender member changes which
        // translation is found; the rarity text works the same way.
        get { return Translation.Get(string.Format("Cats/Gender/{0}", gender)); }
    }

    public string GenderPronoun
    {
        get { return Translation.Get(string.Format("Cats/Pronoun/{0}", gender)); }
    }

    public string Interests
    {
        // The raw trait strings are stored and translated through KittyManager on every read.
        get { return KittyManager.Instance.TranslateTrait(interests); }
    }

    public string Personalities
    {
        get { return KittyManager.Instance.TranslateTrait(personalities); }
    }

    public string FavouriteFoods
    {
        get { return KittyManager.Instance.TranslateTrait(favouriteFoods); }
    }

    public void SetBio(Bio bio)
    {
        interests = bio.interests;
        personalities = bio.personalities;
        favouriteFoods = bio.favouriteFoods;
        favouriteToys = bio.favouriteToys;
    }

    public string GetRarityString()
    {
        return Translation.Get(string.Format("Cats/Rarity/{0}", rarity));
    }

    #endregion

    #region Images

    public string GetSpriteResourcePath(bool thumbnail = false)
    {
        // Bundled pictures: for a catId X this gives KittyImages/X, or KittyImages/Thumbs/X for
        // the thumbnail.
        return string.Format("KittyImages/{0}", (thumbnail ? "Thumbs/" : string.Empty) + catId);
    }

    /// <summary>
    /// Generated cats have their picture saved under the persistent data path by KittyGenerator.
    /// </summary>
    public string GetSpriteTexturePath(bool thumbnail = false)
    {
        // Thumbnails add a _Thumb suffix to the file name, so X becomes Cats/X_Thumb.png under the
        // data path.
        return string.Format("{0}/Cats/{1}{2}.png", Application.persistentDataPath, catId, thumbnail ? "_Thumb" : string.Empty);
    }

    public int GetSpriteTextureSize(bool thumbnail = false)
    {
        return thumbnail ? 256 : 512;
    }

    public ManagedSprite.ParameterWrapper GetParameterWrapper(bool thumbnail = false, Sprite fallbackSprite = null)
    {
        return ManagedSprite.GetParameterWrapper(this, thumbnail, fallbackSprite);
    }

    #endregion

    #region Place

    public bool IsInHouse
    {
        // A cat out exploring keeps its placed flag but does not count as in the house.
        get { return owned && placed && !exploring; }
    }

    public void SetVisiting(bool visiting)
    {
        // Ending a visit keeps the old start time; only starting a visit sets it.
        isVisiting = visiting;
        if (visiting)
        {
            visitingStart = DateTime.Now;
        }
    }

    public DateTime visitingStart
    {
        get { return new DateTime(visitingStartTicks); }
        set { visitingStartTicks = value.Ticks; }
    }

    /// <summary>
    /// DateTime.MaxValue while the cat is not given away on a quest.
    /// </summary>
    public DateTime giveawayStart
    {
        get { return new DateTime(giveawayStartTicks); }
        set { giveawayStartTicks = value.Ticks; }
    }

    /// <summary>
    /// Availability of the catalog cat at a date; cats without a catalog entry are always
    /// available.
    /// </summary>
    public bool IsAvailableAt(DateTime date)
    {
        KittyItem kittyItem = KittyManager.Instance.GetKittyItem(catId);
        return kittyItem == null || kittyItem.AvailableInStoreAt(date);
    }

    #endregion

    #region Level

    public void SetLevel(int level)
    {
        this.level = level;
    }

    public bool CanLevelUp()
    {
        // The max-level rule lives in CatLevelManager; this only asks it about the current level.
        return !Singleton<CatLevelManager>.Instance.HasReachedMaxLevel(level);
    }

    #endregion

    #region Exploration

    /// <summary>
    /// Set to the lure chance the cat went out with (0 to 1); read as a multiplier, 1 plus that
    /// chance, so a cat without lures explores at 1x.
    /// </summary>
    public float LuresChanceModifier
    {
        // The setter stores the raw chance, not the multiplier, so a stored 0.3 reads as 1.3.
        get { return 1f + luresChanceModifier; }
        set { luresChanceModifier = value; }
    }

    public DateTime explorationStart
    {
        get { return new DateTime(explorationStartTicks); }
        set { explorationStartTicks = value.Ticks; }
    }

    public DateTime explorationReturn
    {
        get { return new DateTime(explorationReturnTicks); }
        set { explorationReturnTicks = value.Ticks; }
    }

    public LocationItem locationObject
    {
        // An empty location gives null without calling LocationManager.
        get { return string.IsNullOrEmpty(location) ? null : LocationManager.Instance.GetLocationWithName(location); }
    }

    public void SetExploring(bool exploring, DateTime returnDate, LocationItem location)
    {
        this.exploring = exploring;
        // The start is set to now even when exploring is false.
        explorationStart = DateTime.Now;
        explorationReturn = returnDate;
        // Only the location's Id is kept, and locationObject looks up the stored string again.
        this.location = location != null ? location.Id : null;
    }

    public bool HasFinishedExploring()
    {
        // With no trip ever set, the return ticks are zero, so this is true.
        return DateTime.Now >= explorationReturn;
    }

    /// <summary>
    /// Length of the trip in minutes.
    /// </summary>
    public double ExplorationDuration()
    {
        // A trip from 12:00 to 14:30 gives 150.
        return (explorationReturn - explorationStart).TotalMinutes;
    }

    #endregion

    #region Furniture

    public DateTime lastUsedDate
    {
        get { return new DateTime(lastUsedDateTicks); }
        set { lastUsedDateTicks = value.Ticks; }
    }

    public void SetLastUsedItem(string itemId, DateTime date)
    {
        lastUsedItemId = itemId;
        lastUsedDate = date;
    }

    #endregion

    #region Treat

    public DateTime treatStart
    {
        get { return new DateTime(treatStartTicks); }
        set { treatStartTicks = value.Ticks; }
    }

    /// <summary>
    /// A treat lasts the hours of its first tier and sets the cat's multipliers from that tier.
    /// </summary>
    public void SetTreat(TreatItem treat, int treatIdx)
    {
        if (treat == null)
        {
            return;
        }

        // IsTreatComplete reads the duration as hours.
        treatId = treat.TreatId;
        this.treatIdx = treatIdx;
        // Uses DateTime.Now, local time, like every other timer in the record.
        treatStart = DateTime.Now;
        treatDuration = treat.Duration;

        TreatTier tier = treat.Tiers != null && treat.Tiers.Length > 0 ? treat.Tiers[0] : null;
        // Each tier multiplier is floored at 1, so a tier value of 0.5 gives 1. The XP multiplier
        // then gets the hat bonus added: tier 2 with a 0.5 hat gives 2.5.
        xpMultiplier = (tier != null ? Mathf.Max(1, tier.xpMultiplier) : 1f) + hatXpMultiplier;
        coinMultiplier = tier != null ? Mathf.Max(1, tier.coinMultiplier) : 1f;
        luckMultiplier = tier != null ? Mathf.Max(1, tier.explorationLuckMultiplier) : 1f;
    }

    public void ClearTreat()
    {
        treatId = string.Empty;
        treatIdx = 0;
        treatDuration = 0;
        treatStartTicks = 0;
        // The hat bonus stays, so a cat with a 0.5 hat drops to 1.5 rather than 1.
        xpMultiplier = 1f + hatXpMultiplier;
        coinMultiplier = 1f;
        luckMultiplier = 1f;
    }

    /// <summary>
    /// True when the cat has no treat or its treat has run out.
    /// </summary>
    public bool IsTreatComplete()
    {
        // A 3-hour treat started at 10:00 completes at 13:00.
        return string.IsNullOrEmpty(treatId) || DateTime.Now >= treatStart.AddHours(treatDuration);
    }

    /// <summary>
    /// Derived from the treat timer, so it turns false on its own once the time passes, without
    /// treatId being cleared.
    /// </summary>
    public bool HasTreat
    {
        get { return !IsTreatComplete(); }
    }

    #endregion

    #region Hat

    public DateTime hatStart
    {
        get { return new DateTime(hatStartTicks); }
        set { hatStartTicks = value.Ticks; }
    }

    /// <summary>
    /// An empty id takes the hat off. A hat adds its XP bonus for its duration in hours; a hat
    /// without a duration stays on.
    /// </summary>
    public void SetHat(string hatId)
    {
        // The old hat's bonus is removed first because it sits on top of the treat value: 2.5 with
        // a 0.5 hat becomes 2, and a new 0.25 hat then makes 2.25.
        xpMultiplier -= hatXpMultiplier;
        this.hatId = hatId;
        hatXpMultiplier = 0f;
        hatDuration = 0;

        if (string.IsNullOrEmpty(hatId))
        {
            // With the ticks cleared, hatStart reads as DateTime.MinValue.
            hatStartTicks = 0;
            return;
        }

        hatStart = DateTime.Now;
        // If HatManager does not know the id, or there is no HatManager, the hat id and start are
        // kept but no bonus or duration is added, so the hat never runs out.
        ShopHatItem hat = HatManager.Instance != null ? HatManager.Instance.GetHatWithId(hatId) : null;
        if (hat != null)
        {
            hatDuration = hat.Duration;
            hatXpMultiplier = hat.XpMultiplier;
            xpMultiplier += hatXpMultiplier;
        }
    }

    public bool HasHat
    {
        // Unlike HasTreat, this stays true after the hat runs out, until SetHat clears the id;
        // IsHatComplete covers expiry.
        get { return !string.IsNullOrEmpty(hatId); }
    }

    /// <summary>
    /// True when the cat wears no hat or its hat has run out.
    /// </summary>
    public bool IsHatComplete()
    {
        if (string.IsNullOrEmpty(hatId))
        {
            return true;
        }

        return hatDuration > 0 && DateTime.Now >= hatStart.AddHours(hatDuration);
    }

    #endregion
}
