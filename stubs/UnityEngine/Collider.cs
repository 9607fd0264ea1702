// Stand-in for UnityEngine.Collider (Unity engine), written from the game's calls.
namespace UnityEngine
{
    // There is no physics world: a collider only has its bounds, and a ray cast at one collider
    // hits its bounds box.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Vector3 ClosestPoint(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Bounds box = bounds;
            if (!enabled || box.size == Vector3.zero)
            {
                return false;
            }

            // Slab test: the ray's entry and exit distances through each pair of faces.
            float[] origins = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] directions = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] mins = { box.min.x, box.min.y, box.min.z };
            float[] maxs = { box.max.x, box.max.y, box.max.z };
            float enter = 0f;
            float exit = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = origins[axis];
                float direction = directions[axis];
                float min = mins[axis];
                float max = maxs[axis];
                if (Mathf.Abs(direction) < 1e-8f)
                {
                    if (origin < min || origin > max)
                    {
                        return false;
                    }
                    continue;
                }

                float near = (min - origin) / direction;
                float far = (max - origin) / direction;
                if (near > far)
                {
                    float swap = near;
                    near = far;
                    far = swap;
                }
                enter = Mathf.Max(enter, near);
                exit = Mathf.Min(exit, far);
                if (enter > exit)
                {
                    return false;
                }
            }

            hitInfo.distance = enter;
            hitInfo.point = ray.origin + ray.direction * enter;
            hitInfo.collider = this;
            return true;
        }
    }
}
