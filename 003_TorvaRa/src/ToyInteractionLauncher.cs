using UnityEngine;

/// <summary>
/// Starts a toy interaction from the cat menu: the cat must have an object in its room.
/// </summary>
public class ToyInteractionLauncher : Singleton<ToyInteractionLauncher>
{
    public void PrepareToyInteraction(ToyInteractionManager.ToyInteractionTypes type, string roomNumber, CustomKittyAttributes kitty)
    {
        if (kitty == null || ToyInteractionManager.Instance == null)
        {
            return;
        }

        GameObject kittyObject = HouseController.Instance.FindCatInRooms(kitty.catId);
        if (kittyObject == null)
        {
            Debug.LogFormat("No cat {0} in room {1} for a toy interaction", kitty.catId, roomNumber);
            return;
        }

        ToyInteractionManager.Instance.StartInteraction(type, kittyObject.GetComponent<KittyController>());
    }
}
