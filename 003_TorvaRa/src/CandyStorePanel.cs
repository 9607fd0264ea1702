/*
 * Candy store shop panel that takes on the theme of the current special event. During a Christmas
 * event that has met its level requirement, it moves the gift box progress bar from the map onto
 * itself, and on hide it decides whether the map's bar comes back. Every half second it refreshes
 * the event countdown and the candy bar. ShowWithSelectedItem can open it with a furniture item
 * already selected.
 */
using System.Collections.Generic;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CandyStorePanel : InventoryShopBasePanel
{
    [SerializeField]
    private TextMeshProUGUI timeRemaining;
    /// <summary>
    /// When set, hiding this panel also hides the map panel; the flag is reset after that happens.
    /// </summary>
    public bool CanHideMapPanel { get; set; }

    [SerializeField]
    public GameObject miniGiftBoxes;

    #region Special Event
    
    [SerializeField, Header("Special Event")]
    private Image panelBackground;
    [SerializeField]
    private List<ThemeUIGroup> themesUIGroups;
    /// <summary>
    /// Created lazily so theming never gets a null list when nothing was serialized.
    /// </summary>
    List<ThemeUIGroup> ThemesUIGroups
    {
        get
        {
            if (themesUIGroups == null)
            {
                themesUIGroups = new List<ThemeUIGroup>();
            }
            return themesUIGroups;
        }
    }

    [SerializeField]
    private GiftBoxProgressBar giftBoxProgressBar;
    public GiftBoxProgressBar GiftBoxProgressBar
    {
        get
        {
            return giftBoxProgressBar;
        }
    }

    [SerializeField]
    private CandyBar candyBar;

    private float candyPanelUpdateTimer;
    
    private SpecialEvent specialEvent;
    #endregion

    private ShopItem showWithItemItem;

    public void ShowWithSelectedItem(ShopItem item)
    {
        showWithItemItem = item;
        // ShownWithItem removes itself from onShowDelegate, so each call selects the item only
        // once.
        onShowDelegate += ShownWithItem;
        Show();
    }

    #region Internal
    protected override void OnShow()
    {
        base.OnShow();
        
        specialEvent = SpecialEventManager.CurrentSpecialEvent;

        UpdateThemeUI(specialEvent);
        if (SpecialEventManager.SpecialEventHasReachedMinimumLevelRequirements(specialEvent))
        {
            if (specialEvent.EventCategory == SpecialEventManager.EventCategory.Christmas)
            {
                Singleton<PanelManager>.Instance.GetPanel<MapPanel>().GiftBoxProgressBar.gameObject.SetActive(false);
                if (SpecialEventManager.CanShowGiftBoxProgressBar)
                {
                    giftBoxProgressBar.gameObject.SetActive(true);
                    // A right shift by 2 divides by 4 and by 1 divides by 2, so on a 1080x1920
                    // screen the particles start at (270, 960).
                    giftBoxProgressBar.ParticlePos = new Vector3(Screen.width >> 2, Screen.height >> 1, 0);
                    giftBoxProgressBar.Configure();
                }
            }
        }
        
        titleText.text = currentInventoryCategoryContainer.ContainerTitle;
    }
    
    private void ShownWithItem()
    {
        // Compares exact runtime types, so subclasses of ShopFurnitureItem are not selected.
        if(showWithItemItem.GetType() == typeof(ShopFurnitureItem))
        {
            InventoryShopPanelCell cell = ((CandyStoreItemsContainer)CurrentInventoryCategoryContainer).GetCellForItem(showWithItemItem);

            if(cell != null)
            {
                // Unlock it so we can use OnCellSelected correctly
                cell.Interactable = true;
                cell.OnCellSelected();
            }
        }

        showWithItemItem = null;
        onShowDelegate -= ShownWithItem;
    }

    protected override void OnHide()
    {
        if (CanHideMapPanel)
        {
            Singleton<PanelManager>.Instance.HidePanel(typeof(MapPanel));
            CanHideMapPanel = false;
        }
        if (SpecialEventManager.CanShowGiftBoxProgressBar)
        {
            var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            // The map's bar is shown again only when neither the island map nor a location is
            // active on the map panel.
            var hideMapPanelGiftBoxProgressBar = mapPanel.IslandMap.gameObject.activeInHierarchy || mapPanel.Location != null;

            mapPanel.GiftBoxProgressBar.gameObject.SetActive(!hideMapPanelGiftBoxProgressBar);
        }
        base.OnHide();
    }
    #endregion
    #region MonoBehaviour Methodds
    void Update()
    {
        // Throttled to every 0.5 unscaled seconds. The timer resets to zero instead of carrying
        // the overshoot.
        if (candyPanelUpdateTimer >= 0.5f)
        {
            specialEvent = SpecialEventManager.CurrentSpecialEvent;

            if (specialEvent != null)
            {
                timeRemaining.text = string.Format("{0} {1}", Translation.Get("Panels/Common/Term/TimeRemainingText"), Utils.Date.TimeFormat(specialEvent.TimeRemaining()));
                // The candy bar appears only once the event has started; with no event, the text
                // and the bar keep their last state.
                candyBar.gameObject.SetActive(specialEvent.IsStarted());
            }
            candyPanelUpdateTimer = 0.0f;
        }
        else
        {
            candyPanelUpdateTimer += Time.unscaledDeltaTime;
        }
    }

    private void UpdateThemeUI(SpecialEvent specialEvent)
    {
        SpecialEventTheme.SetImageMaterial(panelBackground, specialEvent);
        
        ThemeUIGroup.UpdateThemeUI(ThemesUIGroups, specialEvent);
    }
    #endregion
}
