using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The look of a special event: panel material, candy currency sprites and the event ended panel
/// art. SpecialEventManager finds a theme by the event's ThemeName.
/// </summary>
[CreateAssetMenu(fileName = "New Special Event Theme.asset", menuName = "KittyKeeper/SpecialEvents/SpecialEventTheme")]
public class SpecialEventTheme : ScriptableObject
{
    [Serializable]
    public class CurrencyTheme
    {
        [SerializeField]
        private Sprite icon;

        [SerializeField]
        private Sprite hudBarBackground;

        public Sprite Icon
        {
            get
            {
                return icon;
            }
        }

        public Sprite HudBarBackground
        {
            get
            {
                return hudBarBackground;
            }
        }
    }

    [Serializable]
    public class EndEventPanelTheme
    {
        [SerializeField]
        private GameObject titlePrefab;

        [SerializeField]
        private Sprite candyConversionImage;

        public GameObject TitlePrefab
        {
            get
            {
                return titlePrefab;
            }
        }

        public Sprite CandyConversionImage
        {
            get
            {
                return candyConversionImage;
            }
        }
    }

    [SerializeField]
    private Material panelMaterial;

    [SerializeField]
    private CurrencyTheme currency;

    [SerializeField]
    private EndEventPanelTheme endEventPanel;

    public Material PanelMaterial
    {
        get
        {
            return panelMaterial;
        }
    }

    public CurrencyTheme Currency
    {
        get
        {
            return currency;
        }
    }

    public EndEventPanelTheme EndEventPanel
    {
        get
        {
            return endEventPanel;
        }
    }

    /// <summary>
    /// Gives the image the event theme's panel material. Without an image, event or theme the
    /// image keeps its material.
    /// </summary>
    public static void SetImageMaterial(Image image, SpecialEvent specialEvent)
    {
        if (image == null || specialEvent == null)
        {
            return;
        }

        SpecialEventTheme theme = SpecialEventManager.GetTheme(specialEvent);
        if (theme == null || theme.PanelMaterial == null)
        {
            return;
        }

        image.material = theme.PanelMaterial;
    }
}
