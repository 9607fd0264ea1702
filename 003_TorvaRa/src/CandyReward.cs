/*
 * A candy reward tied to seasonal special events. EventCategory picks a seasonal shadow sprite;
 * when it is None, the base transparent sprite is used. Applying removes the pending item through
 * the base class. The candy amount given to the constructor is then added to the candy total, but
 * only while a special event is running, and the result is reported to analytics.
 * ApplyWithParticles applies the reward and then spawns a candy particle storm at the given screen
 * position.
 */
using System;
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;

[Serializable]
public class CandyReward : BaseReward
{
    private int amount;

    public CandyReward(PlayerReward reward, int amount) : base(reward)
    {
        this.amount = amount;
        // The None default makes GetSprite fall back to the base sprite until a caller sets a
        // category.
        EventCategory = SpecialEventManager.EventCategory.None;
    }

    public SpecialEventManager.EventCategory EventCategory
    {
        get;
        set;
    }

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        if (EventCategory != SpecialEventManager.EventCategory.None)
        {
            return GetSpriteForSpecialEvent(EventCategory, SpriteManager.TransparentSprite);
        }
        return base.GetSprite();
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

        // The pending item is removed unconditionally above. The candy amount is added and
        // reported only when a special event is current.
        if (SpecialEventManager.CurrentSpecialEvent != null)
        {
            CandyManager.Instance.CandyAmount.Value += amount;
            ReportAnalytics();
        }
    }

    private void ReportAnalytics()
    {
        Dictionary<string, object> eventDetails = new Dictionary<string, object>()
        {
            { "type", "Candy" },
            { "amount", CandyManager.Instance.CandyAmount.Value }
        };
        MKAnalytics.ReportKittyEvent("candy_acquired", eventDetails);
    }

    public override void ApplyWithParticles(Vector3 originScreenPos)
    {
        ApplyReward();
        ParticleStorms.Instance.SpawnCandyStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount));
    }

    ManagedSprite.ParameterWrapper GetSpriteForSpecialEvent(SpecialEventManager.EventCategory eventCategory, Sprite spriteFallback)
    {
        string resource = GetEventCategoryResource(eventCategory);
        // Uses the preloaded seasonal sprite, with the given fallback behind it. Without a
        // resource name, the fallback itself is used, with the transparent sprite behind it.
        if (!string.IsNullOrEmpty(resource))
        {
            return new ManagedSprite.ParameterWrapper(SpriteManager.GetPreloadedSprite(resource), ManagedSprite.LoadOrigins.Preloaded, spriteFallback);
        }

        return new ManagedSprite.ParameterWrapper(spriteFallback, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    string GetEventCategoryResource(SpecialEventManager.EventCategory eventCategory)
    {
        // Only Christmas, Easter and Halloween map to a resource. Every other category returns
        // null, which GetSpriteForSpecialEvent treats as having no seasonal sprite.
        switch (eventCategory)
        {
            case SpecialEventManager.EventCategory.Christmas:
                return "CandyCane_Shadow";
            case SpecialEventManager.EventCategory.Easter:
                return "Egg_Shadow";
            case SpecialEventManager.EventCategory.Halloween:
                return "Candy_Shadow";
        }
        return null;
    }

}
