using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

/// Helper for scroll rect that allows us to automatically snap it to a specific
/// set of rows or columns.
[RequireComponent(typeof(ScrollRect))]
public class ScrollStepper : MonoBehaviour
{
    [UnityEngine.Tooltip("TODO: Swap this to be auto-detected.")]
    [SerializeField]
    private int visibleRowCount;

    CellResizer cellResizer;
    /// <summary>
    /// Row count comes from a CellResizer on the content when one exists, never below 1; otherwise
    /// the serialized visibleRowCount is used.
    /// </summary>
    private int VisibleRowCount
    {
        get
        {
            // The lookup is cached, but a missing resizer leaves the field null, so GetComponent
            // is retried on every read.
            if (cellResizer == null)
            {
                cellResizer = scrollRect.content.GetComponent<CellResizer>();
            }

            if (cellResizer != null)
            {
                return Mathf.Max(1, cellResizer.VerticalCellCount);
            }

            return visibleRowCount;
        }
    }

    [UnityEngine.Tooltip("TODO: Swap this to be auto-detected.")]
    [SerializeField]
    private int visibleColumnCount;

    /// <summary>
    /// Assigned in Awake; every other member assumes Awake has already run.
    /// </summary>
    private ScrollRect scrollRect;

    private int rows;
    private int columns;
    private float normalizedRowStep;
    private float normalizedColumnStep;

    public float VerticalNormalizedScrollPos
    {
        get
        {
            return this.scrollRect.verticalNormalizedPosition;
        }
        set
        {
            // The log shows the clamped value, not the raw value passed in.
            MKLog.Log(string.Format("NormalizedScroll changed from {0} to {1}", scrollRect.verticalNormalizedPosition, Mathf.Clamp01(value)));

            // Clamped to 0..1 so repeated steps past either end stop at the edge instead of
            // overshooting.
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(value);
        }
    }
    public float HorizontalNormalizedScrollPos
    {
        get
        {
            return this.scrollRect.horizontalNormalizedPosition;
        }
        set
        {
            MKLog.Log(string.Format("NormalizedScroll changed from {0} to {1}", scrollRect.verticalNormalizedPosition, Mathf.Clamp01(value)));

            scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(value);
        }
    }

    void Awake()
    {
        this.scrollRect = GetComponent<ScrollRect>();
    }

    /// <summary>
    /// Recomputed on every step so children added or removed since the last step are counted.
    /// </summary>
    private void RefreshLayoutData()
    {
        GridLayoutGroup layoutGroup = scrollRect.content.GetComponent<GridLayoutGroup>();
        if (layoutGroup != null)
        {
            ProcessGridLayout(layoutGroup);
        }
        else
        {
            VerticalLayoutGroup gridGroup = scrollRect.content.GetComponent<VerticalLayoutGroup>();
            if (gridGroup != null)
            {
                ProcessVerticalLayout(gridGroup);
            }
            else
            {
                // Destroy removes this component at the end of the frame, and the early return
                // skips the step math for this call.
                UnityEngine.Debug.LogWarning("Unsupported Layout group or missing layout group. Removing ScrollStepper.");
                Destroy(this);
                return;
            }
        }

        // Note that this is computing the "step" size from the perspective of the scroll. As in, these are
        // values that by incrementing to scroll will make it shift over 1 column. Because the row count doesn't
        // usually make up the full width of the scroll window, the math below accounts for that.
        int visibleRows = this.VisibleRowCount;
        normalizedRowStep = rows > visibleRows ? 1.0f / (rows - visibleRows) : 0f; 
        // Example: 5 columns with 3 visible gives a step of 0.5, so two steps cover the full 0..1
        // range. When the content has no more columns than are visible, the step is zero.
        normalizedColumnStep = columns > this.visibleColumnCount ? 1.0f / (columns - this.visibleColumnCount) : 0f; 
    }

    private void ProcessGridLayout(GridLayoutGroup layoutGroup)
    {
        int numChildren = this.scrollRect.content.transform.childCount;

        // With a Flexible constraint, rows and columns keep whatever values they had before,
        // starting at zero.
        switch (layoutGroup.constraint)
        {
            case GridLayoutGroup.Constraint.FixedColumnCount:
                columns = layoutGroup.constraintCount;
                // Example: 7 children in 3 columns gives ceil(7/3) = 3 rows, and the last row is
                // partly filled.
                rows = Mathf.CeilToInt(numChildren / (float)columns);
                break;
            case GridLayoutGroup.Constraint.FixedRowCount:
                rows = layoutGroup.constraintCount;
                columns = Mathf.CeilToInt(numChildren / (float)rows);
                break;
            case GridLayoutGroup.Constraint.Flexible:
            default:
                break;
        }
    }

    private void ProcessVerticalLayout(VerticalLayoutGroup layoutGroup)
    {
        this.rows = layoutGroup.transform.childCount;
        this.columns = 1;
    }

    public void StepVertical(int rows)
    {
        if (scrollRect.vertical)
        {
            RefreshLayoutData();

            // A positive count raises verticalNormalizedPosition, which moves toward the top of
            // the content.
            this.VerticalNormalizedScrollPos += rows * normalizedRowStep;
        }
    }

    public void StepHorizontal(int columns)
    {
        if (scrollRect.horizontal)
        {
            RefreshLayoutData();

            this.HorizontalNormalizedScrollPos += columns * normalizedColumnStep;
        }
    }
}
