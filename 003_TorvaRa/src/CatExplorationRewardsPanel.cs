/*
 * Lists exploration rewards, one cell for each non-empty group, and shows a detail popup when a
 * cell reports a position. Claiming applies every reward with particles and hides the panel. In
 * the first-time flow the close button can be locked, and back presses then do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CatExplorationRewardsPanel : Panel {

    #region Private Properties

    [Header("UI")]
    [SerializeField]
    KittyButton closeButton;
    [SerializeField]
	private ExploreRewardCell exploreRewardPrefab;
    [SerializeField]
	private Transform scrollContent;
    [SerializeField]
    private Transform detailsParent;
    [SerializeField]
    private ExploreRewardsDetailPanel detailsPanelPrefab;

    #endregion

    #region Private Variables
    List<List<BaseReward>> rewards;
	private ExploreRewardsDetailPanel details;
	#endregion

	#region Public Methods
	public void ShowWithRewards(List<List<BaseReward>> rewards)
	{
		this.rewards = rewards;
		Show();
	}
	#endregion

	#region Private Methods
	protected override void OnShow()
	{
		base.OnShow();
		FillItems();
	}

	protected override void OnHide()
	{
		ClearItems();
		base.OnHide();
	}

	private void ClearItems()
	{
		//Destroy all children in the transform
		foreach (Transform child in scrollContent)
		{
			if (child != null && child.gameObject != null)
			{
				Destroy(child.gameObject);
			}
		}
	}

	private void FillItems()
	{
		// Clears first so that showing the panel again does not duplicate cells.
		ClearItems();

		if (rewards == null)
			return;

		//For each reward group, we will instantiate a cell for that group

		foreach (List<BaseReward> rewardGroup in rewards)
		{
			if (rewardGroup != null && rewardGroup.Count > 0)
			{
				// The whole group is shown under the type of its first reward.
				CreateRewardCell(rewardGroup, rewardGroup[0].GetRewardType());
			}
		}
    }

	ExploreRewardCell CreateRewardCell(List<BaseReward> rewards, PlayerReward.Reward category)
	{
		var cell = Instantiate<ExploreRewardCell>(exploreRewardPrefab, scrollContent);
	    
	    if (cell == null)
		    return null;
	    
		cell.ConfigureWithRewards(rewards, category, true, position =>
		{
			// Only one detail popup is ever created; while details is set, later callbacks do
			// nothing.
			if (details == null)
			{
				details = Instantiate<ExploreRewardsDetailPanel>(detailsPanelPrefab, detailsParent);

				if (details != null)
				{
					// Placed 4 units right of and 4 below the reported position.
					details.transform.position = position + new Vector3(4, -4);
					details.ConfigureWithRewards(rewards);
				}
			}
		});
	    
		return cell;
	}
    public override void OnBackPressed()
    {
        // Back follows the close button, so locking it with ConfigurePanelForFTU also blocks back.
        if (closeButton != null && closeButton.Interactable)
        {
            Hide();
        }
    }
    public void OnClaimRewards()
    {
        if (rewards != null)
        {
            foreach (var rewardList in rewards)
            {
                foreach (var reward in rewardList)
                {
                    reward.ApplyWithParticles(transform.position);
                }
            }
        }

        Hide();
    }

    public void ConfigurePanelForFTU(bool canClosePanel = false)
    {
        closeButton.Interactable = canClosePanel;
    }

    public void ReturnPanelToNormal()
    {
        closeButton.Interactable = true;
    }
    #endregion
}
