/*
 * Grants a cat as a reward by opening the shared NewCatPanel with a kitty attribute set, a kitty
 * item or a newly created kitty. ApplyReward first works out which add buttons the panel should
 * offer: house, collection or both. It then takes one of three paths: the forced lucky-spin
 * tutorial, a common cat, or a specific kitty item the player does not own yet. The panel is
 * looked up once through PanelManager and cached. OnCompletion subscribers are notified only on
 * the tutorial path, after which the handlers and the tutorial flags are cleared.
 */
using System;
using System.Linq;
using UnityEngine;

using TorvaRa;

[System.Serializable]
public class CatReward : BaseReward 
{
    /// <summary>
    /// Handler type for OnCompletion, which is raised only when the tutorial lucky-spin panel
    /// finishes.
    /// </summary>
    public delegate void CompletionDelegate(); 

    [SerializeField]
    protected KittyItem kittyItem;

    [SerializeField]
    [Range(0f, 1f)]
    protected float chance;

    public CustomKittyAttributes kitty;

    /// <summary>
    /// Cached panel; read it through NewCatPanelRef so it is fetched on first use.
    /// </summary>
    NewCatPanel newCatPanel;
    /// <summary>
    /// Recomputed by UpdateButtonStates at the start of every ApplyReward and passed to each
    /// ShowWithKitty call.
    /// </summary>
    NewCatPanel.ButtonAddStates buttonAddStates;
     
    /// <summary>
    /// Only sets the parent, leaving kitty and kittyItem unset. ApplyReward then shows a newly
    /// created kitty when IsCommon or a tutorial flag is set, and shows no panel otherwise.
    /// </summary>
    public CatReward(PlayerReward reward, Transform parent = null) : base(reward)
    {
        Parent = parent;
    }

    public CatReward(PlayerReward reward, CustomKittyAttributes kitty, Transform specialUnlockPanelParent) : 
        base(reward)
    {
        this.kitty = kitty;
        Parent = specialUnlockPanelParent;
    }

    public CatReward(PlayerReward reward, KittyItem kittyItem, Transform specialUnlockPanelParent) : 
        base(reward)
    {
        this.kittyItem = kittyItem;
        Parent = specialUnlockPanelParent;
    }
    
    public KittyItem KittyItem
    {
        get { return kittyItem; }
        set { kittyItem = value; }
    }

    public float Chance
    {
        get { return chance; }
        set { chance = value; }
    }

    public bool IsCommon { get; set; }

    public CustomKittyAttributes Kitty
    {
        get { return kitty; }
        set { kitty = value; }
    }
    
    public bool IsDailyReward { get; set; }
    
    public bool ForceAddToHouse {get; set;}

    public bool ForcedLuckySpinFtu { get; set; }
    public bool ForcedLuckySpinFtuWin { get; set; }

    public string ForceAddToRoom { get; set; }

    public event CompletionDelegate OnCompletion;
    
    /// <summary>
    /// Fetches the panel lazily and caches it; a null lookup is retried on the next access.
    /// </summary>
    NewCatPanel NewCatPanelRef
    {
        get
        {
            if (newCatPanel == null)
            {
                newCatPanel = Singleton<PanelManager>.Instance.GetPanel<NewCatPanel>();
            }

            return newCatPanel;
        }
    }

    /// <summary>
    /// The kitty item's sprite wins over the kitty attributes; with neither set, the base sprite is
    /// used.
    /// </summary>
    public override ManagedSprite.ParameterWrapper GetSprite()
    {
        if (kittyItem != null)
        {
            return ManagedSprite.GetParameterWrapper(kittyItem, true, SpriteManager.TransparentSprite);
        }

        if (this.kitty != null)
        {
            return ManagedSprite.GetParameterWrapper(this.kitty, true, SpriteManager.TransparentSprite);
        }

        return base.GetSprite();
    }

    /// <summary>
    /// Starts from the last visited room, or the default room, and offers house and collection. If
    /// that room is full, the next room with space is tried; when there is none, or it is not
    /// renovation-ready, only collection is offered. ForceAddToHouse then turns collection-only
    /// into both, and both into house-only. The renovation tutorial check runs last and forces
    /// collection-only. Example: a full room, no free room and ForceAddToHouse set give
    /// HouseAndCollection.
    /// </summary>
    void UpdateButtonStates()
    {
        var defaultRoom = HouseController.Instance.LastVisitedRoom ?? HouseController.Instance.DefaultRoom;
        buttonAddStates = NewCatPanel.ButtonAddStates.HouseAndCollection;

        if (defaultRoom.IsFullRoom)
        {
            defaultRoom = KittySpawner.Instance.FindNextRoomWithAvailableSpace();
            if (defaultRoom == null || defaultRoom.RenovateInfo.CurrentStatus != RenovateInfo.RenovateStatus.Ready)
                buttonAddStates = NewCatPanel.ButtonAddStates.Collection;
        }

            
        if (ForceAddToHouse)
        {
            if (buttonAddStates == NewCatPanel.ButtonAddStates.Collection)
            {
                buttonAddStates =  NewCatPanel.ButtonAddStates.HouseAndCollection;                
            }
            else
            {
                buttonAddStates =  NewCatPanel.ButtonAddStates.House;
            }
        }

        if (HouseController.Instance.FtuReadyToRenovateFY02)
        {
            buttonAddStates =  NewCatPanel.ButtonAddStates.Collection;                
        }
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

        // Must run before the ShowWithKitty calls below, since every path passes buttonAddStates.
        UpdateButtonStates();

        // The tutorial path shows kitty, or a new kitty when it is null, and returns without
        // checking IsCommon or ownership.
        if(ForcedLuckySpinFtu || ForcedLuckySpinFtuWin)
        {
            NewCatPanelRef.ShowWithKitty(kitty ?? PlayerKitties.Instance.CreateKitty(), NewCatPanel.NewCatSource.LuckySpin, buttonAddStates);
            NewCatPanelRef.SetCompletionDelegate(delegate
            {
                // Copying to a local keeps the null check and the call on the same handler list.
                // Clearing it afterwards makes these handlers fire only once.
                var onCompletion = OnCompletion;
                if (onCompletion != null)
                    onCompletion();
                OnCompletion = null;

                //Reset FTU
                ForcedLuckySpinFtu = false;
                ForcedLuckySpinFtuWin = false;
            });
            return;
        }

        // Outside the tutorial, daily and non-daily rewards differ only in the source passed to
        // the panel.
        NewCatPanel.NewCatSource newCatSource = IsDailyReward ? NewCatPanel.NewCatSource.DailyReward : NewCatPanel.NewCatSource.Exploration;
        
        // Common cats skip the ownership check and fall back to a newly created kitty.
        if (IsCommon)
        {
            NewCatPanelRef.ForceAddToRoom = ForceAddToRoom;
            NewCatPanelRef.ShowWithKitty(kitty ?? PlayerKitties.Instance.CreateKitty(), newCatSource, buttonAddStates);
            return;
        }

        if (kittyItem != null)
        {
            // A kitty item whose catId is already in the collection gives nothing beyond
            // base.ApplyReward.
            if (PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == kittyItem.Attributes.catId) != null)
                return;
            
            NewCatPanelRef.ForceAddToRoom = ForceAddToRoom;
            NewCatPanelRef.ShowWithKitty(kittyItem, newCatSource, buttonAddStates);
        }
    }

    /// <summary>
    /// Cats have no particle effect, so the screen position is ignored.
    /// </summary>
    public override void ApplyWithParticles(Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
