/*
 * Lists a set of rewards for a progress-bar gift and grants them on Done. Configure stores the
 * gift size, rewards and an optional callback, then shows the panel; OnShow sets the titles and
 * builds one cell per reward. OnDone applies each reward with particles, runs the callback, then
 * hides. Hiding destroys the panel's object, so each instance is single-use.
 */
using System.Collections.Generic;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class GiftBoxRewardsPanel : Panel
{
	public delegate void CompletionDelegate();
	public CompletionDelegate completionDelegate = null;
	
	[SerializeField]
	private TextMeshProUGUI titleBack = null;
	
	[SerializeField]
	private TextMeshProUGUI titleFront = null;

	[SerializeField]
	private TextMeshProUGUI description = null;

	[SerializeField]
	private ScrollRect itemScrollRect = null;

	[SerializeField]
	private Transform contentTarget = null;

	[SerializeField]
	private ExplorationCell rewardCellPrefab = null;

	private GiftBoxProgressBar.Gift gift = GiftBoxProgressBar.Gift.Medium;

	private List<ExplorationCell> cells;

	private List<BaseReward> rewards;

	private Camera uiCamera;
	
	protected override void OnShow()
	{
		base.OnShow();

		// Both title texts get the same string; a Gift value outside these three keeps the
		// existing text.
		switch (gift)
		{
			case GiftBoxProgressBar.Gift.Small:
				titleFront.text = titleBack.text = Translation.Get("Panels/GiftBoxRewardsPanel/SmallGift");
				break;

			case GiftBoxProgressBar.Gift.Medium:
				titleFront.text = titleBack.text = Translation.Get("Panels/GiftBoxRewardsPanel/MediumGift");
				break;

			case GiftBoxProgressBar.Gift.Large:
				titleFront.text = titleBack.text = Translation.Get("Panels/GiftBoxRewardsPanel/LargeGift");
				break;
		}

		description.text = Translation.Get("Panels/GiftBoxRewardsPanel/Description");

		FillItems();
		// The camera is resolved once and cached, taken from the nearest parent Canvas (inactive
		// ones included), with Camera.main as the fallback when that canvas has no world camera.
		if(uiCamera == null){
			Canvas canvas = transform.GetComponentInParent<Canvas>(true);
			uiCamera = canvas.worldCamera ?? Camera.main;
		}
	}

	protected override void OnHide()
	{
		ClearItems();
		completionDelegate = null;
		base.OnHide();
		Destroy(gameObject);
	}

	public override void OnBackPressed() { }

	public void Configure(GiftBoxProgressBar.Gift gift, List<BaseReward> rewards, CompletionDelegate completionDelegate = null)
	{
		this.gift = gift;
		this.rewards = rewards;
		this.completionDelegate = completionDelegate;
		Show();
	}
	private void ClearItems()
	{
		foreach (Transform child in contentTarget)
		{
			Destroy(child.gameObject);
		}

		cells.Clear();
	}


	private void FillItems()
	{
		if (cells == null)
		{
			cells = new List<ExplorationCell>();
		}

		ExplorationCell cell;
		foreach (BaseReward reward in rewards)
		{
			cell = Instantiate(rewardCellPrefab, contentTarget);

			if (cell == null)
			{
				continue;
			}
			cell.Configure(reward);
		}
	}

	public void OnDone()
	{
		foreach (BaseReward reward in rewards)
		{
			// Particles start at the panel's own screen position, computed through the cached UI
			// camera.
			reward.ApplyWithParticles(uiCamera.WorldToScreenPoint(transform.position));
		}

		if (completionDelegate != null)
		{
			completionDelegate();
		}

		Hide();
    }
}
