/*
 * Each frame casts a ray up to 10 units along the projector's forward axis, skipping the
 * projector's ignored layers. On a hit it fits the near and far clip planes to 0.02 on either side
 * of the hit distance; without a hit the planes keep their last values.
 */
using UnityEngine;

public class ShadowClipper : MonoBehaviour {
  
  [SerializeField]
  Projector shadowProjector;
  
  Ray ray;
  RaycastHit hit;
  float dist;
  float shadowDistanceTolerance = 0.02f;
  
  void Start () {
    if (shadowProjector == null) {
      shadowProjector = transform.GetComponentInChildren<Projector>();
    }   
  }

  void Update () {
    if (shadowProjector == null) {
      return;
    }
    
    ray = new Ray(shadowProjector.transform.position, shadowProjector.transform.forward);

    Debug.DrawRay(ray.origin, ray.direction);

    if (Physics.Raycast(ray, out hit, 10f, ~(shadowProjector.ignoreLayers))) {
      dist = hit.distance;

      // The near plane is clamped at zero, so a hit closer than 0.02 cannot produce a negative
      // clip distance.
      shadowProjector.nearClipPlane = Mathf.Max(dist - shadowDistanceTolerance, 0f);
      shadowProjector.farClipPlane = dist + shadowDistanceTolerance;
    }
  }
}
