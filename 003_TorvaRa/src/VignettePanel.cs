/*
 * A panel with default behaviour, except that back presses are ignored.
 */
using UnityEngine;

public class VignettePanel : Panel
{
    public VignettePanel()
    {
    }

    public override void OnBackPressed()
    {
        // Ignore
    }
}
