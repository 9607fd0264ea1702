/*
 * A category tab button that swaps between its selected and deselected objects and carries a
 * minimum player level, with helpers for a lock label and hat availability.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryShopPanelCategoryButton : KittyButton
{
    #region FIELDS

    [SerializeField]
    private GameObject selectedGO;
    [SerializeField]
    private GameObject deselectedGO;
    [SerializeField]
    private Transform lockedOverlay;
    [SerializeField]
    private TextMeshProUGUI lockedText;
    [SerializeField]
    private int minimumLevelRequired;

    #endregion

    #region UNITY

    public int MinimumLevelRequired
    {
        get
        {
            return minimumLevelRequired;
        }
    }
    
    private bool IsHatCategoryAvailable()
    {
        // True once the story manager reports the hats introduction done, or when stored
        // preferences already hold its completion key.
        return StoryMomentManager.Instance.HasCompletedHatsFtu || TorvaRa.MKPlayerPrefs.HasKey("Completed_Moments_H1_Introduction");
    }

    private string LockedLevel
    {
        get
        {
            // Builds rich text from a lock sprite tag, a line break, the translated level term and
            // the level, so a minimum of 5 gives the lock above the term followed by 5.
            return $"<sprite name=\"Lock\">\n{Translation.Get("Panels/Common/Term/Level")} {minimumLevelRequired}";
        }
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();
    }
    #endregion
    #region PUBLIC
    /// <summary>
    /// Visual change to show a category is selected
    /// </summary>
    /// <param name="selected"></param>
    public void Select(bool selected)
    {
        selectedGO.SetActive(selected);
        deselectedGO.SetActive(!selected);
    }
    #endregion
}
