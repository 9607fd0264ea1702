/*
 * Rearranges the shop panel for one of five layouts. It toggles the sub-category strip and the
 * preview area, shifts the main space vertically, and sets the grid's column count and the
 * resizer's row and column counts. SetConfiguration stores the cell count, padding, fill and
 * aspect settings in fields and applies them, and OnEnable reapplies the last stored settings.
 * Each pass ends by starting a delayed rebuild that resizes the cells and briefly deactivates the
 * category container.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InventoryShopPanelConfigurator : MonoBehaviour
{
    #region ENUM
    public enum PanelConfigurations
    {
        AllShowing,
        NoSubCategory,
        NoSubCategoryNoPreview,
        SubCategoriesNoPreview,
        CustomCards
    };
    #endregion
    #region FIELDS
    private PanelConfigurations currentConfig;
    /// <summary>
    /// Grid sizes per layout: five columns without a preview, four with one, and three rows for
    /// both.
    /// </summary>
    private static int horizontalCellCountNoPreview = 5;
    private static int horizontalCellCountPreview = 4;
    private static int verticalCellCount = 3;
    private static int horizontalCellCountCards = 4;
    private static int verticalCellCountCards;

    [SerializeField]
    private GameObject subCategoryParent;
    [SerializeField]
    private GameObject previewParent;
    [SerializeField]
    private GridLayoutGroup contentGridLayout;
    [SerializeField]
    private CellResizer contentGridCellResizer;
    /// <summary>
    /// How much taller the category container is than the main space, measured fresh at the start
    /// of each layout pass.
    /// </summary>
    private float heightOffset;

    [SerializeField]
    private RectTransform categoryContainer;
    [SerializeField]
    private RectTransform mainSpaceContainer;

    private Coroutine delayCoroutine;

    private int cellCount;
    private int padding;
    private bool expandCellsToFill;
    private float forceAspectRatio;

    #endregion

    public void SetConfiguration(PanelConfigurations panelConfig, int cellCount, bool expandCellsToFill = false, int padding = 0, float forceAspectRatio = 0)
    {
        this.expandCellsToFill = expandCellsToFill;
        this.cellCount = cellCount;
        this.padding = padding;
        this.forceAspectRatio = forceAspectRatio;

        currentConfig = panelConfig;

        SetLayout();
    }

    #region PRIVATE
    private void AnchorToCentre()
    {
        // Raising both edges by the same amount moves the rect up without resizing it. With a
        // 1000-high container and an 800-high main space the offset is 200, so the space moves up
        // 100 and sits centred.
        mainSpaceContainer.offsetMin = new Vector2(mainSpaceContainer.offsetMin.x, heightOffset / 2);
        mainSpaceContainer.offsetMax = new Vector2(mainSpaceContainer.offsetMax.x, heightOffset / 2);
    }

    private void AnchorToBottom()
    {
        // Zero offsets return the main space to its anchored bottom position.
        mainSpaceContainer.offsetMin = new Vector2(mainSpaceContainer.offsetMin.x, 0);
        mainSpaceContainer.offsetMax = new Vector2(mainSpaceContainer.offsetMax.x, 0);
    }

    /// <summary>
    /// Reapplies the stored configuration on every enable. Before any SetConfiguration call, that
    /// is AllShowing with zero cells, no padding and no fill.
    /// </summary>
    private void OnEnable()
    {
        SetLayout();
    }

    /// <summary>
    /// Sets the layout of the panel for the given configuration
    /// </summary>
    private void SetLayout()
    {
        heightOffset = categoryContainer.rect.height - mainSpaceContainer.rect.height;

        if (currentConfig == PanelConfigurations.AllShowing)
        {
            subCategoryParent.SetActive(true);
            previewParent.SetActive(true);

            AnchorToBottom();

            contentGridLayout.constraintCount = horizontalCellCountPreview;
            contentGridCellResizer.VerticalCellCount = verticalCellCount;
            contentGridCellResizer.HorizontalCellCount = horizontalCellCountPreview;
        }
        else if (currentConfig == PanelConfigurations.NoSubCategory)
        {
            subCategoryParent.SetActive(false);
            previewParent.SetActive(true);

            AnchorToCentre();

            contentGridLayout.constraintCount = horizontalCellCountPreview;
            contentGridCellResizer.VerticalCellCount = verticalCellCount;
            contentGridCellResizer.HorizontalCellCount = horizontalCellCountPreview;
        }
        else if (currentConfig == PanelConfigurations.NoSubCategoryNoPreview)
        {
            subCategoryParent.SetActive(false);
            previewParent.SetActive(false);

            AnchorToCentre();

            contentGridLayout.constraintCount = horizontalCellCountNoPreview;
            contentGridCellResizer.VerticalCellCount = verticalCellCount;
            contentGridCellResizer.HorizontalCellCount = horizontalCellCountNoPreview;
        }
        else if (currentConfig == PanelConfigurations.SubCategoriesNoPreview)
        {
            subCategoryParent.SetActive(true);
            previewParent.SetActive(false);

            AnchorToBottom();

            contentGridLayout.constraintCount = horizontalCellCountNoPreview;
            contentGridCellResizer.VerticalCellCount = verticalCellCount;
            contentGridCellResizer.HorizontalCellCount = horizontalCellCountNoPreview;
        }
        else if (currentConfig == PanelConfigurations.CustomCards)
        {
            subCategoryParent.SetActive(false);
            previewParent.SetActive(false);

            AnchorToCentre();

            contentGridLayout.constraintCount = horizontalCellCountCards;
            contentGridCellResizer.VerticalCellCount = verticalCellCountCards;
            contentGridCellResizer.HorizontalCellCount = horizontalCellCountCards;
        }
        
        // Card layouts pad all four sides and use the padding as the gap between cells. The other
        // layouts pad only left and right, with no gaps.
        if (currentConfig == PanelConfigurations.CustomCards)
        {
            contentGridLayout.padding = new RectOffset(padding, padding, padding, padding);
            contentGridLayout.spacing = new Vector2 (padding, padding);
        }
        else
        {
            contentGridLayout.padding = new RectOffset(padding, padding, 0, 0);
            contentGridLayout.spacing = new Vector2(0, 0);
        }
        
        // Caps columns at the cell count and drops to a single row when everything fits. With
        // NoSubCategoryNoPreview and 3 cells the grid becomes 3 columns by 1 row, while 7 cells
        // keep 5 columns and 3 rows.
        if (expandCellsToFill)
        {
            contentGridLayout.constraintCount = Mathf.Min(contentGridLayout.constraintCount, cellCount);
            contentGridCellResizer.HorizontalCellCount = Mathf.Min(contentGridCellResizer.HorizontalCellCount, cellCount);

            if (cellCount <= contentGridLayout.constraintCount)
            {
                contentGridCellResizer.VerticalCellCount = 1;
            }
        }
        
        // Stops any pending rebuild so only the latest one runs. The coroutine lives on the
        // PanelManager, so it follows that object's lifetime rather than this one's.
        if(delayCoroutine != null)
        {
            Singleton<PanelManager>.Instance.StopCoroutine(delayCoroutine);
        }
        delayCoroutine = Singleton<PanelManager>.Instance.StartCoroutine(DelayRebuildIE());

    }

    private IEnumerator DelayRebuildIE()
    {
        contentGridCellResizer.SetForcedAspectRatio(forceAspectRatio);
        contentGridCellResizer.Resize();
        // Turning the container off and on after resizing makes its children disable and
        // re-enable. The wait uses unscaled real time, so it still ends when the time scale is
        // zero.
        categoryContainer.gameObject.SetActive(false);
        yield return new WaitForSecondsRealtime(0.1f);
        categoryContainer.gameObject.SetActive(true);
    }
    #endregion
}
