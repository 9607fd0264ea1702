using UnityEngine;

/// <summary>
/// Runs a toy interaction with a cat: the cat is shown in kitty cam playing with the toy until the
/// interaction ends.
/// </summary>
public class ToyInteractionManager : Singleton<ToyInteractionManager>
{
    public enum ToyInteractionTypes
    {
        LaserPointer
    }

    public bool IsInteracting { get; private set; }
    public ToyInteractionTypes CurrentType { get; private set; }
    public KittyController CurrentKitty { get; private set; }

    public void StartInteraction(ToyInteractionTypes type, KittyController kitty)
    {
        if (kitty == null)
        {
            return;
        }

        CurrentType = type;
        CurrentKitty = kitty;
        IsInteracting = true;
        MasterCamera.Instance.EnterKittyCam(kitty);
    }

    public void EndInteraction()
    {
        IsInteracting = false;
        CurrentKitty = null;
    }
}
