using UnityEngine;

/// <summary>
/// A wrapper for a UnityEngine.UI.Image which allows swapping of Sprites and fallbacks.
/// Is setup to handle more than just the ManagedImage, has all of the core functionality built in.
/// </summary>
[System.Serializable]
public class ManagedImageSprite : ManagedSprite<UnityEngine.UI.Image> {

    /// <summary>
    /// Implementation of the protected abstract GetComponentSprite function.
    /// </summary>
    /// <returns>The component sprite.</returns>
    protected override Sprite GetComponentSprite() {
        // No null check here, unlike SetComponentSprite, so this expects Component to be set.
        return Component.sprite;
    }

    /// <summary>
    /// Implementation of the protected abstract SetComponentSprite function.
    /// </summary>
    /// <param name="sprite">The sprite to set</param>
    protected override bool SetComponentSprite(Sprite sprite) {
        // Returns false when no Image is attached, so the managed sprite can tell the picture was
        // not applied.
        if (Component == null) { return false; }

        Component.sprite = sprite;
        return true;
    }
}
