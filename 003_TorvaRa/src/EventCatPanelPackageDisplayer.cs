/*
 * A badge for one special offer that fills its fixed slots of kitty, shop item and hat images with
 * sprites. Show turns the object on or off. Configure starts a coroutine that assigns the sprites
 * at the end of the frame, so it must be called while the object is active. When the object is
 * disabled, every slot is set back to transparent, so a hidden badge comes back blank.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class contains references to all the badges prefabs created for every single event.
/// </summary>
public class EventCatPanelPackageDisplayer : MonoBehaviour
{
    [SerializeField]
    private List<ManagedImage> kittyImages;
    [SerializeField]
    private List<ManagedImage> itemImages;
    [SerializeField]
    private List<ManagedImage> hatImages;

    /// <summary>
    /// Configure the prefab to display the given kitties, items and hats
    /// </summary>
    public void Configure(List<KittyItem> kittyItems, List<ShopItem> shopItems = null, List<ShopHatItem> hatItems = null)
    {
        // StartCoroutine needs this GameObject to be active, and disabling the object stops a
        // pending coroutine before it assigns any sprites.
        StartCoroutine(ShowSpritesIE(kittyItems, shopItems, hatItems));
    }

    public void Show(bool show) 
    {
        gameObject.SetActive(show);
    }

    private IEnumerator ShowSpritesIE(List<KittyItem> kittyItems , List<ShopItem> shopItems, List<ShopHatItem> hatItems) 
    {
        // Sprites are assigned at the end of the current frame rather than inside Configure.
        yield return new WaitForEndOfFrame();
        ShowSprites(kittyItems, shopItems, hatItems);
    }
    private void ShowSprites(List<KittyItem> kittyItems, List<ShopItem> shopItems, List<ShopHatItem> hatItems) 
    {
        // showing kitty sprites
        if (kittyItems != null)
        {
            for (int i = 0; i < kittyItems.Count; i++)
            {
                ManagedImage image = null;
                // Items beyond the number of slots are dropped, e.g. three kitties and two images
                // show only the first two kitties; slots beyond the item count keep their current
                // sprite.
                if (i >= kittyImages.Count)
                {
                    break;
                }
                image = kittyImages[i];
                if (image != null)
                {
                    image.SetSprite(kittyItems[i].GetParameterWrapper());
                    // Only kitty images keep their aspect ratio; item and hat images use the
                    // image's own setting.
                    image.preserveAspect = true;
                }
            }
        }

        //showing kitty item sprites
        if (shopItems != null)
        {
            for (int i = 0; i < shopItems.Count; i++)
            {
                ManagedImage image = null;
                if (i >= itemImages.Count)
                {
                    break;
                }
                image = itemImages[i];
                if (image != null)
                {
                    image.SetSprite(shopItems[i].GetParameterWrapper());
                }
            }
        }
        
        //showing cat hat sprites
        if (hatItems != null)
        {
            for (int i = 0; i < hatItems.Count; i++)
            {
                ManagedImage image = null;
                if (i >= hatImages.Count)
                {
                    break;
                }
                image = hatImages[i];
                if (image != null)
                {
                    image.SetSprite(hatItems[i].GetParameterWrapper());
                }
            }
        }
    }
    /// <summary>
    /// Makes every slot in all three lists transparent.
    /// </summary>
    private void ClearSprites() 
    {
        foreach (var image in kittyImages)
        {
            image.SetSpriteAsTransparent();
        }

        foreach (var image in itemImages)
        {
            image.SetSpriteAsTransparent();
        }

        foreach (var image in hatImages)
        {
            image.SetSpriteAsTransparent();
        }
    }

    /// <summary>
    /// EventCatPanel hides badges with Show(false), so each hide blanks the sprites before the
    /// badge is shown again.
    /// </summary>
    private void OnDisable()
    {
        ClearSprites();
    }
}
