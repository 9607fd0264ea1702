/*
 * Shows a room's renovation coin cost and one cell per required material. Configure stores the
 * room and shows the panel; OnShow then fills the price and cells, sets up the renovate button,
 * tries the tutorial hand and fires a story moment. Renovating spends each material and the coins
 * only when the coins suffice, calls RenoStartedDelegate, records the start time and hides the
 * panel. Hiding destroys the cells and any hand. Tutorial calls can lock close or material
 * purchase, pulse close, or aim the hand at close or renovate.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RenovatePanel : Panel
{
    #region fields

    public delegate void RenovationStartedDelegate();

    RoomManager room;

    [SerializeField]
    TextMeshProUGUI priceText;

    [SerializeField]
    KittyButton renovateButton;

    List<RoomUnlock.RequiredMaterial> requiredHardware;

    [SerializeField]
    HardwareCell cellPrefab;

    [SerializeField]
    Transform hardwareBG;

    [SerializeField]
    KittyButton closeButton;

    bool lockPurchaseHardware;

    TutorialHand tutorialHand;
    RectTransform showHandTarget;

    RenovationStartedDelegate renoStartedDelegate;
    public RenovationStartedDelegate RenoStartedDelegate { get { return renoStartedDelegate; } set { renoStartedDelegate = value; } }

    #endregion

    #region main

    string PriceDescription()
    {
        // n0 formats with group separators and no decimals, for example 12500 becomes 12,500 in an
        // en-US culture.
        return string.Format("<sprite name=\"Coin\"> {0}", room.RoomUnlock.RenovationCost.ToString("n0"));
    }

    protected override void OnShow()
    {
        base.OnShow();
        priceText.text = PriceDescription();

        requiredHardware = room.RoomUnlock.RequiredMaterials;

        AddItems();
        SetButton();

        TryShowHand();

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RenovatePopupShown, false);
    }

    /// <summary>
    /// Tops a material up to total: with total 5 and 3 owned it adds 2; owning 5 or more adds
    /// nothing. An empty key or unknown item does nothing.
    /// </summary>
    void AddRequiredHardwareAmount(string key, int total)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        MaterialItem material = HardwareManager.Instance.GetHardwareItem(key);
        if (material == null)
        {
            return;
        }

        int current = HardwareManager.Instance.GetHardwareCount(material);

        int delta = total - current;
        if (delta > 0)
        {
            HardwareManager.Instance.AddHardware(material, delta);
        }
    }

    protected override void OnHide()
    {
        ClearItems();
        closeButton.Pulsing = false;
        KillHand();
        base.OnHide();
    }

    /// <summary>
    /// The room must be set before Show, because OnShow reads it.
    /// </summary>
    public void Configure(RoomManager room)
    {
        this.room = room;
        Show();
    }

    /// <summary>
    /// Starts interactable and turns off if any required material cannot be removed in its cost
    /// amount. The button pulses exactly when it is interactable. Each cell also calls this after
    /// it changes.
    /// </summary>
    public void SetButton()
    {
        renovateButton.Interactable = true;

        foreach (RoomUnlock.RequiredMaterial req in requiredHardware)
        {
            if (!HardwareManager.Instance.CanRemoveHardware(req.material, req.cost))
            {
                renovateButton.Interactable = false;
            }
        }

        renovateButton.Pulsing = renovateButton.Interactable;
    }

    public void RenovateButtomPressed()
    {
        // This method checks only coins; material availability shows in SetButton's interactable
        // state.
        if (!BetterSingleton<PlayerCurrency>.Instance.CanSpendCoins(room.RoomUnlock.RenovationCost))
        {
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Coin, room.RoomUnlock.RenovationCost);
        }
        else
        {
            foreach (RoomUnlock.RequiredMaterial req in requiredHardware)
            {
                // Materials are spent before coins, and both only after the coin check passes.
                HardwareManager.Instance.SpendHardware(req.material, req.cost);
            }

            BetterSingleton<PlayerCurrency>.Instance.SpendCoins(room.RoomUnlock.RenovationCost, PlayerCurrency.SpendTypes.Renovation, room.Name, "room");
            
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RoomRenovateStarted, false);
			
            if (renoStartedDelegate != null)
            {
                renoStartedDelegate();
            }

            HouseController.Instance.SetRenovationStartTime(room.RoomNumber);
            Hide();
        }
    }

    void AddItems()
    {
        HardwareCell cell;
        int index = 0;
        foreach (RoomUnlock.RequiredMaterial req in requiredHardware)
        {
            cell = Instantiate(cellPrefab, hardwareBG);

            if (cell != null)
            {
                // Each cell gets the purchase lock as it stands now; LockHardwarePurchase called
                // after showing does not reach existing cells.
                cell.Configure(index, req, SetButton, lockPurchaseHardware);
            }

            index++;
        }
    }

    void ClearItems()
    {
        // Destroys every child of hardwareBG, not only the cells created here.
        foreach (Transform child in hardwareBG)
        {
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }
    }

    public void LockClose(bool lockClose = true)
    {
        closeButton.Interactable = !lockClose;
    }

    public void LockHardwarePurchase(bool lockPurchase = true)
    {
        lockPurchaseHardware = lockPurchase;
    }

    public void PulseClose()
    {
        closeButton.Pulsing = true;
    }

    /// <summary>
    /// If the panel is inactive, the target is kept and the hand appears on the next OnShow.
    /// </summary>
    public void ShowCloseHand()
    {
        showHandTarget = closeButton.transform as RectTransform;
        TryShowHand();
    }

    public void ShowBuyHand()
    {
        showHandTarget = renovateButton.transform as RectTransform;
        TryShowHand();
    }

    void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// Needs a target and an active panel. The target is consumed, so each Show*Hand call produces
    /// at most one hand.
    /// </summary>
    void TryShowHand(float delay = 1.5f)
    {
        if (showHandTarget != null && gameObject.activeInHierarchy)
        {
            KillHand();
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(showHandTarget, 0.3f, 1f);
            tutorialHand.LoopDelay = delay;         
            showHandTarget = null;
        }
    }
    #endregion

    #region routines
    public override void OnBackPressed()
    {
        // Back closes only while the close button is interactable, so LockClose blocks back as
        // well.
        if (closeButton != null && closeButton.Interactable)
        {
            Hide();
        }
    }
    #endregion

}
