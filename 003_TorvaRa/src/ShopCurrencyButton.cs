/*
 * Shows one shop entry for an in-app item and lets the player buy it. Start fills in the amount
 * text and the store price, then calls UpdatePurchaseInfo to switch between the price and the
 * purchased marker. GetAmount builds the amount text from the serialized currency type.
 * OnPurchaseItem uses the same type to choose the sound callback that is handed to the purchase
 * call.
 */
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopCurrencyButton : KittyButton
{
    [SerializeField]
    private IAPItem item;
    
    [SerializeField]
    private TextMeshProUGUI description;

    [SerializeField]
    private Transform priceContainer;

    [SerializeField]
    private TextMeshProUGUI price;

    [SerializeField]
    private Transform purchased;

    [SerializeField]
    private Transform locked;

    [SerializeField]
    private ShopCurrencyPanel.ShopCurrencyType currencyType;

    /// <summary>
    /// Two lines of text, gem amount and name on the first and coin amount and name on the second,
    /// filled in by the Specials case of GetAmount.
    /// </summary>
    private const string SpecialsFormat = "{0} {1}\n{2} {3}";

    /// <summary>
    /// Without an assigned item the button keeps whatever text and visibility the prefab was built
    /// with.
    /// </summary>
    private void Start()
    {
        if (item != null)
        {
            description.text = GetAmount();
            price.text = MKIAPManager.GetPriceForItem(item.friendlyID);

            UpdatePurchaseInfo(MKIAPManager.HasPurchasedItem(item.friendlyID));
        }
    }

    /// <summary>
    /// Public so the purchased state can be refreshed after Start. The purchased marker and the
    /// price container are always set to opposite visibility.
    /// </summary>
    public void UpdatePurchaseInfo(bool hasPurchased)
    {
        if (purchased != null)
        {
            purchased.gameObject.SetActive(hasPurchased);
        }

        if (priceContainer != null)
        {
            priceContainer.gameObject.SetActive(!hasPurchased);
        }

        // The lock overlay applies only to the item that matches the XP doubler. It stays visible
        // while the player's level is below the configured unlock level.
        if (item.friendlyID == PurchaseManager.Instance.xpDoubler.friendlyID && locked != null)
        {
            locked.gameObject.SetActive(PlayerLevel.Instance.Level < PlayerDataManager.Instance.IAP.XPDoublerLevelUnlock);
        }
    }

    /// <summary>
    /// Returns an empty string when there is no item, or when the currency type matches none of the
    /// cases.
    /// </summary>
    private string GetAmount()
    {
        if (item == null)
        {
            return string.Empty;
        }
        
        switch (currencyType)
        {
            case ShopCurrencyPanel.ShopCurrencyType.Coins:
                // The "n0" format adds group separators and drops decimals. For example, 12500
                // becomes "12,500" in an English culture.
                return string.Format("{0}", PurchaseManager.Instance.GetCoinAmounts(item.friendlyID).ToString("n0"));

            case ShopCurrencyPanel.ShopCurrencyType.Gems:
                return string.Format("{0}", PurchaseManager.Instance.GetGemAmounts(item.friendlyID).ToString("n0"));

            case ShopCurrencyPanel.ShopCurrencyType.Specials:
                string gems = Translation.Get("Panels/Common/Currency/Gems");
                int gemAmounts = PurchaseManager.Instance.GetGemsFromSpecialPack(item.friendlyID);
                string coins = Translation.Get("Panels/Common/Currency/Coins");
                int coinAmounts = PurchaseManager.Instance.GetCoinsFromSpecialPack(item.friendlyID);

                // For example, a pack with 50 gems and 1000 coins gives "50 <gems label>\n1,000
                // <coins label>", where the labels are the translated currency names.
                return string.Format(SpecialsFormat,
                                     gemAmounts.ToString("n0"),
                                     gems,
                                     coinAmounts.ToString("n0"),
                                     coins);

        }

        return string.Empty;
    }

    /// <summary>
    /// The string parameter only matches the callback signature that PurchaseItem expects, and the
    /// sound ignores it.
    /// </summary>
    private void PlayCoinSound(string item)
    {
        MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds);
    }
    private void PlayGemSound(string item)
    {
        MKAudioManager.Play("buy with gem", Utils.SoundLibraries.Sounds);
    }

    public void OnPurchaseItem()
    {
        if (item == null)
        {
            return;
        }
        
        // Coin items get the coin sound. Gem items and special packs both get the gem sound.
        switch (currencyType)
        {
            case ShopCurrencyPanel.ShopCurrencyType.Coins:
                MKIAPManager.PurchaseItem(item.friendlyID, PlayCoinSound);
                break;

            case ShopCurrencyPanel.ShopCurrencyType.Gems:
            case ShopCurrencyPanel.ShopCurrencyType.Specials:
                MKIAPManager.PurchaseItem(item.friendlyID, PlayGemSound);
                break;
        }
    }
}
