/*
 * A scene singleton that spawns reward particle storms, which start at a screen position and
 * travel toward a UI anchor transform. Each public Spawn method only picks a prefab, a target and
 * an object name, then hands off to one of two SpawnStorm overloads; the overloads differ only in
 * whether ConfigureStorm receives a plain Sprite or a ManagedSprite.ParameterWrapper. Awake has to
 * run before any spawn, because it caches the UI camera and the hardware target's button that the
 * spawn paths use. GetParticleCountForRewardSize is a standalone static helper that maps a reward
 * amount to a small particle count.
 */
using TorvaRa;
using UnityEngine;

public class ParticleStorms : Singleton<ParticleStorms>
{
    /// <summary>
    /// Particle count presets used as defaults and by callers; LargeCount is also the upper end of
    /// the input range in GetParticleCountForRewardSize.
    /// </summary>
    public const int TinyCount = 1;
    public const int SmallCount = 32;
    public const int MediumCount = 64;
    public const int LargeCount = 128;

    /// <summary>
    /// Names assigned to each instantiated storm object, so spawned storms can be told apart by
    /// type.
    /// </summary>
    private const string CoinStorm = "CoinStorm";
    private const string GemStorm = "GemStorm";
    private const string XPStorm = "XPStorm";
    private const string HardwareStorm = "HardwareStorm";
    private const string TreatStorm = "TreatStorm";
    private const string CardStorm = "CardStorm";
    private const string CandyStorm = "CandyStorm";
    private const string ChristmasCandyStorm = "ChristmasCandyStorm";
    private const string SmallGiftStorm = "SmallGiftStorm";
    private const string MediumGiftStorm = "MediumGiftStorm";
    private const string LargeGiftStorm = "LargeGiftStorm";
    private const string RibbonStorm = "RibbonStorm";
    private const string EggStorm = "EggStorm";


    [SerializeField]
    [Header("Prefabs")]
    [Tooltip("Prefab representing the coin storm.")]
    private ParticleStorm coinPrefab;
    [SerializeField]
    [Tooltip("Prefab representing the gem storm.")]
    private ParticleStorm gemPrefab;
    [SerializeField]
    [Tooltip("Prefab representing the star storm.")]
    private ParticleStorm starPrefab;
    [SerializeField]
    [Tooltip("Prefab representing the hardware storm.")]
    private ParticleStorm hardwarePrefab;
    [SerializeField]
    [Tooltip("Prefab representing the treats storm.")]
    private ParticleStorm treatsPrefab;
    [SerializeField]
    [Tooltip("Prefab representing the cards storm")]
    private ParticleStorm cardsPrefab;
    [SerializeField]
    private ParticleStorm candyPrefab;
    [SerializeField]
    private ParticleStorm christmasCandyPrefab;
    [SerializeField]
    private ParticleStorm smallGiftStormPrefab;
    [SerializeField]
    private ParticleStorm mediumGiftStormPrefab;
    [SerializeField]
    private ParticleStorm largeGiftStormPrefab;
    [SerializeField]
    private ParticleStorm ribbonPrefab;
    [SerializeField]
    private ParticleStorm easterEggPrefab;

    //Anchors
    [SerializeField]
    [Header("Transforms")]
    [Tooltip("Transform anchor marking the target for coins")]
    private Transform coinTarget;
    [SerializeField]
    [Tooltip("Transform anchor markng the target for gems")]
    private Transform gemTarget;
    [SerializeField]
    [Tooltip("Transform anchor markng the target for stars")]
    private Transform starTarget;
    [SerializeField]
    [Tooltip("Transform anchor markng the target for hardware")]
    private Transform hardwareTarget;
    /// <summary>
    /// Taken from hardwareTarget in Awake so SpawnHardwareStorm can pulse that button without
    /// looking it up on every call.
    /// </summary>
    private KittyButton hardwareTargetButton;
    [SerializeField]
    [Tooltip("Transform anchor markng the target for treats")]
    private Transform treatsTarget;
    [SerializeField]
    [Tooltip("Transorm anchor marking the target for cards")]
    private Transform cardsTarget;
    [SerializeField]
    [Tooltip("Transorm anchor marking the target for candy")]
    private Transform candyTarget;

