using UnityEngine;

/// <summary>
/// Custom camera node for the purpose of manual placement of the camera, including information on rotation, 
/// pitch, field of view.
/// 
/// These are found and used by CameraController.
/// </summary>
public class CameraNode : MonoBehaviour
{
    /// <summary>
    /// Kind of placement the node is used for.
    /// </summary>
    public enum CameraNodeTypes
    {
        Pan,
        Room,
        Placement,
        Kitty,
    }

    public CameraNodeTypes cameraType;

    public Transform cameraPosition;
    public float cameraAngle;
    public float cameraHeight;
    public float cameraDistance;

    public float rotationLimit;
    public float initialRotation;
    public float rotationSpeed;

    public float zoomMin;
    public float zoomMax;
    public float zoomSpeed;
    public float initialZoom;

    public Vector2 panSpeed;

    [SerializeField]
    private BoxCollider panBoundsCollider;
    private Bounds panBounds;

    public float wallHideDepth = 8.0f;
    public float wallHideWidth = 3.0f;

    public Bounds Bounds
    {
        get
        {
            return panBounds;
        }
    }

    private void Awake()
    {
        if (panBoundsCollider != null)
        {
            // The bounds are copied in world position but with the collider's local size, so scale
            // and the collider's center offset are ignored.
            panBounds = new Bounds(panBoundsCollider.transform.position, panBoundsCollider.size);
            // Only the collider is removed, so it adds no physics; Bounds stays empty when none is
            // assigned.
            Destroy(panBoundsCollider);
        }
    }
}
