using UnityEngine;

/// <summary>
/// Asset describing a repeating scale pulse: shape, period and strength.
/// </summary>
[CreateAssetMenu(menuName = "KittyKeeper/Pulse Profile")]
public class PulseProfile : ScriptableObject
{
	/// The curve along which the pulse is to travel.
	[SerializeField] private AnimationCurve pulseCurve;
	/// The length of time between pulses.
	[SerializeField] private float pulsePeriod;
	/// The amount of scaling for a give pulse.
	[SerializeField] private float pulseScale;

	/// <summary>
	/// Values are exposed read-only; edit them on the asset.
	/// </summary>
	public AnimationCurve PulseCurve
	{
		get { return pulseCurve; }
	}
	public float PulsePeriod
	{
		get { return pulsePeriod; }
	}
	public float PulseScale
	{
		get { return pulseScale; }
	}
}
