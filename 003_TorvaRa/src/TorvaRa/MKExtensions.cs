/*
 * Extension helpers for Unity objects and string dictionaries: recursive layer setting,
 * box-averaged texture resizing, ordering children by name, and merging dictionaries.
 * ResizeTexture returns a new texture, while the others change the object they are given.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa
{
    public static class MKExtensions
    {
        /// <summary>
        /// Average is the only filter ResizeTexture offers.
        /// </summary>
        public enum ImageFilterMode
        {
            Average
        }

        /// <summary>
        /// Moves the object, and with includeChildren its whole hierarchy, to the layer.
        /// </summary>
        public static void SetLayer(this GameObject gameObject, int layer, bool includeChildren = false)
        {
            gameObject.layer = layer;

            if (!includeChildren)
            {
                return;
            }

            foreach (Transform child in gameObject.transform)
            {
                // Passing true down the recursion means every descendant gets the layer, not just
                // the direct children.
                child.gameObject.SetLayer(layer, true);
            }
        }

        /// <summary>
        /// A new texture scaled by scale, e.g. 0.25 turns 400x400 into 100x100. Average blends the
        /// source pixels under each new pixel.
        /// </summary>
        public static Texture2D ResizeTexture(this Texture2D source, ImageFilterMode filterMode, float scale)
        {
            int sourceWidth = source.width;
            int sourceHeight = source.height;
            // The size is rounded and kept at least 1, so a tiny scale such as 0.001 on 400 pixels
            // still yields one pixel.
            int width = Mathf.Max(1, Mathf.RoundToInt(sourceWidth * scale));
            int height = Mathf.Max(1, Mathf.RoundToInt(sourceHeight * scale));

            // GetPixels needs a readable source texture. Its rows run from bottom to top, which
            // matches the row-major indexing below.
            Color[] sourceColours = source.GetPixels();
            Color[] colours = new Color[width * height];
            float stepX = (float)sourceWidth / width;
            float stepY = (float)sourceHeight / height;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int startX = (int)(x * stepX);
                    int startY = (int)(y * stepY);

                    // Each new pixel averages the source block from start up to end, with end
                    // excluded. For 400 to 100, stepX is 4 and x 0 covers source columns 0 to 3.
                    // When enlarging, e.g. 4 to 8 with stepX 0.5, the max keeps one column, so x 1
                    // copies column 0 and count is never zero.
                    int endX = Mathf.Min(sourceWidth, Mathf.Max(startX + 1, (int)((x + 1) * stepX)));
                    int endY = Mathf.Min(sourceHeight, Mathf.Max(startY + 1, (int)((y + 1) * stepY)));
                    float r = 0f, g = 0f, b = 0f, a = 0f;
                    int count = 0;

                    for (int sy = startY; sy < endY; sy++)
                    {
                        for (int sx = startX; sx < endX; sx++)
                        {
                            Color colour = sourceColours[sy * sourceWidth + sx];
                            r += colour.r;
                            g += colour.g;
                            b += colour.b;
                            a += colour.a;
                            count++;
                        }
                    }

                    colours[y * width + x] = new Color(r / count, g / count, b / count, a / count);
                }
            }

            // The result is a new RGBA32 texture, whatever the source format was.
            Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
            result.SetPixels(colours);
            result.Apply();
            return result;
        }

        /// <summary>
        /// Orders the children by name, so siblings named e.g. QuestCell_0 and QuestCell_1 keep their
        /// order.
        /// </summary>
        public static void SortChildrenAlphabetically(this Transform transform)
        {
            // The children are copied out first because SetSiblingIndex reorders the hierarchy
            // that the foreach walks.
            List<Transform> children = new List<Transform>();
            foreach (Transform child in transform)
            {
                children.Add(child);
            }
            // Ordinal comparison goes by character codes. Uppercase sorts before lowercase and
            // digits compare one by one, so QuestCell_10 comes before QuestCell_2.
            children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
            for (int i = 0; i < children.Count; i++)
            {
                children[i].SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Copies the other dictionary's entries in; an existing key is replaced only with overwrite.
        /// </summary>
        public static void AddCollection(this Dictionary<string, string> dictionary, Dictionary<string, string> collection, bool overwrite)
        {
            foreach (KeyValuePair<string, string> entry in collection)
            {
                // Without overwrite the existing value wins: adding {a:2} to {a:1} keeps 1, while
                // with overwrite it becomes 2.
                if (overwrite || !dictionary.ContainsKey(entry.Key))
                {
                    dictionary[entry.Key] = entry.Value;
                }
            }
        }
    }
}
