/*
 * Spawns draggable stickers onto a photo. Each new sticker is cloned under the given parent and
 * put on the photo layer at a random corner offset. It is numbered by a static counter shared by
 * all cells and registered with the edit-photo panel's undo list. The cell then clones the sticker
 * it last created, and falls back to the original template when that one is gone.
 */
using UnityEngine;

public class StickerCell : MonoBehaviour {
	/*** OBJECT REFERENCES ***/
	[SerializeField] private ManagedImage stickerImage = null;
	private StickerDraggableItem backup;
	private StickerDraggableItem draggableItem;
	private Transform parent;
	private StickerItem sticker;
	/// <summary>
	/// Numbers stickers in creation order across all cells. Index can set it back.
	/// </summary>
	private static int index = 0;

	public static int Index {
		get { return index; }
		set { index = value; }
	}

	/*** PROPERTIES & VARIABLES ***/
	public StickerItem Sticker {
		get { return sticker; }
	}

	private const int x = 250;
	private const int y = 250;

	private static readonly Vector2[] stickerPos = {
		new Vector2(-x, -y),
		new Vector2(-x, y),
		new Vector2(x, -y),
		new Vector2(x, y),
	};

	/*** MAIN METHODS ***/
	public void Configure(StickerItem sticker, StickerDraggableItem draggableItem, Transform parent) {
		this.sticker = sticker;
		this.draggableItem = draggableItem;
		backup = draggableItem;
		this.parent = parent;
		stickerImage.SetSprite(ManagedSprite.GetParameterWrapper(sticker));
	}

	public void OnCreateSticker() {
		// A destroyed clone compares equal to null in Unity, so the original template is used
		// again.
		if (draggableItem == null) draggableItem = backup;

		var temp = Instantiate(draggableItem, parent);
		if (temp == null)
			return;
		temp.gameObject.layer = LayerMask.NameToLayer(Utils.LayerMasks.Photo);
		temp.GetComponent<RectTransform>().localPosition = RandomiseStickerPosition();
		temp.gameObject.name = index.ToString();
		temp.SetSticker(Sticker);
		temp.GetComponent<StickerDraggableItem>().tag = index;
		temp.uiCamera = MasterCamera.Instance.UiCam;
		TorvaRa.MKAudioManager.Play("sticker add (photo)", Utils.SoundLibraries.Sounds);

		var editPhotoPanel = Singleton<PanelManager>.Instance.GetPanel<EditPhotoPanel>();
		if (editPhotoPanel != null) {
			editPhotoPanel.UndoManager.AddEvent(new UndoableEvent(temp.gameObject));
			editPhotoPanel.UpdateNotificationCount();
			editPhotoPanel.AddUsedSticker(temp);
		}

		draggableItem = temp;
		index++;
	}

	/*** PRIVATE METHODS ***/
	private Vector2 RandomiseStickerPosition() {
		if (stickerPos == null || stickerPos.Length == 0) return Vector2.zero;

		// Integer Random.Range excludes its maximum, so one of the four offsets (±250, ±250) is
		// chosen.
		return stickerPos[Random.Range(0, stickerPos.Length)];
	}
} //end of StickerCell class
