/*
 * Sizes the cells of a GridLayoutGroup so a set number of columns and rows fill the content rect
 * after padding and spacing. It runs on enable, also in the editor, and optionally again a frame
 * later after layout has settled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

[ExecuteInEditMode]
public class CellResizer : MonoBehaviour
{
	[SerializeField]
	RectTransform contentRect;

	[SerializeField]
	GridLayoutGroup gridLayoutGroup;

	[SerializeField]
	int verticalCellCount;

	public int VerticalCellCount { get => verticalCellCount; set => verticalCellCount = value; }

	[SerializeField]
	int horizontalCellCount;

	public int HorizontalCellCount { get => horizontalCellCount; set => horizontalCellCount = value; }

	[SerializeField]
	bool nextFrameResize;

	[SerializeField]
	float forcedAspectRatio;

	void Update()
	{
	}

	void OnEnable()
	{
		Resize();

		if (nextFrameResize)
		{
			StartCoroutine(DelayedResize());
		}
	}

	IEnumerator DelayedResize()
	{
		yield return null;
		Resize();
	}

	public void Resize()
	{
		int verticalSpacing = (verticalCellCount - 1) * (int)gridLayoutGroup.spacing.y;
		int horizontalSpacing = (horizontalCellCount - 1) * (int)gridLayoutGroup.spacing.x;
		// Example: width 1000, left and right padding 20 each, 3 columns, spacing 10 gives (1000 −
		// 40 − 20) / 3 ≈ 313.3. Spacing is truncated to int first, so 10.5 counts as 10.
		float calculatedWidth = (contentRect.rect.width - gridLayoutGroup.padding.left - gridLayoutGroup.padding.right - horizontalSpacing) / horizontalCellCount;
		float calculatedHeight = (contentRect.rect.height - gridLayoutGroup.padding.top - gridLayoutGroup.padding.bottom - verticalSpacing) / verticalCellCount;
		// A positive ratio makes height = width × ratio, e.g. width 313.3 and ratio 1.5 give 470,
		// and the row-based height is discarded.
		if (forcedAspectRatio > 0)
		{
			calculatedHeight = calculatedWidth * forcedAspectRatio;
		}
		gridLayoutGroup.cellSize = new Vector2(calculatedWidth, calculatedHeight);
	}

    public void SetForcedAspectRatio(float ratio) {
    	this.forcedAspectRatio = ratio;
    }
}
