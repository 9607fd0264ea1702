/*
 * Fills a scroll list with reward cells in one of two modes. A flat list gets one cell per reward.
 * A categorised list gets one cell per non-empty category, typed by that category's first reward.
 * Both modes first destroy the existing cells. Category cells carry a selection callback that
 * opens a single details panel next to the selected cell.
 */
using UnityEngine;

public class ExplorationRewardsContainer : MonoBehaviour
{
    [SerializeField]
    private ExploreRewardCell exploreRewardPrefab;

    [SerializeField]
    private Transform scrollContent;
    public Transform ScrollContent { get { return scrollContent; } }

    [SerializeField]
    private Transform detailsParent;

    [SerializeField]
    private ExploreRewardsDetailPanel detailsPanelPrefab;

    /// <summary>
    /// Each inner list is one category, and FillCategorisedItems uses only its first element to
    /// choose the category type.
    /// </summary>
    private System.Collections.Generic.List<System.Collections.Generic.List<BaseReward>> categorisedRewards;

    private System.Collections.Generic.List<BaseReward> rewards;

    private ExploreRewardsDetailPanel details;

    public void ShowWithCategorisedRewards(System.Collections.Generic.List<System.Collections.Generic.List<BaseReward>> rewards)
    {
        categorisedRewards = rewards;
        FillCategorisedItems();
    }

    public void ShowWithRewards(System.Collections.Generic.List<BaseReward> rewards)
    {
        this.rewards = rewards;
        FillItems();
    }

    public void ClearRewards()
    {
        ClearItems();
    }

    private void ClearItems()
    {
        // Destroy is deferred to the end of the frame, so childCount does not shrink during this
        // loop and every child is visited.
        for (int i = 0; i < scrollContent.childCount; i++)
        {
            Transform child = scrollContent.GetChild(i);
            if (child != null)
            {
                Object.Destroy(child.gameObject);
            }
        }
    }

    private void FillCategorisedItems()
    {
        ClearItems();

        if (categorisedRewards == null)
        {
            return;
        }

        foreach (System.Collections.Generic.List<BaseReward> categoryList in categorisedRewards)
        {
            // Null or empty categories produce no cell.
            if (categoryList != null && categoryList.Count > 0)
            {
                CreateRewardCell(categoryList, categoryList[0].GetRewardType());
            }
        }
    }

    private void FillItems()
    {
        ClearItems();

        if (rewards == null)
        {
            return;
        }

        foreach (BaseReward rewardItem in rewards)
        {
            if (rewardItem != null)
            {
                CreateRewardCell(rewardItem);
            }
        }
    }

    private void OnCellSelection(Vector3 position)
    {

        // Only the first selection creates the panel; while the details field still refers to it,
        // later selections do nothing.
        if (details == null)
        {
            details = Instantiate(detailsPanelPrefab, detailsParent);
            
            if (details != null)
            {
                // Offsets the panel 4 units right and 4 down from the selected cell, so a cell at
                // (10, 20, 0) places the panel at (14, 16, 0).
                details.transform.position = position + new Vector3(4,-4);
                details.ConfigureWithRewards(rewards);
            }
        }
    }

    private ExploreRewardCell CreateRewardCell(BaseReward reward)
    {
        ExploreRewardCell exploreReward = Instantiate(exploreRewardPrefab, scrollContent);
        
        if (exploreReward == null)
        {
            return null;
        }

        exploreReward.ConfigureWithReward(reward);

        return exploreReward;
    }

    private ExploreRewardCell CreateRewardCell(System.Collections.Generic.List<BaseReward> rewards, PlayerReward.Reward category)
    {
        ExploreRewardCell exploreReward = Instantiate(exploreRewardPrefab, scrollContent);

        if (exploreReward == null)
        {
            return null;
        }

        // Receives the category and the selection callback, which single-reward cells do not get.
        exploreReward.ConfigureWithRewards(rewards, category, true, OnCellSelection);

        return exploreReward;
    }
}
