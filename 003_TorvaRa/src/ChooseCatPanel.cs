/*
 * Lists the offered cats as cells and stores the one the player adopts as the selected cat. The
 * caller's callback runs once the panel has hidden. ConfigureWithCats rebuilds the cells and shows
 * the panel, and each cell reports its list index back to OnAdopt. The tutorial hand pointing at
 * the first cell is removed on adoption or hide.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The first-time screen where the player picks a cat to adopt. The picked cat becomes
/// PlayerKitties.SelectedKitty; AdoptedKittyPanel then adds it to the collection.
/// </summary>
public class ChooseCatPanel : Panel
{
    public delegate void AdoptedDelegate();

    [SerializeField] private ChooseCatCell cellPrefab;
    [SerializeField] private Transform cellParent;

    private readonly List<ChooseCatCell> cells = new List<ChooseCatCell>();
    private List<KittyItem> kitties = new List<KittyItem>();
    private AdoptedDelegate adoptedDelegate;
    private TutorialHand tutorialHand;

    public void ConfigureWithCats(List<KittyItem> kitties, AdoptedDelegate adoptedDelegate = null)
    {
        // The list is copied, so later changes by the caller cannot shift the indexes the cells
        // report.
        this.kitties = kitties != null ? new List<KittyItem>(kitties) : new List<KittyItem>();
        this.adoptedDelegate = adoptedDelegate;
        BuildCells();
        Show();
    }

    public void ConfigureWithCat(KittyItem kitty, AdoptedDelegate adoptedDelegate = null)
    {
        ConfigureWithCats(new List<KittyItem> { kitty }, adoptedDelegate);
    }

    private void BuildCells()
    {
        foreach (ChooseCatCell cell in cells)
        {
            if (cell != null)
            {
                Destroy(cell.gameObject);
            }
        }
        cells.Clear();

        if (cellPrefab == null)
        {
            return;
        }

        for (int i = 0; i < kitties.Count; i++)
        {
            // Null entries get no cell but keep their slot, so a cell's index still matches the
            // list: with entries null, cat, cat, the cells report 1 and 2.
            if (kitties[i] == null)
            {
                continue;
            }

            ChooseCatCell cell = Instantiate(cellPrefab, cellParent != null ? cellParent : transform);
            cell.Configure(i, kitties[i], OnAdopt);
            cells.Add(cell);
        }
    }

    public void OnAdopt(int index)
    {
        if (index < 0 || index >= kitties.Count || kitties[index] == null)
        {
            return;
        }

        CleanupHand();
        // A copy of the catalog attributes is stored, so later changes to the selected cat leave
        // the KittyItem asset untouched.
        PlayerKitties.Instance.SelectedKitty = new CustomKittyAttributes(kitties[index].Attributes);

        // The delegate is cleared before Hide, so the callback runs once and a new configure made
        // inside it is not undone.
        AdoptedDelegate action = adoptedDelegate;
        adoptedDelegate = null;
        Hide();
        if (action != null)
        {
            action();
        }
    }

    public void ShowFTUHandOnAdoptButton()
    {
        if (cells.Count == 0 || cells[0] == null || cells[0].AdoptButton == null || PawManager.Instance == null)
        {
            return;
        }

        CleanupHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(cells[0].AdoptButton.transform as RectTransform);
    }

    private void CleanupHand()
    {
        if (tutorialHand != null && PawManager.Instance != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
        }
        tutorialHand = null;
    }

    protected override void OnHide()
    {
        CleanupHand();
        base.OnHide();
    }
}
