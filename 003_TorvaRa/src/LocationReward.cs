/*
 * Wraps a location as a reward for display only. It supplies the location's sprite, or the base
 * sprite when none is set, and applying it adds nothing beyond the base behaviour.
 */
using UnityEngine;
using TorvaRa;

public class LocationReward : BaseReward 
{
    public LocationReward(PlayerReward reward, LocationItem location) : base(reward)
    {
        Location = location;
    }


    /// <summary>
    /// Set once by the constructor; may be null.
    /// </summary>
    public LocationItem Location { get; private set; }

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        if (Location != null)
        {
            return ManagedSprite.GetParameterWrapper(this.Location, false, SpriteManager.TransparentSprite);
        }

        return base.GetSprite();
    }

    public override void ApplyReward()
    {
        base.ApplyReward();
    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
