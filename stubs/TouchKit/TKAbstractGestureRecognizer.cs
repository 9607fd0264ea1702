// Stand-in for TKAbstractGestureRecognizer (TouchKit by prime31), written from the game's calls.
using UnityEngine;

public abstract class TKAbstractGestureRecognizer
{
    public Vector2 touchLocation()
    {
        return Vector2.zero;
    }
}
