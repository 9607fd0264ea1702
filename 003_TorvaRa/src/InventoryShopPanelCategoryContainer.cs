/*
 * Base for ScriptableObject category definitions that a shop or inventory panel queries for layout
 * settings, cells, sub-category buttons and button titles, and that it notifies of presses and
 * selections. InitAndGetCells registers a UI pool for the cell prefab and then hands off to the
 * subclass's GetCells. Subclasses take cell objects from that pool through poolID and store the
 * result in cells. The index lookups read that same list, so they reflect the most recent fill.
 */
using TorvaRa;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Derive from this class for Furniture etc., and make scriptable objects from the derived class
/// </summary>
public abstract class InventoryShopPanelCategoryContainer : ScriptableObject
{
    private InventoryShopBasePanel parentPanel;
    protected bool noRefreshCells;

    [SerializeField]
    private bool prewarm;

    #region FIELDS

    [Header("General")]
    [SerializeField]
    protected string containerTitle;
    [SerializeField]
    protected GameObject cellPrefab;
    [SerializeField]
    private InventoryShopPanelConfigurator.PanelConfigurations configuration;
    [SerializeField]
    private bool expandCellsToFit;
    [SerializeField]
    private int gridViewPadding;
    [SerializeField]
    private float forcedAspectRatio;

    [Header("Pooling")]
    [SerializeField]
    private int maxPoolCount = 100;
    [SerializeField]
    private bool keepAlive = true;

    #endregion
    #region PROPERTIES

    //Allows a container to stop refreshing its cells if it generates cells dynamically, stopping flashes and needless calls
    public bool NoRefreshCells
    {
        get
        {
            return noRefreshCells;
        }
        set
        {
            noRefreshCells = value;
        }
    }
    public virtual string ContainerTitle
    {
        get
        {
            return containerTitle;
        }
    }
    public InventoryShopPanelConfigurator.PanelConfigurations Configuration
    {
        get
        {
            return configuration;
        }
    }

    public bool ExpandCellsToFit
    {
        get
        {
            return expandCellsToFit;
        }
    }

    public int GridViewPadding
    {
        get
        {
            return gridViewPadding;
        }
    }

    public float ForcedAspectRatio
    {
        get
        {
            return forcedAspectRatio;
        }
    }

    #endregion
    #region GET/CONFIGURATION

    public virtual int PreferredStartingSubCategory()
    {
        return 0;
    }
    #endregion
    #region UI/FILL
    public int GetIndexForCell(InventoryShopPanelCell cell)
    {
        // Returns -1 both before any fill and when the cell is not in the list, so callers cannot
        // tell the two cases apart.
        if (cells == null)
        {
            return -1;
        }

        return cells.IndexOf(cell);
    }

    public InventoryShopPanelCell GetCellAtIndex(int index)
    {
        if (cells != null)
        {
            // Only the upper bound is checked. An index past the end, or no fill yet, yields null,
            // so callers must pass a non-negative index.
            if (cells.Count > index)
            {
                return cells[index];
            }
        }

        return null;
    }

    public abstract List<InventoryShopPanelCell> GetCells(RectTransform cellParent);

    /// <summary>
    /// Both derived containers assign a fresh list here on every GetCells call.
    /// </summary>
    protected List<InventoryShopPanelCell> cells;

    protected int poolID; 

    public abstract List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent);

    public List<InventoryShopPanelCell> InitAndGetCells(RectTransform cellParent)
    {
        // The pool must exist before GetCells runs, because subclasses fetch cell objects by
        // poolID. It is scoped to panels, capped at maxPoolCount, and uses keepAlive and the given
        // cell parent.
        poolID = UIPoolManager.RegisterPool(cellPrefab.GetComponent<RectTransform>(), UIPoolManager.Scope.Panel, maxPoolCount, false, keepAlive, cellParent);
        UIPoolManager.SetScope(poolID, Singleton<PanelManager>.Instance.GetActivePanel());
        return GetCells(cellParent);
    }
	#endregion
	#region BUTTONS

	public abstract string GetMainButtonTitle();

	public abstract string GetSecondaryButtonTitle();
	public abstract void MainButtonPressed();

	public abstract void SecondaryButtonPressed();

	#endregion
	#region SUB CATEGORY BUTTONS

	public abstract void SubCategorySelected(int tabIndex);

	public abstract void SubCategoryFillComplete();
	#endregion
	#region CATEGORY BUTTONS

	public abstract void CategorySelected();
	#endregion

}
