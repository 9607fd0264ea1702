namespace Utils
{
    /// <summary>
    /// Texts with TextMesh Pro sprite icons.
    /// </summary>
    public static class IconAndText
    {
        /// <summary>
        /// The currency's name, singular or plural, after its icon when withIcon is set.
        /// </summary>
        public static string CurrencyText(bool gems, bool plural, bool withIcon)
        {
            string name = Translation.Get(string.Format("Panels/Common/Term/{0}{1}", gems ? "Gem" : "Coin", plural ? "s" : string.Empty));
            if (!withIcon)
            {
                return name;
            }
            return string.Format("<sprite name=\"{0}\"> {1}", gems ? ShopItemCost.CostTypes.Gem : ShopItemCost.CostTypes.Coin, name);
        }

        /// <summary>
        /// "Unlocks at level N", with the padlock icon when withIcon is set.
        /// </summary>
        public static string UnlocksAtLevel(int? level, bool withIcon = false)
        {
            string text = string.Format(Translation.Get("Panels/Common/Term/UnlocksAtLevel"), level);
            return withIcon ? "<sprite name=\"Lock\"> " + text : text;
        }
    }
}
