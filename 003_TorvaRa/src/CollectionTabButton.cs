/*
 * A collection tab button bound to one rarity. ConfigureTab sets its label, badge and coming-soon
 * marker, and turns on light rays and sparkles for Hero rarity only. Select and Deselect swap the
 * background sprite and lock or unlock the button, so the selected tab cannot be pressed again.
 * Awake starts each tab deselected.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollectionTabButton : KittyButton
{
    [SerializeField] TextMeshProUGUI rarityLabel;
    [SerializeField] ManagedImage rarityBadge;
    Image buttonImage;
    [SerializeField] Sprite selectedSprite;
    [SerializeField] Sprite deselectedSprite;
    [SerializeField] Image lightRays;
    [SerializeField] List<Image> sparkles;
    [SerializeField] Image comingSoonImage;

    KittyController.Rarity rarity;
    public KittyController.Rarity Rarity => rarity;

    bool comingSoon;
    public bool IsComingSoon => comingSoon;

    protected override void Awake()
    {
        // The first Image found on this object or its children becomes the background whose sprite
        // Select and Deselect swap.
        buttonImage = GetComponentInChildren<Image>();
        Deselect();
    }

    void Update()
    {
        if (rarity == KittyController.Rarity.Hero)
        {
            // Turns the rays -50 degrees per second using unscaled time, so they keep spinning
            // when the game's time scale is zero.
            lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
        }
    }

    public void ConfigureTab(KittyController.Rarity rarity, bool comingSoon = false)
    {
        this.rarity = rarity;
        this.comingSoon = comingSoon;

        rarityLabel.text = KittyController.RarityName(rarity);
        rarityBadge.SetSprite(KittyController.GetRarityBadgeImageResourcePath(rarity));
        ShowEffects(rarity);
        comingSoonImage.gameObject.SetActive(comingSoon);
    }

    Sprite GetRarityBadge(KittyController.Rarity rarity)
    {
        return SpriteManager.GetResourceSprite(KittyController.GetRarityBadgeImageResourcePath(rarity));
    }

    void ShowEffects(KittyController.Rarity rarity)
    {
        bool showEffects = (rarity == KittyController.Rarity.Hero);

        lightRays.gameObject.SetActive(showEffects);

        foreach (Image sparkle in sparkles)
        {
            sparkle.gameObject.SetActive(showEffects);
        }
    }

    public void Select()
    {
        buttonImage.sprite = selectedSprite;
        Interactable = false;
    }

    public void Deselect()
    {
        buttonImage.sprite = deselectedSprite;
        Interactable = true;
    }

    public void OnTabPressed()
    {
    }
}
