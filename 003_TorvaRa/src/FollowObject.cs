using UnityEngine;

/// <summary>
/// Follows an object (i.e. the kitty camera position)
/// </summary>
public class FollowObject : MonoBehaviour
{
	/// <summary>
	/// Follow object target
	/// </summary>
	public Transform target;

	/// <summary>
	/// Offset relative to the target
	/// </summary>
	public Vector3 offset = new Vector3(0, 7.5f, 0);

	/// <summary>
	/// Initial rotation
	/// </summary>
	public Vector3 initialRotation;

	/// <summary>
	/// Rotation as quaternion
	/// </summary>
	private Quaternion rotationAsQuaternion;

	/// <summary>
	/// True if lerping should ignore time scale
	/// </summary>
	[SerializeField]
	private bool ignoreTimeScale;

	/// <summary>
	/// Lerp speed
	/// </summary>
	[SerializeField]
	private float lerpSpeed = 20;
		
	// Use this for initialization
	void Start() 
	{
		// Converted once at start; changing initialRotation later has no effect.
		rotationAsQuaternion = Quaternion.Euler(initialRotation);
	}
				
	// Update is called once per frame
	void LateUpdate() 
	{
		// With ignoreTimeScale the camera keeps following even when timeScale is zero.
		float deltaTime = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

		// Frame-dependent smoothing: lerpSpeed 20 at 60 fps closes about a third of the gap each
		// frame, and a factor above 1 is clamped, so it snaps on slow frames.
		transform.position = Vector3.Lerp(transform.position, target.position + offset, deltaTime * lerpSpeed);
		transform.rotation = Quaternion.Lerp(transform.rotation, rotationAsQuaternion, deltaTime * lerpSpeed);
	}
}
