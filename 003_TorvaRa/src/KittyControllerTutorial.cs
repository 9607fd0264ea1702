/*
 * Each override runs the base cat behaviour first and then calls its tutorial hook, so the hook
 * sees the cat's state after the action. The hooks are public fields that the tutorial assigns,
 * and any hook left null is skipped.
 */
using UnityEngine;

/// <summary>
/// The hero cats of the tutorial room. Same as any cat, but the tutorial is told when the cat is
/// picked up, dropped, fed and viewed in kitty cam.
/// </summary>
public class KittyControllerTutorial : KittyController
{
    public delegate void KittyEventDelegate();
    /// <summary>
    /// Receives the dropped cat's catId, or null when the cat has no attributes.
    /// </summary>
    public delegate void DroppedOnFurnitureDelegate(string catId);

    public KittyEventDelegate pickedUpDelegate;
    public DroppedOnFurnitureDelegate droppedOnFurnitureDelegate;
    public KittyEventDelegate droppedOnGroundDelegate;
    public KittyEventDelegate kittyCamEnterDelegate;
    public KittyEventDelegate kittyCamExitDelegate;
    public KittyEventDelegate kittyReceivedTreatDelegate;
    public KittyEventDelegate kittyTreatCompleteDelegate;

    public override void PickUp()
    {
        base.PickUp();
        if (pickedUpDelegate != null)
        {
            pickedUpDelegate();
        }
    }

    public override void DropProp(FurnitureItem prop = null)
    {
        base.DropProp(prop);
        // A drop with no prop calls no hook here, so only a drop onto furniture is reported.
        if (prop != null && droppedOnFurnitureDelegate != null)
        {
            droppedOnFurnitureDelegate(Attributes != null ? Attributes.catId : null);
        }
    }

    public override void DropGroundBegin()
    {
        base.DropGroundBegin();
        if (droppedOnGroundDelegate != null)
        {
            droppedOnGroundDelegate();
        }
    }

    protected override void TreatGiven()
    {
        base.TreatGiven();
        if (kittyReceivedTreatDelegate != null)
        {
            kittyReceivedTreatDelegate();
        }
    }

    /// <summary>
    /// allowReward goes to the base unchanged, and the hook runs whatever its value.
    /// </summary>
    public override void TreatAnimComplete(bool allowReward = true)
    {
        base.TreatAnimComplete(allowReward);
        if (kittyTreatCompleteDelegate != null)
        {
            kittyTreatCompleteDelegate();
        }
    }

    public override void KittyCamEnter()
    {
        base.KittyCamEnter();
        if (kittyCamEnterDelegate != null)
        {
            kittyCamEnterDelegate();
        }
    }

    public override void KittyCamExit()
    {
        base.KittyCamExit();
        if (kittyCamExitDelegate != null)
        {
            kittyCamExitDelegate();
        }
    }
}
