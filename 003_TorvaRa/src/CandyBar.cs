/*
 * Displays a special-event currency counter in the HUD. The bar hides itself on Awake. Each time
 * it is enabled, it picks the uncompleted special event, or else the current one. It then applies
 * that event theme's currency icon and bar background and writes the candy total. Its tap handler
 * opens the candy store panel and fires the candy story moment.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class CandyBar : MonoBehaviour
{
    [SerializeField]
    private Image                   candyBarBackground;

    [SerializeField]
    private Image                   candyBarIcon;

    [SerializeField]
    private TextMeshProUGUI         candyAmount;

    public TextMeshProUGUI CandyAmount { get { return this.candyAmount; } }

    void Awake()
    {
        // Starts hidden; configuration happens only in OnEnable, once something later activates
        // the bar.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        if (BetterSingleton<SpecialEventManager>.Instance == null)
        {
            Debug.LogError("SpecialEventManager.Instance not initialised!");
            return;
        }

        // The guard above returns before any event lookup when the manager instance is missing,
        // since both lookups go through it.
        ConfigureCandyBar(GetInCompleteOrCurrent());
    }

    /// <summary>
    /// An uncompleted event takes priority and the current event is the fallback; a null result
    /// makes ConfigureCandyBar hide the bar.
    /// </summary>
    private SpecialEvent GetInCompleteOrCurrent()
    {
        SpecialEvent specialEvent = BetterSingleton<SpecialEventManager>.Instance.GetUncompletedEvent();
        if (specialEvent == null)
        {
            specialEvent = SpecialEventManager.CurrentSpecialEvent;
        }

        return specialEvent;
    }

    void ConfigureCandyBar(SpecialEvent specialEvent)
    {
        if (specialEvent == null)
        {
            Debug.Log("no special event. hiding candy bar");
            gameObject.SetActive(false);
            return;
        }

        SpecialEventTheme specialEventTheme = SpecialEventManager.GetTheme(specialEvent);
        if (specialEventTheme == null)
        {
            // A missing theme leaves the previous sprites and text in place without hiding the
            // bar.
            return;
        }

        if (candyBarIcon != null)
        {
            candyBarIcon.sprite = specialEventTheme.Currency.Icon;
        }

        if (candyBarBackground != null)
        {
            candyBarBackground.sprite = specialEventTheme.Currency.HudBarBackground;
        }

        if (candyAmount != null)
        {
            // "n0" adds group separators and no decimals, so 12345 shows as 12,345 under an
            // English culture.
            candyAmount.text = string.Format("{0}", Singleton<CandyManager>.Instance.CandyAmount.Value.ToString("n0"));
        }
    }
    
    public void ShowCandyStorePanel()
    {
        // Ignored while item placement is in any edit mode, so the store cannot open in the middle
        // of an edit.
        if (ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None)
        {
            return;
        }

        Singleton<PanelManager>.Instance.ShowPanel(typeof(CandyStorePanel), false);

        StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.Candy);
    }
}
