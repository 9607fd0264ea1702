/*
 * Shows the player's ribbon total. The total is set when the bar is enabled and rewritten every
 * frame in Update, so it follows changes. The button handler opens the store on its ribbons
 * category.
 */
using UnityEngine;

using TMPro;

public class RibbonBar : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI ribbonAmount;

    void OnEnable()
    {
        ConfigureRibbonBar();
    }

    void ConfigureRibbonBar()
    {
        if (ribbonAmount != null)
        {
            // "n0" groups digits with no decimals, so 1500 shows as 1,500 under English cultures.
            ribbonAmount.text = BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value.ToString("n0");
        }
    }

    public void ShowRibbonStorePanel()
    {
        StorePanel storePanel           = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
        storePanel.ShowWithCategory(StorePanel.Categories.Ribbons);
    }

    private void Update()
    {
        if (ribbonAmount != null)
        {
            ribbonAmount.text           = BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value.ToString("n0");
        }
    }
}
