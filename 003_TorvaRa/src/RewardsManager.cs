/*
 * Builds reward objects for cats, furniture and hats. Each wraps a PlayerReward of the matching
 * type with an empty string and is parented to the PanelManager scaler transform. Common cat
 * rewards carry placement options and rare cat rewards carry a specific KittyItem. Null inputs for
 * rare cats or furniture yield null instead of a reward.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.Events;

public class RewardsManager : Singleton<RewardsManager>
{
    #region Properties

    private Transform scalerParent;

    /// <summary>
    /// Fetched from PanelManager on first read and cached; it is fetched again only if the cached
    /// value compares equal to null, which in Unity includes a destroyed object.
    /// </summary>
    private Transform ScalerParent
    {
        get
        {
            if( scalerParent == null )
            {
                scalerParent = Singleton<PanelManager>.Instance.ScalarParent;
            }

            return scalerParent;
        }
    }

    #endregion

    #region Constructors

    protected override void Awake()
    {
        base.Awake();
    }
    #endregion

    #region Methods

    private PlayerReward CatPlayerReward( int amount = 1 )
    {
        return new PlayerReward( PlayerReward.Reward.Cat, amount, string.Empty );
    }

    public CatReward GenerateCommonCatReward( bool forceAddToHouse = false, string forceAddToRoom = null )
    {
        CatReward reward = new CatReward( CatPlayerReward(), null )
        {
            Parent = ScalerParent,
            IsCommon = true,
            ForceAddToHouse = forceAddToHouse,
            ForceAddToRoom = forceAddToRoom
        };

        return reward;
    }

    /// <summary>
    /// Returns null when KittyManager has no kitty for the identifier.
    /// </summary>
    public CatReward GenerateRareCatReward( string identifier )
    {
        KittyItem kitty = KittyManager.Instance.GetKittyItem( identifier );
        if( kitty == null ) return null;

        return GenerateRareCatReward( kitty );
    }

    public CatReward GenerateRareCatReward( KittyItem kitty )
    {
        if( kitty == null ) return null;

        CatReward reward = new CatReward( CatPlayerReward(), null )
        {
            Parent = ScalerParent,
            KittyItem = kitty
        };

        return reward;
    }

    private PlayerReward FurniturePlayerReward( int amount = 1 )
    {
        return new PlayerReward( PlayerReward.Reward.Furniture, amount, string.Empty );
    }

    public FurnitureReward GenerateFurnitureReward( ShopItem shopItem, bool forceAddToHouse = false )
    {
        if( shopItem == null ) return null;

        FurnitureReward reward = new FurnitureReward( FurniturePlayerReward(), shopItem, true )
        {
            Parent = ScalerParent,
            ForceAddFurnitureToHouse = forceAddToHouse
        };

        return reward;
    }

    private PlayerReward HatPlayerReward( int amount )
    {
        return new PlayerReward( PlayerReward.Reward.Hat, amount, string.Empty );
    }

    /// <summary>
    /// amount is passed into the PlayerReward, unlike the cat and furniture rewards, which always
    /// use 1.
    /// </summary>
    public HatReward GenerateHatReward( ShopHatItem hat, int amount )
    {
        HatReward reward = new HatReward( HatPlayerReward( amount ), hat, true )
        {
            Parent = ScalerParent
        };

        return reward;
    }
    #endregion
}
