/*
 * Displays one collectible card in a UI cell. Configure stores the card, its index and a selection
 * callback, hides the count badge, then calls UpdateCardUI. UpdateCardUI fills in the title, art,
 * overlay and background colour, and shows the badge when more than one copy is owned. It then
 * records the owned and found flags and runs InventoryView and RevealView, either of which can
 * overwrite those visuals. The spinningLightRays flag those views set decides whether Update turns
 * the light rays each frame. OnSelect and OnInspect pass the stored index to whichever callbacks
 * are set.
 */
using System;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using static TorvaRa.MKAnalytics;
using Newtonsoft.Json;

public class KittyCardCell : MonoBehaviour
{
    /// <summary>
    /// Called from OnSelect with the index given to Configure and the card currently shown.
    /// </summary>
    public delegate void SelectionDelegate(int index, KittyCard card);

    public delegate void InspectionDelegate(int index);

    private SelectionDelegate selectionDelegate;

    private InspectionDelegate inspectionDelegate;

    [SerializeField]
    private KittyCardManager.KittyCardType cardType;

    public KittyCardManager.KittyCardType CardType
    {
        get { return cardType; }
    }

    [SerializeField]
    private Image background;

    [SerializeField]
    private Image lightRays;

    [SerializeField]
    private ManagedImage cardImage;

    [SerializeField]
    private ManagedImage overlay;

    [SerializeField]
    private TextMeshProUGUI cardTitle;

    [SerializeField]
    private Transform banner;

    [SerializeField]
    private Transform notification;

    [SerializeField]
    private TextMeshProUGUI notificationCount;

    public bool IsRare { get; private set; }

    private KittyCard kittyCard;

    /// <summary>
    /// The index is never used for layout; it is only handed back through the callbacks. The badge
    /// is hidden before UpdateCardUI because UpdateCardUI only switches it on (count above 1), so a
    /// reused cell would otherwise keep a stale badge.
    /// </summary>
    public void Configure(KittyCard kittyCard, int index, bool small, 
        SelectionDelegate selectionDelegate = null, bool shownInInventory = false, int cardCountOverride = -1, bool noCardsLeft = false)
    {
        this.kittyCard = kittyCard;
        this.index = index;
        this.selectionDelegate = selectionDelegate;

        if (notification != null)
        {
            notification.gameObject.SetActive(false);
        }

        if (notificationCount != null)
        {
            notificationCount.gameObject.SetActive(false);
        }

        UpdateCardUI(kittyCard, small, shownInInventory, cardCountOverride, noCardsLeft);
    }

