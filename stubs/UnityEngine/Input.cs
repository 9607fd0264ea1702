// Stand-in for UnityEngine.Input (Unity engine), written from the game's calls.
using System;

namespace UnityEngine
{
    // There is no input device: only the touches a test puts down with InputTestHook; the mouse
    // follows the first touch, as Unity's mouse simulation does.
    public static class Input
    {
        public static int touchCount => InputTestHook.Touches.Count;

        public static Vector3 mousePosition => touchCount > 0 ? (Vector3)GetTouch(0).position : Vector3.zero;

        public static bool GetMouseButton(int button) => button == 0 && touchCount > 0;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return InputTestHook.Touches[index];
        }
    }
}