    /// <summary>
    /// Every spawn converts screen positions through this camera; when it is null, SpawnStorm logs
    /// an error and spawns nothing.
    /// </summary>
    private Camera uiCamera;

    #region Initialization
    protected override void Awake()
    {
        base.Awake();

        // The camera is found by the GameObject name "UICamera", so renaming that object in the
        // scene changes what this lookup finds.
        uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
        hardwareTargetButton = hardwareTarget.GetComponent<KittyButton>();
    }
    #endregion

    #region Storm Calls
    public void SpawnCoinStorm(Vector3 screenPos, int particleCount = SmallCount, Transform worldAnchor = null)
    {
        SpawnStorm(coinPrefab, coinTarget, screenPos, CoinStorm, particleCount, null, Color.white, worldAnchor);
    }

    public void SpawnGemStorm(Vector3 screenPos, int particleCount = SmallCount, Transform worldAnchor = null)
    {
        SpawnStorm(gemPrefab, gemTarget, screenPos, GemStorm, particleCount, null, Color.white, worldAnchor);
    }

    public void SpawnXPStorm(Vector3 screenPos, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(starPrefab, starTarget, screenPos, XPStorm, particleCount, null, Color.white, worldAnchor);
    }

    public void SpawnHardwareStorm(Vector3 screenPos, int particleCount, MaterialItem hardware, Transform worldAnchor = null)
    {
        // The hardware button pulses (argument 2) before the storm is created, so it reacts as the
        // particles start heading toward it.
        hardwareTargetButton.TimedPulse(2);

        // The item's sprite comes through GetParameterWrapper with SpriteManager.TransparentSprite
        // as its argument; because that result is a wrapper, the wrapper overload of SpawnStorm is
        // chosen.
        SpawnStorm(hardwarePrefab, hardwareTarget, screenPos, HardwareStorm, particleCount, hardware.GetParameterWrapper(SpriteManager.TransparentSprite), Color.white, worldAnchor);
    }

    public void SpawnTreatsStorm(Vector3 screenPos, int particleCount, TreatItem treat, Transform worldAnchor = null)
    {
        SpawnStorm(treatsPrefab, treatsTarget, screenPos, TreatStorm, particleCount, treat.GetParameterWrapper(SpriteManager.TransparentSprite), Color.white, worldAnchor);
    }

    public void SpawnCardStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        // Only the card storm falls back to a serialized anchor when no target is given; the other
        // target-taking methods pass the caller's target through unchanged.
        if (target == null)
        {
            target = cardsTarget;
        }

