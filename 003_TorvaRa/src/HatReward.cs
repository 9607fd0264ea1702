/*
 * Grants a hat shop item, drawn with the hat's sprite, or the base sprite when no hat is set. When
 * the hat was found exploring, applying it opens a new UnlockSpecialPanel under Parent, configured
 * with the hat, FtuMode and FtuText. Otherwise only base.ApplyReward runs. FtuMode and FtuText are
 * read at apply time, so set them before calling ApplyReward.
 */
using System;
using UnityEngine;


using TorvaRa;

[System.Serializable]
public class HatReward : BaseReward 
{
    [SerializeField] private ShopHatItem hatItem;
    private LocationItem location;

    /// <summary>
    /// Chance from 0.0 to 1.0
    /// </summary>
    [Range(0, 1)]
    [SerializeField]
    protected float chance;

    public HatReward(PlayerReward reward, ShopHatItem hatItem, bool foundExploring = false) : 
        base(reward)
    {
        this.hatItem = hatItem;
        FoundExploring = foundExploring;
    }

    
    
    public ShopHatItem HatItem
    {
        get { return hatItem; }
    }

    public LocationItem Location
    {
        get { return location; }
    }

    public bool FoundExploring { get; set; }

    public bool FtuMode { get; set; }
    
    public string FtuText { get; set; }

    public float Chance
    {
        get { return chance; }
        set { chance = value; }
    }

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        if (HatItem != null)
        {
            return ManagedSprite.GetParameterWrapper(HatItem, true, SpriteManager.TransparentSprite);
        }

        return base.GetSprite();
    }

    public override void ApplyReward()
    {
        base.ApplyReward();
        if (FoundExploring)
        {
            var unlockSpecialPanel = Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>();
            // A new instance is created for each application, parented to Parent.
            var unlockSpecialPanelInstance = UnityEngine.Object.Instantiate(unlockSpecialPanel, Parent);
            if (unlockSpecialPanelInstance != null)
            {
                unlockSpecialPanelInstance.ConfigureHatItem(hatItem, FtuMode, FtuText);
                unlockSpecialPanelInstance.Show();
            }
        }
    }

    /// <summary>
    /// Hats have no particle effect; the position is ignored.
    /// </summary>
    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
