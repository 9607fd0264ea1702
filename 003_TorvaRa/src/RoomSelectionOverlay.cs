/*
 * Puts one of three room overlay materials from the RoomSelectionManager singleton onto this
 * object's renderer and shows the object, or hides it; the renderer is looked up once, on first
 * use, and then kept.
 */
using UnityEngine;

public class RoomSelectionOverlay : MonoBehaviour
{
	private Renderer selectionRenderer;

	#region Accessors
	/// <summary>
	/// Set the instance to show correct unlock details for this room.
	/// </summary>
	/// <value>The room.</value>
	public RoomManager Room
	{
		get;
		set;
	}
	#endregion

	private void CheckRenderer()
	{
		if (this.selectionRenderer == null)
		{
			this.selectionRenderer = GetComponent<Renderer>();
		}
	}

	private void SetOverlay(Material overlay)
	{
        // A null material returns at once, so the current material and the active state both stay
        // as they were.
        if (overlay == null)
        {
			return;
        }

		this.CheckRenderer();
		this.selectionRenderer.material = overlay;
		gameObject.SetActive(true);
	}

	public void ShowValid()
	{
		this.SetOverlay(Singleton<RoomSelectionManager>.Instance.ValidOverlay);
	}
	public void ShowInvalid()
	{
		this.SetOverlay(Singleton<RoomSelectionManager>.Instance.InvalidOverlay);
	}
	public void ShowLocked()
	{
		this.SetOverlay(Singleton<RoomSelectionManager>.Instance.LockedOverlay);
	}

	public void Hide()
	{
		this.CheckRenderer();
		gameObject.SetActive(false);
	}
}
