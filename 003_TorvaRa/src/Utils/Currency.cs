using UnityEngine;

namespace Utils
{
    public static class Currency
    {
        /// <summary>
        /// Opens the shop on the currency the player is short of.
        /// </summary>
        public static void OnCannotAfford(ShopItemCost.CostTypes costType, int amount = 0)
        {
            switch (costType)
            {
                case ShopItemCost.CostTypes.Coin:
                case ShopItemCost.CostTypes.Gem:
                    PanelManager.Instance.ShowPanel(typeof(ShopCurrencyPanel), false);
                    PanelManager.Instance.GetPanel<HUDPanel>().ShowShopPanelCurrency((int)(costType == ShopItemCost.CostTypes.Coin ? ShopCurrencyPanel.ShopCurrencyType.Coins : ShopCurrencyPanel.ShopCurrencyType.Gems));
                    break;
                case ShopItemCost.CostTypes.Candy:
                    PanelManager.Instance.ShowPanel(typeof(CandyStorePanel), false);
                    break;
                default:
                    Debug.Log("[Currency] Cannot afford " + amount + " " + costType);
                    break;
            }
        }

        public static void OnCannotAfford(ShopItemCost cost)
        {
            OnCannotAfford(cost.CostType, cost.CostAmount);
        }

        /// <summary>
        /// Coins to place a cat in the house at the player's level.
        /// </summary>
        public static int AddCatToHouseCost()
        {
            return PlayerDataManager.Instance.House.GetCostOfAddingCatsForLevel(PlayerLevel.Instance.Level.Value);
        }

        /// <summary>
        /// Gems to skip a wait: one for each started hour; nothing when no time is left.
        /// </summary>
        public static int CalculateGemCost(float hours)
        {
            return Mathf.CeilToInt(Mathf.Max(0f, hours));
        }
    }
}
