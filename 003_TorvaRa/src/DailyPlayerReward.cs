/*
 * Represents the daily rewards icon as a reward. Applying it, with or without particles, adds
 * nothing to the base class behaviour.
 */
using UnityEngine;
using TorvaRa;

public class DailyPlayerReward : BaseReward
{
    public DailyPlayerReward(PlayerReward reward) : base(reward)
    {
    }

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        return ManagedSprite.GetParameterWrapper(@"LevelUpIcons/Icon_DailyRewards", SpriteManager.TransparentSprite);
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        base.ApplyWithParticles(originScreenPos);
    }

}
