/*
 * Adds a fixed number of ribbons to the adventures manager's ribbon total and reports the event to
 * analytics.
 */
using UnityEngine;
using System.Collections.Generic;
using TorvaRa;

[System.Serializable]
public class RibbonReward : BaseReward
{
    readonly int amount;

    public RibbonReward(PlayerReward reward, int amount) : base(reward)
    {
        this.amount = amount;
    }

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Ribbon"), ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    public override void ApplyReward()
    {
        base.ApplyReward();
        // Uses the constructor's amount, not reward.amount.
        KittyAdventuresManager.Instance.RibbonAmount.Value += amount;
        ReportAnalytics();
    }

    /// <summary>
    /// Runs after the increment in ApplyReward, so it reports the new ribbon total, not the amount
    /// just added. Example: 10 ribbons plus 5 reports 15.
    /// </summary>
    void ReportAnalytics()
    {
        var parameters = new Dictionary<string, object> {
            { "type", "Ribbon" },
            { "amount", KittyAdventuresManager.Instance.RibbonAmount.Value }
        };

        MKAnalytics.ReportKittyEvent("ribbon_acquired", parameters);
    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
