using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A simple graphic component that forgoes/ignores the vertex generation of its base class.
/// Useful if you want a blank raycast target.
/// </summary>
/// <seealso cref="UnityEngine.UI.Graphic" />
public class RectGraphic : Graphic
{
    /// <summary>
    /// Always return true.
    /// </summary>
    /// <param name="sp">Screen point.</param>
    /// <param name="eventCamera">Event camera.</param>
    /// <returns>true</returns>
    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        // Any point that reaches this graphic counts as a hit, so its whole rect catches clicks.
        return true;
    }

    /// <summary>
    /// Clears the vertex helper.
    /// </summary>
    /// <param name="vh">Vertex helper.</param>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // No vertices are drawn, so the graphic is invisible but still blocks raycasts.
        vh.Clear();
    }
}
