/*
 * A KittyButton whose activeImage shows the active or inactive slot icon. The icon is refreshed
 * every time IsActive is set.
 */
using UnityEngine;

public class CatSlotButton : KittyButton {
    [SerializeField]
    private ManagedImage activeImage;

    private bool isActive = false;
    public bool IsActive {
        get { return isActive; }
        set { isActive = value; UpdateActiveSprite(); }
    }

    protected override void Awake() {
        base.Awake();
        // Applies the icon once at startup so it matches the default inactive state.
        UpdateActiveSprite();
    }
    
    private void UpdateActiveSprite() {
        activeImage.SetSprite(GetActiveSpriteResourcePath(isActive));
    }

    /// <summary>
    /// Returns a resource path that ManagedImage.SetSprite loads.
    /// </summary>
    private string GetActiveSpriteResourcePath(bool active = true) {
        if (active) {
            return "AdditionalCats/Icon_Active";
        }
        else {
            return "AdditionalCats/Icon_InActive";
        }
    }
}
