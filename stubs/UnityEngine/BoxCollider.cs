// Stand-in for UnityEngine.BoxCollider (Unity engine), written from the game's calls.
namespace UnityEngine
{
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// This stub ignores rotation, unlike Unity, whose bounds enclose the rotated box.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 worldSize = new Vector3(System.Math.Abs(size.x * scale.x), System.Math.Abs(size.y * scale.y), System.Math.Abs(size.z * scale.z));
                return new Bounds(transform.TransformPoint(center), worldSize);
            }
        }
    }
}
