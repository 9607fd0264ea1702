/*
 * Story moment that opens the object popup with this asset and completes through its callback.
 */
using TorvaRa;

using UnityEngine;

[CreateAssetMenuAttribute (fileName="New Moment Object.asset", menuName="KittyKeeper/StoryMoments/MomentObject")]
public class StoryMomentObject : StoryMoment
{

    public override bool IsUIMoment() { return true; }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        // The cast result is not checked, so ObjectPopupPanel must be registered with
        // PanelManager.
        ObjectPopupPanel objectPopupPanel = (ObjectPopupPanel)PanelManager.Instance.GetPanel(typeof(ObjectPopupPanel));
		objectPopupPanel.ShowObjectPopup(this, TriggerComplete);
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
