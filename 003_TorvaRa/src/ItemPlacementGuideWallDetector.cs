/*
 * Counts how many wall-layer colliders overlap this trigger; TouchingWall stays true while at
 * least one does, and the serialized direction labels which side of the guide this detector
 * watches.
 */
using UnityEngine;
using TorvaRa;

public class ItemPlacementGuideWallDetector : MonoBehaviour
{
	public enum DetectionDirections { Front, Back, Left, Right }

	public DetectionDirections DetectionDirection
    {
		get { return detectionDirection; }
    }

	public bool TouchingWall
    {
		get { return collisionCount > 0; }
    }


    [SerializeField]
	private DetectionDirections detectionDirection = DetectionDirections.Front;
	/// <summary>
	/// Raised on each wall enter, lowered on each wall exit.
	/// </summary>
	private int collisionCount;

	void OnTriggerEnter(Collider collider)
	{
		if (collider.gameObject.layer == LayerMask.NameToLayer(Utils.LayerMasks.Wall))
		{
			MKLog.Log("Touching Wall on the " + detectionDirection.ToString());
			collisionCount++;
		}
	}

	void OnTriggerExit(Collider collider)
	{
		if (collider.gameObject.layer == LayerMask.NameToLayer(Utils.LayerMasks.Wall))
		{
			collisionCount--;
		}
	}
}
