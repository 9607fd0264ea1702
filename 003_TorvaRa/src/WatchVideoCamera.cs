/*
 * Drives the watch-ad camera button. It enables or disables the button and the play button
 * depending on ad availability, and plays an ad that runs a stored delegate on success.
 */
using TorvaRa;
using UnityEngine;

public class WatchVideoCamera : MonoBehaviour
{
    public delegate void PlayDelegate();

    [SerializeField] private KittyButton playButton;
    
    private KittyButton watchCameraKittyButton;
    private PlayDelegate playDelegate;

    private bool canShowAds;
    
    /// <summary>
    /// Starts at 0.3 so the first Update refreshes the buttons right away.
    /// </summary>
    float uiUpdateDelay = 0.3f;

    #region Properties
    private KittyButton WatchCameraKittyButton
    {
        get
        {
            if (watchCameraKittyButton == null)
            {
                // Looked up lazily and cached. If this object has no KittyButton, the lookup
                // repeats on each access and returns null.
                watchCameraKittyButton = GetComponent<KittyButton>();
            }

            return watchCameraKittyButton;
        }
    }

    public bool Pulsing
    {
        get => WatchCameraKittyButton.Pulsing;
        set => WatchCameraKittyButton.Pulsing = value;
    }

    public bool CanShowAds
    {
        // The ads flag only allows showing when an ad is also enabled and available right now.
        get => canShowAds && IsAdAvailable; 
        set => canShowAds = value;
    }

    private bool IsAdAvailable => MKAdManager.AdsEnabled && MKAdManager.AdAvailable();
    #endregion

    
    #region Mono Behaviour
    // Use this for initialization
    void Awake()
    {
        // Set in both Awake and OnEnable, so re-enabling the object allows ads again.
        CanShowAds = true;
    }

    void OnEnable()
    {
        CanShowAds = true;
    }

    void OnDisable()
    {
    }


    // Update is called once per frame
    void Update()
    {
        uiUpdateDelay += Time.deltaTime;
        if (uiUpdateDelay < 0.3f)
        {
            return;
        }

        // In this branch the timer is not reset, so once it passes 0.3 s the disabled state is
        // applied on every frame until ads can be shown.
        if (CanShowAds == false)
        {

            if (WatchCameraKittyButton != null)
            {
                WatchCameraKittyButton.Interactable = false;
            }

            playButton.Interactable = false;
            return;
        }

        if (WatchCameraKittyButton != null)
        {
            WatchCameraKittyButton.Interactable = IsAdAvailable;
        }

        playButton.Interactable = IsAdAvailable;
        // Only the available-ads path resets the timer, so availability is polled about every 0.3
        // s.
        uiUpdateDelay = 0f;


    }
    #endregion

    public void SetPlayDelegate(PlayDelegate playDelegate = null)
    {
        this.playDelegate = playDelegate;
    }

    public Vector3 GetScreenSpace()
    {
        // Needs a RectTransform on this object; otherwise the cast gives null.
        return MasterCamera.Instance.UiCam.WorldToScreenPoint((transform as RectTransform).position);
    }

    public void OnPlay()
    {

        // On success the stored play delegate runs if one is set. A failure is only logged and the
        // delegate does not run.
        MKAdManager.ShowAd(Utils.AdPlacementIds.Default,()=>
        {
            Debug.LogError("[WatchVideoCamera] OnPlay() successful"); 
            playDelegate?.Invoke();
            
        },(obj)=>
        {
            Debug.LogError("[WatchVideoCamera] OnPlay() failed"); 
        });

    }
}
