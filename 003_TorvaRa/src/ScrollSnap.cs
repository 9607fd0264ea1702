/*
 * Snaps a horizontal grid inside a ScrollRect to the nearest cell and enlarges the cell at the
 * snapped position. Start widens the content to fit every child plus two extra cell widths.
 * Whenever horizontal velocity exceeds 800, Update calls TouchUp to pick a target, and once
 * velocity falls below 800 it eases toward that target. Meanwhile it scales the matching child
 * toward 1.5 and the others back to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollSnap : MonoBehaviour {
	GridLayoutGroup grid;
	RectTransform rect;
	ScrollRect scrollRect;
	Vector2 targetPos;
	bool done;
	float t;

  void Start() {
    grid = GetComponent<GridLayoutGroup>();
    rect = GetComponent<RectTransform>();
    scrollRect = transform.parent.parent.GetComponent<ScrollRect>();

    rect.sizeDelta = new Vector2((transform.childCount + 2) * grid.cellSize.x + (transform.childCount - 1) * grid.spacing.x, rect.sizeDelta.y);
  }

	void Update () {
		t = Time.deltaTime * 15;
		if (t > 1) t = 1;

		if(Mathf.Abs(scrollRect.velocity.x) > 800) TouchUp();
		if(!done)
		{
			if(Mathf.Abs(scrollRect.velocity.x) < 800)
			{
				rect.localPosition = Vector2.Lerp(rect.localPosition, targetPos, t);
				if(Vector3.Distance(rect.localPosition, targetPos) < 0.001f) 
				{
					rect.localPosition = targetPos;
					done = true;
				}
			}
		}

		Vector2 size = new Vector2(Mathf.Round(rect.localPosition.x / (grid.cellSize.x + grid.spacing.x)) * (grid.cellSize.x + grid.spacing.x) * -1, 0);
		for(int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.localPosition.x == size.x) {
				child.localScale = Vector3.Lerp(child.localScale, new Vector3(1.5f, 1.5f, 1), t);
			} else {
				child.localScale = Vector3.Lerp(child.localScale, new Vector3(1, 1, 1), t);
			}
		}
	}

	void TouchDown()
	{
		done = true;
	}
	void TouchUp()
	{
		float pos = Mathf.Round(rect.localPosition.x / (grid.cellSize.x + grid.spacing.x)) * (grid.cellSize.x + grid.spacing.x);
		// Clamps the target to half of how far the content is wider than the ScrollRect. For
		// example, content 1000 wide in a 400-wide ScrollRect limits the target to ±300.
		pos = Mathf.Sign(pos) * Mathf.Min(Mathf.Abs(pos), (rect.rect.width - scrollRect.GetComponent<RectTransform>().rect.width) / 2);
		targetPos = new Vector2(pos, 0);
		done = false;
	}
}
