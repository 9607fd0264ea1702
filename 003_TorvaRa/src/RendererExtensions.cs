using UnityEngine;

/// <summary>
/// Collection of visibility related helper Extension methods
/// </summary>
public static class RendererExtensions
{
    /// <summary>
    /// Returns 0 to 4: how many world corners land on screen.
    /// </summary>
    private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        // Contains checks only x and y and excludes the right and top edges, so depth is ignored
        // and a corner at exactly Screen.width misses.
        Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height); // Screen space bounds (assumes camera renders across the entire screen)
        Vector3[] objectCorners = new Vector3[4];
        rectTransform.GetWorldCorners(objectCorners);

        int visibleCorners = 0;
        Vector3 tempScreenSpaceCorner; // Cached
        for (var i = 0; i < objectCorners.Length; i++) // For each corner in rectTransform
        {
            tempScreenSpaceCorner = camera.WorldToScreenPoint(objectCorners[i]); // Transform world space position of corner to screen space
            if (screenBounds.Contains(tempScreenSpaceCorner)) // If the corner is inside the screen
            {
                visibleCorners++;
            }
        }
        return visibleCorners;
    }

    /// <summary>
    /// Is this RectTransform fully visible from the specified camera? (works even if party out of the screen)
    /// </summary>
    public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        // A rect larger than the screen is never fully visible.
        return CountCornersVisibleFrom(rectTransform, camera) == 4; // True if all 4 corners are visible
    }

    /// <summary>
    /// Is this RectTransform at least partially visible from the specified camera? (works even if party out of the screen)
    /// </summary>
    public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        // A rect covering the whole screen with every corner outside reads as not visible.
        return CountCornersVisibleFrom(rectTransform, camera) > 0; // True if any corners are visible
    }
}
