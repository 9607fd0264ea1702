// Stand-in for UnityEngine.Purchasing.Product (Unity IAP), written from the game's calls.
namespace UnityEngine.Purchasing
{
    public class Product
    {
        /// <summary>
        /// Internal here, where Unity IAP has a public property with an internal setter.
        /// </summary>
        internal bool availableToPurchase = true;

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        public string receipt { get; internal set; }

        public string transactionID { get; internal set; }
    }
}
