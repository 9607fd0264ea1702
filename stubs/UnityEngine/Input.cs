// Stand-in for UnityEngine.Input (Unity engine), written from the game's calls.
using System;

namespace UnityEngine
{
    // There is no input device: no touches, no buttons held, the mouse at the origin.
    public static class Input
    {
        public static int touchCount => 0;

        public static Vector3 mousePosition => Vector3.zero;

        public static bool GetMouseButton(int button) => false;

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }
    }
}