        SpawnStorm(cardsPrefab, target, screenPos, CardStorm, particleCount, null, Color.white, worldAnchor);
    }

    public void SpawnCandyStorm(Vector3 screenPos, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(candyPrefab, candyTarget, screenPos, CandyStorm, particleCount, null, Color.white, worldAnchor);
    }

    /// <summary>
    /// Unlike the overload above, which always aims at candyTarget, this one aims at the caller's
    /// target and defaults to SmallCount particles.
    /// </summary>
    public void SpawnCandyStorm(Vector3 screenPos, Transform target, int particleCount = SmallCount, Transform worldAnchor = null)
    {
        SpawnStorm(candyPrefab, target, screenPos, CandyStorm, particleCount, null, Color.white, worldAnchor);
    }

    public void SpawnChristmasCandyStorm(Vector3 screenPos, Transform target, int particleCount = SmallCount, Transform worldAnchor = null)
    {
        SpawnStorm(christmasCandyPrefab, target, screenPos, ChristmasCandyStorm, particleCount, null, Color.white, worldAnchor);
    }

    public void SpawnSmallGiftStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(smallGiftStormPrefab, target, screenPos, SmallGiftStorm, particleCount, null, Color.white, worldAnchor);
    }

    public void SpawnMediumGiftStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(mediumGiftStormPrefab, target, screenPos, MediumGiftStorm, particleCount, null, Color.white, worldAnchor);
    }

    public void SpawnLargeGiftStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(largeGiftStormPrefab, target, screenPos, LargeGiftStorm, particleCount, null, Color.white, worldAnchor);
    }

    public void SpawnRibbonStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(ribbonPrefab, target, screenPos, RibbonStorm, particleCount, null, Color.white, worldAnchor);
    }

    public void SpawnEasterEggStorm(Vector3 screenPos, Transform target, int particleCount = SmallCount, Transform worldAnchor = null)
    {
        SpawnStorm(easterEggPrefab, target, screenPos, EggStorm, particleCount, null, Color.white, worldAnchor);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Instantiates the prefab as a child of this object, places it in world space in front of the
    /// UI camera, and initialises its flight toward the target's current world position.
    /// </summary>
    private void SpawnStorm(ParticleStorm stormPrefab, Transform target, Vector3 spawnPos, string name, int particleCount, Sprite sprite, Color deathTint, Transform worldAnchor)
    {
        if (uiCamera == null)
        {
            Debug.LogError("Unable to trigger storm, no UICamera was found.");
        }
        else
        {
            ParticleStorm particleStorm = Instantiate(stormPrefab, transform);
            particleStorm.name = name;
            // Any z the caller passed is overwritten, because ScreenToWorldPoint reads z as the
            // distance from the camera. The midpoint keeps particles inside the clip range: near
            // 0.3 and far 1000 give z = 500.15.
            spawnPos.z = Mathf.Lerp(uiCamera.nearClipPlane, uiCamera.farClipPlane, 0.5f);
            // The target's position is read once at spawn time, so a target that moves afterwards
            // does not change the end point passed to Init.
            particleStorm.Init(uiCamera.ScreenToWorldPoint(spawnPos), target.position, particleCount, worldAnchor);
            particleStorm.ConfigureStorm(sprite, deathTint);
            // Storms without a world anchor go on the "UIParticle" layer, and anchored ones go on
            // "UI"; these layer names have to exist in the project settings.
            particleStorm.gameObject.SetLayer((worldAnchor == null) ? LayerMask.NameToLayer("UIParticle") : LayerMask.NameToLayer("UI"));
        }
    }

    /// <summary>
    /// Same steps as the Sprite overload; only the ConfigureStorm argument type differs.
    /// </summary>
    private void SpawnStorm(ParticleStorm stormPrefab, Transform target, Vector3 spawnPos, string name, int particleCount, ManagedSprite.ParameterWrapper spriteParameterWrapper, Color deathTint, Transform worldAnchor)
    {
        if (uiCamera == null)
        {
            Debug.LogError("Unable to trigger storm, no UICamera was found.");
        }
        else
        {
            ParticleStorm particleStorm = Instantiate(stormPrefab, transform);
            particleStorm.name = name;
            spawnPos.z = Mathf.Lerp(uiCamera.nearClipPlane, uiCamera.farClipPlane, 0.5f);
            particleStorm.Init(uiCamera.ScreenToWorldPoint(spawnPos), target.position, particleCount, worldAnchor);
            particleStorm.ConfigureStorm(spriteParameterWrapper, deathTint);
            particleStorm.gameObject.SetLayer((worldAnchor == null) ? LayerMask.NameToLayer("UIParticle") : LayerMask.NameToLayer("UI"));
        }
    }

    /// <summary>
    /// Returns the count to use for the main panel a given reward count should use.
    /// </summary>
    /// <param name="rewardCount">The number of rewards being handed out.</param>
    /// <returns>The count the storm should spawn for the given size.</returns>
    public static int GetParticleCountForRewardSize(int rewardCount)
    {
        // InverseLerp clamps rewardCount into 0..LargeCount and scales it to 0..1, Lerp maps that
        // onto 3..8, and CeilToInt rounds up. For example, 0 gives 3, 64 gives 5.5 and then 6, 128
        // or more gives 8, and negative counts give 3.
        float t = Mathf.InverseLerp(0, LargeCount, rewardCount);
        float c = Mathf.Lerp(3f, 8f, t);
        return Mathf.CeilToInt(c);
    }
    #endregion
}
