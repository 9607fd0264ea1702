/*
 * Shows a coin cell and an XP cell for a treat result, rebuilding them on each Configure and
 * removing them when the object is disabled.
 */
using UnityEngine;

using TorvaRa;

public class TreatRewardsContainer : MonoBehaviour
{
    [SerializeField]
    private Transform layoutGroup;

    [SerializeField]
    private ResultCell cellPrefab;

    private Transform anchorPos;

    public Transform AnchorPos { get { return anchorPos; } }

    public void Configure(int coins, int xp)
    {
        ClearCells();

        BaseReward reward;
        // Only positive amounts get a cell, in coin-then-XP order; 50 coins and 0 XP leave a
        // single coin cell.
        if (coins > 0)
        {
            reward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, coins, string.Empty));
            CreateCell(cellPrefab, layoutGroup, reward);
        }

        if (xp > 0)
        {
            reward = new XPReward(new PlayerReward(PlayerReward.Reward.XP, xp, string.Empty));
            CreateCell(cellPrefab, layoutGroup, reward);
        }
    }

    private void ClearCells()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed and every old
        // cell is reached.
        for (int i = 0; i < layoutGroup.childCount; i++)
        {
            Transform child = layoutGroup.GetChild(i);
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }
    }

    private ResultCell CreateCell(ResultCell result, Transform parent, BaseReward reward)
    {
        // A null reward or a failed instantiate returns null without configuring a cell.
        if (reward == null)
        {
            return null;
        }

        ResultCell cell = Instantiate(result, parent);
        if (cell == null)
        {
            return null;
        }

        cell.ConfigureCell(reward);

        return cell;
    }

    void OnDisable()
    {
        ClearCells();
    }
}
