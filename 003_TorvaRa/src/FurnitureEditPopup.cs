/*
 * Places a group of buttons over a world position on a UI canvas and sets a progress bar's fill.
 * SetPos takes the main camera from MasterCamera before calling GetScreenCoordsFromObject, which
 * reads mainCamera, so calling that method first on a new instance leaves it with no camera to
 * use.
 */
using UnityEngine;
using UnityEngine.UI;

public class FurnitureEditPopup : MonoBehaviour
{
	// References created by the only instance of this class (on the UI Canvas)
	[SerializeField] private RectTransform canvasRect;
	[SerializeField] private RectTransform buttonParent;
	[SerializeField] private Image fill; //image containing the fill area of the progress bar
	[SerializeField] private Vector2 offset;

	private Camera mainCamera;

    public void SetFill(float fillAmount)
    {
        fill.fillAmount = fillAmount;
    }

    public void SetPos(Vector3 pos)
    {
        mainCamera = MasterCamera.Instance.MainCam;
        buttonParent.anchoredPosition = GetScreenCoordsFromObject(pos, true);
    }

    public Vector3 GetScreenCoordsFromObject(Vector3 worldObjPos, bool clamped)
	{
		Vector2 ViewportPosition = mainCamera.WorldToViewportPoint(worldObjPos);

		if (clamped)
			ViewportPosition = new Vector2(Mathf.Clamp01(ViewportPosition.x), Mathf.Clamp01(ViewportPosition.y));

		// Maps viewport 0..1 to coordinates centred on the canvas: a 1000-wide canvas with
		// viewport x 0.75 gives 750 - 500 = 250.
		Vector2 screenPos = new Vector2(
			((ViewportPosition.x * canvasRect.sizeDelta.x) - (canvasRect.sizeDelta.x * 0.5f)),
			((ViewportPosition.y * canvasRect.sizeDelta.y) - (canvasRect.sizeDelta.y * 0.5f)));

		// Clamp the button position to the canvas boundaries
		float minButtonPosX = (-canvasRect.sizeDelta.x / 2) + ((buttonParent.sizeDelta.x / 2) + offset.x);
		// With a 1000-wide canvas, 200-wide buttons and offset.x 20, x stays within -380..380, so
		// the whole button group plus its offset stays on the canvas.
		float maxButtonPosX = (canvasRect.sizeDelta.x / 2) - ((buttonParent.sizeDelta.x / 2) + offset.x);
		screenPos.x = Mathf.Clamp(screenPos.x, minButtonPosX, maxButtonPosX);

		float minButtonPosY = (-canvasRect.sizeDelta.y / 2) + ((buttonParent.sizeDelta.y / 2) + offset.y);
		float maxButtonPosY = (canvasRect.sizeDelta.y / 2) - ((buttonParent.sizeDelta.y / 2) + offset.y);
		screenPos.y = Mathf.Clamp(screenPos.y, minButtonPosY, maxButtonPosY);

		return screenPos;
	}
}
