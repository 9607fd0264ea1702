// Stand-in for UnityEngine.Physics (Unity engine), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    // There is no physics scene: a ray hits the bounds of the enabled colliders, on active
    // objects, whose layer is in the mask. Sphere casts hit nothing.
    public static class Physics
    {
        private const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (RaycastHit hit in RaycastAll(ray, maxDistance, layerMask))
            {
                if (hitInfo.collider == null || hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                }
            }
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject gameObject in SceneGraph.LiveGameObjects())
            {
                if (!gameObject.activeInHierarchy || (layerMask & (1 << gameObject.layer)) == 0)
                {
                    continue;
                }
                foreach (Collider collider in gameObject.GetComponents<Collider>())
                {
                    if (collider.Raycast(ray, out RaycastHit hit, maxDistance))
                    {
                        hits.Add(hit);
                    }
                }
            }
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
        }

        /// <summary>
        /// Always returns an empty array in this stub, whatever the arguments, unlike Unity, which
        /// returns every collider the swept sphere touches.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            return new RaycastHit[0];
        }
    }
}
