// Stand-in for UnityEngine.Purchasing.ProductCollection (Unity IAP), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductCollection
    {
        private readonly List<Product> products;

        internal ProductCollection(List<Product> products)
        {
            this.products = products;
        }

        public Product[] all
        {
            get { return products.ToArray(); }
        }

        public Product WithID(string id)
        {
            return products.Find(product => product.definition.id == id);
        }

        public Product WithStoreSpecificID(string id)
        {
            return products.Find(product => product.definition.storeSpecificId == id);
        }
    }
}
