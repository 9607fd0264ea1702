using UnityEngine;

/// <summary>
/// An object added while editing; undoing the event removes it again.
/// </summary>
public class UndoableEvent
{
    private readonly GameObject addedObject;

    public UndoableEvent(GameObject addedObject)
    {
        this.addedObject = addedObject;
    }

    public void Undo()
    {
        if (addedObject != null)
        {
            Object.Destroy(addedObject);
        }
    }
}
