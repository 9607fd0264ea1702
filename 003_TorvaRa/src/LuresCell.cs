/*
 * One purchase row for a single lure type. The plus and minus buttons and SetAmount keep the
 * amount within 0 to MaxLimit, and every change goes through AmountChanged. AmountChanged
 * refreshes the count text, recomputes the coin cost, updates the buttons and reports amount and
 * cost to the registered delegate. While isFTUActive is set, both buttons stay disabled whatever
 * the amount. The cost depends on the cat count stored by Configure.
 */
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LuresCell : MonoBehaviour
{
    public delegate void OnAmountChangedDelegate(int amount, int cost);

    private LuresPanel.Fish fish;

    private int cost;
    private int amount;

    [SerializeField]
    private TextMeshProUGUI lureName;
    [SerializeField]
    private Image lureImage;
    [SerializeField]
    private Image bgImage;
    [SerializeField]
    private TextMeshProUGUI count;
    [SerializeField]
    private TextMeshProUGUI purchase;

    [SerializeField]
    private KittyButton minusButton;
    [SerializeField]
    private KittyButton plusButton;

    /// <summary>
    /// Each extra cat lowers the price multiplier for its share by this amount; see
    /// SetPurchasePrice.
    /// </summary>
    public const float DISCOUNT_PER_CAT = 0.15f;
    private int catCount;

    public bool isFTUActive = false;

    public OnAmountChangedDelegate amountChangedDelegate;

    public KittyButton PlusButton
    {
        get { return plusButton; }
    }

    public void Configure(LuresPanel.Fish fish, int catCount = 1)
    {
        lureName.text = Translation.Get("Lures/{0}/Name", new object[] { fish.ToString() });

        this.catCount = catCount;
        this.fish = fish;

        UpdateButtonStates();
    }

    /// <summary>
    /// With the flag clear, minus is enabled above 0 and plus below MaxLimit.
    /// </summary>
    private void UpdateButtonStates()
    {
        if (isFTUActive)
        {
            minusButton.Interactable = false;
            plusButton.Interactable = false;
        }
        else
        {
            minusButton.Interactable = amount > 0;
            plusButton.Interactable = amount < PlayerDataManager.Instance.Lures.MaxLimit;
        }
    }

    /// <summary>
    /// Resetting to zero still notifies the delegate, which then receives amount 0 and cost 0.
    /// </summary>
    public void ClearDetails()
    {
        amount = 0;
        AmountChanged();
    }

    public void SetAmountChangedDelegate(OnAmountChangedDelegate amountChangedDelegate)
    {
        this.amountChangedDelegate = amountChangedDelegate;
    }

    /// <summary>
    /// Each cat adds its own floored share of BaseCost times amount, at a multiplier of 1, then
    /// 0.85, then 0.7, and so on. For example, a base total of 20 with three cats gives about 20 +
    /// 17 + 14 = 51. With a catCount of 0 the loop never runs and the cost is 0.
    /// </summary>
    private void SetPurchasePrice()
    {
        cost = 0;
        float discount = 1f;
        for (int i = 0; i < catCount; i++)
        {
            cost += Mathf.FloorToInt(PlayerDataManager.Instance.Lures.BaseCost * amount * discount);
            discount -= DISCOUNT_PER_CAT;
        }

        // The TextMeshPro sprite tag puts the coin icon before the number, and "n0" adds
        // culture-specific group separators with no decimals.
        purchase.text = string.Format("<sprite name=\"Coin\">{0}", cost.ToString("n0"));
    }

    /// <summary>
    /// The cost is computed before the delegate is called, so the delegate always receives the new
    /// price.
    /// </summary>
    private void AmountChanged()
    {
        count.text = amount.ToString();

        SetPurchasePrice();
        UpdateButtonStates();

        if (amountChangedDelegate != null)
        {
            amountChangedDelegate(amount, cost);
        }
    }

    public void OnMinus()
    {
        if (amount == 0)
        {
            return;
        }

        amount--;
        AmountChanged();

        MKAudioManager.Play("fish lure remove", Utils.SoundLibraries.Sounds);
    }

    public void OnPlus()
    {
        // This check, together with the range check in SetAmount, keeps the amount from passing
        // MaxLimit.
        if (amount == PlayerDataManager.Instance.Lures.MaxLimit)
        {
            return;
        }

        amount++;
        AmountChanged();

        MKAudioManager.Play("fish lure add", Utils.SoundLibraries.Sounds);
    }

    /// <summary>
    /// Values outside 0 to MaxLimit are ignored silently, and no delegate call follows.
    /// </summary>
    public void SetAmount(int count)
    {
        if (count < 0 || count > PlayerDataManager.Instance.Lures.MaxLimit)
        {
            return;
        }

        this.amount = count;
        AmountChanged();
    }

    /// <summary>
    /// Inactive dims the background and lure to half alpha and sets isFTUActive, so later
    /// AmountChanged calls keep both buttons disabled. Reactivating enables both buttons without
    /// checking the amount; the next amount change applies the normal limits again.
    /// </summary>
    public void SetActiveState(bool active)
    {
        isFTUActive = !active;
        var alpha = (active) ? 1f : 0.5f;
        var bgColour = bgImage.color;
        bgColour.a = alpha;
        bgImage.color = bgColour;

        var lureColour = lureImage.color;
        lureColour.a = alpha;
        lureImage.color = lureColour;
        
        minusButton.Interactable = active;
        plusButton.Interactable = active;
    }
}
