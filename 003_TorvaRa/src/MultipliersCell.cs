/*
 * Shows luck, coin and XP multipliers, each as an icon and a text inside its own parent object.
 * Both public entry points first run ConfigureItems. It stores the values, fetches the
 * HorizontalLayoutGroup, moves each icon and text pair to the end of its siblings, and shows only
 * the parents whose value is above 1. They then format the texts, set visibility per value and,
 * unless told not to, adjust the layout spacing. The exploration variant scales values by 100 and
 * shows percentages, so its threshold of 100 matches the threshold of 1 on the raw value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ==============================
// Use this class when you want
// to display the 3 multipliers.
// ==============================

public class MultipliersCell : MonoBehaviour
{
    private HorizontalLayoutGroup layoutGroup;

    [Header("Luck")]
    [SerializeField]
    private GameObject luckParent;
    [SerializeField]
    private Image luckImage;
    [SerializeField]
    private TextMeshProUGUI luckAmount;

    [Header("Coin")]
    [SerializeField]
    private GameObject coinParent;
    [SerializeField]
    private Image coinImage;
    [SerializeField]
    private TextMeshProUGUI coinAmount;

    [Header("XP")]
    [SerializeField]
    private GameObject xpParent;
    [SerializeField]
    private Image xpImage;
    [SerializeField]
    private TextMeshProUGUI xpAmount;

    /// <summary>
    /// Multipliers appear as "2x"; exploration values appear as "125%".
    /// </summary>
    private const string amount = "{0}x";
    private const string percentageAmount = "{0}%";

    private float luck;
    private float coin;
    private float xp;

    [Header("SpacingDefaults")]
    [SerializeField] 
    public int allActive = -40;
    [SerializeField]
    public int twoActive = -80;

    private void ConfigureItems(float luck, float coin, float xp)
    {
        this.luck = luck;
        this.coin = coin;
        this.xp = xp;
        
        layoutGroup = GetComponent<HorizontalLayoutGroup>();

        ResetPositions();
        ShowParentTransforms(luck > 1f, coin > 1f, xp > 1f);
    }

    private void ShowParentTransforms(bool showLuck, bool showCoin, bool showXP)
    {
        if (luckParent != null)
        {
            luckParent.SetActive(showLuck);
        }
        if (coinParent != null)
        {
            coinParent.SetActive(showCoin);
        }
        if (xpParent != null)
        {
            xpParent.SetActive(showXP);
        }
    }

    /// <summary>
    /// Uses activeInHierarchy, so a parent counts as active only when its ancestors are too. If all
    /// three are active the spacing is allActive. Otherwise a nonzero custom value wins, and
    /// anything else falls back to twoActive. For example, customSpacing true with customSpacingInt
    /// 0 gives twoActive (-80 by default).
    /// </summary>
    private void LayoutItems(bool customSpacing, int customSpacingInt)
    {
        if (layoutGroup != null && luckParent != null && coinParent != null && xpParent != null)
        {
            if (luckParent.activeInHierarchy && coinParent.activeInHierarchy && xpParent.activeInHierarchy)
            {
                layoutGroup.spacing = allActive;
            }
            else
            {
                layoutGroup.spacing = customSpacing ? customSpacingInt == 0 ? twoActive : customSpacingInt: twoActive;
            }    
        }
    }

    /// <summary>
    /// "#" rounds to a whole number with no decimals, so 1.5 shows as "2", and zero prints as an
    /// empty string. "F1" gives one decimal, so 1.5 stays "1.5".
    /// </summary>
    private string GetStringFormat(bool displayAsInt, int numberOfDigits = 1)
    {
        if (displayAsInt)
        {
            return "#";
        }

        return "F" + numberOfDigits;
    }

    /// <summary>
    /// For example, a luck of 1.25 becomes 125 and shows "125%" and stays visible, while 0.5
    /// becomes 50 and is hidden.
    /// </summary>
    public void ConfigureMultipliersForExploration(float luck, float coin, float xp, bool customSpacing = false, 
        int customSpacingInt = 0, bool displayAsInt = true, bool ignoreLayout = false)
    {
        ConfigureItems(luck, coin, xp);

        luck *= 100f;
        coin *= 100f;
        xp *= 100f;

        luckAmount.text = DisplayAmount(luck, true, displayAsInt);
        coinAmount.text = DisplayAmount(coin, true, displayAsInt);
        xpAmount.text = DisplayAmount(xp, true, displayAsInt);

        // These checks on the scaled values match the raw checks above 1 made in ConfigureItems.
        UpdateMultiplierVisibility(luck > 100f, coin > 100f, xp > 100f);
        
        //Don't display the set spacing if the user has assigned their own amount for the spacing
        if (!ignoreLayout)
        {
            LayoutItems(customSpacing, customSpacingInt);
        }
    }

    /// <summary>
    /// For example, a coin of 2 shows "2x"; 1.5 shows "2x" when displayAsInt is true and "1.5x"
    /// when it is false.
    /// </summary>
    public void ConfigureMultipliers(float luck, float coin, float xp, bool customSpacing = false, int customSpacingInt = 0, bool displayAsInt = true, bool ignoreLayout = false)
    {
        ConfigureItems(luck, coin, xp);

        luckAmount.text = DisplayAmount(luck, false, displayAsInt);
        coinAmount.text = DisplayAmount(coin, false, displayAsInt);
        xpAmount.text = DisplayAmount(xp, false, displayAsInt);

        UpdateMultiplierVisibility(luck > 1f, coin > 1f, xp > 1f);
        
        //Don't display the set spacing if the user has assigned their own amount for the spacing
        if (!ignoreLayout)
        {
            LayoutItems(customSpacing, customSpacingInt);
        }
    }


    /// <summary>
    /// Determines if we want to display certain multipliers.
    /// </summary>
    private void UpdateMultiplierVisibility(bool showLuck, bool showCoin, bool showXP)
    {
        // Unlike the parents, these image and text fields are not null-checked, so all six must be
        // assigned.
        luckImage.gameObject.SetActive(showLuck);
        luckAmount.gameObject.SetActive(showLuck);

        coinImage.gameObject.SetActive(showCoin);
        coinAmount.gameObject.SetActive(showCoin);

        xpImage.gameObject.SetActive(showXP);
        xpAmount.gameObject.SetActive(showXP);

        ShowParentTransforms(showLuck, showCoin, showXP);
    }

    /// <summary>
    /// Within each parent the icon is moved to the end and then its text after it, so when a pair
    /// shares a parent the icon comes before its number.
    /// </summary>
    private void ResetPositions()
    {
        SetPairToLastSiblings(luckImage, luckAmount);
        SetPairToLastSiblings(coinImage, coinAmount);
        SetPairToLastSiblings(xpImage, xpAmount);
    }


    /// <summary>
    /// The format string comes from GetStringFormat; the suffix is chosen by showAsPercentage.
    /// </summary>
    private string DisplayAmount(float value, bool showAsPercentage, bool displayAsInt)
    {
        return string.Format(showAsPercentage ? percentageAmount : amount, value.ToString(GetStringFormat(displayAsInt)));
    }

    private void SetPairToLastSiblings(Image image, TextMeshProUGUI text)
    {
        if (image != null)
        {
            image.transform.SetAsLastSibling();
        }

        if (text != null)
        {
            text.transform.SetAsLastSibling();
        }
    }
}
