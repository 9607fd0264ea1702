/*
 * Grants experience points, doubled while the player's XP doubler is active, and shows the
 * preloaded star sprite.
 */
using UnityEngine;
using TorvaRa;

public class XPReward : BaseReward 
{
    public XPReward(PlayerReward reward) : 
        base(reward)
    {
    }

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("Star_Shadow"), ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }
    
    public override void ApplyReward()
    {
        base.ApplyReward();

        var xp = reward.amount;
         

        // Example: a reward of 50 with the doubler active adds 100 XP.
        if (PlayerLevel.Instance.HasXPDoubler)
        {
                xp = xp * 2;
        }

        PlayerLevel.Instance.AddXP(xp, PlayerLevel.XPSources.XPReward);
    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
        
        // The particle count comes from reward.amount, so it does not reflect any doubling.
        Singleton<ParticleStorms>.Instance.SpawnXPStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount));
    }
}
