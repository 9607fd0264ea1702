using UnityEngine;

/// <summary>
/// Pans the map view; gestures are ignored while locked (e.g. while a location is zoomed).
/// </summary>
public class MapViewTouch : MonoBehaviour
{
    public bool LockGestures { get; set; }

    private void Update()
    {
        if (!LockGestures && Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Moved)
        {
            transform.localPosition += (Vector3)Input.GetTouch(0).deltaPosition;
        }
    }
}
