/*
 * Shows a list of rewards, one cell per reward, and closes itself on a tap. ConfigureWithRewards
 * registers a TouchKit tap recognizer and builds cells under scrollContent. A recognized tap
 * destroys the whole object, and OnDestroy then removes the cells and unregisters the recognizer
 * so it stops firing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExploreRewardsDetailPanel : MonoBehaviour
{
    [SerializeField]
    private ExploreRewardCell exploreRewardsPrefab;
    [SerializeField]
    private Transform scrollContent;

    private List<BaseReward> rewards;

    private TKTapRecognizer tapRecognizer;

    public void ConfigureWithRewards(List<BaseReward> rewards)
    {
        this.rewards = rewards;
        ConfigureTapGesture();
        FillItems();
    }

    private void ConfigureTapGesture()
    {
        tapRecognizer = new TKTapRecognizer();
        tapRecognizer.gestureRecognizedEvent += TapGestureEvent;
        TouchKit.addGestureRecognizer(tapRecognizer);
    }

    private void TapGestureEvent(TKTapRecognizer obj)
    {
        Destroy(gameObject);
    }

    private void ClearItems()
    {
        foreach (Transform child in scrollContent)
        {
            if (child != null)
                Destroy(child.gameObject);
        }
    }

    private void FillItems()
    {
        // Existing children are removed first so refilling does not stack old cells on top of new
        // ones.
        ClearItems();

        foreach (BaseReward reward in rewards)
        {
            CreateRewardCell(reward);
        }
    }

    private ExploreRewardCell CreateRewardCell(BaseReward reward)
    {
        ExploreRewardCell cell = Instantiate(exploreRewardsPrefab, scrollContent);

        if (cell == null)
        {
            return null;
        }

        // Cells take a list, so each reward is wrapped in a one-element list; three rewards give
        // three separate cells.
        cell.ConfigureWithRewards(new List<BaseReward>() { reward });

        return cell;
    }

    private void OnDestroy()
    {
        ClearItems();
        TouchKit.removeGestureRecognizer(tapRecognizer);
        tapRecognizer = null;
    }
}
