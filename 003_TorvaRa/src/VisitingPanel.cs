using TMPro;
using UnityEngine;

/// <summary>
/// HUD strip about visiting cats: how many are visiting and when the next one comes. In the
/// tutorial it cannot be closed.
/// </summary>
public class VisitingPanel : Panel
{
    [SerializeField] private TextMeshProUGUI visitingCount;
    [SerializeField] private TextMeshProUGUI nextVisitTime;
    [SerializeField] private KittyButton closeButton;

    public bool FtuMode { get; private set; }

    public void PrepareForFTU()
    {
        FtuMode = true;
        if (closeButton != null)
        {
            closeButton.gameObject.SetActive(false);
        }
    }

    public void ReturnToNormal()
    {
        FtuMode = false;
        if (closeButton != null)
        {
            closeButton.gameObject.SetActive(true);
        }
    }

    protected override void OnShow()
    {
        base.OnShow();
        UpdateDisplay();
    }

    private void Update()
    {
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        if (visitingCount != null && HouseController.Instance != null)
        {
            visitingCount.text = System.Linq.Enumerable.Count(HouseController.Instance.GetVisitingCats()).ToString();
        }
        if (nextVisitTime != null && KittySpawner.Instance != null)
        {
            nextVisitTime.text = Utils.Date.TimeFormat(KittySpawner.Instance.SpawnTimeSpan());
        }
    }

    public override void OnBackPressed()
    {
        if (!FtuMode)
        {
            Hide();
        }
    }
}
