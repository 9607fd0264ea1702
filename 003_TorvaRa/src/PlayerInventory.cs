using TorvaRa;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores all of the player's inventories and items.
/// </summary>
public class PlayerInventory : BetterSingleton<PlayerInventory>
{
    #region Variables and Properties
    /// <summary>
    /// The keepsake inventory.
    /// </summary>
    [SerializeField]
    private List<string> keepsakes;
    public List<string> Keepsakes
    {
        get
        {
            return keepsakes;
        }
    }

    [SerializeField]
    private List<string> scraps;
    public List<string> Scraps
    {
        get
        {
            return scraps;
        }
    }

    [SerializeField]
    private List<string> toys;
    public List<string> Toys
    {
        get
        {
            return toys;
        }
    }

    /// <summary>
    /// The location inventory.
    /// </summary>
    [SerializeField]
    private List<string> locations;
    public List<string> Locations
    {
        get
        {
            return locations;
        }
    }

    /// <summary>
    /// The preference key for show map character date.
    /// </summary>
    private const string showMapCharacterDatePrefs = "PlayerInventory_ShowMapCharacterDate";
    public ObservablePrefDateTime ShowMapCharacterDate { get; set; }
    #endregion

    #region Initialization and Loading
    /// <summary>
    /// Initialize the player's inventories.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        // DateTime.MaxValue as the default means the stored date is never reached until something
        // sets it.
        ShowMapCharacterDate = new ObservablePrefDateTime(showMapCharacterDatePrefs, DateTime.MaxValue);

        // Each inventory is created here, before LoadItems reads them through their Instance
        // properties, so this order must stay.
        new KeepsakeInventory();
        new ToyInventory();
        new LocationInventory();
        new ScrapbookInventory();

        // Each list is loaded from PlayerPrefs under the prefix plus the inventory name, e.g.
        // "PlayerInventory_Toys".
        LoadItems();
    }

    /// <summary>
    /// Do stuff on the first frame.
    /// </summary>
    private void Start()
    {
        // Defaults are added in Start, after every Initialize has run, so the inventories already
        // exist and saved items are loaded; the Add helpers skip anything already present, so
        // repeat runs add nothing.
        AddDefaults();
    }

    /// <summary>
    /// Loads player's inventories.
    /// </summary>
    public void LoadItems(string prefsPrefix = "PlayerInventory_")
    {
        // Keepsakes
        keepsakes = KeepsakeInventory.Instance.LoadItems(prefsPrefix + "Keepsakes");

        // Toys
        toys = ToyInventory.Instance.LoadItems(prefsPrefix + "Toys");

        // Locations
        locations = LocationInventory.Instance.LoadItems(prefsPrefix + "Locations");

        // Scrapbook
        scraps = ScrapbookInventory.Instance.LoadItems(prefsPrefix + "Scraps");
    }
    #endregion

    /// <summary>
    /// Updates the current player inventory.
    /// </summary>
    public void UpdateItems()
    {
        // Keepsakes
        keepsakes = KeepsakeInventory.Instance.GetItems();

        // Toys
        toys = ToyInventory.Instance.GetItems();

        // Locations
        locations = LocationInventory.Instance.GetItems();

        // Scrapbook
        scraps = ScrapbookInventory.Instance.GetItems();
    }

    /// <summary>
    /// Adds an item to the keepsake inventory if it doesn't contain it already.
    /// </summary>
    private void AddKeepsake(string key)
    {
        // Null or empty keys are ignored rather than stored.
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        if (!KeepsakeInventory.Instance.ContainsItem(key))
        {
            KeepsakeInventory.Instance.AddItem(key);
        }
    }

    /// <summary>
    /// Adds an item to the location inventory if it doesn't contain it already.
    /// </summary>
    private void AddLocation(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        if (!LocationInventory.Instance.ContainsItem(key))
        {
            LocationInventory.Instance.AddItem(key);
        }
    }

    /// <summary>
    /// Adds an item to the scrapbook inventory if it doesn't contain it already.
    /// </summary>
    private void AddScrapbook(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        if (!ScrapbookInventory.Instance.ContainsItem(key))
        {
            ScrapbookInventory.Instance.AddItem(key);
        }
    }

    /// <summary>
    /// Sets the default inventories.
    /// </summary>
    private void AddDefaults()
    {
        // Starting keepsakes and locations every player owns; there are no default toys or scraps.
        AddKeepsake("KU001");
        AddKeepsake("KU002");
        AddKeepsake("KU003");

        AddLocation("Waverly Park");
        AddLocation("Mlem Oasis");
        AddLocation("Paw Paw Temple");
        AddLocation("High Perch");
    }
}
