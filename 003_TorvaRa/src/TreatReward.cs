/*
 * Adds the reward amount to one of the player's treat records and saves the treats. Its sprite and
 * particle storm come from the TreatsManager entry whose name matches the treat.
 */
using System.Linq;

[System.Serializable]
public class TreatReward : BaseReward 
{
    /// <summary>
    /// Treat record that ApplyReward increments.
    /// </summary>
    Treat treat;

    public TreatReward(PlayerReward reward, Treat treat) : 
        base(reward)
    {
        this.treat = treat;
    }

    /// <summary>
    /// Treats of a random kind, as gift boxes give them.
    /// </summary>
    public TreatReward(PlayerReward reward) :
        this(reward, PlayerTreats.Instance.GetTreat(TreatsManager.Instance.GetRandomItem().TreatId))
    {
    }
    
    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        // Matched by name against the manager's treat list; no match falls back to the base
        // sprite.
        var treatItem = TreatsManager.Instance.Treats.FirstOrDefault(t => t.name == treat.name);
        if (treatItem != null)
        {
            return ManagedSprite.GetParameterWrapper(treatItem, SpriteManager.TransparentSprite);
        }

        return base.GetSprite();
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

        // A null treat adds nothing.
        if (this.treat == null)
        {
            return;
        }

        // Increments the treat's amount, then persists it; for example, 4 treats plus a reward of
        // 3 saves 7.
        treat.amount += reward.amount;
        PlayerTreats.Instance.SaveTreats();
    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();

        // The storm is skipped when no treat item can be resolved.
        var treatItem = GetTreatItem(this);
        if (treatItem != null)
        {
            Singleton<ParticleStorms>.Instance.SpawnTreatsStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount), treatItem);
        }
    }
    
    /// <summary>
    /// Returns null for a null reward, a reward without a treat, or a missing manager. Otherwise it
    /// returns the manager's item found by the treat's name.
    /// </summary>
    public static TreatItem GetTreatItem(TreatReward treatReward)
    {
        if (treatReward == null || treatReward.treat == null || TreatsManager.Instance == null)
        {
            return null;
        }
        return TreatsManager.Instance.GetTreatWithName(treatReward.treat.name);
    }
}
