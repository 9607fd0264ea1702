using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The touches of this frame, and whether the pointer is over the UI rather than the house.
/// </summary>
public static class InputHelper
{
    public static Touch[] touches
    {
        get
        {
            Touch[] current = new Touch[Input.touchCount];
            for (int i = 0; i < current.Length; i++)
            {
                current[i] = Input.GetTouch(i);
            }
            return current;
        }
    }

    public static bool IsPointerOverUIObject()
    {
        if (EventSystem.current == null)
        {
            return false;
        }

        return EventSystem.current.IsPointerOverGameObject();
    }
}
