// Stand-in for TKSwipeRecognizer (TouchKit by prime31), written from the game's calls.
using System;
using UnityEngine;

public class TKSwipeRecognizer : TKAbstractGestureRecognizer
{
    private Action<TKSwipeRecognizer> recognizedHandlers;

    public event Action<TKSwipeRecognizer> gestureRecognizedEvent
    {
        add { recognizedHandlers += value; }
        remove { recognizedHandlers -= value; }
    }

    public Vector2 startPoint { get; private set; }

    public Vector2 endPoint { get; private set; }
}
