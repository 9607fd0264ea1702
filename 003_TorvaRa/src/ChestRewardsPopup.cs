/*
 * Fills or hides the serialized chest cells from KittyChestsManager's found chests, pairing chest
 * j with cell j. Configure(false) hides each non-null cell instead of configuring it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChestRewardsPopup : MonoBehaviour
{
    [SerializeField] ChestCell cellPrefab;
    [SerializeField] Transform contentParent;
    [SerializeField] List<ChestCell> cells;

    public void Configure(bool show = true)
    {
        UpdateCells(show);
    }

    void UpdateCells(bool show = true)
    {
        int i = 0;
        for (int j = 0; j < KittyChestsManager.Instance.FoundChests.Count; j++)
        {
            var chest = KittyChestsManager.Instance.FoundChests[j];
            var cell = cells[i];
            // A null slot is skipped, but the index still advances, which keeps chests aligned
            // with their cells.
            if(cell==null)
            {
                i++;
                continue;
            }
            if (show)
            {
                cell.Configure(chest);
            }
            else
            {
                cell.HideChest();
            }
            i++;
          
        }
    }
}
