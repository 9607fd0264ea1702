/*
 * Grants a furniture shop item by opening a new copy of the UnlockSpecialPanel under Parent. In
 * the forced lucky-spin tutorial, the panel is configured for the lucky spin and raises
 * OnCompletion when done, then clears the handlers and the tutorial flags. Otherwise the panel is
 * shown only when the item was found exploring, with the configuration differing for daily
 * rewards. When neither applies, only base.ApplyReward runs.
 */
using TorvaRa;

[System.Serializable]
public class FurnitureReward : BaseReward
{
    /// <summary>
    /// Handler type for OnCompletion, which is raised only from the tutorial lucky-spin panel.
    /// </summary>
    public delegate void CompletionDelegate(); 

    [UnityEngine.SerializeField] private ShopItem shopItem;

    private LocationItem location;

    /// <summary>
    /// Chance from 0.0 to 1.0
    /// </summary>
    [UnityEngine.Range(0,1)]
    [UnityEngine.SerializeField]
    protected float chance;

    public FurnitureReward(PlayerReward reward, ShopItem shopItem, bool foundExploring = false) : base(reward)
    {
        this.shopItem = shopItem;
        FoundExploring = foundExploring;
    }
    
    public ShopItem ShopItem
    {
        get { return shopItem; }
    }

    public LocationItem Location
    {
        get { return location; }
    }

    public bool FoundExploring { get; set; }

    public float Chance
    {
        get { return chance; }
        set { chance = value; }
    }

    public bool ForcedLuckySpinFtu { get; set; }
    public bool ForcedLuckySpinFtuWin { get; set; }

    public event CompletionDelegate OnCompletion;
    
    public bool IsDailyReward {get;set;}
    
    public bool ForceAddFurnitureToHouse {get;set;}

    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        if (ShopItem != null)
        {
            return ManagedSprite.GetParameterWrapper(this.ShopItem, true, SpriteManager.TransparentSprite);
        }


        return base.GetSprite();
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

        // Tutorial flags take priority over FoundExploring and IsDailyReward.
        if(ForcedLuckySpinFtu || ForcedLuckySpinFtuWin)
        {
            var unlockSpecialPanel = Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>();
            // Each application instantiates its own copy of the registered panel under Parent
            // rather than showing the shared one.
            var unlockSpecialPanelInstance = UnityEngine.Object.Instantiate(unlockSpecialPanel, Parent);
            if (unlockSpecialPanelInstance != null)
            {
                // Also passes whether StoryMomentManager reports a free-play moment or a completed
                // tutorial.
                unlockSpecialPanelInstance.ConfigureShopItemForLuckSpin(shopItem, StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU(), delegate
                {
                    // Local copy before invoking, then cleared, so each subscription fires once.
                    var onCompletion = OnCompletion;
                    if (onCompletion != null)
                        onCompletion();
                    OnCompletion = null;

                    //Reset FTU
                    ForcedLuckySpinFtu = false;
                    ForcedLuckySpinFtuWin = false;
                });
                
                unlockSpecialPanelInstance.Show();
            }
        }
        else 
        {
            if (FoundExploring)
            {
                var unlockSpecialPanel = Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>();
                var unlockSpecialPanelInstance = UnityEngine.Object.Instantiate(unlockSpecialPanel, Parent);
                if (unlockSpecialPanelInstance != null)
                {
                    // The two configurations differ only in the third argument, which is true for
                    // daily rewards.
                    if (IsDailyReward)
                        unlockSpecialPanelInstance.ConfigureShopItem(shopItem, true, true, false, false, HouseController.Instance.FtuReadyToRenovateFY02);
                    else
                        unlockSpecialPanelInstance.ConfigureShopItem(shopItem, true, false, false, false, HouseController.Instance.FtuReadyToRenovateFY02);
                    
                    // The force request is made on this instance before Show is called.
                    if (ForceAddFurnitureToHouse == true)
                    {
                        unlockSpecialPanelInstance.ForceAddToHouseNextShow();   
                    }
                    unlockSpecialPanelInstance.Show();
                }
            }
        }
    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
