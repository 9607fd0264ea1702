/*
 * Restarts a set of particle systems whenever a named integer Observable changes. It can be
 * limited to increases only.
 */
using UnityEngine;
using TMPro;

public class ObserverParticle : MonoBehaviour
{
    [Tooltip("Target value, such as PlayerCurrency.Coins")]
    [SerializeField]
    private string target;

    [Tooltip("If true, particles will only trigger on increases of target value.")]
    [SerializeField]
    private bool increaseOnly;

    [Tooltip("Particles to trigger.")]
    [SerializeField]
    private ParticleSystem[] particles;

    private int prevValue;
    private Observable<int> observable;

    private void Start()
    {
        // Finds the observable by the name in target and seeds prevValue, so the first change is
        // compared against the real starting value.
        observable = Observable<int>.Find(target);
        observable.AddObserver(OnValueChanged);
        prevValue = observable.Value;
    }

    private void OnDestroy()
    {
        if (observable != null)
        {
            observable.RemoveObserver(OnValueChanged);
        }
    }

    private void OnValueChanged()
    {
        if (observable == null)
        {
            return;
        }

        var isIncrease = observable.Value > prevValue;

        // prevValue is updated before the increase-only check, so a drop still becomes the new
        // baseline.
        prevValue = observable.Value;

        if (increaseOnly && !isIncrease)
        {
            return;
        }

        for (int i = 0; i < particles.Length; ++i)
        {
            // Stop before Play restarts a system from the beginning even while it is still
            // playing.
            particles[i].Stop();
            particles[i].Play();
        }
    }
}
