/*
 * Shows a purchase banner for a special-event kitty the player does not own, backed by the first
 * configured offer package that contains that kitty. ShowSpecialEventOffer hides every package
 * badge, then reveals only the matching one. Update polls the current event's remaining time twice
 * a second to refresh the countdown or expire the offer. OnSelect opens EventCatPanel for the
 * stored kitty unless LockForFtu is set.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Utils;

public class EventDealBanner : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI timeLeft;
    private SpecialEvent currentSpecialEvent;
    private KittyItem kitty;
    private float specialEventTimer;
    [SerializeField] List<SpecialOfferPackageConfigurer> specialOfferItems;
    public bool LockForFtu { get; set; }

    List<SpecialOfferPackageConfigurer> SpecialOfferItems
    {
        get
        {
            // Lazily replaces a null serialized list, so lookups never need a null check.
            specialOfferItems ??= new List<SpecialOfferPackageConfigurer>();
            return specialOfferItems;
        }
    }

    [Serializable]
    public class SpecialOfferPackageConfigurer
    {
        [SerializeField] SpecialOfferPackage specialOfferPackage;
        [SerializeField] EventDealBannerItemsBadge badgePrefab;

        public SpecialOfferPackage SpecialOfferPackage => specialOfferPackage;

        public EventDealBannerItemsBadge BadgePrefab => badgePrefab;

        public bool ContainsKitty(KittyItem kitty)
        {
            return specialOfferPackage.ContainsKitty(kitty);
        }

        /// <summary>
        /// Returns false when no badge prefab is assigned. ShowSpecialEventOffer passes that result
        /// on even though the banner itself is already active.
        /// </summary>
        public bool Show(bool show)
        {
            if (badgePrefab == null)
            {
                return false;
            }
            if (show)
            {
                badgePrefab.Configure(specialOfferPackage.KittyItems, specialOfferPackage.ShopItems,
                    specialOfferPackage.ShopHatItems);
            }
            badgePrefab.Show(show);
            return true;
        }
    }

    private SpecialOfferPackageConfigurer FindSpecialOfferPackage(KittyItem kitty)
    {
        // The first package that lists the kitty wins. The result is null when none does.
        return SpecialOfferItems.FirstOrDefault(x => x.ContainsKitty(kitty));
    }

    public bool ShowSpecialEventOffer(KittyItem kitty)
    {
        this.kitty = kitty;
        if (kitty == null || BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(kitty.Attributes.catId))
        {
            gameObject.SetActive(false);
            return false;
        }

        foreach (var i in SpecialOfferItems)
            i.Show(false);

        var specialOfferPackage = FindSpecialOfferPackage(kitty);
        if (specialOfferPackage == null)
        {
            gameObject.SetActive(false);
            return false;
        }
        gameObject.SetActive(true);
        return specialOfferPackage.Show(true);
    }

    void ElapsedTimeCheck(TimeSpan elapsedTime)
    {
        // A negative remaining time means the event has ended, and then both EventCatPanel and the
        // banner are hidden.
        if (elapsedTime.TotalHours >= 0)
        {
            timeLeft.text = Date.TimeFormat(elapsedTime);
        }
        else
        {
            OfferExpired();
        }
    }

    void Update()
    {
        // The check runs about every half second. On that frame the accumulated time is reset
        // rather than added to.
        if (specialEventTimer >= 0.5f)
        {
            currentSpecialEvent = SpecialEventManager.CurrentSpecialEvent;
            // An event whose EndDate is still DateTime.MinValue, the default value, gets no
            // countdown and never expires the banner.
            if (currentSpecialEvent != null && currentSpecialEvent.EndDate > DateTime.MinValue)
            {
                ElapsedTimeCheck(currentSpecialEvent.TimeRemaining());
            }
            specialEventTimer = 0;
        }
        else
        {
            specialEventTimer += Time.unscaledDeltaTime;
        }
    }

    public void OfferExpired(KittyItem kitty = null)
    {
        PanelManager.Instance.GetPanel<EventCatPanel>().Hide();

        gameObject.SetActive(false);
    }

    public void OnSelect()
    {
        if (kitty == null)
            return;
        if (LockForFtu)
            return;

        PanelManager.Instance.GetPanel<EventCatPanel>().ShowWithKitty(kitty);
    }
}
