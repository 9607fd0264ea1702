/*
 * Keeps the player's treat stock, persisted as JSON under one preferences key. LoadTreats must run
 * before lookups, because it replaces the list. On a first run it creates one Treat per known
 * TreatItem with the value 5 and saves. Otherwise it loads the saved array without saving.
 * UpdateTreat finds a treat by name, passes the amount to that treat and saves.
 */
using System.Linq;
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;


public class PlayerTreats : BetterSingleton<PlayerTreats>
{
    const string prefsKey = "PlayerTreats_Collection";

    [SerializeField]
    List<Treat> treatsCollection = null;
    public List<Treat> TreatsCollection { get { return treatsCollection; } }

    public TreatItem SelectedTreat { get; set; }

    protected override void Initialize()
    {
        base.Initialize();
    }

    public void LoadTreats()
    {
        treatsCollection = new List<Treat>();

        if (!MKPlayerPrefs.HasKey(prefsKey))
        {
            foreach (TreatItem item in TreatsManager.Instance.Treats) 
            {
                // Each treat is seeded with 5 only when no saved data exists.
                Treat treat = new Treat(item.TreatId, 5);
                treatsCollection.Add(treat);
            }

            SaveTreats();
            return;
        }

        Treat[] savedArray = JsonHelper.FromMKNetJson<Treat>(prefsKey);
        // A failed load gives an empty list. Treats added to TreatsManager after the first save
        // are not appended here.
        treatsCollection = savedArray == null ? new List<Treat>() : new List<Treat>(savedArray);
    }

    public void SaveTreats()
    {
        JsonHelper.SaveMKNetJson(prefsKey, treatsCollection.ToArray());
    }

    public Treat GetTreat(string name)
    {
        // A null or empty name returns null without searching.
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        return treatsCollection.FirstOrDefault(x => x.name == name);
    }

    public void UpdateTreat(string name, int amount)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        
        // Treats are matched by name. An unknown name is ignored and nothing is saved.
        var treat = treatsCollection.FirstOrDefault( x => x.name == name );

        if (treat == null) {
            return;
        }

        treat.UpdateAmount(amount);

        SaveTreats();
    }
}
