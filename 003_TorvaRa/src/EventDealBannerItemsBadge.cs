/*
 * A badge that previews an offer's kitties, shop items and hats in fixed image slots, and spins
 * its light rays with unscaled time. Configure activates the object, then starts a coroutine that
 * fills the slots after the frame ends. Kitty slots keep their aspect ratio. Destroying the badge
 * resets the kitty slots to transparent.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventDealBannerItemsBadge : MonoBehaviour
{
    [SerializeField] List<ManagedImage> kittyImages;
    [SerializeField] List<ManagedImage> itemImages;
    [SerializeField] List<ManagedImage> hatImages;
    [SerializeField] List<Image> lightRays;

    public void Configure(List<KittyItem> kittyItems, List<ShopItem> shopItems = null, List<ShopHatItem> hatItems = null)
    {
        // The object is activated first because Unity cannot start a coroutine on an inactive
        // GameObject.
        Show(true);
        StartCoroutine(ShowSprites(kittyItems, shopItems, hatItems));
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    System.Collections.IEnumerator ShowSprites(List<KittyItem> kittyItems, List<ShopItem> shopItems, List<ShopHatItem> hatItems)
    {
        // Sprites are set only after the current frame finishes rendering.
        yield return new WaitForEndOfFrame();

        if (kittyItems != null)
        {
            // Items beyond the slot count are dropped, so 3 kitties with 2 kitty slots show only
            // the first two. Null slots are skipped inside SetManagedImageSprite.
            for (int i = 0; i < kittyItems.Count; i++)
            {
                if (i >= kittyImages.Count)
                {
                    break;
                }

                SetManagedImageSprite(kittyImages[i],
                    ManagedSprite.GetParameterWrapper(kittyItems[i], true, SpriteManager.TransparentSprite), true);
            }
        }

        if (shopItems != null)
        {
            for (int i = 0; i < shopItems.Count; i++)
            {
                if (i >= itemImages.Count)
                {
                    break;
                }

                SetManagedImageSprite(itemImages[i],
                    ManagedSprite.GetParameterWrapper(shopItems[i], false, SpriteManager.TransparentSprite));
            }
        }

        if (hatItems != null)
        {
            for (int i = 0; i < hatItems.Count; i++)
            {
                if (i >= hatImages.Count)
                {
                    break;
                }

                SetManagedImageSprite(hatImages[i],
                    ManagedSprite.GetParameterWrapper(hatItems[i], false, SpriteManager.TransparentSprite));
            }
        }
    }

    void ClearCatSprite()
    {
        for (int i = 0; i < kittyImages.Count; i++)
        {
            if (kittyImages[i] != null) kittyImages[i].SetSpriteAsTransparent();
        }
    }

    void Update()
    {
        foreach (Image l in lightRays)
        {
            if (l != null)
            {
                l.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
            }
        }
    }

    /// <summary>
    /// Returns whatever SetSprite reports, or false when the image is null, in which case the slot
    /// is left untouched.
    /// </summary>
    static bool SetManagedImageSprite(ManagedImage image, ManagedSprite.ParameterWrapper spriteParameterWrapper)
    {
        var didShowSprite = false;
        if (image != null)
        {
            didShowSprite = image.SetSprite(spriteParameterWrapper);
        }
        return didShowSprite;
    }

    static bool SetManagedImageSprite(ManagedImage image, ManagedSprite.ParameterWrapper spriteParameterWrapper, bool preserveAspect)
    {
        var didShowSprite = false;
        if (image != null)
        {
            didShowSprite = image.SetSprite(spriteParameterWrapper);
            // Only the kitty slots go through this overload. Item and hat slots leave
            // preserveAspect as it was.
            image.preserveAspect = preserveAspect;
        }
        return didShowSprite;
    }

    void OnDestroy()
    {
        ClearCatSprite();
    }
}
