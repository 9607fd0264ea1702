/*
 * Shows one material that a room unlock requires, as owned/required, with a tick once enough is
 * owned and a gem purchase button otherwise. Configure stores the requirement and the change
 * callback, then sets the icon, the amount text and the gem price. OnIncrementHardware spends the
 * stored gem price, tops the owned count up to the requirement, refreshes the text and invokes the
 * callback.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class HardwareCell : MonoBehaviour {

    public delegate void OnItemChange();

    [SerializeField] ManagedImage item;
    [SerializeField] TextMeshProUGUI amount;
    [SerializeField] TextMeshProUGUI gemCount;
    [SerializeField] Image purchaseBG;
    [SerializeField] Image tick;

    RoomUnlock.RequiredMaterial hardware;

    int gemsCost = 1;

    /// <summary>
    /// Rich-text colour tags around the owned count: white when the requirement is met, dark red
    /// when it is not.
    /// </summary>
    const string OwnedColor = "<color=white>";
    const string TotalColor = "<color=#800000>";

    /// <summary>
    /// Write-only: stores the price and updates the gem label whenever a value is assigned.
    /// </summary>
    int GemsCost {
        set {
            gemsCost = value;
            if (gemCount != null) {
                gemCount.text = gemsCost.ToString ("n0");
            }
        }
    }

    OnItemChange onItemChangeDelegate;

    public void Configure(int index, RoomUnlock.RequiredMaterial hardware, OnItemChange onItemChangeDelegate, bool hidePurchase = false)
    {
        this.hardware = hardware;
        this.onItemChangeDelegate = onItemChangeDelegate;

        item.SetSprite(ManagedSprite.GetParameterWrapper(hardware.material));
        tick.gameObject.SetActive(false);
        amount.text = FormatAmount(GetOwnedCount(), hardware.cost);
        GemsCost = TotalGemCost();

        if (hidePurchase) {
            purchaseBG.gameObject.SetActive(false);
        }
    }

    int GetOwnedCount()
    {
        return HardwareManager.Instance.GetHardwareCount(hardware.material);
    }

    /// <summary>
    /// Also toggles the tick and the purchase button, so every text refresh keeps them in step.
    /// With 3 owned of 5, the text is a red 3/5 and the purchase button is shown.
    /// </summary>
    string FormatAmount(int numerator, int denominator) {
        tick.gameObject.SetActive(numerator >= denominator);
        purchaseBG.gameObject.SetActive(numerator < denominator);

        string color = numerator >= denominator ? OwnedColor : TotalColor;
        return string.Format("{0}{1}</color>/{2}", color, numerator.ToString ("n0"), denominator.ToString ("n0"));
    }

    public void OnIncrementHardware() {
        if (!PlayerCurrency.Instance.CanSpendGems(gemsCost)) {
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, gemsCost);
            return;
        }

        PlayerCurrency.Instance.SpendGems(gemsCost, hardware.material.ID, "buyHardware");
        // Adds exactly the shortfall, so the owned count becomes equal to the cost.
        HardwareManager.Instance.AddHardware(hardware.material, (hardware.cost - GetOwnedCount()));

        // Update UI if needed
        amount.text = FormatAmount(GetOwnedCount(), hardware.cost);

        if (onItemChangeDelegate != null) {
            onItemChangeDelegate();
        }
    }

    int TotalGemCost()
    {
        // Multiplies the missing units by the per-unit gem price, clamping at 0 when more than
        // enough is owned. With 2 owned of 5 at 4 gems each, the price is 12.
        return Mathf.Max(0, hardware.cost - GetOwnedCount()) * PlayerDataManager.Instance.Hardware.GemsCost;
    }
}
