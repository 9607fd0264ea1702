/*
 * Init puts the storm at its start and resets its clock. Update then moves it a step each frame
 * until the flight time is reached. Either ConfigureStorm overload starts the particle system, if
 * one is assigned.
 */
using UnityEngine;

/// <summary>
/// One storm of reward particles flying from a start point to a target; it destroys itself when
/// the flight is over.
/// </summary>
public class ParticleStorm : MonoBehaviour
{
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private float flightDuration = 1f;

    private Vector3 startPosition;
    private Vector3 targetPosition;
    private float elapsed;

    public int ParticleCount { get; private set; }
    public Sprite Sprite { get; private set; }
    public Color DeathTint { get; private set; }

    public void Init(Vector3 start, Vector3 target, int particleCount, Transform worldAnchor = null)
    {
        startPosition = start;
        targetPosition = target;
        ParticleCount = particleCount;
        elapsed = 0f;
        transform.position = start;
    }

    public void ConfigureStorm(Sprite sprite, Color deathTint)
    {
        Sprite = sprite;
        DeathTint = deathTint;
        if (particles != null)
        {
            particles.Play();
        }
    }

    public void ConfigureStorm(ManagedSprite.ParameterWrapper spriteParameterWrapper, Color deathTint)
    {
        DeathTint = deathTint;
        if (particles != null)
        {
            particles.Play();
        }
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        // Lerp clamps its fraction to 0..1, so with flightDuration 1 the storm is a quarter of the
        // way along after 0.25 s and sits on the target from 1 s on.
        transform.position = Vector3.Lerp(startPosition, targetPosition, elapsed / flightDuration);

        // The frame that reaches the duration still moves the storm onto the target before the
        // object is destroyed.
        if (elapsed >= flightDuration)
        {
            Destroy(gameObject);
        }
    }
}
