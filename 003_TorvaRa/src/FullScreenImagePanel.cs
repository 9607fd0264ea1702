/*
 * Shows a story-moment picture full screen, slowly zooms it and then closes itself. After a 1 s
 * delay the image scales from 1 to 1.1 over 3 s, then after one more second the panel hides and
 * calls the caller's completion callback, about 5 s in all.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class FullScreenImagePanel : Panel
{
    public delegate void PictureCompleteDelegate();
    PictureCompleteDelegate pictureComplete;

    [SerializeField]
    private ManagedImage pictureImage = null;

    public void ShowPicture(string picturesToShow, PictureCompleteDelegate pictureComplete = null)
    {
        pictureImage.SetSprite(GetResourcePathForStoryMomentPicture(picturesToShow), null);

        this.pictureComplete = pictureComplete;

        // Scale is reset because an earlier show may have left the image enlarged.
        pictureImage.rectTransform.localScale = Vector3.one;

        Show();
    }

    private string GetResourcePathForStoryMomentPicture(string picture)
    {
        return "StoryMomentPictures/" + picture;
    }

    void CloseDialogueDelayed()
    {
        StartCoroutine(CloseDialogueDelayedIE());
    }

    IEnumerator CloseDialogueDelayedIE()
    {
        yield return new WaitForSeconds(1.0f);
        CloseDialogue();
    }

    public void CloseDialogue()
    {
        Hide();
        if (pictureComplete != null)
        {
            pictureComplete();
        }
    }

    protected override void OnShow()
    {
        base.OnShow();
        pictureImage.rectTransform.DOScale(1.1f, 3.0f).SetDelay(1.0f).SetUpdate(false).OnComplete(CloseDialogueDelayed);
    }

    protected override void OnHide()
    {
        base.OnHide();
        // Killing the tween prevents its completion from scheduling a close after an early hide.
        pictureImage.rectTransform.DOKill();
        pictureImage.SetSpriteAsTransparent();
    }

    public override void OnBackPressed() { }
}
