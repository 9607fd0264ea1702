/*
 * Spins a reward wheel. SpinWheel picks a target slot, either forced or drawn by
 * GetRandomWeightedReward. The SpinWheelIE coroutine then rotates the transform about Z along a
 * randomly chosen animation curve, driving the pin animator and sound clips. When it ends, it
 * passes the slot index to the stored completion delegate. The spinning flag blocks a new spin
 * while one runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TorvaRa;

public class LuckySpin : MonoBehaviour
{
	public delegate void CompletionDelegate(int position);

	[SerializeField] private List<AnimationCurve> animationCurves;

	private bool              spinning;
	private int               randomTime;
	private int               itemNumber;
	private CompletionDelegate completionDelegate;

	[SerializeField] private Animator pinAnimator;

	void Start()
	{
		spinning = false;
	}

	private bool IsSpecial(LuckySpinManager.LuckySpinReward reward)
	{
		return reward.type == LuckySpinManager.LuckySpinRewardType.Cat ||
		       reward.type == LuckySpinManager.LuckySpinRewardType.Furniture ||
		       reward.type == LuckySpinManager.LuckySpinRewardType.Gems;
	}

	private int GetRandomWeightedReward()
	{
		var specialRewards = new List<int>();
		var normalRewards  = new List<int>();

		int i = 0;
		foreach (var reward in LuckySpinManager.Instance.Rewards)
		{
			if (IsSpecial(reward))
			{
				specialRewards.Add(i);
			}
			else
			{
				normalRewards.Add(i);
			}

			i++;
		}

		// Range(0,100) yields 0–99, so with ChanceSpecial 20 the threshold is 80 and 20 of 100
		// outcomes pick a special slot; an empty group falls back to slot 0.
		if (Random.Range(0, 100) >= (100 - PlayerDataManager.Instance.LuckySpin.ChanceSpecial))
		{
			return specialRewards.Count > 0 ? specialRewards[Random.Range(0, specialRewards.Count)] : 0;
		}
		else
		{
			return normalRewards.Count > 0 ? normalRewards[Random.Range(0, normalRewards.Count)] : 0;
		}
	}

	public void SpinWheel(int forcedPosition = 0, CompletionDelegate completionDelegate = null)
	{
		// This is stored before the spinning check, so a call made mid-spin replaces the callback
		// the running spin will invoke.
		this.completionDelegate = completionDelegate;

		if (!spinning)
		{
			randomTime    = Random.Range(3, 6);
			// Only a negative forcedPosition triggers the weighted draw; the default 0 lands on
			// slot 0.
			itemNumber    = forcedPosition < 0 ? GetRandomWeightedReward() : forcedPosition;
			// Whole turns plus the slot offset: 4 turns, slot 2 and 30° per item give 1440 + 60 =
			// 1500°, spun over 0.75 × 4 = 3 seconds.
			float maxAngle = 360 * randomTime + itemNumber * LuckySpinManager.Instance.AnglePerItem;

			StartCoroutine( SpinWheelIE( 0.75f * randomTime, maxAngle));
		}
	}

	IEnumerator SpinWheelIE(float time, float maxAngle)
	{
		spinning = true;

		float timer      = 0.0f;
		float startAngle = transform.eulerAngles.z;
		// Converts the target to a delta from the current rest angle, so the final absolute angle
		// equals the original maxAngle.
		maxAngle -= startAngle;

		int   animationCurveNumber = Random.Range(0, animationCurves.Count);
		bool  slowdown       = false;
		float slowdownTime = 3.073f;
		float spinLoopTime = 0.532f;
		
		while (timer < time)
		{
			float angle =  maxAngle * animationCurves[animationCurveNumber].Evaluate(timer/time);
			
			transform.eulerAngles = new Vector3(0,0,angle + startAngle);
			
			// Unscaled time keeps the spin running at normal speed when Time.timeScale is changed.
			timer += Time.unscaledDeltaTime;
			
			if (time - timer <= slowdownTime && !slowdown)
			{
				if (MKAudioManager.CanPlayClip(LuckySpinManager.Instance.SpinSlowClip, slowdownTime))
				{
					MKAudioManager.Play(LuckySpinManager.Instance.SpinSlowClip);
				}
				
				slowdown = true;
			}

			// The pin stops within half a slot of the end and animates once the wheel has passed
			// its first half slot.
			if (maxAngle - angle < LuckySpinManager.Instance.AnglePerItem / 2)
			{
				pinAnimator.SetBool("Spinning", false);
			}
			else if (angle > LuckySpinManager.Instance.AnglePerItem / 2)
			{
				pinAnimator.SetBool("Spinning", true);
				
				if (!slowdown && MKAudioManager.CanPlayClip(LuckySpinManager.Instance.SpinLoopClip, spinLoopTime))
				{
					MKAudioManager.Play(LuckySpinManager.Instance.SpinLoopClip);
				}
			}
			
			yield return 0;
		}
		
		transform.eulerAngles = new Vector3(0,0,maxAngle + startAngle);
		spinning = false;

		// The callback fires only when a reward exists at that index, and it is cleared afterwards
		// either way.
		if (completionDelegate != null)
		{
			if (LuckySpinManager.Instance.GetReward(itemNumber) != null)
			{
				completionDelegate(itemNumber);
			}
		}

		completionDelegate = null;
	}
}
