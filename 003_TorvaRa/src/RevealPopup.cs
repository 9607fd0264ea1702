/*
 * Handles the ribbon over a room being revealed. A click hides the ribbon, asks RevealPanel to
 * show the room reveal during the tutorial and deactivates the popup. It then enables the room's
 * info canvas and, once tutorials and renovation are done, moves the camera into the room.
 * Configure must supply roomNumber before a click, because RevealPanel is given that value.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RevealPopup : MonoBehaviour
{
    [SerializeField]
    private Image ribbon;
    private string roomNumber;
    private RoomManager room;
    public Image Ribbon { get { return ribbon; } }
    Sequence sequence = null;

    private RoomManager Room
    {
        get
        {
            if (room == null)
            {
                room = GetComponentInParent<RoomManager>();
            }

            return room;
        }
    }

    /// <summary>
    /// While true, Start skips the fade-in and runs the click path at once.
    /// </summary>
    bool hideRibbon = true;

    public void Start()
    {
        if (hideRibbon)
        {
            OnClicked();
            return;
        }

        // Otherwise the ribbon starts transparent and fades in over 0.5 s, then PulseRibbon scales
        // it between 1 and 1.1 every 0.5 s, with loops set to -1 and yoyo.
        Color color = ribbon.color;
        color.a = 0;
        ribbon.color = color;
        sequence = DOTween.Sequence();

        sequence.Append(ribbon.DOFade(1, 0.5f)).OnComplete(PulseRibbon);
    }

    private void PulseRibbon()
    {
        ribbon.transform.DOScale(Vector3.one * 1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }
    public void Configure(string roomNumber)
    {
        this.roomNumber = roomNumber;
    }

    public void OnClicked()
    {
        // Returns early once the ribbon or popup is hidden, so repeated clicks do nothing.
        if(!ribbon.gameObject.activeSelf || !gameObject.activeSelf)
        {
            return;
        }

        ribbon.gameObject.SetActive(false);

        ShowParticleEffect();

        if (Room.RoomInfoPanel != null)
        {
            Room.RoomInfoPanel.gameObject.GetComponent<Canvas>().enabled = true;
        }

        // The camera only moves after all tutorial groups and the room renovation are complete,
        // and only when it is not already in room mode.
        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted() && StoryMomentManager.Instance.HasCompletedRoomRenovation && Room != null && MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
        {
            MasterCamera.Instance.EnterRoomCam(Room, false);
        }
    }

    private void ShowParticleEffect()
    {
        RevealPanel revealPanel = Singleton<PanelManager>.Instance.GetPanel<RevealPanel>();

        if (revealPanel != null)
        {
            if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted())
            {
                revealPanel.ShowForRoom(roomNumber);
            }
            // The popup is deactivated only when a RevealPanel was found.
            gameObject.SetActive(false);
        }
    }

    private System.Collections.IEnumerator DestroyIE()
    {
        yield return new WaitForEndOfFrame();

        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (sequence != null)
        {
            sequence.Kill();
            sequence = null;
        }
    }
}
