using System;
using UnityEngine;

namespace Utils
{
    public static class Colours
    {
        /// <summary>
        /// "#RRGGBB" or "RRGGBB", with an optional alpha byte, as a colour in 0-255 units.
        /// </summary>
        public static Color HexToColour(string hex)
        {
            hex = hex.TrimStart('#');
            float r = Convert.ToInt32(hex.Substring(0, 2), 16);
            float g = Convert.ToInt32(hex.Substring(2, 2), 16);
            float b = Convert.ToInt32(hex.Substring(4, 2), 16);
            float a = hex.Length >= 8 ? Convert.ToInt32(hex.Substring(6, 2), 16) : 255f;
            return new Color(r, g, b, a);
        }

        /// <summary>
        /// A colour in 0-255 units to 0-1 units.
        /// </summary>
        public static Color NormaliseColour(Color colour)
        {
            return new Color(colour.r / 255f, colour.g / 255f, colour.b / 255f, colour.a / 255f);
        }

        public static Material LoadRarityMaterial(KittyController.Rarity rarity)
        {
            return Resources.Load<Material>("Materials/Rarity/" + rarity);
        }

        /// <summary>
        /// The panel tint of a category.
        /// </summary>
        public static Material LoadMaterial(Enum category)
        {
            return Resources.Load<Material>("Materials/PanelColours/Panel" + category);
        }
    }
}
