using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

/// <summary>
/// The map's locations (neighbourhood and Mystery Island ones), with the island lock state and the
/// locations already introduced, both kept in player prefs.
/// </summary>
public class LocationManager : BetterSingleton<LocationManager>
{
    const string lockedLocationsPrefsKey = "LocationManager_LockedLocations";
    const string introducedLocationsPrefsKey = "LocationManager_IntroducedLocations";

    [SerializeField]
    private List<LocationItem> locations = new List<LocationItem>();

    [Tooltip("Island locations that start locked until their chest slot is bought")]
    [SerializeField]
    private List<string> defaultLockedLocations = new List<string>();

    private List<string> lockedLocations;
    private List<string> introducedLocations;

    /// <summary>
    /// Every location, the Mystery Island ones included.
    /// </summary>
    public List<LocationItem> Locations { get { return locations; } }

    public List<IslandLocationItem> IslandLocations
    {
        get { return locations.OfType<IslandLocationItem>().ToList(); }
    }

    public List<LocationItem> LocationsWithoutMysteryIslandAreas
    {
        get { return locations.Where(location => !(location is IslandLocationItem)).ToList(); }
    }

    /// <summary>
    /// Ids of the island locations that cannot be visited now.
    /// </summary>
    public List<string> LockedLocations { get { return lockedLocations; } }

    /// <summary>
    /// Ids of the locations whose character has introduced them.
    /// </summary>
    public List<string> IntroducedLocations { get { return introducedLocations; } }

    protected override void Initialize()
    {
        base.Initialize();

        lockedLocations = MKPlayerPrefs.HasKey(lockedLocationsPrefsKey) ? LoadList(lockedLocationsPrefsKey) : new List<string>(defaultLockedLocations);
        introducedLocations = LoadList(introducedLocationsPrefsKey);
    }

    List<string> LoadList(string key)
    {
        if (!MKPlayerPrefs.HasKey(key))
        {
            return new List<string>();
        }

        string[] saved = JsonHelper.FromMKNetJson<string>(key);
        return saved == null ? new List<string>() : new List<string>(saved);
    }

    public void SaveLockedLocations()
    {
        JsonHelper.SaveMKNetJson<string>(lockedLocationsPrefsKey, lockedLocations.ToArray());
    }

    public void SaveIntroducedLocations()
    {
        JsonHelper.SaveMKNetJson<string>(introducedLocationsPrefsKey, introducedLocations.ToArray());
    }

    public LocationItem GetLocationWithName(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return locations.FirstOrDefault(location => location != null && location.Id == id);
    }

    /// <summary>
    /// The player level that opens a location: the level whose data names it, or for the Mystery
    /// Island areas the level the island is introduced at. Null when no level opens it.
    /// </summary>
    public int? GetUnlockedLevel(LocationItem location)
    {
        if (location == null)
        {
            return null;
        }

        if (location is IslandLocationItem)
        {
            return PlayerDataManager.Instance.FTU.LevelToShowMysteryIslandStoryMoment;
        }

        foreach (var levelData in BetterSingleton<PlayerLevel>.Instance.AllLevelData)
        {
            if (levelData.exploreLocation == location)
            {
                return levelData.level;
            }
        }

        return null;
    }

    /// <summary>
    /// A location is available once the player has reached the level that opens it.
    /// </summary>
    public bool IsLocationAvailable(LocationItem location)
    {
        int? level = GetUnlockedLevel(location);
        return level.HasValue && level.Value <= BetterSingleton<PlayerLevel>.Instance.Level;
    }

    public bool IsLocationLocked(LocationItem location)
    {
        return location != null && lockedLocations.Contains(location.Id);
    }

    /// <summary>
    /// Changes the lock in memory only; SaveLockedLocations stores it.
    /// </summary>
    public void SetIslandLockState(string id, bool locked)
    {
        if (locked)
        {
            if (!lockedLocations.Contains(id))
            {
                lockedLocations.Add(id);
            }
        }
        else
        {
            lockedLocations.Remove(id);
        }
    }

    /// <summary>
    /// The neighbourhood location where a rare cat can be found, or null for a cat found nowhere.
    /// </summary>
    public LocationItem FindLocationForRareCat(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            return null;
        }

        KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
        if (kittyItem == null)
        {
            return null;
        }

        foreach (LocationItem location in LocationsWithoutMysteryIslandAreas)
        {
            if (location == null)
            {
                continue;
            }

            foreach (CatReward locationKitty in location.LocationKitties)
            {
                if (locationKitty.KittyItem == kittyItem)
                {
                    return location;
                }
            }
        }

        return null;
    }
}
