/*
 * Holds the player's candy balance and the number of items bought. The candy balance lives in an
 * ObservablePrefInt on prefsKey, and the bought count is kept in TorvaRa.MKPlayerPrefs under its
 * own key. Awake replaces the serialized candy value and loads the count, so other calls should
 * come after Awake. Lure lookups and candy-to-coin conversion are plain reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class CandyManager : Singleton<CandyManager>
{
    [Header("Candy lures")]
    [SerializeField]
    private List<CandyLure> candyLures;

    [Header("Candy amount")]
    [SerializeField]
    private Observable<int> candyAmount;
    private const string prefsKey = "CandyManager_CandyAmount";

    public Observable<int> CandyAmount
    {
        get
        {
            return candyAmount;
        }
        set
        {
            candyAmount = value;
        }
    }

    [SerializeField]
    private int itemsBoughtCount = 0;
    private const string itemsBoughtCountPrefsKey = "CandyManager_ItemsBoughtCount";
    public int ItemsBoughtCount
    {
        get
        {
            return itemsBoughtCount;
        }
        set
        {
            itemsBoughtCount = value;
            // Every assignment is written straight back to prefs, including the one made while
            // loading.
            SaveItemsBoughtCount();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Overwrites whatever observable the inspector serialized, starting from 0 when the key
        // has no value yet.
        candyAmount = new ObservablePrefInt(prefsKey, 0);
        LoadItemsBoughtCount();
    }

    public CandyLure GetChancesForCandyLure(int lureCount)
    {
        // Indexes the serialized list directly, so lureCount is zero-based and a value outside the
        // list throws.
        return candyLures[lureCount];
    }

    public bool CanSpendCandy(int amount)
    {
        return CandyAmount - amount >= 0;
    }

    public int ConvertCandyToCoins(int candyAmount)
    {
        // Multiplies by the rate from player data; for example, 4 candy at a rate of 25 gives 100
        // coins.
        return candyAmount * PlayerDataManager.Instance.Candy.CoinConversionRate;
    }

    public void LoadItemsBoughtCount()
    {
        // A missing key yields 0, and the setter then stores that 0, so the key exists afterwards.
        if (!TorvaRa.MKPlayerPrefs.HasKey(itemsBoughtCountPrefsKey))
        {
            ItemsBoughtCount = 0;
        }
        else
        {
            ItemsBoughtCount = TorvaRa.MKPlayerPrefs.GetInt(itemsBoughtCountPrefsKey, 0);
        }
    }

    public void SaveItemsBoughtCount()
    {
        TorvaRa.MKPlayerPrefs.SetInt(itemsBoughtCountPrefsKey, ItemsBoughtCount);
    }

    public void ResetCandyAmount()
    {
        // Recreates the prefs-backed value when a reset runs before Awake has built it.
        if(candyAmount == null)
            candyAmount = new ObservablePrefInt(prefsKey, 0);

        candyAmount.Value = 0;
    }

    public void ResetItemsBoughtCount()
    {
        ItemsBoughtCount = 0;
        SaveItemsBoughtCount();
    }
}
