using TMPro;
using UnityEngine;

/// <summary>
/// Lists the links of a story chain, ticking those the player has finished.
/// </summary>
public class StoryOverviewPanel : Panel
{
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private Transform cellContainer;
    [SerializeField]
    private StoryOverviewCell cellPrefab;

    public void ConfigureAndShow(StoryChain chain)
    {
        if (chain == null)
        {
            return;
        }
        if (title != null)
        {
            title.text = chain.DisplayName;
        }
        if (cellContainer != null && cellPrefab != null)
        {
            foreach (Transform child in cellContainer)
            {
                Destroy(child.gameObject);
            }
            int linksDone = LinksDone(chain);
            for (int i = 0; i < chain.ChainLength; i++)
            {
                StoryOverviewCell cell = Instantiate(cellPrefab, cellContainer);
                cell.Configure(i < linksDone, chain.StoryLinks[i].summaryTerm);
            }
        }
        Show();
    }

    /// <summary>
    /// The links before the active stage of the active chain are done; a completed chain has all done.
    /// </summary>
    private int LinksDone(StoryChain chain)
    {
        StoryChainController controller = BetterSingleton<StoryChainController>.Instance;
        if (controller == null)
        {
            return 0;
        }
        if (controller.ActiveChain == chain)
        {
            return controller.CurrentStage;
        }
        return controller.StoryComplete(chain) ? chain.ChainLength : 0;
    }
}