    /// <summary>
    /// Shows the unknown card with a "None" title and the green card-back overlay. It does not
    /// touch the card image, the index or the count text.
    /// </summary>
    public void ConfigureBlank(SelectionDelegate selectionDelegate = null)
    {
        kittyCard = KittyCardManager.Instance.UnknownCard;
        this.selectionDelegate = selectionDelegate;

        if (cardTitle != null)
        {
            cardTitle.text = Translation.Get("Panels/Common/Term/None");
        }

        if (overlay != null)
        {
            overlay.SetSprite("KittyCards/Card_GreenBack");
            overlay.preserveAspect = true;
        }

        if (notification != null)
        {
            notification.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Blanks only the two managed images; the title and background colour stay as they were.
    /// </summary>
    public void ClearManagedImages()
    {
        if (cardImage != null)
        {
            cardImage.SetSpriteAsTransparent();
        }

        if (overlay != null)
        {
            overlay.SetSpriteAsTransparent();
        }
    }

    /// <summary>
    /// Whatever this sets first can be replaced by InventoryView or RevealView further down.
    /// </summary>
    public void UpdateCardUI(KittyCard kittyCard, bool small, bool shownInInventory = false, int cardCountOverride = -1,
        bool noCardsLeft = false)
    {
        if (cardTitle != null)
        {
            cardTitle.text = kittyCard.DisplayName;
        }

        if (cardImage != null)
        {
            cardImage.SetSprite(ManagedSprite.GetParameterWrapper(kittyCard));
            cardImage.preserveAspect = true;
        }

        if (overlay != null)
        {
            overlay.SetSprite(ManagedSprite.GetParameterWrapper(kittyCard, true, smallOverlay: small));
            overlay.type = Image.Type.Sliced;
        }

        if (background != null)
        {
            background.color = KittyCardManager.Instance.GetColourForCardType(kittyCard);
        }

        // For example, a count of 3 shows the badge with "3"; a count of 0 or 1 leaves the badge
        // as Configure left it, which is hidden.
        var count = KittyCard.OwnedCount(kittyCard);

        if (count > 1)
        {
            if (notification != null)
            {
                notification.gameObject.SetActive(true);
            }

            if (notificationCount != null)
            {
                notificationCount.text = string.Format("{0}", count);
                notificationCount.gameObject.SetActive(true);
            }
        }

        // The flags are read after the general visuals because both views below branch on them.
        owned = KittyCard.Owned(kittyCard);
        found = KittyCard.HasBeenFound(kittyCard);

        InventoryView(small, shownInInventory);
        // RevealView runs last, so a positive count override takes precedence over the inventory
        // styling.
        RevealView(small, cardCountOverride);
    }

    /// <summary>
    /// The serialized owned and found flags show in the Inspector, but every UpdateCardUI call
    /// overwrites them.
    /// </summary>
    [SerializeField] private Image unownedMask;
    [SerializeField] private bool owned;
    [SerializeField] private bool found;

    private KittyButton kittyButton;

    /// <summary>
    /// Has an effect only when shownInInventory is true, and uses cardTitle, cardImage, overlay and
    /// background without null checks. The found and owned flags give three states. Found and owned
    /// shows the name with spinning rays and no mask. Found but not owned stops the rays and shows
    /// the mask. Not found shows the unknown-card title, the black image tint and the unknown
    /// card's background colour.
    /// </summary>
    private void InventoryView(bool small, bool shownInInventory = false)
    {
        if (shownInInventory)
        {
            cardTitle.text = found ? kittyCard.DisplayName : Translation.Get("Cats/UnknownCard");
            
            spinningLightRays = owned;

            if (unownedMask != null)
            {
                unownedMask.gameObject.SetActive(found && !owned);
            }
            
            // Cards not found get the opaque black tint, which makes a silhouette; found cards use
            // the other value.
            var colour = found ? "FFFFFFFFF" : "000000FF";
            cardImage.color = Utils.Colours.NormaliseColour(Utils.Colours.HexToColour(colour));

            overlay.SetSprite(ManagedSprite.GetParameterWrapper(kittyCard, true, small, true, found));
            overlay.type = Image.Type.Sliced;
            
            background.color = KittyCardManager.Instance.GetColourForCardType((found) ? kittyCard : KittyCardManager.Instance.UnknownCard);

            // Unlike UpdateCardUI, the badge here appears for every found card, even with a count
            // of 0 or 1.
            var count = KittyCard.OwnedCount(kittyCard);

            if (notification != null)
            {
                notification.gameObject.SetActive(found);
            }

            if (notificationCount != null)
            {
                notificationCount.text = string.Format("{0}", count);
                notificationCount.gameObject.SetActive(found);
            }

            // The KittyButton lookup happens once and is cached; the button accepts presses only
            // for owned cards.
            if (kittyButton == null)
            {
                kittyButton = GetComponent<KittyButton>();
            }
            if (kittyButton != null)
            {
                kittyButton.Interactable = KittyCard.Owned(kittyCard);
            }
        }
    }

    /// <summary>
    /// Has an effect only when cardCount is above 0, and the default of -1 does nothing. It forces
    /// owned and found to true, so every found check below takes its revealed branch, the rays spin
    /// and the badge shows cardCount rather than the stored count. For example, an override of 2
    /// shows "2" whatever is owned.
    /// </summary>
    private void RevealView(bool small, int cardCount = -1)
    {
        if (cardCount > 0)
        {
            owned = true;
            found = true;
            
            cardTitle.text = found ? kittyCard.DisplayName : Translation.Get("Cats/UnknownCard");
            
            spinningLightRays = owned;
            
            if (unownedMask != null)
            {
                unownedMask.gameObject.SetActive(found && !owned);
            }
            
            var colour = found ? "FFFFFFFFF" : "000000FF";
            cardImage.color = Utils.Colours.NormaliseColour(Utils.Colours.HexToColour(colour));

            overlay.SetSprite(ManagedSprite.GetParameterWrapper(kittyCard, true, small, true, found));
            overlay.type = Image.Type.Sliced;
            
            background.color = KittyCardManager.Instance.GetColourForCardType((found) ? kittyCard : KittyCardManager.Instance.UnknownCard);

            var count = cardCount;

            if (notification != null)
            {
                notification.gameObject.SetActive(found);
            }

            if (notificationCount != null)
            {
                notificationCount.text = string.Format("{0}", count);
                notificationCount.gameObject.SetActive(found);
            }
        }
    }
    
    public void ShowBanner(bool show = true)
    {
        if (banner != null)
        {
            banner.gameObject.SetActive(show);
        }
    }

    public void SetInspectionDelegate(InspectionDelegate inspectionDelegate = null)
    {
        this.inspectionDelegate = inspectionDelegate;
    }

    private int index;

    /// <summary>
    /// Starts true, so the rays spin until a view turns them off.
    /// </summary>
    private bool spinningLightRays = true;

    private void Update()
    {
        if (lightRays != null && spinningLightRays)
        {
            // The rays turn 50 degrees per second clockwise around z. Unscaled time keeps them
            // turning while Time.timeScale is 0.
            lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
        }
    }

    public void OnSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate(index, kittyCard);
        }
    }

    public void OnInspect()
    {
        if (inspectionDelegate != null)
        {
            inspectionDelegate(index);
        }
    }

    /// <summary>
    /// Drops the callback references so the destroyed cell no longer holds onto them.
    /// </summary>
    private void OnDestroy()
    {
        selectionDelegate = null;
        inspectionDelegate = null;
    }
}
