using TorvaRa;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that manages player currency, includes gems and coins.
/// </summary>
public class PlayerCurrency : BetterSingleton<PlayerCurrency> {

    /// <summary>
    /// The currency types.
    /// </summary>
    public enum CurrencyTypes
    {
        Premium,
        Soft
    }

    /// <summary>
    /// The spend types.
    /// </summary>
    public enum SpendTypes
    {
        Renovation,
        ShedUpgrade,
        Lures,
        PlaceCat,
        Treats,
        Furniture,
        Hats
    }

    public delegate void OnCoinChange(int coins);
    public OnCoinChange onCoinChange;

    private Observable<int> coins;
    public Observable<int> Coins
    {
        get
        {
            return coins;
        }
    }

    private Observable<int> gems;
    public Observable<int> Gems
    {
        get
        {
            return gems;
        }
    }

    private const string coinsPref = "PlayerCurrency_Coins";
    private const string gemsPref = "PlayerCurrency_Gems";

    /// <summary>
    /// Both balances are stored in PlayerPrefs-backed observables that start at 0 for a new player.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        // Load coins
        coins = new ObservablePrefInt(coinsPref, 0);

        // Load gems
        gems = new ObservablePrefInt(gemsPref, 0);

        DebugMenu.Instance.SetFunction("PlayerCurrency_AddOneMillionCoins", "Add 1 milion coins", delegate
        {
            AddCoins(1000000, PlayerCurrency.CurrencyTypes.Soft, "Debug", "");
        });
        DebugMenu.Instance.SetFunction("PlayerCurrency_AddOneThousandGems", "Add 1 thousand gems", delegate
        {
            AddGems(1000, PlayerCurrency.CurrencyTypes.Soft, "Debug", "");
        });
    }

    /// <summary>
    /// Grants the amount of a shop cost; a cost type other than coin or gem adds nothing.
    /// </summary>
    public void AddCurrency(ShopItemCost itemCost)
    {
        switch (itemCost.CostType)
        {
            case ShopItemCost.CostTypes.Coin:
                Coins.Value += itemCost.CostAmount;
                break;
            case ShopItemCost.CostTypes.Gem:
                Gems.Value += itemCost.CostAmount;
                break;
        }
    }

    /// <summary>
    /// Takes the amount of a shop cost, or nothing and false when the player cannot afford it. The
    /// caller reports the spend.
    /// </summary>
    public bool RemoveCurrency(ShopItemCost itemCost)
    {
        if (!CanAffordItem(itemCost))
        {
            return false;
        }

        switch (itemCost.CostType)
        {
            case ShopItemCost.CostTypes.Coin:
                Coins.Value -= itemCost.CostAmount;
                break;
            case ShopItemCost.CostTypes.Gem:
                Gems.Value -= itemCost.CostAmount;
                break;
        }
        return true;
    }

    /// <summary>
    /// Determines whether if the user can afford the item cost.
    /// </summary>
    public bool CanAffordItem(ShopItemCost itemCost)
    {
        // Cost types other than coin or gem are always treated as affordable.
        switch (itemCost.CostType)
        {
            case ShopItemCost.CostTypes.Coin:
                if (itemCost.CostAmount > Coins)
                    return false;
                break;
            case ShopItemCost.CostTypes.Gem:
                if (itemCost.CostAmount > Gems)
                    return false;
                break;
        }

        return true;
    }

    /// <summary>
    /// Adds currency to the current player currency.
    /// </summary>
    public void AddCoins(int coinsToAdd, PlayerCurrency.CurrencyTypes currencyType, string source, string purchaseId = "")
    {
        // Earning coins
        Coins.Value += coinsToAdd;
        // Only coin changes raise onCoinChange; gem changes do not.
        if (onCoinChange != null)
        {
            onCoinChange(coins.Value);
        }

        MKAnalytics.SessionManager.CurrencyGained(source + "_coins", coinsToAdd);
    }

    /// <summary>
    /// Attempts to spend the coins, fails if Coins &lt; coinsToSpend
    /// </summary>
    public bool SpendCoins(int coinsToSpend, PlayerCurrency.SpendTypes spendType, string itemName = "", string itemCategory = "")
    {
        // Preventing spend
        if (coinsToSpend > Coins.Value)
        {
            return false;
        }

        // The spend only happens further down, so listeners here receive the balance from before
        // the spend.
        if (onCoinChange != null)
        {
            onCoinChange(Coins.Value);
        }

        // Success event
        Dictionary<string, object> coinEvent = new Dictionary<string, object>
            {
                { "currency_name", "coins" },
                { "amount_spent", coinsToSpend },
                { "item_purchase_type", spendType.ToString() },
                { "item_purchased_name", itemName },
                { "item_purchased_category", itemCategory }
            };
        MKAnalytics.ReportKittyEvent("currency_spent", coinEvent);

        MKAudioManager.Play("buy with coin");

        // The balance drops last, after the analytics event and sound; a throw before this line
        // leaves the coins unspent.
        Coins.Value += -coinsToSpend;
        return true;
    }

    public bool CanSpendCoins(int coinsToSpend)
    {
        return coinsToSpend <= Coins.Value;
    }

    /// <summary>
    /// Add Gems to the current Gem count.
    /// </summary>
    public void AddGems(int gemsToAdd, PlayerCurrency.CurrencyTypes currencyType, string source, string purchaseId = "")
    {
        Gems.Value += gemsToAdd;

        MKAnalytics.SessionManager.CurrencyGained(source + "_gems", gemsToAdd);
    }

    /// <summary>
    /// Attempts to spend the gems, fails if Gems &lt; gemsToSpend.
    /// </summary>
    public bool SpendGems(int gemsToSpend, string itemName = "", string itemCategory = "")
    {
        // Preventing spend
        if (gemsToSpend > Gems.Value)
            return false;

        // Success event
        var gemEvent = new Dictionary<string, object>
        {
            { "currency_name", "gems" },
            { "amount_spent", gemsToSpend },
            { "item_purchased_name", itemName },
            { "item_purchased_category", itemCategory }
        };
        MKAnalytics.ReportKittyEvent("currency_spent", gemEvent);

        MKAudioManager.Play("buy with gem");

        // The gem balance drops only after the event and sound, so a throw before this line leaves
        // the gems unspent.
        Gems.Value += -gemsToSpend;
        return true;
    }

    /// <summary>
    /// Determines if the player can spend a given number of gems.
    /// </summary>
    public bool CanSpendGems(int gemsToSpend)
    {
        return gemsToSpend <= Gems.Value;
    }
}
