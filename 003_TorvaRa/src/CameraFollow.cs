using UnityEngine;

/// <summary>
/// Simple Camera Follow Script
/// </summary>
public class CameraFollow : MonoBehaviour
{
    [SerializeField]
    private Transform followTarget;

    private float followSpeed = 10.0f;

    /// <summary>
    /// Returns the Followspseed Variable
    /// </summary>
    public float Followspeed { get => followSpeed; set => followSpeed = value; }

    private void LateUpdate()
    {
        // Moves a fraction deltaTime * followSpeed of the remaining gap each frame; at 60 fps and
        // speed 10 that is about 0.17. LateUpdate lets the target finish moving first.
        transform.position = Vector3.Lerp(transform.position, followTarget.transform.position, Time.deltaTime * followSpeed);
        transform.rotation = Quaternion.Lerp(transform.rotation, followTarget.rotation, Time.deltaTime * followSpeed);
    }

    /// <summary>
    /// Have the camera snap perfectly on the follow target
    /// </summary>
    public void SnapToTarget()
    {
        // Skips easing, for cuts where a visible glide is unwanted.
        transform.position = followTarget.transform.position;
        transform.rotation = followTarget.rotation;
    }

    /// <summary>
    /// Have the camera with a slower easing when it follows the target
    /// </summary>
    public void SetSlowFollow()
    {
        // Halves the default rate of 10, so each frame covers about half the usual fraction of the
        // gap.
        followSpeed = 5.0f;
    }

    /// <summary>
    /// Have the camera with normal easing when it follows the target
    /// </summary>
    public void SetStandardFollow()
    {
        followSpeed = 10.0f;
    }
}
