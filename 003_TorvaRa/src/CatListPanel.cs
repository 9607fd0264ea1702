/*
 * Lists the player's owned cats that are placed in the house or out exploring, one cell each, and
 * shows how many cats in the collection are placed out of the total. Cells are rebuilt on every
 * show and destroyed on hide. A cell's find action hides the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

public class CatListPanel : Panel
{
    [SerializeField]
    private CatListCell catListCellPrefab;
    [SerializeField]
    private Transform catListScrollParent;
    [SerializeField]
    private TMPro.TextMeshProUGUI count;

    /// <summary>
    /// Created on first use in FillItems; ClearItems expects it to exist.
    /// </summary>
    private List<CatListCell> cells;

    protected override void OnShow()
    {
        base.OnShow();
        FillItems();
        
        //scroll view go to top.
        ScrollRect scrollRect = catListScrollParent.parent.parent.GetComponent<ScrollRect>();
        // The ScrollRect sits two levels above the content parent, so the hierarchy must keep that
        // shape; 1 scrolls to the top.
        scrollRect.verticalNormalizedPosition = 1;
    }
    protected override void OnHide()
    {
        ClearItems();
        base.OnHide();
    }
    private void ClearItems()
    {
        foreach (Transform child in catListScrollParent)
        {
            Destroy(child.gameObject);
        }
        cells.Clear();
    }
    private void FillItems()
    {
        if(cells == null)
        {
            cells = new List<CatListCell>();
        }

        ClearItems();

        // Cats that are not owned, or are owned but neither placed nor exploring, get no cell.
        foreach (CustomKittyAttributes kitty in BetterSingleton<PlayerKitties>.Instance.CatCollection)
        {
            if (!BetterSingleton<PlayerKitties>.Instance.IsOwned(kitty))
            {
                continue;
            }
            if(!BetterSingleton<PlayerKitties>.Instance.IsPlaced(kitty) && !BetterSingleton<PlayerKitties>.Instance.IsExploring(kitty))
            {
                continue;
            }
            //we have an owned cat, populate.
            CatListCell cell = Instantiate(catListCellPrefab, catListScrollParent);
            if (cell != null)
            {
                cell.Configure(kitty);

                //we have an action based on click.
                cell.SetFindDelegate(new System.Action(delegate {

                    //hide on going to the cat
                    Hide();

                }));
                cells.Add(cell);
            }
        }

        //populate the row
        this.count.text = PlacedCount();
    }
    /// <summary>
    /// Counts kitty.placed across the whole collection, so exploring cats listed above are not in
    /// the first number, and the total counts every entry. Three placed out of ten entries gives
    /// "3/10".
    /// </summary>
    private string PlacedCount()
    {
        int placed = 0;
        foreach (CustomKittyAttributes kitty in BetterSingleton<PlayerKitties>.Instance.CatCollection)
        {
            if (kitty.placed)
            {
                placed++;
            }
        }
        return string.Format("{0}/{1}", placed, BetterSingleton<PlayerKitties>.Instance.CatCollection.Count);
    }
}
