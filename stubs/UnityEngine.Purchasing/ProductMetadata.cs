// Stand-in for UnityEngine.Purchasing.ProductMetadata (Unity IAP), written from the game's calls.
namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Holds the price only, while Unity IAP metadata also has a localized title and description.
    /// </summary>
    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string currencyCode, decimal price)
        {
            localizedPriceString = priceString;
            isoCurrencyCode = currencyCode;
            localizedPrice = price;
        }

        public string localizedPriceString { get; private set; }

        public string isoCurrencyCode { get; private set; }

        public decimal localizedPrice { get; private set; }
    }
}
