using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A managed sprite container for UnityEngine.UI.Image
/// Also contains standard methods from ManagedSprite.
/// </summary>
[System.Serializable]
public class ManagedImage : Image {
    #region Variables
    [SerializeField]
    [Header("Management Options")]
    private ManagedSprite managedSprite = null;
    #endregion
    #region Properties

#pragma warning disable RECS0165
    /// <summary>
    /// Hides Image.sprite so outside code cannot assign the picture directly; changes go through
    /// the SetSprite overloads and the managed sprite, which keeps its fallback and origin in step.
    /// </summary>
    public new Sprite sprite {
        get { return base.sprite; }
        private set { base.sprite = value; }
    }

    /// <summary>
    /// Lazily creates the managed sprite and binds both delegates, so every SetSprite call works
    /// even if Awake has not run yet.
    /// </summary>
    private ManagedSprite ManagedSpriteProperty {
        get {
            if (managedSprite == null) {
                managedSprite = new ManagedSprite();
                managedSprite.SetOnClearSpriteDelegate(ClearComponentSprite);
                managedSprite.SetOnSpriteSetDelegate(SetComponentSprite);
            }

            // Ensure that the RESPRITEABLE component has been enabled.
            // OnAwake() was previouslyz called but the object was disabled at that time
            // Thus, the Awake call cant be relied upon.
            if (!isActiveAndEnabled || !gameObject.activeInHierarchy) {
                // Rebinds any missing delegate while the object is inactive, since Awake may have
                // run before the object became active.
                CheckDelegatesOnAwake();
            }

            return managedSprite;
        }
    }

    /// <summary>
    /// Returns the fallback sprite as set in the ManagedSprite.
    /// </summary>
    public Sprite FallbackSprite {
        // Reads the field, not ManagedSpriteProperty, so this throws if used before Awake or after
        // OnDestroy has set it to null.
        get { return managedSprite.FallBackSprite; }
        set { managedSprite.FallBackSprite = value; }
    }
    #endregion
    #region Public Methods
    /// <summary>
    /// Set the sprite from a pre-selected source.
    /// </summary>
    /// <param name="sprite">The sprite to set.</param>
    /// <param name="loadOrigin">Where was the sprite set from to ensure correct restoring.</param>
    /// <returns>True for a successfully set sprite.</returns>
    public bool SetSprite(Sprite sprite, ManagedSprite.LoadOrigins loadOrigin = ManagedSprite.LoadOrigins.Preloaded,
        Sprite fallbackSprite = null) {
        return ManagedSpriteProperty.SetSprite(sprite, loadOrigin, fallbackSprite);
    }

    /// <summary>
    /// Set a new sprite from a resource path
    /// </summary>
    /// <param name="resourcePath">The resource path for which to find the sprite.</param>
    /// <returns>True if set, false if invalid or not found.</returns>
    public bool SetSprite(string resourcePath, Sprite fallbackSprite = null) {
        return ManagedSpriteProperty.SetSprite(resourcePath, fallbackSprite);
    }

    /// <summary>
    /// Set a new side from a path to a downloadable, application data path Sprite.
    /// </summary>
    /// <param name="applicationDataPath">The full application data path to the image.</param>
    /// <param name="size">The size of which to get the sprite.</param>
    /// <param name="fallbackSprite">The sprite to fallback to on restore.</param>
    /// <returns>True if sprite created successfully.</returns>
    public bool SetSprite(string applicationDataPath, int size, SpriteManager.OnSpriteCreate onSpriteCreate,
        SpriteManager.OnSpriteCreateFailed onSpriteCreateFailed = null, Sprite fallbackSprite = null) {
        return ManagedSpriteProperty.SetSprite(applicationDataPath, size, onSpriteCreate, onSpriteCreateFailed,
            fallbackSprite);
    }

    /// <summary>
    /// Set a new sprite  from a managed sprite pool Sprite.
    /// </summary>
    /// <param name="managedSpriteWrapper">The parameter wrapper which determines where and how the sprite is to be set from</param>
    /// <returns>True if sprite created or selected successfully.</returns>
    public bool SetSprite(ManagedSprite.ParameterWrapper managedSpriteWrapper) {
        return ManagedSpriteProperty.SetSprite(managedSpriteWrapper);
    }

