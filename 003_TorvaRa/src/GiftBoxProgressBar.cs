using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dashboard component that manages the gift box progress bar for the Christmas event
/// </summary>
public class GiftBoxProgressBar : MonoBehaviour
{
	/// <summary>
	/// Gift types
	/// </summary>
	public enum Gift
	{
		/// <summary>
		/// Declaration order is load-bearing: the int value indexes dividers and rewards, and
		/// incrementing past Large lands on None.
		/// </summary>
		Small,
		Medium,
		Large,
		/// <summary>
		/// None means every present has been claimed; Configure and UpdateGiftType hide the bar
		/// when it is reached.
		/// </summary>
		None
	};

	[SerializeField]
	[Header("Present sprite")]
	private ManagedImage present;

	[SerializeField]
	[Header("Dividers")]
	private Transform[] dividers;

	[Header("Gift progress")]
	[SerializeField]
	private Slider progressSlider;

	[SerializeField]
	private TextMeshProUGUI progress;

	[SerializeField]
	[Header("Gift rewards")]
	private GiftBoxReward[] rewards;

	private GiftBoxData giftBoxProgress;

	private const string prefsKey = "GiftBoxProgressBar_Progress";

	public GiftBoxProgressCompletionDelegate giftBoxProgressCompletionDelegate;

	private bool hasUpgraded;

	public Vector3 ParticlePos { get; set; }

	/// <summary>
	/// Gets the bars to unlock based on present type
	/// </summary>
	public int BarsToUnlock
	{
		get
		{
			// Small 3, Medium 4, Large 7 bars; None returns 0, which IncrementProgress checks
			// before dividing by it.
			switch (giftBoxProgress.gift) 
			{
				case Gift.Small:
					return 3;
				case Gift.Medium:
					return 4;
				case Gift.Large:
					return 7;
				default:
					return 0;
			}
		}
	}

