using TMPro;
using TorvaRa;
using UnityEngine;

/// <summary>
/// One-time popup offering the XP doubler once the player reaches the offer level.
/// </summary>
public class SpecialsInfoPanel : Panel
{
    /// <summary>
    /// ShopCurrencyPanel.CanShowXPDoublerOffer reads this key, so the popup shows only once.
    /// </summary>
    private const string ShownPref = "ShopCurrencyPanel_HasShownXPDoublerOffer";

    [SerializeField]
    private TextMeshProUGUI price;

    protected override void OnShow()
    {
        base.OnShow();

        MKPlayerPrefs.SetBool(ShownPref, true);

        if (price != null)
        {
            price.text = MKIAPManager.GetPriceForItem(PurchaseManager.Instance.xpDoubler.friendlyID);
        }
    }

    private void PlayCoinSound(string item)
    {
        MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds);
    }

    public void OnBuy()
    {
        Hide();
        MKIAPManager.PurchaseItem(PurchaseManager.Instance.xpDoubler.friendlyID, PlayCoinSound);
    }
}
