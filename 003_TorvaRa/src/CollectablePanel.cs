/*
 * Rebuilds one cell per collectable, in the order of the manager's Items, each time the panel
 * shows. Tapping a found one opens it in CollectableInfoPanel and triggers the keepsake story
 * moment. A tutorial flag remembers forced selection, so the cells made by a later rebuild also
 * pulse until ReturnToNormal.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's collectables as cells; a found one opens in the info panel. In the tutorial the
/// found cells pulse until the panel returns to normal.
/// </summary>
public class CollectablePanel : Panel
{
    [SerializeField]
    private CollectableManager collectableManager;
    [SerializeField]
    private CollectableCell cellPrefab;
    [SerializeField]
    private Transform cellContainer;

    private readonly List<CollectableCell> cells = new List<CollectableCell>();
    private bool forcedSelection;

    protected override void OnShow()
    {
        base.OnShow();
        Populate();
    }

    private void Populate()
    {
        foreach (CollectableCell cell in cells)
        {
            if (cell != null)
            {
                Destroy(cell.gameObject);
            }
        }
        cells.Clear();
        if (collectableManager == null || cellPrefab == null || collectableManager.Items == null)
        {
            return;
        }
        // Null items still get a cell, which keeps cell i paired with Items[i]; PulseFoundCells
        // depends on that pairing.
        foreach (CollectableItem item in collectableManager.Items)
        {
            CollectableCell cell = Instantiate(cellPrefab, cellContainer != null ? cellContainer : transform);
            cell.Configure(item, OnCellSelected);
            cells.Add(cell);
        }
        PulseFoundCells(forcedSelection);
    }

    private void OnCellSelected(CollectableItem collectable)
    {
        // Tapping a locked cell does nothing.
        if (collectable == null || !collectable.Unlocked)
        {
            return;
        }
        PanelManager.Instance.GetPanel<CollectableInfoPanel>().Configure(collectable);
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.ViewKeepsake);
    }

    /// <summary>
    /// Tutorial mode: the found collectables pulse to be picked.
    /// </summary>
    public void ForceSelection()
    {
        // Called while no cells exist, only the flag takes effect, at the next Populate.
        forcedSelection = true;
        PulseFoundCells(true);
    }

    public void ReturnToNormal()
    {
        forcedSelection = false;
        PulseFoundCells(false);
    }

    private void PulseFoundCells(bool pulse)
    {
        if (collectableManager == null)
        {
            return;
        }
        // The loop stops at the shorter of the two lists.
        for (int i = 0; i < cells.Count && i < collectableManager.Items.Count; i++)
        {
            if (cells[i] != null && collectableManager.Items[i] != null)
            {
                // Only unlocked items pulse, and with pulse false every cell stops.
                cells[i].PulseButton(pulse && collectableManager.Items[i].Unlocked);
            }
        }
    }
}
