/*
 * Lists the stored items of one kind in a panel, one cell each. ShowWithType sets the kind before
 * Show; OnShow builds the cells and OnHide destroys them, so the list is rebuilt from current data
 * every time the panel opens.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the player has in storage of one kind, such as building materials, with their counts.
/// </summary>
public class StorageInfoPanel : Panel
{
    public enum StorageType
    {
        Hardware
    }

    [SerializeField]
    private StorageCell cellPrefab;
    [SerializeField]
    private Transform cellParent;

    /// <summary>
    /// Hardware is the default, so a plain Show lists hardware.
    /// </summary>
    private StorageType storageType = StorageType.Hardware;
    private readonly List<StorageCell> cells = new List<StorageCell>();

    public void ShowWithType(StorageType type)
    {
        storageType = type;
        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();
        FillCells();
    }

    protected override void OnHide()
    {
        ClearCells();
        base.OnHide();
    }

    private void FillCells()
    {
        // Cleared first, so a second show without a hide does not double the cells.
        ClearCells();

        if (storageType == StorageType.Hardware)
        {
            // One cell is made for each entry of AllHardware, in that list's order.
            foreach (MaterialItem hardware in HardwareManager.Instance.AllHardware)
            {
                StorageCell cell = Instantiate(cellPrefab, cellParent);
                if (cell != null)
                {
                    cell.Configure(hardware);
                    cells.Add(cell);
                }
            }
        }
    }

    private void ClearCells()
    {
        foreach (StorageCell cell in cells)
        {
            if (cell != null)
            {
                Destroy(cell.gameObject);
            }
        }
        cells.Clear();
    }
}
