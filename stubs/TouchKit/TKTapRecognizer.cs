// Stand-in for TKTapRecognizer (TouchKit by prime31), written from the game's calls.
using System;

public class TKTapRecognizer : TKAbstractGestureRecognizer
{
    private Action<TKTapRecognizer> recognizedHandlers;

    public event Action<TKTapRecognizer> gestureRecognizedEvent
    {
        add { recognizedHandlers += value; }
        remove { recognizedHandlers -= value; }
    }
}
