/*
 * Story moment that shows a full-screen image named by imageResourceName and completes when the
 * image panel calls back. If the panel is missing, nothing is shown and it does not complete here.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "New Moment Picture.asset", menuName = "KittyKeeper/StoryMoments/MomentFullScreenImage")]
public class StoryMomentFullScreenImage : StoryMoment
{
    [SerializeField]
    string imageResourceName;

    public override bool IsUIMoment() { return true; }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        FullScreenImagePanel fullScreenImagePanel = PanelManager.Instance.GetPanel<FullScreenImagePanel>();
        if (fullScreenImagePanel != null)
        {
            fullScreenImagePanel.ShowPicture(imageResourceName, TriggerComplete);
        }

    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
