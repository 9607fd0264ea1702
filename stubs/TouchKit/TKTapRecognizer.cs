// Stand-in for TKTapRecognizer (TouchKit by prime31), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

// A tap is a single touch lifted where it was put down, without moving.
public class TKTapRecognizer : TKAbstractGestureRecognizer
{
    private Action<TKTapRecognizer> recognizedHandlers;
    private bool possible;

    public event Action<TKTapRecognizer> gestureRecognizedEvent
    {
        add { recognizedHandlers += value; }
        remove { recognizedHandlers -= value; }
    }

    internal override void recognizeTouches(List<Touch> touches)
    {
        if (touches.Count != 1)
        {
            possible = false;
            return;
        }
        Touch touch = touches[0];
        possible = touch.phase == TouchPhase.Began || (possible && touch.phase != TouchPhase.Moved);
        if (possible && touch.phase == TouchPhase.Ended)
        {
            possible = false;
            location = touch.position;
            recognizedHandlers?.Invoke(this);
        }
    }
}
