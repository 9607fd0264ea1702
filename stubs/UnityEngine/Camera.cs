// Stand-in for UnityEngine.Camera (Unity engine), written from the game's calls.
using System;

namespace UnityEngine
{
    // Nothing is rendered, but the projections follow the camera's transform, its (perspective)
    // field of view and the screen size.
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }

        // Nothing is rendered.
        public void Render()
        {
        }

        private int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        private float Aspect => PixelHeight == 0 ? 1f : (float)PixelWidth / PixelHeight;

        // The first enabled camera, on an active object, tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject gameObject in SceneGraph.LiveGameObjects())
                {
                    if (!gameObject.activeInHierarchy || !gameObject.CompareTag("MainCamera"))
                    {
                        continue;
                    }
                    Camera camera = gameObject.GetComponent<Camera>();
                    if (camera != null && camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            if (halfHeight == 0f)
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            float halfWidth = halfHeight * Aspect;
            return new Vector3(local.x / halfWidth * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * PixelWidth, viewport.y * PixelHeight, viewport.z);
        }

        // z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            float halfWidth = halfHeight * Aspect;
            Vector3 local = new Vector3(
                (position.x / PixelWidth - 0.5f) * 2f * halfWidth,
                (position.y / PixelHeight - 0.5f) * 2f * halfHeight,
                position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }

        private float HalfHeightAt(float depth)
        {
            return depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
    }
}
