using UnityEngine;

/// <summary>
/// Component that fires one large storm of the configured type from the screen centre as soon as it
/// is instantiated, so placing it in a scene or prefab is enough to play the effect.
/// </summary>
public class ParticleStormPrefab : MonoBehaviour
{
    public enum StormTypes
    {
        Coin,
        Gem,
        XP
    }

    [SerializeField]
    private StormTypes stormType;

    private void Awake()
    {
        // Screen centre in pixels; integer division drops the half pixel on odd sizes, and the
        // conversion from Vector2 leaves z at zero until SpawnStorm sets a depth.
        Vector3 t = new Vector2(Screen.width / 2, Screen.height / 2);
        switch (stormType)
        {
            case StormTypes.Coin:
                Singleton<ParticleStorms>.Instance.SpawnCoinStorm(t, ParticleStorms.LargeCount);
                break;
            case StormTypes.Gem:
                Singleton<ParticleStorms>.Instance.SpawnGemStorm(t, ParticleStorms.LargeCount);
                break;
            case StormTypes.XP:
                Singleton<ParticleStorms>.Instance.SpawnXPStorm(t, ParticleStorms.LargeCount);
                break;
        }
    }
}
