/*
 * Shows one cat. SetCat loads the same kitty sprite into both the cat image and its shadow, as a
 * thumbnail or full sprite depending on useThumbnail, and sets the name label. ClearCats blanks
 * both images.
 */
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LuresCatCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage cat;

    [SerializeField]
    private ManagedImage shadow;

    [SerializeField]
    private TextMeshProUGUI nameText;

    [SerializeField]
    private bool useThumbnail;

    public void SetCat(CustomKittyAttributes kitty)
    {
        if (cat != null)
        {
            cat.SetSprite(ManagedSprite.GetParameterWrapper(kitty, useThumbnail, SpriteManager.TransparentSprite));
        }

        if (shadow != null)
        {
            shadow.SetSprite(ManagedSprite.GetParameterWrapper(kitty, useThumbnail, SpriteManager.TransparentSprite));
        }

        if (nameText != null)
        {
            nameText.text = kitty.Name;
        }
    }

    /// <summary>
    /// Leaves the name text unchanged.
    /// </summary>
    public void ClearCats()
    {
        if (cat != null)
        {
            cat.SetSpriteAsTransparent();
        }

        if (shadow != null)
        {
            shadow.SetSpriteAsTransparent();
        }
    }
}
