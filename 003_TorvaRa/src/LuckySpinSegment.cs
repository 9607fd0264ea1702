/*
 * Shows one lucky spin reward as an icon and an amount label.
 */
using UnityEngine;
using TMPro;

public class LuckySpinSegment : MonoBehaviour
{
    [SerializeField]
    private ManagedImage itemImage;
    public ManagedImage ItemImage => itemImage;

    [SerializeField]
    private TextMeshProUGUI itemAmount;
    public TextMeshProUGUI ItemAmount => itemAmount;

    private LuckySpinManager.LuckySpinReward reward;

    public void Configure(LuckySpinManager.LuckySpinReward reward)
    {
        this.reward = reward;

        itemAmount.text = LuckySpinManager.Instance.GetItemAmount(reward);

        // Keeps the icon's aspect ratio so sprites of different shapes are not stretched.
        itemImage.preserveAspect = true;
        itemImage.SetSprite(ManagedSprite.GetParameterWrapper(reward));
    }
}
