using UnityEngine;

/// <summary>
/// The kitty cam's photo mode: the camera button saves what the screen shows to the album and
/// opens the photo.
/// </summary>
public class TakePhotoPanel : Panel
{
    [SerializeField]
    private KittyButton cameraButton;
    [SerializeField]
    private KittyButton closeButton;

    private bool lockOnNextShow;
    private bool locked;

    public KittyButton CameraButton => cameraButton;

    /// <summary>
    /// The next time the panel opens, the only way out is to take the photo.
    /// </summary>
    public void SetLockOnNextShow()
    {
        lockOnNextShow = true;
    }

    protected override void OnShow()
    {
        base.OnShow();

        locked = lockOnNextShow;
        lockOnNextShow = false;
        if (closeButton != null)
        {
            closeButton.Interactable = !locked;
        }
    }

    public void CameraButtonPressed()
    {
        Texture2D photo = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        photo.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        photo.Apply();
        PhotoUtils.Instance.SavePhoto(photo);
        Destroy(photo);

        locked = false;
        HideThenDo(() => Singleton<PanelManager>.Instance.ShowPanel(typeof(PhotoPanel), false));
    }

    public override void OnBackPressed()
    {
        if (!locked)
        {
            Hide();
        }
    }
}
