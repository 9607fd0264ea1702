/*
 * Describes a chest of a given type as a reward and draws it with that chest type's sprite.
 * Applying it opens the card reveal panel for the chest type, but only when the chest was found
 * while exploring. Otherwise nothing beyond base.ApplyReward happens.
 */
using UnityEngine;
using TorvaRa;

[System.Serializable]
public class ChestReward : BaseReward
{
    /// <summary>
    /// Serialized for Unity; in code it is set only by the constructor.
    /// </summary>
    [SerializeField]
    private KittyChestsManager.KittyChestType chestType;

    private IslandLocationItem islandLocationItem;

    public ChestReward(PlayerReward reward, KittyChestsManager.KittyChestType chestType, bool foundExploring = false) : base(reward)
    {
        this.chestType = chestType;
        this.foundExploring = foundExploring;
    }

    public KittyChestsManager.KittyChestType ChestType
    {
        get { return chestType; }
    }

    public IslandLocationItem IslandLocationItem
    {
        get { return islandLocationItem; }
    }
    public bool foundExploring { get; set; }

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        var chest = this.ChestType;
        var transparentSprite = SpriteManager.TransparentSprite;
        return ManagedSprite.GetParameterWrapper(chest, false, transparentSprite);
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

        // Chests not found exploring show no panel here.
        if( foundExploring == true )
        {
            var cardRevealPanel = Singleton<PanelManager>.Instance.GetPanel<CardRevealPanel>();
            // A missing panel is skipped without showing anything.
            if (cardRevealPanel != null)
            {  
                cardRevealPanel.ShowWithChestType(chestType);
            }
        }    
  
    }

    public override void ApplyWithParticles(Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
