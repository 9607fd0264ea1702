using UnityEngine;

/// <summary>
/// Positions in a location's zoomed view where the exploring kitties and the location icon sit.
/// </summary>
public class MapZoomedAnchors : MonoBehaviour
{
    [SerializeField] private Transform[] kittyAnchors;
    [SerializeField] private Transform iconAnchor;

    public Transform[] KittyAnchors { get { return kittyAnchors; } }

    public Transform IconAnchor { get { return iconAnchor; } }
}
