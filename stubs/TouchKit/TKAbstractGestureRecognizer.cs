// Stand-in for TKAbstractGestureRecognizer (TouchKit by prime31), written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

public abstract class TKAbstractGestureRecognizer
{
    protected Vector2 location;

    public Vector2 touchLocation()
    {
        return location;
    }

    // Called by TouchKit every frame with the touches on the screen.
    internal virtual void recognizeTouches(List<Touch> touches)
    {
    }
}
