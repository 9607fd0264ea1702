/*
 * Awards challenge items to the adventures manager and draws them with a sprite that manager
 * supplies. The count is fixed at construction and is used in place of the PlayerReward's own
 * amount.
 */
using System.Collections.Generic;
using TorvaRa;

[System.Serializable]
public class ChallengeItemReward : BaseReward
{
    /// <summary>
    /// Count passed to AwardChallengeItems; set once in the constructor.
    /// </summary>
    readonly int amount;

    public ChallengeItemReward(PlayerReward reward, int amount) : base(reward)
    {
        this.amount = amount;
    }

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        // Falls back to the base sprite when no manager instance exists.
        if (KittyAdventuresManager.Instance != null)
        {
            return KittyAdventuresManager.Instance.GetParameterWrapperForChallengeItem(SpriteManager.TransparentSprite);
        }

        return base.GetSprite();
    }


    public override void ApplyReward()
    {
        base.ApplyReward();
        KittyAdventuresManager.Instance.AwardChallengeItems(amount);
    }

    void ReportAnalytics()
    {
        var parameters = new Dictionary<string, object> {
            { "type", "ChallengeItem" },
            { "amount", KittyAdventuresManager.Instance.GetChallengeItemCount() }
        };

        MKAnalytics.ReportKittyEvent("challenge_item_acquired", parameters);
    }

    /// <summary>
    /// No particle storm; only the reward is applied.
    /// </summary>
    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
