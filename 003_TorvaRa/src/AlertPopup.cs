/*
 * Runs a popup that cycles a paw sprite animation. When the popup is selected, it opens the
 * profile panel for the kitty it is parented under, reports an analytics event, runs an optional
 * hide callback and then destroys itself at the end of the frame. Update advances the animation
 * state each frame. The hide callback is supplied earlier through SetHideDelegate and is cleared
 * once it has run.
 */
using System.Collections;
using UnityEngine;

public class AlertPopup : MonoBehaviour
{
    public delegate void OnHideDelegate ();
    [SerializeField]
    private TMPro.TextMeshProUGUI floatingText;
    [SerializeField]
    private UnityEngine.UI.Image pawImage;
    [SerializeField]
    private Sprite[] paws;

    private float passedTime = 0f;
    private int index = 0;

    private OnHideDelegate hideDelegate = null;
    /// <summary>
    /// Duration of one full cycle through all paw sprites. Each sprite gets an equal share of it.
    /// </summary>
    private float totalAnimTimeInSeconds = 2f;

    void Start ()
    {
        // Gives the child Canvas the world-space UI camera to render and raycast against.
        this.GetComponentInChildren<Canvas>().worldCamera = MasterCamera.Instance.WorldSpaceUICam;
    }

    void Update ()
    {
        this.AnimatePaw();
    }

    public void SetHideDelegate (OnHideDelegate hideDelegate = null)
    {
        this.hideDelegate = hideDelegate;
    }

    private void AnimatePaw()
    {
        if( paws.Length == 0 ) {
            return;
        }

        // For example, 4 sprites give 0.5 s per sprite. Subtracting timePerPaw instead of
        // resetting to zero carries leftover time into the next slot. At most one sprite step
        // happens per frame, even after a long frame.
        float timePerPaw = totalAnimTimeInSeconds / paws.Length;
        if( passedTime >= timePerPaw ) {
            ++index;
            if( index >= paws.Length ) {
                index = 0;
            }

            pawImage.sprite = paws[index];
            passedTime -= timePerPaw;
        }

        passedTime += Time.deltaTime;
    }

    public void OnSelect ()
    {
        // The camera is unlocked before the kitty checks, so it is unlocked even when the popup
        // has no kitty parent or the kitty has no attributes.
        MasterCamera.Instance.LockCamera = false;
        KittyController kitty = this.transform.GetComponentInParent<KittyController>();
        if( kitty == null ) {
            return;
        }

        if( kitty.Attributes == null ) {
            return;
        }

        ProfilePanel panel = Singleton<PanelManager>.Instance.GetPanel<ProfilePanel>();
        if( panel != null ) {
            // The profile is looked up again in the player's collection by catId rather than taken
            // from the controller's own attributes.
            CustomKittyAttributes catAttributes = PlayerKitties.Instance.GetKitty( kitty.Attributes.catId );
            if( catAttributes != null ) {
                panel.ConfigureKitty( catAttributes );
            } else {
                TorvaRa.MKLog.Log( "Cat not found in collection", null );
            }
        }

        TorvaRa.MKAnalytics.ReportKittyEvent( "cat_keep_offer", null );

        if( hideDelegate != null ) {
            hideDelegate();
        }

        // Cleared after the call, so repeated selection before destruction cannot run the callback
        // twice.
        hideDelegate = null;
        // Destruction waits until the end of the frame, after the rest of this frame's work has
        // run.
        StartCoroutine( this.DestroyIE() );
    }

    private IEnumerator DestroyIE ()
    {
        yield return new WaitForEndOfFrame();
        GameObject.Destroy( this.gameObject );
    }

    public void Pulse (bool pulse = true)
    {
        Animator anim = GetComponent<Animator>();
        if( anim != null ) {
            anim.SetBool( "Pulse", pulse );
        }
    }
}
