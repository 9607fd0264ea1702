// Stand-in for TouchKit (TouchKit by prime31): keeps the recognizers, which never fire headless, written from the game's calls.
using System.Collections.Generic;

public static class TouchKit
{
    private static readonly List<TKAbstractGestureRecognizer> gestureRecognizers = new List<TKAbstractGestureRecognizer>();

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        if (recognizer != null && !gestureRecognizers.Contains(recognizer))
        {
            gestureRecognizers.Add(recognizer);
        }
    }

    public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        gestureRecognizers.Remove(recognizer);
    }
}
