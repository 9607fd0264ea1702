// Stand-in hook of Unity's input for tests only: no finger is on the screen unless a test puts one down here.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class InputTestHook
    {
        private static readonly List<Touch> touches = new List<Touch>();
        private static int frame;

        // Puts touch i down at positions[i] (Began), or moves it there (Moved); the game reads it
        // in the next frame.
        public static void Touch(params Vector2[] positions)
        {
            Settle(frame - 1);
            for (int i = 0; i < positions.Length; i++)
            {
                if (i < touches.Count)
                {
                    touches[i] = new Touch { position = positions[i], deltaPosition = positions[i] - touches[i].position, phase = TouchPhase.Moved };
                }
                else
                {
                    touches.Add(new Touch { position = positions[i], phase = TouchPhase.Began });
                }
            }
            frame = Time.frameCount + 1;
        }

        // Lifts every touch (Ended) in the next frame.
        public static void Lift()
        {
            Settle(frame - 1);
            for (int i = 0; i < touches.Count; i++)
            {
                touches[i] = new Touch { position = touches[i].position, phase = TouchPhase.Ended };
            }
            frame = Time.frameCount + 1;
        }

        internal static List<Touch> Touches
        {
            get
            {
                Settle(frame);
                return touches;
            }
        }

        internal static void Clear()
        {
            touches.Clear();
        }

        // After the frame that read them (for a new touch or lift, once that frame has begun),
        // lifted touches are gone and the others rest where they are.
        private static void Settle(int readFrame)
        {
            if (Time.frameCount <= readFrame)
            {
                return;
            }
            touches.RemoveAll(touch => touch.phase == TouchPhase.Ended);
            for (int i = 0; i < touches.Count; i++)
            {
                touches[i] = new Touch { position = touches[i].position, phase = TouchPhase.Stationary };
            }
        }
    }
}
