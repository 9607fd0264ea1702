/*
 * Tracks paging for a scroll list: the item window (PanelCatStart and PanelCatCount), the
 * one-based current page and the collection size, all set by callers. The next and previous
 * handlers shift the window by CellsPerPage, refresh the page label and button states, and then
 * invoke RefreshCellsDelegate so the owner can rebuild its cells.
 */
using UnityEngine;
using TMPro;

public class ScrollViewPagination : MonoBehaviour {

  public delegate void RefreshDelegate();
  public RefreshDelegate RefreshCellsDelegate;

  [SerializeField]
  private int cellsPerPage;
  public int CellsPerPage { get { return cellsPerPage; } }

  [SerializeField]
  private TextMeshProUGUI currentPage;
  public TextMeshProUGUI CurrentPage { get { return currentPage; } }

  [SerializeField]
  private KittyButton previousButton;

  [SerializeField]
  private KittyButton nextButton;

  [SerializeField]
  private Transform content;
  public Transform Content { get { return content; } }

  public int PanelCatStart { get; set; }

  public int PanelCatCount { get; set; }

  public int PanelCurrentPage { get; set; }

  public int CollectionCount { get; set; }

  public const string PageFormat = "{0} / {1}";

  private int TotalPageCount {
    get {
      // Ceiling division: 25 items at 10 per page gives 2 + 1 = 3 pages, while 20 items gives
      // exactly 2.
      return (CollectionCount / CellsPerPage) + ((CollectionCount) % CellsPerPage > 0 ? 1 : 0);
    }
  }

  public string GetPageProgress () {
    var totalPagecount = TotalPageCount;
    // An empty collection reports a total of 1 instead of 0, so the label never reads "x / 0".
    if (totalPagecount == 0) {
      totalPagecount = 1;
    }
    return string.Format (PageFormat, PanelCurrentPage, totalPagecount);
  }

  public void UpdatePageProgress () {
    if (currentPage != null) {
      currentPage.text = GetPageProgress ();
    }

    previousButton.Interactable = PanelCurrentPage > 1;
    nextButton.Interactable = PanelCurrentPage < TotalPageCount;
  }

  public void OnPreviousPage () {
    if (PanelCatStart <= 0) {
      return;
    }
    PanelCatCount -= CellsPerPage;
    PanelCatStart -= CellsPerPage;
    PanelCurrentPage--;

    UpdatePageProgress ();
    if (RefreshCellsDelegate != null) {
      RefreshCellsDelegate ();
    }
  }

  public void OnNextPage () {
    // PanelCatCount serves as the end of the current window, so paging forward stops once it
    // reaches CollectionCount.
    if (PanelCatCount >= CollectionCount) {
      return;
    }
    PanelCatCount += CellsPerPage;
    PanelCatStart += CellsPerPage;
    PanelCurrentPage++;

    UpdatePageProgress ();
    if (RefreshCellsDelegate != null) {
      RefreshCellsDelegate ();
    }
  }
}
