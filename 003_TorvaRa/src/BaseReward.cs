/*
 * Wraps a PlayerReward for the pending-reward flow. The constructor tags each instance with a
 * unique id built from the reward type and a new GUID, and sets Parent to the panel manager's
 * scalar parent. ApplyReward uses that id to remove the matching pending item from the house's
 * pending manager. Subclasses override the sprite, the apply step and the particle step.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseReward : IReward<PlayerReward>
{
    [SerializeField]
    protected PlayerReward reward;
    [NonSerialized]
    public Transform Parent;

    /// <summary>
    /// Write-once through the UniqueIdentifier setter, which ignores writes once a value is set;
    /// only OverrideUniqueIdentifier can replace it.
    /// </summary>
    private string uniqueIdentifier;

    public BaseReward(PlayerReward reward)
    {
        this.reward = reward;
        // Must run after reward is assigned, because the id is built from reward.type.
        GenerateUniqueIdentifier();
        Parent = PanelManager.Instance.ScalarParent;
    }

    public string RewardIdentifier
    {
        get;
        set;
    }

    public int RewardAmount
    {
        get;
        set;
    }

    public string UniqueIdentifier
    {
        get
        {
            return uniqueIdentifier;
        }
        set
        {
            if (uniqueIdentifier == null)
            {
                uniqueIdentifier = value;
            }
        }
    }

    public void SetPendingRewardInfo(string identifier, int amount)
    {
        RewardIdentifier = identifier;
        RewardAmount = amount;
    }

    public PlayerReward GetReward()
    {
        return reward;
    }

    public PlayerReward.Reward GetRewardType()
    {
        return reward.type;
    }

    public virtual ManagedSprite.ParameterWrapper GetSprite()
    {
        return new ManagedSprite.ParameterWrapper(SpriteManager.TransparentSprite, ManagedSprite.LoadOrigins.Preloaded);
    }

    public virtual void ApplyReward()
    {
        // Subclasses call this first, so the pending entry is removed even if their own grant step
        // does nothing.
        HouseController.Instance.PendingManager.RemovePendingItem(UniqueIdentifier);
    }

    public virtual void ApplyWithParticles(Vector3 originScreenPos)
    {
    }

    public string GenerateUniqueIdentifier()
    {
        // Example: a reward of type Candy gets "Candy_" followed by a GUID. If an id already
        // exists, the write-once setter keeps it, so a second call returns the existing id.
        UniqueIdentifier = string.Format("{0}_{1}", reward.type.ToString(), System.Guid.NewGuid());
        return UniqueIdentifier;
    }

    public void OverrideUniqueIdentifier(string identifier)
    {
        // Writes the field directly, bypassing the write-once guard in the property setter.
        uniqueIdentifier = identifier;
    }
}