    /// <summary>
    /// Set the component sprite to the Unity defined transparent sprite.
    /// </summary>
    /// <returns>True is set, false if could not be set.</returns>
    public bool SetSpriteAsTransparent() {
        return ManagedSpriteProperty.SetSpriteAsTransparent();
    }
    #endregion
    #region Overrides
    /// <summary>
    /// Initialise the managed sprite with the default, possibly pre-set, sprite.
    /// </summary>
    protected override void Awake() {
        // Base Awake must run first so the Image is initialised before its current sprite is read
        // as the starting picture.
        base.Awake();
        ConfigureWithPreloadedSprite();
        // Call these here so that a recompile will retain the ManagedSprite delegates.
        CheckDelegatesOnAwake();
    }

    /// <summary>
    /// Set the sprite as a managed sprite with the preset source of "Preloaded".
    /// The preset source will be created from either a preloaded image or transparent sprite.
    /// </summary>
    private bool ConfigureWithPreloadedSprite() {
        // The null check on the field must come first: the property call then creates the
        // instance, so this only configures once, on first creation.
        if (managedSprite == null && ManagedSpriteProperty != null) {
            // Captures the sprite set on the Image before anything replaces it; it becomes the
            // preloaded picture, with the transparent sprite as its fallback.
            Sprite fallbackSprite = ManagedSprite.GetSafeFallback(sprite);

            if (Utils.DebugSelectionManager.ShowMyDebug(Utils.DebuggerId.Zalnenex)) {
                Debug.LogFormat("Initialise Managed Image Managed Sprite with preset sprite or transparent image. Sprite: {0}", sprite != null ? sprite.name: "null");
            }

            ManagedSpriteProperty.SetSprite(fallbackSprite, ManagedSprite.LoadOrigins.Preloaded,
                SpriteManager.TransparentSprite);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Otherwise the functions wont be overriden after a script recompile, therefore check.
    /// </summary>
    /// <returns>True if any delegate had to be set again.</returns>
    private bool CheckDelegatesOnAwake() {
        bool changes = false;
        if (managedSprite != null) {
            if (!managedSprite.HasOnClearSpriteDelegate) {
                managedSprite.SetOnClearSpriteDelegate(ClearComponentSprite);
                changes = true;
            }
            if (!managedSprite.HasOnSpriteSetDelegate) {
                managedSprite.SetOnSpriteSetDelegate(SetComponentSprite);
                changes = true;
            }
        }
        return changes;
    }

    /// <summary>
    /// Clean up the managed sprite connection.
    /// </summary>
    protected override void OnDestroy() {
        // Cleans up through the field rather than the property so destruction never creates a new
        // managed sprite.
        ManagedSprite.CleanUp(managedSprite);
        // Cleared so later property access builds a fresh instance instead of reusing the cleaned
        // one.
        managedSprite = null;
        base.OnDestroy();
    }

    /// <summary>
    /// Implementation of the ManagedSprite.OnSpriteSet delegate.
    /// </summary>
    private bool SetComponentSprite(Sprite sprite) {
        this.sprite = sprite;
        return true;
    }

    /// <summary>
    /// Event fired onto object when it is about to be cleaned up - Gives opportunity to unsubscribe from other event.
    /// </summary>
    private ManagedSprite.OnClearSprite onClearSprite = null;

    /// <summary>
    /// Implementation of the ManagedSprite.OnClearSprite delegate
    /// </summary>
    private bool ClearComponentSprite(bool onCleanUp = false) {
        // The listener is told once and then dropped, so a second clear will not call it again.
        if (onClearSprite != null) {
            // Call the event
            onClearSprite(onCleanUp);
            // Remove the event and its delegate
            onClearSprite = null;
        }

        // On clean-up the field is used because the property could recreate the managed sprite
        // during destruction.
        if (onCleanUp) {
            // Clear the sprite in the managed sprite.
            if (!ManagedSprite.Compare(managedSprite, sprite)) {
                return false;
            }
        } else {
            // Clear the sprite in the managed sprite.
            if (!ManagedSprite.Compare(ManagedSpriteProperty, sprite)) {
                return false;
            }
            // Outside clean-up, the Image is blanked only after the managed sprite matches the
            // displayed one.
            return SetComponentSprite(null);
        }

        return true;
    }

    /// <summary>
    /// Only one listener is kept; setting another replaces the previous one.
    /// </summary>
    public void SetOnClearSpriteDelegate(ManagedSprite.OnClearSprite onClearSprite) {
        this.onClearSprite = onClearSprite;
    }
    #endregion

}
