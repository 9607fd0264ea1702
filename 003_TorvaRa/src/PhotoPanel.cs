/*
 * Closes after a share, or hands the editor the stored photo path at the index one below
 * PhotoUtils.PhotoIndex and then closes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PhotoPanel : Panel
{
    [SerializeField] 
    private Camera photoCam;
    
    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    public void OnShare()
    {
        Hide();
    }

    public void OnEdit()
    {
        var panel = Singleton<PanelManager>.Instance.GetPanel<EditPhotoPanel>();
        if (panel != null)
        {
            panel.Configure(PhotoUtils.Instance.StoredPath(PhotoUtils.PhotoIndex - 1, PhotoUtils.PhotoType.Photo));
        }

        Hide();
    }
}
