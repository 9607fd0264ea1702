// Stand-in for UnityEngine.Purchasing.ConfigurationBuilder (Unity IAP), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> productDefinitions = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored here, while Unity IAP builds its store from them.
            return new ConfigurationBuilder();
        }

        public IEnumerable<ProductDefinition> products
        {
            get { return productDefinitions; }
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            productDefinitions.RemoveAll(definition => definition.id == id);
            productDefinitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }
}
