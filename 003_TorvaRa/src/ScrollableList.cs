using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A base list that spawns one prefab cell per item under contentParent; T is the cell type and U
/// the item type.
/// </summary>
public class ScrollableList<T, U> : MonoBehaviour where T : Object
{
    [SerializeField]
    private T cellPrefab;
    [SerializeField]
    private Transform contentParent;

    protected delegate void ConfigurationDelegate(T cell, U item);

    protected List<T> cells;
    protected ConfigurationDelegate configurationDelegate;

    public List<T> Cells { get { return cells; } }

    // Clears out any items we've instantiated, from either FillItems 
    protected void ClearItems()
    {
        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }

        cells.Clear();
    }

    // Instantiates a prefab object per item in the target collection and draws it in the
    // scroll view. a Configuration Delegate can be used to dictate how an object represents
    // itself.
    protected void FillItems(List<U> items, ConfigurationDelegate configurationDelegate = null)
    {
        if (cells == null)
        {
            cells = new List<T>();
        }

        this.configurationDelegate = configurationDelegate;

        // Cells are added to the list as well, so repeated calls without ClearItems keep adding
        // more.
        foreach (U item in items)
        {
            T cell = Instantiate(cellPrefab, parent: contentParent);

            if (cell != null && configurationDelegate != null)
            {
                configurationDelegate(cell, item);
            }

            cells.Add(cell);
        }
    }

    /// <summary>
    /// Only creates the cell list; the enumerator itself must instantiate cells and add them to it.
    /// </summary>
    protected void FillItems(IEnumerator enumerator)
    {
        if (cells == null)
        {
            cells = new List<T>();
        }

        StartCoroutine(enumerator);
    }
}