	/// <summary>
	/// Shows the divider subsection, hide the others
	/// </summary>
	private void UpdateDividers()
	{
		foreach (Transform divider in dividers)
		{
			divider.gameObject.SetActive(false);
		}

		// Needs one divider per real gift, so dividers must hold at least three entries in Small,
		// Medium, Large order.
		dividers[(int)giftBoxProgress.gift].gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Gets the present sprite management path for present, based on type
	/// </summary>
	/// <returns>Present sprite management path</returns>
	private string GetPresentSpriteResourcePath()
	{
		switch (giftBoxProgress.gift) {
			case Gift.Small:
			// None falls through to the small sprite, though Configure hides the bar before it is
			// shown.
			default:
				return "GiftBoxProgression/Present_XmasS";
			case Gift.Medium:
				return "GiftBoxProgression/Present_XmasM";
			case Gift.Large:
				return "GiftBoxProgression/Present_XmasL";
		}
	}

	/// <summary>
	/// Spawns particle storm, based on gift type
	/// </summary>
	/// <param name="screenPos"></param>
	/// <param name="particleCount"></param>
	private void SpawnParticleStorm(Vector3 screenPos, int particleCount = ParticleStorms.SmallCount)
	{
		switch (giftBoxProgress.gift) 
		{
			case Gift.Small:
				Singleton<ParticleStorms>.Instance.SpawnSmallGiftStorm(screenPos, transform, particleCount);
				break;
			case Gift.Medium:
				Singleton<ParticleStorms>.Instance.SpawnMediumGiftStorm(screenPos, transform, particleCount);
				break;
			case Gift.Large:
				Singleton<ParticleStorms>.Instance.SpawnLargeGiftStorm(screenPos, transform, particleCount);
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Animates the progress bar
	/// </summary>
	/// <param name="start">Start of the animation</param>
	/// <param name="end">End of the animation</param>
	private IEnumerator AnimateExperience(float start, float end)
	{	
		// Advances by one unit per second of real time, so a full bar from 0 to 1 takes about a
		// second even while the game is paused.
		for (float val = start; val <= end; val += Time.unscaledDeltaTime) 
		{
			progressSlider.value = val;
			yield return null;
		}

		// The loop usually overshoots or stops short of end, so the exact value is set afterwards.
		progressSlider.value = end;
		yield return null;
	}

	/// <summary>
	/// Loads the gift box progression, or sets it to starting values
	/// </summary>
	public void LoadGiftBoxProgress()
	{
		if (!MKPlayerPrefs.HasKey(prefsKey))
		{
			giftBoxProgress = new GiftBoxData
			{
				gift = Gift.Small,
				progress = 0
			};

			SaveGiftBoxProgress();
			return;
		}

		giftBoxProgress = JsonHelper.FromMKNetJson<GiftBoxData>(prefsKey)[0];
		// Saving right after loading rewrites the stored entry in the current format.
		SaveGiftBoxProgress();
	}
	
	/// <summary>
	/// Saves the gift box progression
	/// </summary>
	public void SaveGiftBoxProgress()
	{
		JsonHelper.SaveMKNetJson<GiftBoxData>(prefsKey, new[] { giftBoxProgress });
	}

	/// <summary>
	/// Configures the UI to the current gift box progress
	/// </summary>
	public void Configure()
	{
		LoadGiftBoxProgress();

		if (giftBoxProgress.gift == Gift.None) 
		{
			gameObject.SetActive(false);
			return;
		}
		
		UpdateUI();
		UpdateProgress();
	}

	/// <summary>
	/// Updates the sprites for the UI
	/// </summary>
	private void UpdateUI()
	{
		UpdateDividers();
		present.SetSprite(GetPresentSpriteResourcePath(), SpriteManager.TransparentSprite);
	}

	/// <summary>
	/// Updates the progress bar slider and text
	/// </summary>
	private void UpdateProgress()
	{
		// Example: 2 of 4 medium bars gives a target of 0.5.
		StartCoroutine(AnimateExperience(progressSlider.value, giftBoxProgress.progress / (float)BarsToUnlock));
		progress.text = string.Format("{0} / {1}", giftBoxProgress.progress, BarsToUnlock);
		CheckItemsBoughtCount();
	}
	
	/// <summary>
	/// Shows the rewards of the previous gift if the gift has just been upgraded
	/// </summary>
	private void CheckItemsBoughtCount()
	{
		if (hasUpgraded) 
		{
			hasUpgraded = false;
			// The gift has already been advanced, so minus one picks the reward of the present
			// just finished; Small never reaches here because hasUpgraded only follows an
			// increment.
			ShowRewards(rewards[((int)giftBoxProgress.gift) - 1]);
		}
	}

	/// <summary>
	/// Increments the progress, accounting for gift box board size
	/// </summary>
	/// <param name="delay">Animation delay for UX</param>
	public IEnumerator IncrementProgress(float delay)
	{
		// Once every present is claimed there is nothing to fill, and BarsToUnlock of zero would
		// divide by zero.
		if (giftBoxProgress.gift == Gift.None || BarsToUnlock == 0) 
		{
			yield break;
		}

		SpawnParticleStorm(ParticlePos);
		yield return new WaitForSecondsRealtime(delay);

		giftBoxProgress.progress++;
		// Waits for the fill animation so the count and the upgrade check follow the visible bar.
		yield return StartCoroutine(AnimateExperience(progressSlider.value, giftBoxProgress.progress / (float)BarsToUnlock));
		progress.text = string.Format("{0} / {1}", giftBoxProgress.progress, BarsToUnlock);
		yield return new WaitForSecondsRealtime(delay * 0.5f);

		if (giftBoxProgress.progress >= BarsToUnlock) 
		{
			// Advancing past Large yields None, which hides the bar after its rewards are shown.
			giftBoxProgress.gift++;
			giftBoxProgress.progress = 0;
			hasUpgraded = true;

		}
		
		// Saves before showing rewards, so a new gift tier is stored even if the panel never
		// appears.
		SaveGiftBoxProgress();
		CheckItemsBoughtCount();
	}
	
	/// <summary>
	/// Shows the rewards of the previous gift
	/// </summary>
	private void GetRewards()
	{
		ShowRewards(rewards[((int)giftBoxProgress.gift) - 1]);
	}
	
	/// <summary>
	/// Spawns a GiftBoxRewardsPanel and fills in the prefab variables
	/// </summary>
	/// <param name="reward">Rewards</param>
	private void ShowRewards(GiftBoxReward reward)
	{
		List<BaseReward> rewards = new List<BaseReward>();

		if (reward.HasCandy) 
		{
			rewards.Add(new CandyReward(new PlayerReward(PlayerReward.Reward.Candy, reward.CandyCane), reward.CandyCane));
		}

		if (reward.HasCoins) 
		{
			rewards.Add(new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, reward.Coins)));
		}

		if (reward.HasGems) 
		{
			rewards.Add(new GemReward(new PlayerReward(PlayerReward.Reward.Gems, reward.Gems)));
		}

		if (reward.HasKitties) 
		{
			// Any entry in the kitty array grants the same single special cat; the array contents
			// are not read.
			rewards.Add(new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1), KittyManager.Instance.Snowy, Singleton<PanelManager>.Instance.ScalarParent));

			string analyticEventName = "gift_box_progress_yeti_acquired";
			Dictionary<string, object> analyticEventInfo = new Dictionary<string, object>
			{
				{ "type", "Cat" },
				{ "cat_name", "Yeti" },
				{ "source", "GiftBoxProgressBar" }
			};
			
			MKAnalytics.ReportKittyEvent(analyticEventName, analyticEventInfo);
		}

		GiftBoxRewardsPanel package = Instantiate(
			Singleton<PanelManager>.Instance.GetPanel<GiftBoxRewardsPanel>(), 
			Singleton<PanelManager>.Instance.ScalarParent);

		// Without a panel the candy store stays open and the UI is not refreshed for the new gift.
		if (package == null) 
		{
			return;
		}

		package.Configure(giftBoxProgress.gift - 1, rewards);
		Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>().Hide();
		// Refreshes the bar for the next present, or hides it once None is reached.
		UpdateGiftType();
	}
	
	/// <summary>
	/// Saves and refreshes the UI for the current present type
	/// </summary>
	private void UpdateGiftType()
	{
		SaveGiftBoxProgress();

		if (giftBoxProgress.gift == Gift.None) 
		{
			gameObject.SetActive(false);
			return;
		}
		
		UpdateUI();
		UpdateProgress();
	}

	/// <summary>
	/// Gift box progress completion delegate
	/// </summary>
	public delegate void GiftBoxProgressCompletionDelegate();
}
