/*
 * Keeps one lure-count record per location, persisted as JSON under a single preferences key.
 * LoadLures must run first, because it replaces the list. On a first run it seeds a record for
 * every normal and island location. On later runs it loads the saved array and appends records
 * only for island locations that are missing. Either way it saves the list back. UpdateLure
 * overwrites one location's five counts and saves again.
 */
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

public class PlayerLures : BetterSingleton<PlayerLures>
{
    const string prefsKey = "PlayerLures_Collection";

    [SerializeField]
    List<Lures> luresCollection = null;
    public List<Lures> LuresCollection { get { return luresCollection; } }

    protected override void Initialize()
    {
        base.Initialize();
    }

    public void LoadLures()
    {
        // The list is rebuilt from scratch on each load, so anything it held before is discarded.
        luresCollection = new List<Lures>();

        if (!MKPlayerPrefs.HasKey(prefsKey))
        {
            foreach (LocationItem item in LocationManager.Instance.Locations)
            {
                Lures lure = new Lures(item.Id);
                luresCollection.Add(lure);
            }

            AddIslandLocations();

            SaveLures();
            return;
        }

        Lures[] savedArray = JsonHelper.FromMKNetJson<Lures>(prefsKey);
        // A saved array that fails to load becomes an empty list. AddIslandLocations then refills
        // it with island locations only.
        luresCollection = savedArray == null ? new List<Lures>() : new List<Lures>(savedArray);
        AddIslandLocations();
        SaveLures();
    }

    void AddIslandLocations()
    {
        foreach (LocationItem islandLocation in LocationManager.Instance.IslandLocations)
        {
            // Matching is by location id, so existing island records keep their counts and no id
            // is added twice.
            var matchedLure = luresCollection.FirstOrDefault(x => x.location == islandLocation.Id);
            if (matchedLure == null)
            {
                luresCollection.Add(new Lures(islandLocation.Id));
            }
        }
    }

    public void SaveLures()
    {
        JsonHelper.SaveMKNetJson(prefsKey, luresCollection.ToArray());
    }

    /// <summary>
    /// Returns null for a location with no record.
    /// </summary>
    public Lures GetLure(string location)
    {
        return luresCollection.FirstOrDefault(x => x.location == location);
    }

    /// <summary>
    /// All five counts are replaced, not added to. An unknown location is ignored and nothing is
    /// saved.
    /// </summary>
    public void UpdateLure(string location, int salmon, int tuna, int mackerel, int island, int candy)
    {
        var lure = luresCollection.FirstOrDefault(x => x.location == location);

        if (lure == null)
        {
            return;
        }

        lure.salmon = salmon;
        lure.tuna = tuna;
        lure.mackerel = mackerel;
        lure.island = island;
        lure.candy = candy;

        SaveLures();
    }
}
