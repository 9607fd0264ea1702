/*
 * Shows an activity log with one cell per in-house cat that has a last-used item. Each cell has a
 * translated line built from the cat's name and the item's name, plus the time of use. Selecting a
 * cell opens the map at the cat's location if it is exploring, or moves the camera to the cat in
 * the house, and hides the panel either way. Cells are built on show and destroyed on hide, and
 * the count label shows how many were built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

public class CatPanel : Panel
{
    [SerializeField]
    private ActivityCell activityCellPrefab;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private Transform scrollContentParent;
    [SerializeField]
    private TMPro.TextMeshProUGUI count;
    /// <summary>
    /// Created on first use in FillItems; OnHide's ClearItems empties it and destroys the cell
    /// objects.
    /// </summary>
    private List<ActivityCell> cells;
    protected override void OnShow()
    {
        base.OnShow();
        FillItems();

        //scroll view go to top.
        scrollRect.verticalNormalizedPosition = 1;
    }
    protected override void OnHide()
    {
        ClearItems();
        base.OnHide();
    }
    private void ClearItems()
    {
        foreach (Transform child in scrollContentParent)
        {
            Destroy(child.gameObject);
        }
        cells.Clear();
    }
    /// <summary>
    /// FillItems does not clear first, so it relies on OnHide having destroyed the earlier cells
    /// before the next show.
    /// </summary>
    private void FillItems()
    {
        if(cells == null)
        {
            cells = new List<ActivityCell>();
        }
        //clear items has been replaced here, because recreating this cell is expensive.

        ActivityCell cell;

        List<ShopItem> shopItems = ItemManager.Instance.ShopItems;
        //populate the stuff we did
        // the table will be kitty action | last action c.t | name
        foreach (CustomKittyAttributes kitty in BetterSingleton<PlayerKitties>.Instance.CatCollectionInHouse)
        {
            // Cats that never used an item get no cell and are not in the count.
            if (string.IsNullOrEmpty(kitty.lastUsedItemId))
            {
                continue;
            }
            //we have an owned cat, populate.
            cell = Instantiate(activityCellPrefab, scrollContentParent);
            if (cell != null)
            {
                //go find the relevant name
                ShopItem shopItem = shopItems.FirstOrDefault(x => x.ItemId == kitty.lastUsedItemId);
                string itemName = shopItem != null ? shopItem.ItemName : string.Empty;
                // A cat with no stored date (DateTime.MinValue) shows the current local time
                // instead.
                DateTime date = kitty.lastUsedDate != DateTime.MinValue ? kitty.lastUsedDate : DateTime.Now;
                cell.Configure(kitty, string.Format(Translation.Get("Panels/CatPanel/ActivityCell/Info"), kitty.Name, itemName), date, new ActivityCell.SelectionDelegate(delegate (CustomKittyAttributes cat)
                {
                    if (cat.exploring)
                    {
                        MapPanel mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
                        if (mapPanel != null)
                        {
                            mapPanel.ShowWithLocation(cat.locationObject);
                        }
                    }
                    else
                    {
                        GameObject catObj = HouseController.Instance.FindCatInRooms(cat.catId);
                        // SetCamNode runs on MasterCamera, so it still runs after this panel hides
                        // on the next step.
                        MasterCamera.Instance.StartCoroutine(SetCamNode(catObj));
                    }
                    Hide();
                }));
                cells.Add(cell);
            }
        }

        //populate the row
        this.count.text = string.Format("{0}", cells.Count);
    }
    /// <summary>
    /// Waits for the end of the frame before entering kitty cam; the controller is looked up in the
    /// children of the found object.
    /// </summary>
    private IEnumerator SetCamNode(GameObject newKitty)
    {
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>(), false, false);
    }
}
