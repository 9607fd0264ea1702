/*
 * A map button that shows a kitty sprite and a collect badge. Collecting returns exploring kitties
 * to the house through ExplorationManager. ConfigureWithKitty stores a callback and shows the
 * badge. OnCollectExplorationRewards hides the badge and clears the sprite only when kitties are
 * returning, but runs the stored callback either way.
 */
using UnityEngine;

public class MapButton : KittyButton {
    public delegate void CollectRewardsDelegate ();

    [SerializeField]
    private Transform collectBadge;
    public Transform CollectBadge { get { return collectBadge; } }
    [SerializeField]
    private ManagedImage kittyImage;
    public ManagedImage KittyImage { get { return kittyImage; } }

    public CollectRewardsDelegate collectRewardsDelegate = null;

    public void ConfigureWithKitty( CustomKittyAttributes kitty, bool thumbnail = true, CollectRewardsDelegate collectRewardsDelegate = null ) {
        this.collectRewardsDelegate = collectRewardsDelegate;
        if( kittyImage != null ) {
            this.kittyImage.SetSprite( ManagedSprite.GetParameterWrapper( kitty, thumbnail, SpriteManager.TransparentSprite ) );
        }
        // Unlike kittyImage, collectBadge is used without a null check, so it must be assigned.
        collectBadge.gameObject.SetActive( true );
    }

    public void ClearKittySprite() {
        kittyImage.SetSpriteAsTransparent();
    }

    public void OnCollectExplorationRewards() {
        if( ExplorationManager.Instance.HasReturningKitties() ) {
            collectBadge.gameObject.SetActive( false );
            ClearKittySprite();
            ExplorationManager.Instance.ReturnExploringKittiesToHouse();
        }
        // Runs even when no kitties were returning, so callers are notified of every collect
        // press.
        if( collectRewardsDelegate != null ) { 
            collectRewardsDelegate();
        }
    }
}
