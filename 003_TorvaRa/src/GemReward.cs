/*
 * Adds the reward amount as soft-currency gems, tagged with "Reward_" plus the reward source, and
 * shows the preloaded main gem sprite.
 */
using UnityEngine;
using TorvaRa;

public class GemReward : BaseReward 
{
    public GemReward(PlayerReward reward) : 
        base(reward)
    {
    }

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("MainGem"), ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }
    
    public override void ApplyReward()
    {
        base.ApplyReward();
        PlayerCurrency.Instance.AddGems(reward.amount, PlayerCurrency.CurrencyTypes.Soft, "Reward_" + reward.source);
    }

    /// <summary>
    /// Gems are added first, then a gem storm is spawned whose particle count ParticleStorms scales
    /// from the reward amount.
    /// </summary>
    public override void ApplyWithParticles(Vector3 originScreenPos)
    {
        ApplyReward();
        
        Singleton<ParticleStorms>.Instance.SpawnGemStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount));
    }
}
