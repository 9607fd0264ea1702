/*
 * Hides the walls, pillars, trees and furniture that sit between this object's position and the
 * view, and brings them back when they no longer block it. Update adds up frame time and runs the
 * checks about every 0.1 s. It also tracks how long the kitty camera has been active. Each check
 * restores or reactivates what it hid on the previous run, then casts again and hides whatever it
 * hits now, keeping the hits in a list for the next run. SphereRadius and ProjectionDistance have
 * to be set from outside, since both start at 0.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class HideWalls : MonoBehaviour {

    List<GameObject> hiddenWalls;
    List<FurnitureItem> hiddenFurniture;
    List<GameObject> hiddenTrees;

    float sphereRadius;
    public float SphereRadius { get { return sphereRadius; } set { sphereRadius = value; } }

    float projectionDistance;
    public float ProjectionDistance { get { return projectionDistance; } set { projectionDistance = value; } }

    const string FloatColliderLayer = "FloatCollider";
    const string WallLayer = "Wall";
    const string PillerLayer = "Pillars";
    const string TreeLayer = "Tree";
    /// <summary>
    /// Makes sure that in Pan camera mode the tree check runs once after entering the mode, instead
    /// of on every tick.
    /// </summary>
    bool treeCheckOnce = false;

   float wallCheckDelay = 0.0f;

   /// <summary>
   /// Reset whenever the camera leaves Kitty mode. RunWallCheck waits until this reaches 0.3 s.
   /// </summary>
   float timeInKittyCam = 0f;

	// Use this for initialization
	void Start () {
		hiddenWalls = new List<GameObject>();
        hiddenFurniture = new List<FurnitureItem>();
        hiddenTrees = new List<GameObject>();
	}
	
	// Update is called once per frame
	void Update () {

        if (MasterCamera.Instance.CameraNode == null)
            return;

        if(MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty)
        {
            timeInKittyCam += Time.deltaTime;

        }else
        {
            timeInKittyCam = 0f;
        }

        // The check runs on the first tick after 0.1 s has built up, so its rate depends on frame
        // time rather than being exact.
        if (wallCheckDelay >= 0.1f)
        {
            wallCheckDelay = 0f;

            RunWallCheck();
            RunFurnitureCheck();

            // Outside Pan mode, trees are rechecked on every tick, and treeCheckOnce is cleared so
            // the next switch to Pan gets one more check.
            if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Pan)
            {
                RunTreeCheck();
                treeCheckOnce = false;
            }
            else
            {
                if(MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan && treeCheckOnce == false)
                {
                    RunTreeCheck();
                    treeCheckOnce = true;
                }
            }
        }
        else
        {
            wallCheckDelay += Time.deltaTime;
        }
    }

    private void RunFurnitureCheck()
    {
        List<FurnitureItem> newHiddenFurniture = new List<FurnitureItem>();

        // Outside Kitty mode, newHiddenFurniture stays empty, so the loop below restores all
        // furniture hidden earlier.
        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty && MasterCamera.Instance.CurrentKittyCamKitty != null)
        {

            Vector3 dir = MasterCamera.Instance.CameraNode.transform.position - transform.position;
            float dist = Vector3.Distance(MasterCamera.Instance.CameraNode.transform.position, transform.position);
            // The ray goes from this object's position to the camera node and stops at the node's
            // distance, so it only hits float colliders between the two.
            RaycastHit[] hits = Physics.RaycastAll(transform.position, dir, dist, LayerMask.GetMask(FloatColliderLayer));

            foreach (RaycastHit hit in hits)
            {
                FurnitureItem item = hit.transform.GetComponentInParent<FurnitureItem>();
                if (MasterCamera.Instance.CurrentKittyCamKitty != null)
                {
                    // The kitty's current prop and any item whose unique ID contains "Rug" are
                    // never made transparent.
                    if ((MasterCamera.Instance.CurrentKittyCamKitty.CurrentProp != item) 
                        && !item.GetComponent<FurnitureItem>().Data.ItemNameAsUniqueID.Contains("Rug"))
                    {
                        newHiddenFurniture.Add(item);
                        item.SetTransparent(true);
                    }
                }

            }
        }

        // Furniture is restored only when this run no longer hits it, so an item that stays in the
        // way does not flicker.
        foreach (FurnitureItem fi in hiddenFurniture)
        {
            if (!newHiddenFurniture.Contains(fi))
            {
                fi.SetTransparent(false);
            }
        }

        hiddenFurniture = newHiddenFurniture;
    }

    private void RunWallCheck()
    {
        float camDistance = ProjectionDistance;
        float sphereRad = SphereRadius;

        if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty)
        {
            // During the first 0.3 s in Kitty mode, the check returns before restoring, so walls
            // hidden earlier stay hidden.
            if (timeInKittyCam < 0.3f)
            {
                return;
            }

            if (MasterCamera.Instance.CurrentKittyCamKitty != null)
            {
                // The cast stops 0.2 units short of the kitty. For example, with the kitty 3 units
                // away the cast length is 2.8, so walls behind the kitty are not hit.
                camDistance = (Vector3.Distance(transform.position, MasterCamera.Instance.CurrentKittyCamKitty.transform.position) - 0.2f);
            }

            // A near-zero radius makes the cast act almost like a thin ray in Kitty mode.
            sphereRad = 0.01f;
        }

        // All previously hidden walls are reactivated before the cast, so a wall that is still in
        // the way comes back on and is hidden again below.
        foreach (GameObject o in hiddenWalls)
        {
            o.SetActive(true);
        }

        RaycastHit[] hits = Physics.SphereCastAll(transform.position,
                                                  sphereRad,
                                                  Camera.main.transform.forward,
                                                  camDistance,
                                                  LayerMask.GetMask(WallLayer, PillerLayer)
														   );
		List<GameObject> temp = new List<GameObject>();
		for (int i=0; i<hits.Length; i++)
		{
			if((hits[i].transform.gameObject.layer == LayerMask.NameToLayer(WallLayer))
				|| (hits[i].transform.gameObject.layer == LayerMask.NameToLayer(PillerLayer))
					&& ItemPlacement.Instance.CurrentEditMode == ItemPlacement.EditModes.None)
			{
                // In Pan mode, walls are only restored and none are hidden.
                if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan)
                    continue;

                // A back wall of the room the house is currently showing stays visible.
                if (hits[i].transform.gameObject.CompareTag("BackWall") && hits[i].transform.gameObject.GetComponent<BackWall>().CurrentRoom.RoomNumber == HouseController.Instance.CurrentRoom.RoomNumber)
                    continue;

                temp.Add(hits[i].transform.gameObject);
				hits[i].transform.gameObject.SetActive(false);
			}
		}

		hiddenWalls = temp;
    }

    /// <summary>
    /// Works like the wall check but always uses the configured radius and distance, whatever the
    /// camera mode.
    /// </summary>
    private void RunTreeCheck()
    {
        foreach (GameObject o in hiddenTrees)
        {
            o.SetActive(true);
        }

        float desiredSphereRadius = SphereRadius;
        float camDistance = ProjectionDistance;
        RaycastHit[] hits = Physics.SphereCastAll(transform.position,
                                                  desiredSphereRadius,
                                                  Camera.main.transform.forward,
                                                  camDistance,
                                                  LayerMask.GetMask(TreeLayer)
                                                           );
        List<GameObject> temp = new List<GameObject>();
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].transform.gameObject.layer == LayerMask.NameToLayer(TreeLayer))
            {
                temp.Add(hits[i].transform.gameObject);
                hits[i].transform.gameObject.SetActive(false);
            }
        }

        hiddenTrees = temp;
    }
}
