// Stand-in for TouchKit (TouchKit by prime31): keeps the recognizers and feeds them the touches on the screen each frame, written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

public static class TouchKit
{
    private static readonly List<TKAbstractGestureRecognizer> gestureRecognizers = new List<TKAbstractGestureRecognizer>();
    private static Runner runner;

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        if (recognizer != null && !gestureRecognizers.Contains(recognizer))
        {
            gestureRecognizers.Add(recognizer);
        }
        if (runner == null)
        {
            GameObject go = new GameObject("TouchKit");
            Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
    }

    public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        gestureRecognizers.Remove(recognizer);
    }

    // TouchKit's own object: it reads the touches every frame and forgets the recognizers when the
    // player is reset.
    private class Runner : MonoBehaviour
    {
        private void Update()
        {
            List<Touch> touches = new List<Touch>();
            for (int i = 0; i < Input.touchCount; i++)
            {
                touches.Add(Input.GetTouch(i));
            }
            foreach (TKAbstractGestureRecognizer recognizer in gestureRecognizers.ToArray())
            {
                recognizer.recognizeTouches(touches);
            }
        }

        private void OnDestroy()
        {
            gestureRecognizers.Clear();
        }
    }
}
