using UnityEngine;

/// <summary>
/// Pans the map view; gestures are ignored while locked (e.g. while a location is zoomed).
/// </summary>
public class MapViewTouch : MonoBehaviour
{
    public bool LockGestures { get; set; }
}
