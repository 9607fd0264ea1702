/*
 * Adds the reward amount as soft-currency coins, tagged with "Reward_" plus the reward source, and
 * shows the preloaded main coin sprite.
 */
using UnityEngine;

public class CoinReward : BaseReward 
{
    public CoinReward(PlayerReward reward) : 
        base(reward)
    {
    }

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite("MainCoin"), ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }
    
    public override void ApplyReward()
    {
        base.ApplyReward();
        PlayerCurrency.Instance.AddCoins(reward.amount, PlayerCurrency.CurrencyTypes.Soft, "Reward_" + reward.source);
    }

    /// <summary>
    /// Coins are added first, then a coin storm is spawned whose particle count ParticleStorms
    /// scales from the reward amount.
    /// </summary>
    public override void ApplyWithParticles(Vector3 originScreenPos)
    {
        ApplyReward();
        
        Singleton<ParticleStorms>.Instance.SpawnCoinStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount));
    }
}
